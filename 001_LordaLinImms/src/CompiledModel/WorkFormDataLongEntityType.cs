/*
 * Builds Entity Framework Core's runtime metadata for the WorkFormDataLong entity and maps it to
 * the WorkFormDataLong table. Create registers the entity type with six properties, a primary key
 * on Id and four indexes. CreateForeignKey1 and CreateForeignKey2 then link SnapshotId and ValueId
 * to the Id key of two principal entity types and attach the navigations. CreateAnnotations sets
 * the table mapping. The foreign key methods find properties by name, so Create must already have
 * run for both the dependent and the principal types.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class WorkFormDataLongEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts pre-size the type's collections and match what follows: six AddProperty
            // calls, one key, four indexes, and two foreign keys each with one navigation on this
            // type. With this change-tracking strategy, EF relies on the entity raising
            // property-changing and property-changed notifications instead of comparing snapshots,
            // and it still keeps original values.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.WorkFormDataLong",
                typeof(global::LordaLin.Imms.Data.Entities.WorkFormDataLong),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                discriminatorProperty: null,
                propertyCount: 6,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 4,
                keyCount: 1);

            // Id is read and written through DataEntity's private field rather than its property.
            // The sentinel 0L means an Id of 0 counts as unset, so the database assigns the value
            // on insert. PropertySaveBehavior.Throw makes EF throw if Id is changed after the row
            // has been saved.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // SnapshotId is declared on WorkFormDataValue and reached through its auto-property
            // backing field, so the field name here must stay in step with the property name. It
            // is nullable because the Snapshot relationship is optional.
            var snapshotId = runtimeEntityType.AddProperty(
                "SnapshotId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkFormDataValue).GetProperty("SnapshotId", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkFormDataValue).GetField("<SnapshotId>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // SyncStatus is the only property that is neither nullable nor key-generated, so it
            // needs an explicit sentinel that marks its unset value.
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            // Sets the unset marker to whichever DataSyncStatus value converts to provider value
            // 0, rather than naming an enum member directly.
            syncStatus.SetSentinelFromProviderValue(0);

            // Uuid is capped at 36 characters in the relational mapping and backs the unique index
            // added below.
            var uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkFormDataValue).GetProperty("Uuid", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkFormDataValue).GetField("uuid", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 36);

            // ValueId is the only scalar property declared on WorkFormDataLong itself; the others
            // come from DataEntity or WorkFormDataValue.
            var valueId = runtimeEntityType.AddProperty(
                "ValueId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkFormDataLong).GetProperty("ValueId", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkFormDataLong).GetField("<ValueId>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // The key object is created first and then promoted to primary key; CreateForeignKey1
            // and CreateForeignKey2 look up principal keys on other types the same way, through
            // FindKey on Id.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Each non-null SyncId may belong to at most one row.
            var index = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            var index0 = runtimeEntityType.AddIndex(
                new[] { uuid },
                unique: true);

            // Lookups by ValueId alone can use this non-unique index, whereas the composite index
            // below leads with SnapshotId.
            var index1 = runtimeEntityType.AddIndex(
                new[] { valueId });

            // Within one snapshot a given value may appear only once. For example, (SnapshotId 5,
            // ValueId 9) can occur once, while (5, 10) and (6, 9) are still allowed.
            var index2 = runtimeEntityType.AddIndex(
                new[] { snapshotId, valueId },
                unique: true);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Makes SnapshotId reference the principal's Id key. required: false matches the
            // nullable column, and Cascade means deleting the principal row deletes its dependent
            // WorkFormDataLong rows.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SnapshotId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: false);

            // Dependent-side reference navigation; its CLR type is WorkFormData, and it is stored
            // in WorkFormDataValue's snapshot field.
            var snapshot = declaringEntityType.AddNavigation("Snapshot",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.WorkFormData),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkFormDataValue).GetProperty("Snapshot", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkFormDataValue).GetField("snapshot", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            // Inverse collection on the principal, declared on WorkFormNativeData, so the
            // principal type passed in must expose DataLongValues. EF fills it with the
            // WorkFormDataLong rows whose SnapshotId matches the principal's Id.
            var dataLongValues = principalEntityType.AddNavigation("DataLongValues",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.WorkFormDataLong>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkFormNativeData).GetProperty("DataLongValues", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkFormNativeData).GetField("dataLongValues", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Makes ValueId reference the principal's Id key, optional and with cascade delete, in
            // the same way as CreateForeignKey1.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ValueId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: false);

            // Only the dependent side gets a navigation here; WorkFormValueLong exposes no
            // collection back to these rows in this model.
            var value = declaringEntityType.AddNavigation("Value",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.WorkFormValueLong),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkFormDataLong).GetProperty("Value", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkFormDataLong).GetField("value", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // Null function, schema, SQL query and view annotations mean the entity maps only to a
            // plain table in the default schema.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name is the one relational mapping value actually set; queries and saves
            // for this entity target WorkFormDataLong.
            runtimeEntityType.AddAnnotation("Relational:TableName", "WorkFormDataLong");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
