/*
 * Builds the Entity Framework Core runtime metadata for the PMRuleDevice entity, which links a
 * device and a rule to a work form. Create registers the entity type with six properties, its
 * primary key and four indexes. CreateForeignKey1, CreateForeignKey2 and CreateForeignKey3 then
 * look those properties up by name to add the Device, Rule and WorkForm relationships, so Create
 * must run before them. The caller supplies the principal entity types. CreateAnnotations maps the
 * type to its relational table.
 */
using System.Collections.Generic;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace LordaLin.Imms.CompiledModel
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class PMRuleDeviceEntityType
    {
        /// <summary>
        /// Registers the type and its scalar members. The counts passed in match what is added
        /// across this class: six properties and four unnamed indexes here, plus three foreign keys
        /// and three navigations (Device, Rule, WorkForm) on this type from the CreateForeignKey
        /// methods. The Devices collection is added to the principal type, so it is not counted
        /// here.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // With this tracking strategy the entity reports its own changing and changed
            // notifications, and EF Core still keeps original values for detecting changes.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.PMRuleDevice",
                typeof(global::LordaLin.Imms.Data.Entities.PMRuleDevice),
                baseEntityType,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 6,
                complexPropertyCount: 0,
                navigationCount: 3,
                foreignKeyCount: 3,
                unnamedIndexCount: 4,
                namedIndexCount: 0,
                keyCount: 1);

            // Id is declared on the DataEntity base class, so reflection with DeclaredOnly has to
            // query that type, not PMRuleDevice. A value equal to the 0L sentinel counts as unset,
            // so the key is generated on insert. Changing Id after the entity is saved throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);

            // DeviceId is declared on PMRuleDevice itself and is read through its auto-property
            // backing field. It is nullable, which is why the Device relationship is optional.
            var deviceId = runtimeEntityType.AddProperty(
                "DeviceId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.PMRuleDevice).GetProperty("DeviceId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.PMRuleDevice).GetField("<DeviceId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // RuleId is declared on the PMRuleAssociation base type, and the reflection lookup
            // targets that type because DeclaredOnly would not find it on PMRuleDevice.
            var ruleId = runtimeEntityType.AddProperty(
                "RuleId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.PMRuleAssociation).GetProperty("RuleId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.PMRuleAssociation).GetField("<RuleId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // SyncId comes from DataEntity through its "syncId" field and gets a unique index
            // further down.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // SyncStatus is non-nullable, so it has no nullable flag and needs an explicit
            // sentinel.
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            // The sentinel is taken from provider value 0 and converted back to the enum.
            // Whichever status is stored as 0 is therefore treated as "not set" when deciding
            // whether to use a default.
            syncStatus.SetSentinelFromProviderValue((object)0);

            // WorkFormId is declared on the PMRuleWorkFormAssociation base type and is nullable,
            // like DeviceId and RuleId.
            var workFormId = runtimeEntityType.AddProperty(
                "WorkFormId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.PMRuleWorkFormAssociation).GetProperty("WorkFormId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.PMRuleWorkFormAssociation).GetField("<WorkFormId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // The primary key is Id alone. The foreign keys below point at their principals' Id
            // keys in the same way.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // A non-unique index on RuleId, so many link rows can share one rule.
            var index = runtimeEntityType.AddIndex(
                new[] { ruleId });

            // SyncId must be unique across all PMRuleDevice rows.
            var index0 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // A separate non-unique index on WorkFormId alone.
            var index1 = runtimeEntityType.AddIndex(
                new[] { workFormId });

            // The same device cannot be linked twice to the same work form. For example, rows
            // (DeviceId 5, WorkFormId 9) and (5, 9) conflict, while (5, 9) and (5, 10) are
            // allowed.
            var index2 = runtimeEntityType.AddIndex(
                new[] { deviceId, workFormId },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Links DeviceId to the Id key of the supplied principal type, with cascade delete, so
        /// deleting a device deletes the links that use it. The relationship is optional because
        /// DeviceId is nullable.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("DeviceId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: false);

            // The Device reference sits only on the dependent side and is backed by the "_device"
            // field. No inverse collection is added on the principal.
            var device = declaringEntityType.AddNavigation("Device",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.Device),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.PMRuleDevice).GetProperty("Device", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.PMRuleDevice).GetField("_device", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links RuleId to the principal's Id with cascade delete, so deleting a rule deletes its
        /// device links. The relationship is optional.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("RuleId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: false);

            // The Rule reference is declared on PMRuleAssociation and backed by its "_rule" field.
            var rule = declaringEntityType.AddNavigation("Rule",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.PMRule),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.PMRuleAssociation).GetProperty("Rule", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.PMRuleAssociation).GetField("_rule", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            // The inverse collection on PMRule is backed by "_devices". It is added to the
            // principal type with onDependent set to false, so this one relationship can be
            // navigated from both ends.
            var devices = principalEntityType.AddNavigation("Devices",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.PMRuleDevice>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.PMRule).GetProperty("Devices", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.PMRule).GetField("_devices", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links WorkFormId to WorkForm with cascade delete, so deleting a work form deletes the
        /// links that use it.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey3(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("WorkFormId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: false);

            // The WorkForm reference is backed by a field named "workForm". Only this
            // dependent-side navigation is added for the relationship.
            var workForm = declaringEntityType.AddNavigation("WorkForm",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.WorkForm),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.PMRuleWorkFormAssociation).GetProperty("WorkForm", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.PMRuleWorkFormAssociation).GetField("workForm", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Maps the entity to the "PMRuleDevice" table. The null annotations leave the schema,
        /// view, function and raw SQL query unset, so the entity maps only to that table.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "PMRuleDevice");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
