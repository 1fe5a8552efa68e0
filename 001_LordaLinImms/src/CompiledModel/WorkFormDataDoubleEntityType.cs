/*
 * Describes the WorkFormDataDouble entity to an Entity Framework Core runtime model. Create
 * registers the type's six properties, its primary key and four indexes. CreateForeignKey1 and
 * CreateForeignKey2 then add the two foreign keys and their navigations, finding the dependent
 * properties by name, so Create must run on the same entity type first. CreateAnnotations maps the
 * type to the WorkFormDataDouble table. The principal types passed to the foreign-key methods must
 * already declare an Id property with a key, or FindProperty and FindKey have nothing to return.
 */
namespace LordaLin.Imms.CompiledModel
{
    using System.Reflection;
    using LordaLin.Imms.Data;
    using LordaLin.Imms.Data.Entities;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.ChangeTracking;
    using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Metadata;
    using Microsoft.EntityFrameworkCore.Metadata.Internal;
    using Microsoft.EntityFrameworkCore.Storage;
    using Microsoft.EntityFrameworkCore.Storage.Json;
    using Microsoft.EntityFrameworkCore.ValueGeneration;

    /// <summary>
    /// Marks the class as Entity Framework Core internal API.
    /// </summary>
    [EntityFrameworkInternal]
    public class WorkFormDataDoubleEntityType
    {
        /// <summary>
        /// Several members are declared on the base types DataEntity and WorkFormDataValue, so each
        /// reflection lookup names the type that declares the member. With DeclaredOnly, a lookup
        /// on a derived type would return null.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts presize the type's collections and match what is added below: six
            // properties, one key and four indexes here. The two navigations on this type are
            // Snapshot and Value; DataDoubleValues belongs to the principal. The change-tracking
            // strategy requires WorkFormDataDouble to raise property changing and changed
            // notifications, while original values are still kept.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.WorkFormDataDouble",
                typeof(WorkFormDataDouble),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 6,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 4,
                keyCount: 1);

            // Field access mode makes the context read and write the id field directly, skipping
            // the property accessors. An Id equal to the sentinel 0 counts as unset, so the
            // database supplies a value on insert. Changing Id after it is saved throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            var snapshotId = runtimeEntityType.AddProperty(
                "SnapshotId",
                typeof(long?),
                propertyInfo: typeof(WorkFormDataValue).GetProperty("SnapshotId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WorkFormDataValue).GetField("<SnapshotId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Unlike the nullable properties, SyncStatus is a required enum with no nullable flag.
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            // A stored provider value of 0 is converted to the enum and used as the sentinel, so a
            // SyncStatus holding that value is treated as unset.
            syncStatus.SetSentinelFromProviderValue(0);

            // Nullable text capped at 36 characters.
            var uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(WorkFormDataValue).GetProperty("Uuid", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WorkFormDataValue).GetField("uuid", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 36);

            var valueId = runtimeEntityType.AddProperty(
                "ValueId",
                typeof(long?),
                propertyInfo: typeof(WorkFormDataDouble).GetProperty("ValueId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WorkFormDataDouble).GetField("<ValueId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Id alone is the primary key, and the foreign-key methods look up the principal's key
            // by its Id property.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // No two rows may share a SyncId.
            var index = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // No two rows may share a Uuid.
            var index0 = runtimeEntityType.AddIndex(
                new[] { uuid },
                unique: true);

            // The composite index below leads with SnapshotId, so this separate non-unique index
            // serves lookups by ValueId alone.
            var index1 = runtimeEntityType.AddIndex(
                new[] { valueId },
                unique: false);

            // Allows at most one row per pair of SnapshotId and ValueId.
            var index2 = runtimeEntityType.AddIndex(
                new[] { snapshotId, valueId },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Links SnapshotId to the principal's Id and wires both ends of the relationship. With
        /// cascade delete, removing a principal whose Id is 5 also deletes every row whose
        /// SnapshotId is 5.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SnapshotId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            // The dependent-side navigation is typed as WorkFormData but backed by the snapshot
            // field on WorkFormDataValue.
            var snapshot = declaringEntityType.AddNavigation("Snapshot",
                runtimeForeignKey,
                onDependent: true,
                typeof(WorkFormData),
                propertyInfo: typeof(WorkFormDataValue).GetProperty("Snapshot", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WorkFormDataValue).GetField("snapshot", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            // Adds the inverse collection to the principal type, backed by the dataDoubleValues
            // field of WorkFormNativeData.
            var dataDoubleValues = principalEntityType.AddNavigation("DataDoubleValues",
                runtimeForeignKey,
                onDependent: false,
                typeof(System.Collections.Generic.ICollection<WorkFormDataDouble>),
                propertyInfo: typeof(WorkFormNativeData).GetProperty("DataDoubleValues", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WorkFormNativeData).GetField("dataDoubleValues", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            return runtimeForeignKey;
        }

        /// <summary>
        /// Links ValueId to the principal's Id with cascade delete. Only the dependent-side Value
        /// navigation is added; the principal gets no inverse navigation here.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ValueId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            var value = declaringEntityType.AddNavigation("Value",
                runtimeForeignKey,
                onDependent: true,
                typeof(WorkFormValueDouble),
                propertyInfo: typeof(WorkFormDataDouble).GetProperty("Value", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WorkFormDataDouble).GetField("value", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Null schema, view, function and SQL query entries leave the type mapped to the named
        /// table alone, under the provider's default schema.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "WorkFormDataDouble");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
