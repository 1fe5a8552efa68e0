/*
 * Registers the PMRuleParentDevice entity in an Entity Framework Core runtime model, describing
 * its five properties, primary key, three indexes, two optional foreign keys and its table
 * mapping. Create must run first, because both foreign-key methods look up the ParentId and RuleId
 * properties it adds by name, and they also need the principal type passed in to already have an
 * Id key. CreateForeignKey1 links ParentId to a Device with cascading delete. CreateForeignKey2
 * links RuleId to a PMRule and gives that rule a ParentDevices collection. CreateAnnotations then
 * maps the type to its table before handing off to the optional Customize hook.
 */
using System.Collections.Generic;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Internal;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public partial class PMRuleParentDeviceEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts give the sizes of what the methods below add: five properties, the Parent
            // and Rule navigations, two foreign keys, three indexes and one key. With the
            // notification-based tracking strategy, EF Core relies on the entity raising
            // property-changing and property-changed events instead of comparing snapshots.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.PMRuleParentDevice",
                typeof(LordaLin.Imms.Data.Entities.PMRuleParentDevice),
                baseEntityType,
                sharedClrType: false,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                indexerPropertyInfo: null,
                propertyCount: 5,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 3,
                keyCount: 1);

            // Id is declared on the DataEntity base class and is read and written through its
            // private id field, which bypasses the property. The database generates it on insert,
            // and a value of 0 counts as unset, so a new entity with Id 0 gets a generated key.
            // Changing Id on an entity that has already been saved throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                valueGenerated: ValueGenerated.OnAdd,
                sentinel: 0L);
            // ParentId is the optional foreign key that CreateForeignKey1 links to the parent
            // Device; null means there is no parent.
            var parentId = runtimeEntityType.AddProperty(
                "ParentId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.PMRuleParentDevice).GetProperty("ParentId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.PMRuleParentDevice).GetField("<ParentId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            // RuleId's accessors are taken from PMRuleAssociation, not PMRuleParentDevice, so the
            // property is declared on that class. CreateForeignKey2 uses it as the optional link
            // to a PMRule.
            var ruleId = runtimeEntityType.AddProperty(
                "RuleId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.PMRuleAssociation).GetProperty("RuleId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.PMRuleAssociation).GetField("<RuleId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            // SyncId and SyncStatus come from DataEntity, like Id. SyncId is nullable and gets a
            // unique index below.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            // SyncStatus is a non-nullable enum, so EF Core needs a value that means "not set".
            // The sentinel is taken from the provider value 0, which is whatever enum member a
            // stored 0 converts to.
            syncStatus.SetSentinelFromProviderValue(0);

            // The primary key is the single Id column.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Non-unique lookup indexes go on the two foreign-key columns, ParentId here and
            // RuleId next.
            var index = runtimeEntityType.AddIndex(
                new[] { parentId });

            index = runtimeEntityType.AddIndex(
                new[] { ruleId });

            // With this unique index, no two rows may share the same SyncId.
            index = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// This method needs Create to have run on this type, and the principal to already have an
        /// Id key, because both are found by name. Deleting a Device cascades to its
        /// PMRuleParentDevice rows. The link is optional because ParentId is nullable.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ParentId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: false);

            // Only the dependent side gets a navigation, Parent, typed as Device. No collection is
            // added on Device, so this relationship can be navigated only from this entity.
            var parent = declaringEntityType.AddNavigation("Parent",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.Device),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.PMRuleParentDevice).GetProperty("Parent", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.PMRuleParentDevice).GetField("parent", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                eagerLoaded: false);
            return runtimeForeignKey;
        }

        /// <summary>
        /// With ClientSetNull, deleting a PMRule does not cascade. EF Core sets RuleId to null only
        /// on the dependents it is tracking.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("RuleId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.ClientSetNull,
                required: false);

            var rule = declaringEntityType.AddNavigation("Rule",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.PMRule),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.PMRuleAssociation).GetProperty("Rule", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.PMRuleAssociation).GetField("_rule", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                eagerLoaded: false);

            // The inverse collection ParentDevices is added to PMRule and backed by its
            // _parentDevices field. EF Core can then fix up both this collection and the Rule
            // reference when either side changes.
            var parentDevices = principalEntityType.AddNavigation("ParentDevices",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<LordaLin.Imms.Data.Entities.PMRuleParentDevice>),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.PMRule).GetProperty("ParentDevices", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.PMRule).GetField("_parentDevices", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            return runtimeForeignKey;
        }

        /// <summary>
        /// Maps the type to the PMRuleParentDevice table with no schema, view, SQL query or
        /// function mapping. Customize is called last so that any hand-written adjustments see the
        /// finished annotations.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "PMRuleParentDevice");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);

            Customize(runtimeEntityType);
        }

        /// <summary>
        /// This is an optional extension point. Under C# partial method rules, if no other part of
        /// the partial class implements it, the call above has no effect.
        /// </summary>
        static partial void Customize(RuntimeEntityType runtimeEntityType);
    }
}
