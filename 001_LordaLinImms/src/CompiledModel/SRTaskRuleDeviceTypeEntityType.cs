/*
 * Builds the Entity Framework Core runtime metadata for the SRTaskRuleDeviceType entity, which
 * links an SRTaskRule to a DeviceType. Create defines the entity's five properties, its Id primary
 * key and three indexes, and returns the entity type. The two foreign-key methods then find
 * DeviceTypeId and SrTaskRuleId by name on that entity type, so Create must run before them, and
 * each principal entity type must already have an Id key. CreateAnnotations maps the entity to its
 * table.
 */
namespace LordaLin.Imms.CompiledModel
{
    using LordaLin.Imms.Data;
    using LordaLin.Imms.Data.Entities;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Metadata;
    using System.Collections.Generic;
    using System.Reflection;

    /// <summary>
    /// Holds only static builder methods, each taking the runtime metadata objects it changes as
    /// parameters.
    /// </summary>
    [EntityFrameworkInternal]
    public class SRTaskRuleDeviceTypeEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The preallocated counts must match what is added later: five AddProperty calls,
            // three AddIndex calls and one AddKey below, and one foreign key from each
            // CreateForeignKey method. With this change-tracking strategy, the entity must raise
            // property-changing and property-changed notifications, and original values are kept
            // for updates.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.SRTaskRuleDeviceType",
                typeof(SRTaskRuleDeviceType),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 5,
                navigationCount: 3,
                foreignKeyCount: 2,
                unnamedIndexCount: 3,
                keyCount: 1);

            // Id is declared on the DataEntity base class and is read and written through its
            // private field. A sentinel of 0L means an Id of 0 counts as unset, so the database
            // generates the value on insert. Throw makes changing Id after it has been saved an
            // error.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // DeclaredOnly needs the property on SRTaskRuleDeviceType itself. The field name is
            // the compiler-generated backing field of an auto-property, so renaming the property
            // breaks this lookup.
            var deviceTypeId = runtimeEntityType.AddProperty(
                "DeviceTypeId",
                typeof(long?),
                propertyInfo: typeof(SRTaskRuleDeviceType).GetProperty("DeviceTypeId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRTaskRuleDeviceType).GetField("<DeviceTypeId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save);

            var SrTaskRuleId = runtimeEntityType.AddProperty(
                "SrTaskRuleId",
                typeof(long?),
                propertyInfo: typeof(SRTaskRuleDeviceType).GetProperty("SrTaskRuleId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRTaskRuleDeviceType).GetField("<SrTaskRuleId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save);

            // Like Id, SyncId and SyncStatus come from the DataEntity base class and use its
            // private fields.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save);

            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            // A SyncStatus whose stored value is 0 counts as the unset value when Entity Framework
            // decides whether a value was set.
            syncStatus.SetSentinelFromProviderValue(0);

            var key = runtimeEntityType.AddKey(
                new[] { id });
            // The primary key is Id alone, so the two link columns are kept unique only by the
            // composite index below.
            runtimeEntityType.SetPrimaryKey(key);

            // This is a non-unique index that supports lookups through the DeviceType foreign key.
            var index = runtimeEntityType.AddIndex(
                new[] { deviceTypeId });

            // SyncId values must be unique among rows of this table.
            var index0 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // A unique index on the pair means a rule can be linked to a device type only once.
            // For example, with rule 7 and device type 3 both set, a second (7, 3) row is
            // rejected.
            var index1 = runtimeEntityType.AddIndex(
                new[] { SrTaskRuleId, deviceTypeId },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Points DeviceTypeId at DeviceType's Id key. With Cascade, deleting a DeviceType also
        /// deletes its link rows. The navigation goes only from the link row to DeviceType, because
        /// no collection is added on the principal side here.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("DeviceTypeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            declaringEntityType.AddNavigation("DeviceType",
                runtimeForeignKey,
                onDependent: true,
                typeof(DeviceType),
                propertyInfo: typeof(SRTaskRuleDeviceType).GetProperty("DeviceType", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRTaskRuleDeviceType).GetField("_deviceType", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Points SrTaskRuleId at SRTaskRule's Id key with cascade delete. It adds navigations on
        /// both sides, so the relationship can be walked from the link row to its rule and from a
        /// rule to its link rows.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SrTaskRuleId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            declaringEntityType.AddNavigation("SrTaskRule",
                runtimeForeignKey,
                onDependent: true,
                typeof(SRTaskRule),
                propertyInfo: typeof(SRTaskRuleDeviceType).GetProperty("SrTaskRule", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRTaskRuleDeviceType).GetField("_srTaskRule", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            // Because onDependent is false, this is the principal-side collection, stored in
            // SRTaskRule's _deviceTypes field.
            principalEntityType.AddNavigation("DeviceTypes",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<SRTaskRuleDeviceType>),
                propertyInfo: typeof(SRTaskRule).GetProperty("DeviceTypes", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRTaskRule).GetField("_deviceTypes", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Only the table name gets a value. The null function, schema, SQL query and view
        /// annotations mean the entity maps to a plain table and not to any of those.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "SRTaskRuleDeviceType");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
