/*
 * Builds the Entity Framework Core runtime metadata for the SRTaskRuleDevice entity, which links a
 * device to an SR task rule. Create registers the entity with five properties, an Id primary key
 * and three indexes. CreateForeignKey1 and CreateForeignKey2 then attach its two optional,
 * cascading foreign keys and their navigations. CreateAnnotations maps it to the SRTaskRuleDevice
 * table. The foreign-key methods find properties and the principal's Id key by name, so Create
 * must already have run on this type, and the Device and SRTaskRule types must already have their
 * Id keys.
 */
#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class SRTaskRuleDeviceEntityType
    {
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // The change-tracking strategy means EF expects the entity to raise
            // INotifyPropertyChanging and INotifyPropertyChanged events rather than relying on
            // snapshots, while still keeping original values. The counts reserve room for the
            // members added below and by the foreign-key methods.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.SRTaskRuleDevice",
                typeof(global::LordaLin.Imms.Data.Entities.SRTaskRuleDevice),
                baseEntityType,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 5,
                navigationCount: 3,
                foreignKeyCount: 2,
                unnamedIndexCount: 3,
                keyCount: 1);

            // Id and its private field "id" are declared on the DataEntity base class, not on
            // SRTaskRuleDevice. With the 0L sentinel, an entity whose Id is 0 gets a
            // store-generated key on insert, and changing Id after the entity has been saved
            // throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);
            // The reflection lookups name the auto-property's backing field directly, so renaming
            // DeviceId on the entity makes GetProperty and GetField return null. The property is
            // nullable, so a link row can exist without a device.
            var deviceId = runtimeEntityType.AddProperty(
                "DeviceId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SRTaskRuleDevice).GetProperty("DeviceId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SRTaskRuleDevice).GetField("<DeviceId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            // This is the foreign-key column that CreateForeignKey2 looks up by name. It is
            // nullable like DeviceId.
            var srTaskRuleId = runtimeEntityType.AddProperty(
                "SrTaskRuleId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SRTaskRuleDevice).GetProperty("SrTaskRuleId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SRTaskRuleDevice).GetField("<SrTaskRuleId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            // SyncId is inherited from DataEntity like Id and is covered by its own unique index
            // below.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            // SyncStatus is also inherited from DataEntity. Its enum type is non-nullable, so
            // every row carries a status.
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));
            // An enum value whose stored provider value is 0 is treated as the unset default
            // rather than as an explicitly assigned status.
            syncStatus.SetSentinelFromProviderValue(0);

            // The primary key is Id alone. The foreign-key methods resolve the principals' keys
            // the same way, by the single "Id" property.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);
            // This non-unique index serves lookups of all rule links for one device.
            runtimeEntityType.AddIndex(
                new[] { deviceId });

            runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // A device can be linked to a given rule at most once; for example, a second row with
            // rule 5 and device 9 violates this index. Because SrTaskRuleId is the leading column,
            // lookups by rule alone can also use it, while DeviceId has its own index above.
            runtimeEntityType.AddIndex(
                new[] { srTaskRuleId, deviceId },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Links DeviceId to the principal's Id key. The link is optional and non-unique, so many
        /// rows may point at one device. Because of the cascade, deleting the principal deletes its
        /// link rows.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("DeviceId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: false,
                unique: false);

            // Only the dependent side gets a navigation here, backed by the "_device" field, so
            // this relationship has no inverse collection.
            var device = declaringEntityType.AddNavigation("Device",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.Device),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SRTaskRuleDevice).GetProperty("Device", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SRTaskRuleDevice).GetField("_device", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// This mirrors CreateForeignKey1 for SrTaskRuleId. Deleting a rule cascades to its link
        /// rows.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SrTaskRuleId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: false,
                unique: false);

            // The dependent-side navigation to the rule is backed by the "_srTaskRule" field.
            var srTaskRule = declaringEntityType.AddNavigation("SrTaskRule",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.SRTaskRule),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SRTaskRuleDevice).GetProperty("SrTaskRule", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SRTaskRuleDevice).GetField("_srTaskRule", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            // onDependent false places this collection on the principal SRTaskRule type, backed by
            // its "_devices" field. SRTaskRule.Devices therefore lists the link rows whose
            // SrTaskRuleId matches that rule.
            var devices = principalEntityType.AddNavigation("Devices",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.SRTaskRuleDevice>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SRTaskRule).GetProperty("Devices", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SRTaskRule).GetField("_devices", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Only the table name is set. The null schema, function, SQL query and view annotations
        /// leave the entity mapped to a plain table in the provider's default schema.
        /// </summary>
        public static void CreateAnnotations(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "SRTaskRuleDevice");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
