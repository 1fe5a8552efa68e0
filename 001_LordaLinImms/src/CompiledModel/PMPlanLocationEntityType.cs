/*
 * Builds the Entity Framework Core runtime metadata for PMPlanLocation, a row that links a plan to
 * a location and maps to the table PMPlanLocation. Create registers the five scalar properties,
 * the primary key and three indexes. CreateForeignKey1 and CreateForeignKey2 then attach the
 * relationships to Location and PMPlan, with navigations on both sides. They look up properties
 * and keys by name, so Create must already have run for this type and for both principal types.
 * CreateAnnotations adds the relational table mapping.
 */
namespace LordaLin.Imms.CompiledModel;

[global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
[global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Generated code.")]
[global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0301:Simplify collection initialization", Justification = "Generated code.")]
[global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0306:Simplify collection initialization", Justification = "Generated code.")]
[global::System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "RedundantNameQualifier")]
[global::System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "InconsistentNaming")]
[global::System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
public class PMPlanLocationEntityType
{
    /// <summary>
    /// Returns the registered entity type so the caller can pass it to the foreign-key and
    /// annotation methods of this class.
    /// </summary>
    public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType? baseEntityType = null)
    {
        // The counts are sized for what is added later: five AddProperty calls, one key and three
        // indexes here, plus the two foreign keys and two dependent-side navigations added by
        // CreateForeignKey1 and CreateForeignKey2. Keep the counts in step when members change.
        // The change-tracking strategy relies on notifications, so the entity must raise
        // property-changing and property-changed events rather than being snapshot-compared.
        var runtimeEntityType = model.AddEntityType(
            "LordaLin.Imms.Data.Entities.PMPlanLocation",
            typeof(global::LordaLin.Imms.Data.Entities.PMPlanLocation),
            baseEntityType,
            sharedClrType: false,
            changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
            indexerPropertyInfo: null,
            propertyBag: false,
            discriminatorProperty: null,
            discriminatorValue: null,
            derivedTypesCount: 0,
            propertyCount: 5,
            complexPropertyCount: 0,
            navigationCount: 2,
            skipNavigationCount: 0,
            servicePropertyCount: 0,
            foreignKeyCount: 2,
            unnamedIndexCount: 3,
            namedIndexCount: 0,
            keyCount: 1,
            triggerCount: 0);

        // Id is declared on the DataEntity base class and is read and written through its private
        // field id, which bypasses the property accessors. A value equal to the sentinel 0 counts
        // as unset, so the value is generated on insert. Example: a new row with Id 0 receives a
        // store-generated key, while a row that already carries Id 42 keeps 42. Changing Id after
        // the row is saved throws.
        var id = runtimeEntityType.AddProperty(
            "Id",
            typeof(long),
            propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
            fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
            propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
            nullable: false,
            concurrencyToken: false,
            valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
            beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
            afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
            maxLength: null,
            unicode: null,
            precision: null,
            scale: null,
            providerPropertyType: null,
            valueGeneratorFactory: null,
            valueConverter: null,
            sentinel: 0L);

        // LocationId is nullable, and the foreign key in CreateForeignKey1 is optional. Access
        // goes through the compiler-generated backing field of the auto-property.
        var locationId = runtimeEntityType.AddProperty(
            "LocationId",
            typeof(long?),
            propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.PMPlanLocation).GetProperty("LocationId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
            fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.PMPlanLocation).GetField("<LocationId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
            propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
            nullable: true);

        // The CLR property and its backing field are declared on PMPlanScope, not on
        // PMPlanLocation. DeclaredOnly lookups must therefore target PMPlanScope, or the
        // reflection result is null.
        var planId = runtimeEntityType.AddProperty(
            "PlanId",
            typeof(long?),
            propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.PMPlanScope).GetProperty("PlanId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
            fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.PMPlanScope).GetField("<PlanId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
            propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
            nullable: true);

        // SyncId comes from DataEntity's private field syncId. It is nullable, but the unique
        // index below constrains any value that is set.
        var syncId = runtimeEntityType.AddProperty(
            "SyncId",
            typeof(long?),
            propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
            fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
            propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
            nullable: true);

        // SyncStatus is a non-nullable enum stored through the private DataEntity field
        // syncStatus.
        var syncStatus = runtimeEntityType.AddProperty(
            "SyncStatus",
            typeof(global::LordaLin.Imms.Data.DataSyncStatus),
            propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
            fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
            propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
            nullable: false);
        // Marks the member whose provider value is 0 as the unset state, so an entity still
        // holding it is treated as not explicitly assigned.
        syncStatus.SetSentinelFromProviderValue(0);

        // The single-column key on Id is the key that other entity types' foreign keys resolve
        // against when they reference PMPlanLocation.
        var key = runtimeEntityType.AddKey(
            new[] { id });
        runtimeEntityType.SetPrimaryKey(key);

        // A non-unique index on LocationId supports lookups through the Location foreign key. Many
        // rows may share a location.
        var index = runtimeEntityType.AddIndex(
            new[] { locationId });

        // Unique on SyncId, so two rows cannot carry the same non-null sync identifier.
        var index0 = runtimeEntityType.AddIndex(
            new[] { syncId }, unique: true);

        // The composite unique index stops a plan from listing the same location twice. Example:
        // rows (PlanId 7, LocationId 3) and (7, 3) conflict, while (7, 3) and (7, 4) are both
        // allowed. Its leading PlanId column also serves lookups by plan.
        var index1 = runtimeEntityType.AddIndex(
            new[] { planId, locationId }, unique: true);

        return runtimeEntityType;
    }

    /// <summary>
    /// Links LocationId to Location.Id and returns the foreign key. The principal type must already
    /// hold an Id property and a key over it.
    /// </summary>
    public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
    {
        // Optional relationship: a null LocationId means no location. Cascade still applies when a
        // location is deleted, removing its dependent PMPlanLocation rows.
        var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("LocationId")! },
            principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
            principalEntityType,
            deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
            required: false);

        // Dependent-side reference navigation. PreferProperty makes EF use the Location property
        // accessors, falling back to the _location field, unlike the scalar properties above,
        // which always use fields.
        var location = declaringEntityType.AddNavigation("Location",
            runtimeForeignKey,
            onDependent: true,
            typeof(global::LordaLin.Imms.Data.Entities.Location),
            propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.PMPlanLocation).GetProperty("Location", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
            fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.PMPlanLocation).GetField("_location", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
            propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferProperty);

        // Inverse collection on Location, backed by its field pmPlanLocations. Both navigations
        // share runtimeForeignKey, so fixup keeps the collection and the reference consistent.
        var pmPlanLocations = principalEntityType.AddNavigation("PmPlanLocations",
            runtimeForeignKey,
            onDependent: false,
            typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.PMPlanLocation>),
            propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Location).GetProperty("PmPlanLocations", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
            fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Location).GetField("pmPlanLocations", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
            propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferProperty);

        return runtimeForeignKey;
    }

    /// <summary>
    /// Same pattern as CreateForeignKey1, but for PlanId against PMPlan.Id. The declaring type must
    /// already contain the PlanId property added in Create.
    /// </summary>
    public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
    {
        // Optional as well: a null PlanId leaves the row without a plan. Deleting a PMPlan
        // cascades to its PMPlanLocation rows.
        var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("PlanId")! },
            principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
            principalEntityType,
            deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
            required: false);

        // The Plan navigation and its _plan field are looked up on PMPlanScope, matching where
        // PlanId is declared.
        var plan = declaringEntityType.AddNavigation("Plan",
            runtimeForeignKey,
            onDependent: true,
            typeof(global::LordaLin.Imms.Data.Entities.PMPlan),
            propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.PMPlanScope).GetProperty("Plan", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
            fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.PMPlanScope).GetField("_plan", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
            propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferProperty);

        // Inverse collection on PMPlan, backed by its field locations, holding the PMPlanLocation
        // rows whose PlanId points at that plan.
        var locations = principalEntityType.AddNavigation("Locations",
            runtimeForeignKey,
            onDependent: false,
            typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.PMPlanLocation>),
            propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.PMPlan).GetProperty("Locations", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
            fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.PMPlan).GetField("locations", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
            propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferProperty);

        return runtimeForeignKey;
    }

    /// <summary>
    /// Relational mapping only. It can run after Create, with no dependence on the foreign-key
    /// methods.
    /// </summary>
    public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
    {
        runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
        // A null schema leaves the table in the provider's default schema.
        runtimeEntityType.AddAnnotation("Relational:Schema", null);
        runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
        // The table name matches the entity name exactly. Queries and migrations target
        // PMPlanLocation.
        runtimeEntityType.AddAnnotation("Relational:TableName", "PMPlanLocation");
        // Null view, function and SQL query annotations mean the entity maps to the table alone,
        // not to a view, a table-valued function or a raw query.
        runtimeEntityType.AddAnnotation("Relational:ViewName", null);
        runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
    }
}
