/*
 * Builds the Entity Framework Core runtime metadata for the PMRuleLocation entity, which links a
 * PMRule to a Location, and maps it to the PMRuleLocation table. Create registers the entity's
 * properties, primary key and indexes on the model. CreateForeignKey1 and CreateForeignKey2 then
 * attach the Location and Rule relationships, and CreateAnnotations sets the table mapping. The
 * foreign-key methods look up properties and keys by name, so they must run after Create has built
 * this entity and the principal entity's Id key.
 */
#pragma warning disable 219, 612, 618
#nullable enable

namespace LordaLin.Imms.CompiledModel
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public partial class PMRuleLocationEntityType
    {
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType? baseEntityType = null)
        {
            // The counts declared here match what the code below adds: five properties (Id,
            // LocationId, RuleId, SyncId, SyncStatus), one key, three indexes, two foreign keys
            // and two navigations on this side. Keep them in step when the mapping changes. The
            // notification tracking strategy means EF Core expects the entity to raise property
            // changing and changed events rather than relying on snapshot comparison.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.PMRuleLocation",
                typeof(global::LordaLin.Imms.Data.Entities.PMRuleLocation),
                baseEntityType,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 5,
                complexPropertyCount: 0,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 3,
                keyCount: 1);

            // Id and the two Sync properties are declared on the base type DataEntity, so the
            // reflection lookups use that type with DeclaredOnly. The database generates Id on
            // insert whenever it still holds the sentinel 0L. The Throw after-save behavior makes
            // any change to Id on an already saved row fail.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);
            // LocationId and RuleId bind to compiler-named auto-property backing fields and are
            // never generated. A value of 0 is treated as unset, so both must be assigned,
            // directly or through the navigation, before saving.
            var locationId = runtimeEntityType.AddProperty(
                "LocationId",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.PMRuleLocation).GetProperty("LocationId", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.PMRuleLocation).GetField("<LocationId>k__BackingField", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: 0L);
            var ruleId = runtimeEntityType.AddProperty(
                "RuleId",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.PMRuleLocation).GetProperty("RuleId", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.PMRuleLocation).GetField("<RuleId>k__BackingField", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: 0L);
            // SyncId is the only nullable column. Because it has no sentinel, null is its unset
            // value.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            // The sentinel is given as the stored provider value 0 and converted back to the
            // DataSyncStatus enum, so whichever member stores as 0 counts as unset.
            syncStatus.SetSentinelFromProviderValue(0);

            // Id alone forms the primary key. Both foreign-key methods resolve the principal side
            // by looking up the principal's own Id key.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Non-unique index on LocationId. The composite index below leads with RuleId, so this
            // separate index serves lookups by location alone.
            var index = runtimeEntityType.AddIndex(
                new[] { locationId });

            // At most one row may carry a given SyncId.
            var index0 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // Each (RuleId, LocationId) pair may appear only once, so a rule cannot be linked to
            // the same location twice.
            var index1 = runtimeEntityType.AddIndex(
                new[] { ruleId, locationId },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Links LocationId to the principal's Id key. The ! operators only silence nullable
        /// warnings and perform no check, so "LocationId" and the principal's "Id" key must already
        /// exist. Cascade delete removes these link rows when their Location is deleted, and
        /// required means LocationId must always point to an existing Location.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("LocationId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: true);

            // Only the dependent side gets a navigation, Location, backed by the field "location".
            // No inverse collection is registered on Location here.
            var location = declaringEntityType.AddNavigation("Location",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.Location),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.PMRuleLocation).GetProperty("Location", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.PMRuleLocation).GetField("location", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Same shape as CreateForeignKey1, but for RuleId. Deleting a PMRule cascades to its link
        /// rows, and principalEntityType must be the PMRule entity type because its Locations
        /// member is wired below.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("RuleId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: true);

            // The Rule navigation on the dependent side is backed by the field "rule".
            var rule = declaringEntityType.AddNavigation("Rule",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.PMRule),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.PMRuleLocation).GetProperty("Rule", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.PMRuleLocation).GetField("rule", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance));
            // The inverse collection on PMRule, typed ICollection<PMRuleLocation> and backed by
            // "_locations", lets a rule's links load from the rule side. onDependent false places
            // it on the principal.
            principalEntityType.AddNavigation("Locations",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.PMRuleLocation>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.PMRule).GetProperty("Locations", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.PMRule).GetField("_locations", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance));

            return runtimeForeignKey;
        }

        /// <summary>
        /// The null function, schema, SQL query and view annotations, together with the table name,
        /// map this entity to a plain PMRuleLocation table in the provider's default schema.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "PMRuleLocation");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);

            // Customize is declared as a partial void method. By C# rules the call does nothing
            // unless some declaration implements it; otherwise it can adjust the metadata after
            // the table annotations are set.
            Customize(runtimeEntityType);
        }

        static partial void Customize(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType);
    }
}
