/*
 * Builds the Entity Framework Core runtime metadata for the ServiceBudgetLocation entity, a row
 * that links a Location to a ServiceBudget through two nullable foreign keys. Create registers the
 * entity's five scalar properties, its primary key on Id and three indexes. CreateForeignKey1 and
 * CreateForeignKey2 then look those properties up by name to wire each foreign key and the
 * navigations on both ends, and CreateAnnotations maps the entity to its table. The foreign key
 * methods need Create to have run on the declaring type first, and need the principal type to
 * already have an Id property with a key, because their lookups are taken as found with the
 * null-forgiving operator.
 */
using System.Reflection;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;

namespace LordaLin.Imms.CompiledModel;

/// <summary>
///     Internal data structure to hold the static model data that describes this entity.
/// </summary>
[global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
public class ServiceBudgetLocationEntityType
{
    /// <summary>
    ///     Creates an instance of <see cref="RuntimeEntityType" />.
    /// </summary>
    public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
    {
        // The count arguments match what this class adds: five properties, two navigations on this
        // type, two foreign keys, three unnamed indexes and one key, so they must be kept in step
        // with the members below. The change tracking strategy expects the entity to raise both
        // changing and changed notifications.
        var runtimeEntityType = model.AddEntityType(
            "LordaLin.Imms.Data.Entities.ServiceBudgetLocation",
            typeof(global::LordaLin.Imms.Data.Entities.ServiceBudgetLocation),
            baseEntityType,
            changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
            propertyCount: 5,
            navigationCount: 2,
            foreignKeyCount: 2,
            unnamedIndexCount: 3,
            keyCount: 1);

        // Id and its field id are declared on the DataEntity base class, so the lookups target
        // that type, since DeclaredOnly would find nothing on the derived type. With OnAdd
        // generation and a sentinel of 0L, an Id still at 0 on insert counts as unset and gets a
        // generated value, and any change to Id after saving throws.
        var id = runtimeEntityType.AddProperty(
            "Id",
            typeof(long),
            propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.DeclaredOnly | BindingFlags.Instance),
            fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
            propertyAccessMode: PropertyAccessMode.Field,
            valueGenerated: ValueGenerated.OnAdd,
            afterSaveBehavior: PropertySaveBehavior.Throw,
            sentinel: 0L);

        // LocationId and ServiceBudgetId are nullable, so each relationship is optional. Field
        // access makes EF read and write the compiler-generated auto-property backing field
        // directly, bypassing the property accessors.
        var locationId = runtimeEntityType.AddProperty(
            "LocationId",
            typeof(long?),
            propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ServiceBudgetLocation).GetProperty("LocationId", BindingFlags.Public | BindingFlags.DeclaredOnly | BindingFlags.Instance),
            fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ServiceBudgetLocation).GetField("<LocationId>k__BackingField", BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
            propertyAccessMode: PropertyAccessMode.Field,
            nullable: true);

        var serviceBudgetId = runtimeEntityType.AddProperty(
            "ServiceBudgetId",
            typeof(long?),
            propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ServiceBudgetLocation).GetProperty("ServiceBudgetId", BindingFlags.Public | BindingFlags.DeclaredOnly | BindingFlags.Instance),
            fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ServiceBudgetLocation).GetField("<ServiceBudgetId>k__BackingField", BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
            propertyAccessMode: PropertyAccessMode.Field,
            nullable: true);

        // SyncId also comes from DataEntity and is nullable, and index1 below makes it unique.
        var syncId = runtimeEntityType.AddProperty(
            "SyncId",
            typeof(long?),
            propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.DeclaredOnly | BindingFlags.Instance),
            fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
            propertyAccessMode: PropertyAccessMode.Field,
            nullable: true);

        // SyncStatus needs no local variable because no key or index uses it. Its sentinel is
        // obtained by converting the provider value 0 back to DataSyncStatus, so EF treats a
        // status equal to that value as not explicitly set.
        runtimeEntityType.AddProperty(
            "SyncStatus",
            typeof(global::LordaLin.Imms.Data.DataSyncStatus),
            propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.DeclaredOnly | BindingFlags.Instance),
            fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
            propertyAccessMode: PropertyAccessMode.Field)
            .SetSentinelFromProviderValue(0);

        // AddKey only declares the single-column key on Id, and SetPrimaryKey is what makes it the
        // primary key that the foreign keys of other types can target.
        var key = runtimeEntityType.AddKey(
            new[] { id });
        runtimeEntityType.SetPrimaryKey(key);

        // Non-unique indexes on each foreign key column support lookups by LocationId and by
        // ServiceBudgetId.
        var index = runtimeEntityType.AddIndex(
            new[] { locationId });

        var index0 = runtimeEntityType.AddIndex(
            new[] { serviceBudgetId });

        // Unlike the two foreign key indexes, this one forbids two rows from sharing the same
        // SyncId value.
        var index1 = runtimeEntityType.AddIndex(
            new[] { syncId },
            unique: true);

        // The entity is returned without relationships; these are added later by the foreign key
        // methods, which need the principal types to exist.
        return runtimeEntityType;
    }

    /// <summary>
    /// Links LocationId to the Id key of the principal Location type. Cascade means deleting a
    /// Location deletes its ServiceBudgetLocation rows, and a row with a null LocationId simply has
    /// no Location.
    /// </summary>
    public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
    {
        var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("LocationId")! },
            principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
            principalEntityType,
            deleteBehavior: DeleteBehavior.Cascade);

        // Dependent-side reference navigation, backed by the _location field.
        var location = declaringEntityType.AddNavigation("Location",
            runtimeForeignKey,
            onDependent: true,
            typeof(global::LordaLin.Imms.Data.Entities.Location),
            propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ServiceBudgetLocation).GetProperty("Location", BindingFlags.Public | BindingFlags.DeclaredOnly | BindingFlags.Instance),
            fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ServiceBudgetLocation).GetField("_location", BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
            propertyAccessMode: PropertyAccessMode.Field);

        // Inverse collection on Location, backed by its field named locations; both navigations
        // share runtimeForeignKey, so EF can keep the two ends consistent.
        var locations = principalEntityType.AddNavigation("Locations",
            runtimeForeignKey,
            onDependent: false,
            typeof(ICollection<global::LordaLin.Imms.Data.Entities.ServiceBudgetLocation>),
            propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Location).GetProperty("Locations", BindingFlags.Public | BindingFlags.DeclaredOnly | BindingFlags.Instance),
            fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Location).GetField("locations", BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
            propertyAccessMode: PropertyAccessMode.Field);
        return runtimeForeignKey;
    }

    /// <summary>
    /// Same shape as CreateForeignKey1, but for ServiceBudgetId against ServiceBudget.Id, and also
    /// cascading, so deleting a ServiceBudget removes its location links.
    /// </summary>
    public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
    {
        var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ServiceBudgetId")! },
            principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
            principalEntityType,
            deleteBehavior: DeleteBehavior.Cascade);

        var serviceBudget = declaringEntityType.AddNavigation("ServiceBudget",
            runtimeForeignKey,
            onDependent: true,
            typeof(global::LordaLin.Imms.Data.Entities.ServiceBudget),
            propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ServiceBudgetLocation).GetProperty("ServiceBudget", BindingFlags.Public | BindingFlags.DeclaredOnly | BindingFlags.Instance),
            fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ServiceBudgetLocation).GetField("_serviceBudget", BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
            propertyAccessMode: PropertyAccessMode.Field);

        // The inverse collection on ServiceBudget is also called Locations, but it is backed by
        // _locations rather than the locations field used on Location.
        var locations = principalEntityType.AddNavigation("Locations",
            runtimeForeignKey,
            onDependent: false,
            typeof(ICollection<global::LordaLin.Imms.Data.Entities.ServiceBudgetLocation>),
            propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ServiceBudget).GetProperty("Locations", BindingFlags.Public | BindingFlags.DeclaredOnly | BindingFlags.Instance),
            fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ServiceBudget).GetField("_locations", BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
            propertyAccessMode: PropertyAccessMode.Field);
        return runtimeForeignKey;
    }

    /// <summary>
    /// Null values record that the entity maps to no function, SQL query or view and takes the
    /// provider's default schema; only the table name is set, to ServiceBudgetLocation.
    /// </summary>
    public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
    {
        runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
        runtimeEntityType.AddAnnotation("Relational:Schema", null);
        runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
        runtimeEntityType.AddAnnotation("Relational:TableName", "ServiceBudgetLocation");
        runtimeEntityType.AddAnnotation("Relational:ViewName", null);
        runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
    }
}
