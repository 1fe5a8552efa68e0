/*
 * Builds Entity Framework Core runtime metadata for the SRTaskRuleLocation entity, a row that
 * links a Location to an SRTaskRule. Create registers the entity type with its five scalar
 * properties, primary key and three indexes. CreateForeignKey1 and CreateForeignKey2 then attach
 * the two cascading foreign keys and their navigations. CreateAnnotations maps the type to its
 * table. The foreign-key methods look up properties and keys by name, so they depend on Create
 * having already run for this type and on each principal type already having a key on "Id".
 */
#nullable disable
#pragma warning disable 219, 612, 618
#region Designer generated code
#pragma warning disable CS0219, CS0612, CS0618
#pragma warning disable CS1591
namespace LordaLin.Imms.CompiledModel {
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class SRTaskRuleLocationEntityType
    {
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // The counts passed here must match what is added below: five properties (Id,
            // LocationId, SrTaskRuleId, SyncId, SyncStatus), two navigations on this type
            // (Location, SrTaskRule), two foreign keys, three unnamed indexes and one key. The
            // Locations navigation is added to SRTaskRule, so it is not counted here. This
            // change-tracking strategy requires the entity class to raise property-changing and
            // property-changed notifications rather than relying on snapshot comparison.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.SRTaskRuleLocation",
                typeof(global::LordaLin.Imms.Data.Entities.SRTaskRuleLocation),
                baseEntityType,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 5,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 3,
                namedIndexCount: 0,
                keyCount: 1);

            // Id is declared on the shared DataEntity base and is read and written through its
            // private "id" field, not the property. A new entity whose Id still equals the
            // sentinel 0 counts as unset, so the database generates the value on insert. Changing
            // Id after it has been saved throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                sentinel: 0L,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw);

            // LocationId is nullable, so the relationship defined in CreateForeignKey1 is optional
            // at the model level. Access goes through the compiler-generated auto-property backing
            // field.
            var locationId = runtimeEntityType.AddProperty(
                "LocationId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SRTaskRuleLocation).GetProperty("LocationId", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SRTaskRuleLocation).GetField("<LocationId>k__BackingField", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // SrTaskRuleId is the foreign key used by CreateForeignKey2 and is also the leading
            // column of the unique composite index below.
            var srTaskRuleId = runtimeEntityType.AddProperty(
                "SrTaskRuleId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SRTaskRuleLocation).GetProperty("SrTaskRuleId", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SRTaskRuleLocation).GetField("<SrTaskRuleId>k__BackingField", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // SyncId and SyncStatus come from DataEntity, so every entity derived from that base
            // carries them. SyncId is given a unique index further down.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);
            // The sentinel is taken from the stored value 0, so a SyncStatus whose underlying
            // value is 0 is treated as "not set" when deciding whether to send a value or use a
            // store default.
            syncStatus.SetSentinelFromProviderValue(0);

            // The single-column key on Id becomes the primary key, and the foreign keys of other
            // types that point here would target it.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);
            // The composite index below starts with SrTaskRuleId, so it cannot serve lookups by
            // LocationId alone. This separate non-unique index covers that case.
            runtimeEntityType.AddIndex(
                new[] { locationId });
            // With a unique SyncId index, inserting a second row that has the same SyncId value
            // fails in the database.
            runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);
            // No rule can be linked to the same location twice. For example, with SrTaskRuleId 7
            // and LocationId 3 already stored, a second (7, 3) row violates this index.
            runtimeEntityType.AddIndex(
                new[] { srTaskRuleId, locationId },
                unique: true);

            return runtimeEntityType;
        }

        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // FindProperty resolves "LocationId" from the properties added in Create. With
            // Cascade, deleting a Location also deletes its SRTaskRuleLocation rows.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("LocationId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);

            // Only the dependent-side navigation is registered here. No inverse collection is
            // added to Location in this method, so the relationship is navigable from the link row
            // only.
            var location = declaringEntityType.AddNavigation("Location",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.Location),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SRTaskRuleLocation).GetProperty("Location", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SRTaskRuleLocation).GetField("_location", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // This mirrors CreateForeignKey1 but uses SrTaskRuleId. Deleting an SRTaskRule
            // cascades to all its link rows.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SrTaskRuleId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);

            // The reference navigation from a link row to its rule is backed by the private
            // "_srTaskRule" field.
            var srTaskRule = declaringEntityType.AddNavigation("SrTaskRule",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.SRTaskRule),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SRTaskRuleLocation).GetProperty("SrTaskRule", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SRTaskRuleLocation).GetField("_srTaskRule", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

            // The inverse collection is added to the principal SRTaskRule, with onDependent false.
            // It is populated through the "_locations" field, so SRTaskRule.Locations lists every
            // link row whose SrTaskRuleId matches that rule's Id.
            var locations = principalEntityType.AddNavigation("Locations",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.SRTaskRuleLocation>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SRTaskRule).GetProperty("Locations", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SRTaskRule).GetField("_locations", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// These annotations give the relational provider its mapping. The null function, SQL query
        /// and view entries leave the type mapped to a plain table, and the null schema leaves it
        /// in the provider's default schema.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name matches the class name exactly, including the upper-case "SR" prefix
            // that differs from the "Sr" casing of the property names.
            runtimeEntityType.AddAnnotation("Relational:TableName", "SRTaskRuleLocation");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
#pragma warning restore CS0219, CS0612, CS0618
#pragma warning restore CS1591
#endregion
