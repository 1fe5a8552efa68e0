#pragma warning disable 219, 612, 618
#nullable disable

using System.Collections.Generic;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class WorkFormDataStringEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts passed here match the calls that follow: six AddProperty calls, the
            // Snapshot and Value navigations declared on this type, two foreign keys, four unnamed
            // indexes and one key.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.WorkFormDataString",
                typeof(global::LordaLin.Imms.Data.Entities.WorkFormDataString),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 6,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 4,
                keyCount: 1);

            // Id is declared on DataEntity, and DeclaredOnly limits the reflection lookup to that
            // class. With field access mode, EF reads and writes the private field id directly
            // instead of going through the property. A sentinel of 0L means an entity whose Id is
            // 0 counts as not yet keyed, so a value is generated on add.
            // PropertySaveBehavior.Throw makes any change to Id after the row is saved raise an
            // exception.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);
            // SnapshotId is declared on the WorkFormDataValue base and stored in its auto-property
            // backing field. It is nullable because the Snapshot relationship is optional.
            var snapshotId = runtimeEntityType.AddProperty(
                "SnapshotId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkFormDataValue).GetProperty("SnapshotId", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkFormDataValue).GetField("<SnapshotId>k__BackingField", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            // SyncStatus is a non-nullable DataSyncStatus that EF sets through the private
            // syncStatus field of DataEntity.
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.Field);
            // The sentinel is given as the provider value 0 and converted to the enum. An enum
            // still holding that value is treated as unset by EF.
            syncStatus.SetSentinelFromProviderValue(0);
            // Uuid is nullable and holds at most 36 characters.
            var uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkFormDataValue).GetProperty("Uuid", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkFormDataValue).GetField("uuid", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 36);
            // ValueId is the only scalar declared on WorkFormDataString itself. It is the foreign
            // key that CreateForeignKey2 attaches to.
            var valueId = runtimeEntityType.AddProperty(
                "ValueId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkFormDataString).GetProperty("ValueId", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkFormDataString).GetField("<ValueId>k__BackingField", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // The single-column key on Id is registered and then made the primary key. The
            // foreign-key methods find the principal's key the same way, by its Id property.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // This unique index means no two rows can share a non-null SyncId.
            var index = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // Uuid values must be unique across the table.
            var index0 = runtimeEntityType.AddIndex(
                new[] { uuid },
                unique: true);

            // This plain, non-unique index on ValueId supports lookups and joins through the Value
            // relationship.
            var index1 = runtimeEntityType.AddIndex(
                new[] { valueId });

            // This composite unique index allows a given ValueId only once per SnapshotId. For
            // example, a second row with SnapshotId 5 and ValueId 9 would break the index.
            var index2 = runtimeEntityType.AddIndex(
                new[] { snapshotId, valueId },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Links SnapshotId to the principal's Id. The relationship is optional (required: false)
        /// and cascades, so deleting the principal row also deletes its dependent string rows. The
        /// null-forgiving operators assume that both SnapshotId and the principal's Id key already
        /// exist.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SnapshotId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: false);

            // Snapshot is the reference from each row to its principal, typed WorkFormData but
            // declared on WorkFormDataValue. It is not eager-loaded, and EF goes through the
            // property when it can.
            var snapshot = declaringEntityType.AddNavigation("Snapshot",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.WorkFormData),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkFormDataValue).GetProperty("Snapshot", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkFormDataValue).GetField("snapshot", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                eagerLoaded: false,
                propertyAccessMode: PropertyAccessMode.PreferProperty);

            // DataStringValues is the inverse collection on the principal, declared on
            // WorkFormNativeData and backed by the field dataStringValues.
            var dataStringValues = principalEntityType.AddNavigation("DataStringValues",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.WorkFormDataString>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkFormNativeData).GetProperty("DataStringValues", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkFormNativeData).GetField("dataStringValues", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                eagerLoaded: false,
                propertyAccessMode: PropertyAccessMode.PreferProperty);
            return runtimeForeignKey;
        }

        /// <summary>
        /// Links ValueId to the principal's Id, with cascade delete. Unlike the Snapshot
        /// relationship, it passes no required argument.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ValueId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            // Value is the dependent-side reference to a WorkFormValueString, backed by the
            // private field value on WorkFormDataString. No inverse navigation is added on the
            // principal.
            var value = declaringEntityType.AddNavigation("Value",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.WorkFormValueString),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkFormDataString).GetProperty("Value", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkFormDataString).GetField("value", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                eagerLoaded: false,
                propertyAccessMode: PropertyAccessMode.PreferProperty);
            return runtimeForeignKey;
        }

        /// <summary>
        /// Only the table name gets a value here. Function, schema, SQL query and view are all
        /// null, so the entity maps to the WorkFormDataString table in the default schema and not
        /// to a view, function or raw query.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "WorkFormDataString");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
