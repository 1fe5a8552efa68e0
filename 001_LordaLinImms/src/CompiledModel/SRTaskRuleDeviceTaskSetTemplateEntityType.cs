/*
 * Builds the runtime Entity Framework Core metadata for SRTaskRuleDeviceTaskSetTemplate, an entity
 * that links one SRTaskRuleDevice to one DeviceTaskSetTemplate. Create registers the entity's
 * properties, primary key and indexes on the model. CreateForeignKey1 and CreateForeignKey2 then
 * attach the two relationships and their navigations. They look up properties and keys by name, so
 * Create for this type and for both principal types must have run first. CreateAnnotations maps
 * the entity to its relational table.
 */
namespace LordaLin.Imms.CompiledModel
{
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Metadata;
    using System.Collections.Generic;
    using System.Reflection;
    using LordaLin.Imms.Data;
    
    /// <summary>
    /// Marks the type as Entity Framework internal API rather than code for application use.
    /// </summary>
    [EntityFrameworkInternal]
    public class SRTaskRuleDeviceTaskSetTemplateEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts must match what is added below: five properties, two navigations (added
            // by the foreign-key methods), two foreign keys, three indexes and one key. The chosen
            // strategy expects the entity to raise property changing and changed notifications,
            // while original values are still kept.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.SRTaskRuleDeviceTaskSetTemplate",
                typeof(LordaLin.Imms.Data.Entities.SRTaskRuleDeviceTaskSetTemplate),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 5,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 3,
                keyCount: 1);

            // Id is declared on the base DataEntity and is read and written through its field id.
            // Because of the 0L sentinel, an entity whose Id is 0 counts as unset, so a value is
            // generated on insert. Changing Id after the entity has been saved throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Throw,
                valueGenerated: ValueGenerated.OnAdd,
                sentinel: 0L);

            // This is the nullable foreign key to SRTaskRuleDevice, stored in the auto-property's
            // compiler backing field.
            var srTaskRuleDeviceId = runtimeEntityType.AddProperty(
                "SrTaskRuleDeviceId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.SRTaskRuleDeviceTaskSetTemplate).GetProperty("SrTaskRuleDeviceId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.SRTaskRuleDeviceTaskSetTemplate).GetField("<SrTaskRuleDeviceId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // SyncId comes from DataEntity and is nullable, so a row can exist with no sync
            // identifier.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            // The unset sentinel is given as the stored value 0 and converted to DataSyncStatus,
            // so the enum member stored as 0 counts as the default.
            syncStatus.SetSentinelFromProviderValue(0);

            var taskSetTemplateId = runtimeEntityType.AddProperty(
                "TaskSetTemplateId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.SRTaskRuleDeviceTaskSetTemplate).GetProperty("TaskSetTemplateId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.SRTaskRuleDeviceTaskSetTemplate).GetField("<TaskSetTemplateId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // The primary key is Id alone. It is also the key that dependent entities look up with
            // FindKey.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // The unique index on SyncId makes the database reject two rows that have the same
            // non-null SyncId.
            var index = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // The composite index below starts with SrTaskRuleDeviceId, so it cannot serve lookups
            // by template alone. This separate index covers them.
            var index0 = runtimeEntityType.AddIndex(
                new[] { taskSetTemplateId },
                unique: false);

            // Each device and template pair can be linked only once. For example, a second row
            // with (5, 9) fails after (5, 9) already exists.
            var index1 = runtimeEntityType.AddIndex(
                new[] { srTaskRuleDeviceId, taskSetTemplateId },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Requires the SRTaskRuleDevice entity type to already have its Id key, because FindKey
        /// must return it here.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Cascade delete means that deleting an SRTaskRuleDevice also deletes its link rows.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SrTaskRuleDeviceId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            // This reference navigation on the link entity is backed by the field
            // _srTaskRuleDevice.
            var srTaskRuleDevice = declaringEntityType.AddNavigation("SrTaskRuleDevice",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.SRTaskRuleDevice),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.SRTaskRuleDeviceTaskSetTemplate).GetProperty("SrTaskRuleDevice", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.SRTaskRuleDeviceTaskSetTemplate).GetField("_srTaskRuleDevice", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            // This is the inverse collection on SRTaskRuleDevice. It shares the same foreign key,
            // so setting either side fixes up the other.
            var deviceTaskSetTemplates = principalEntityType.AddNavigation("DeviceTaskSetTemplates",
                runtimeForeignKey,
                onDependent: false,
                typeof(System.Collections.Generic.ICollection<LordaLin.Imms.Data.Entities.SRTaskRuleDeviceTaskSetTemplate>),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.SRTaskRuleDevice).GetProperty("DeviceTaskSetTemplates", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.SRTaskRuleDevice).GetField("_deviceTaskSetTemplates", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Requires the DeviceTaskSetTemplate entity type to already have its Id key. The key is
        /// resolved the same way as in CreateForeignKey1.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Cascade delete means that deleting a DeviceTaskSetTemplate also deletes every link
            // row that points to it.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("TaskSetTemplateId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            // Only the dependent side gets a navigation here, so DeviceTaskSetTemplate has no
            // collection back to these rows.
            var taskSetTemplate = declaringEntityType.AddNavigation("TaskSetTemplate",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.DeviceTaskSetTemplate),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.SRTaskRuleDeviceTaskSetTemplate).GetProperty("TaskSetTemplate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.SRTaskRuleDeviceTaskSetTemplate).GetField("_taskSetTemplate", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Maps the entity to the table SRTaskRuleDeviceTaskSetTemplate. The null schema leaves it
        /// in the provider's default schema, and the null function, view and SQL query entries mean
        /// it is not mapped to any of those.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "SRTaskRuleDeviceTaskSetTemplate");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
