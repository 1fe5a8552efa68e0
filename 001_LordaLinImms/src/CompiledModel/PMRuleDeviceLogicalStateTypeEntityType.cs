/*
 * Builds Entity Framework Core runtime metadata for the PMRuleDeviceLogicalStateType entity, which
 * maps to the PMRuleDeviceLogicalStateType table. Create registers five properties, the Id primary
 * key and two unique indexes. CreateForeignKey1 then links RuleId to PMRule's Id key and adds the
 * navigations in both directions. CreateAnnotations attaches the relational mapping. Create must
 * run before CreateForeignKey1, because that method finds RuleId by name and needs the principal's
 * Id key to exist already.
 */
#pragma warning disable 219, 612, 618
#nullable enable

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// The attribute marks this class as internal Entity Framework Core surface, so code that uses
    /// it outside the framework gets analyzer warnings.
    /// </summary>
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class PMRuleDeviceLogicalStateTypeEntityType
    {
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType? baseEntityType = null)
        {
            // The counts must match what is added: Id, LogicalStateType, RuleId, SyncId and
            // SyncStatus are the five properties, and the single navigation is Rule from
            // CreateForeignKey1. Keep these counts in step when members are added. This
            // change-tracking strategy expects the entity to raise both property-changing and
            // property-changed notifications.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.PMRuleDeviceLogicalStateType",
                typeof(global::LordaLin.Imms.Data.Entities.PMRuleDeviceLogicalStateType),
                baseEntityType,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 5,
                navigationCount: 1,
                foreignKeyCount: 1,
                unnamedIndexCount: 2,
                keyCount: 1);

            // Id and its backing field id are declared on the DataEntity base class. With sentinel
            // 0L, an entity whose Id is 0 counts as new, so the store generates the key on insert.
            // Changing Id after it has been saved throws during SaveChanges.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);

            // The value is read and written through the _logicalStateType field. It is persisted
            // as a string column, so the enum travels to the database as text, and a null property
            // stores NULL.
            var logicalStateType = runtimeEntityType.AddProperty(
                "LogicalStateType",
                typeof(global::LordaLin.Imms.Client.DeviceLogicalStateType?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.PMRuleDeviceLogicalStateType).GetProperty("LogicalStateType", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.PMRuleDeviceLogicalStateType).GetField("_logicalStateType", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));

            // RuleId uses the compiler backing field of its auto-property. Because RuleId is
            // nullable, a row can exist without a rule, and this is what makes the relationship in
            // CreateForeignKey1 optional.
            var ruleId = runtimeEntityType.AddProperty(
                "RuleId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.PMRuleDeviceLogicalStateType).GetProperty("RuleId", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.PMRuleDeviceLogicalStateType).GetField("<RuleId>k__BackingField", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // SyncId also comes from DataEntity. It is nullable and is the only column of the
            // first unique index below.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);
            // A SyncStatus whose provider value is 0 is treated as unset rather than as an
            // explicit value.
            syncStatus.SetSentinelFromProviderValue(0);

            // The primary key consists of Id alone.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // No two rows may carry the same SyncId.
            var index = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // The composite unique index lets a rule list each logical state type at most once.
            // For example, two rows with RuleId 7 and the same LogicalStateType are rejected.
            // RuleId 7 and RuleId 8 may share a type.
            var index0 = runtimeEntityType.AddIndex(
                new[] { ruleId, logicalStateType },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Both entity types must already be populated. The FindProperty and FindKey results are
        /// passed on with the null-forgiving operator, so a missing RuleId or Id key is not caught
        /// here.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // Cascade means that deleting a PMRule also deletes its PMRuleDeviceLogicalStateType
            // rows.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("RuleId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                requiredDependent: false);

            // With FieldDuringConstruction, materialization writes the _rule field directly, and
            // later access goes through the Rule property.
            declaringEntityType.AddNavigation("Rule",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.PMRule),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.PMRuleDeviceLogicalStateType).GetProperty("Rule", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.PMRuleDeviceLogicalStateType).GetField("_rule", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.FieldDuringConstruction);

            // The inverse collection lives on PMRule and shares the same foreign key. It is backed
            // by the _deviceLogicalStateTypes field and follows the same construction-time field
            // rule.
            principalEntityType.AddNavigation("DeviceLogicalStateTypes",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.PMRuleDeviceLogicalStateType>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.PMRule).GetProperty("DeviceLogicalStateTypes", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.PMRule).GetField("_deviceLogicalStateTypes", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.FieldDuringConstruction);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // The null annotations leave the function, schema, SQL query and view mappings unset,
            // so the entity maps only to the table named below in the default schema.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "PMRuleDeviceLogicalStateType");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
