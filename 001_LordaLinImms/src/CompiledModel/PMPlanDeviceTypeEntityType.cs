#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// Marks the class as Entity Framework Core internal API, which the library does not keep
    /// stable between releases.
    /// </summary>
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class PMPlanDeviceTypeEntityType
    {
        /// <summary>
        /// Returns the new entity type so that the foreign-key and annotation methods can extend
        /// it; a null baseEntityType adds it with no base type.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // The counts size the type's member collections and must match what is added below:
            // five AddProperty calls, two dependent-side navigations, two foreign keys, three
            // indexes and one key. The change-tracking strategy relies on the entity raising
            // property-changing and property-changed notifications while still keeping original
            // values.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.PMPlanDeviceType",
                typeof(global::LordaLin.Imms.Data.Entities.PMPlanDeviceType),
                baseEntityType,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 5,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 3,
                keyCount: 1);

            // Id, and later SyncId and SyncStatus, are read from DataEntity with DeclaredOnly, so
            // they must be declared on that class itself. Field access reads and writes the
            // private field id directly. An Id of 0 matches the sentinel and counts as unset, so
            // the value is generated on insert, and changing it after a save throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                sentinel: 0L);

            // DeviceTypeId is an auto-property, so its storage is the compiler-named backing
            // field; nullable makes the device-type link optional.
            var deviceTypeId = runtimeEntityType.AddProperty(
                "DeviceTypeId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.PMPlanDeviceType).GetProperty("DeviceTypeId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.PMPlanDeviceType).GetField("<DeviceTypeId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);

            // PlanId and its backing field are looked up on PMPlanScope rather than
            // PMPlanDeviceType, because DeclaredOnly finds only the members that PMPlanScope
            // itself declares.
            var planId = runtimeEntityType.AddProperty(
                "PlanId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.PMPlanScope).GetProperty("PlanId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.PMPlanScope).GetField("<PlanId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);

            // SyncId is nullable and is the column behind the unique index added below.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);

            // SyncStatus is not marked nullable, so every row must carry a DataSyncStatus value.
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);
            // The sentinel is given as the stored value 0 and converted to the enum, so the status
            // that stores as 0 is treated as not yet set.
            syncStatus.SetSentinelFromProviderValue(0);

            // The key holds only Id, which makes it the key that both foreign-key methods find
            // through FindKey on their principal types.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // A non-unique index on DeviceTypeId alone, which serves lookups from the device-type
            // side of the link.
            var index = runtimeEntityType.AddIndex(
                new[] { deviceTypeId });

            // Two rows cannot share the same SyncId value.
            var index0 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // A plan cannot list the same device type twice: a second row with PlanId 7 and
            // DeviceTypeId 3 is rejected while the first one exists.
            var index1 = runtimeEntityType.AddIndex(
                new[] { planId, deviceTypeId },
                unique: true);

            // The returned type has no foreign keys or table name yet; those are added by the
            // methods below.
            return runtimeEntityType;
        }

        /// <summary>
        /// Links DeviceTypeId on this type to the Id key of principalEntityType, which the
        /// navigations below give as DeviceType.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // The link is optional, so DeviceTypeId may be null. Deleting a device type cascades
            // to its PMPlanDeviceType rows.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("DeviceTypeId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: false);

            // The dependent side gets a single DeviceType reference, stored in the field
            // _deviceType.
            declaringEntityType.AddNavigation("DeviceType",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.DeviceType),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.PMPlanDeviceType).GetProperty("DeviceType", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.PMPlanDeviceType).GetField("_deviceType", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            // The principal side gets the inverse collection PmPlanDeviceTypes on DeviceType,
            // backed by _pmPlanDeviceTypes; both navigations share the one foreign key.
            principalEntityType.AddNavigation("PmPlanDeviceTypes",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.PMPlanDeviceType>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceType).GetProperty("PmPlanDeviceTypes", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceType).GetField("_pmPlanDeviceTypes", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));
            return runtimeForeignKey;
        }

        /// <summary>
        /// Links PlanId to the Id key of principalEntityType, which the navigation types give as
        /// PMPlan. It is optional like the device-type link, and deleting a plan cascades to its
        /// rows.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("PlanId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: false);

            // The Plan reference and its _plan field are looked up on PMPlanScope with
            // DeclaredOnly, in the same way as PlanId.
            declaringEntityType.AddNavigation("Plan",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.PMPlan),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.PMPlanScope).GetProperty("Plan", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.PMPlanScope).GetField("_plan", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            // PMPlan exposes the inverse collection DeviceTypes through the field deviceTypes.
            principalEntityType.AddNavigation("DeviceTypes",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.PMPlanDeviceType>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.PMPlan).GetProperty("DeviceTypes", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.PMPlan).GetField("deviceTypes", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));
            return runtimeForeignKey;
        }

        /// <summary>
        /// Sets the relational mapping once the entity type exists. It is independent of the
        /// foreign keys, so it can run before or after them.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // Null function, schema, SQL query and view values leave the type mapped to a plain
            // table in the provider's default schema, rather than to a function, view or raw
            // query.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name matches the entity's class name.
            runtimeEntityType.AddAnnotation("Relational:TableName", "PMPlanDeviceType");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
