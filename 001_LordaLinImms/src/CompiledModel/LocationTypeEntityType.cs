/*
 * Builds the Entity Framework Core runtime metadata for the LocationType entity, so the compiled
 * model can describe its properties, key and indexes without discovering them by convention at
 * startup. Create runs first: it adds the entity to the given RuntimeModel, binds eight scalar
 * properties to their backing fields by reflection, declares the primary key on Id, and adds
 * unique indexes on Name and SyncId. CreateAnnotations then takes the entity that Create returned
 * and attaches the relational mapping that points it at the LocationType table. The two methods
 * share no state beyond that returned RuntimeEntityType, so their order is the only requirement.
 */
namespace LordaLin.Imms.CompiledModel;
#pragma warning disable 219, 612, 618
#nullable disable

/// <summary>
/// The attribute tags the class as framework infrastructure, so Entity Framework Core's analyzer
/// warns when application code calls it directly.
/// </summary>
[global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
public class LocationTypeEntityType
{
    /// <summary>
    /// Returns the new entity type so the caller can pass it to CreateAnnotations. When
    /// baseEntityType is null the entity is registered with no base type in the model, even though
    /// Id, SyncId and SyncStatus are inherited from DataEntity in the CLR.
    /// </summary>
    public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
    {
        // The change-tracking strategy makes the context rely on the entity's own
        // property-changing and property-changed notifications, while still keeping original
        // values for each tracked instance. The count arguments presize the entity's member
        // collections.
        var runtimeEntityType = model.AddEntityType(
            "LordaLin.Imms.Data.Entities.LocationType",
            typeof(global::LordaLin.Imms.Data.Entities.LocationType),
            baseEntityType,
            changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
            propertyCount: 8,
            navigationCount: 2,
            unnamedIndexCount: 2,
            keyCount: 1);

        // Id is looked up on DataEntity rather than on LocationType because DeclaredOnly only
        // finds members declared on the searched type. Field access means the context reads and
        // writes the id field directly, so no logic in the property accessor runs. A sentinel of 0
        // marks an unset key, so an entity whose Id is 0 gets a generated value on insert, and the
        // Throw after-save behavior rejects any change to Id once the row exists.
        var id = runtimeEntityType.AddProperty(
            "Id",
            typeof(long),
            typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
            typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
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
            valueComparer: null,
            keyValueComparer: null,
            providerValueComparer: null,
            jsonValueReaderWriter: null,
            typeMapping: null,
            sentinel: 0L);

        // Every member lookup in this method is by string name, so renaming a property or its
        // backing field on the entity class means changing the matching strings here. A false
        // sentinel means an unset CanBeRoot cannot be told apart from an explicit false.
        var canBeRoot = runtimeEntityType.AddProperty(
            "CanBeRoot",
            typeof(bool),
            typeof(global::LordaLin.Imms.Data.Entities.LocationType).GetProperty("CanBeRoot", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
            typeof(global::LordaLin.Imms.Data.Entities.LocationType).GetField("canBeRoot", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
            propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
            nullable: false,
            concurrencyToken: false,
            valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
            beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
            afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
            maxLength: null,
            unicode: null,
            precision: null,
            scale: null,
            providerPropertyType: null,
            valueGeneratorFactory: null,
            valueConverter: null,
            valueComparer: null,
            keyValueComparer: null,
            providerValueComparer: null,
            jsonValueReaderWriter: null,
            typeMapping: null,
            sentinel: false);

        // The 8000 maximum length sizes the column type the provider picks for Description and
        // lets validation reject longer strings.
        var description = runtimeEntityType.AddProperty(
            "Description",
            typeof(string),
            typeof(global::LordaLin.Imms.Data.Entities.LocationType).GetProperty("Description", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
            typeof(global::LordaLin.Imms.Data.Entities.LocationType).GetField("description", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
            propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
            nullable: true,
            concurrencyToken: false,
            valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
            beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
            afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
            maxLength: 8000,
            unicode: null,
            precision: null,
            scale: null,
            providerPropertyType: null,
            valueGeneratorFactory: null,
            valueConverter: null,
            valueComparer: null,
            keyValueComparer: null,
            providerValueComparer: null,
            jsonValueReaderWriter: null,
            typeMapping: null,
            sentinel: null);

        // The nullable enum is declared with a string provider type, so the database column holds
        // text rather than the enum's underlying number, and a null value stays null.
        var geolocationType = runtimeEntityType.AddProperty(
            "GeolocationType",
            typeof(global::LordaLin.Imms.Client.GeolocationType?),
            typeof(global::LordaLin.Imms.Data.Entities.LocationType).GetProperty("GeolocationType", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
            typeof(global::LordaLin.Imms.Data.Entities.LocationType).GetField("geolocationType", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
            propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
            nullable: true,
            concurrencyToken: false,
            valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
            beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
            afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
            maxLength: null,
            unicode: null,
            precision: null,
            scale: null,
            providerPropertyType: typeof(string),
            valueGeneratorFactory: null,
            valueConverter: null,
            valueComparer: null,
            keyValueComparer: null,
            providerValueComparer: null,
            jsonValueReaderWriter: null,
            typeMapping: null,
            sentinel: null);

        // Every LastModified value read from or written to the database passes through
        // DateTimeValueConverter. No provider type is given here, so the column type follows
        // whatever that converter produces.
        var lastModified = runtimeEntityType.AddProperty(
            "LastModified",
            typeof(global::System.DateTime?),
            typeof(global::LordaLin.Imms.Data.Entities.LocationType).GetProperty("LastModified", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
            typeof(global::LordaLin.Imms.Data.Entities.LocationType).GetField("lastModified", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
            propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
            nullable: true,
            concurrencyToken: false,
            valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
            beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
            afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
            maxLength: null,
            unicode: null,
            precision: null,
            scale: null,
            providerPropertyType: null,
            valueGeneratorFactory: null,
            valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter(),
            valueComparer: null,
            keyValueComparer: null,
            providerValueComparer: null,
            jsonValueReaderWriter: null,
            typeMapping: null,
            sentinel: null);

        // Name is nullable but carries the unique index added below, so two rows cannot share a
        // non-null name.
        var name = runtimeEntityType.AddProperty(
            "Name",
            typeof(string),
            typeof(global::LordaLin.Imms.Data.Entities.LocationType).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
            typeof(global::LordaLin.Imms.Data.Entities.LocationType).GetField("name", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
            propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
            nullable: true,
            concurrencyToken: false,
            valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
            beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
            afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
            maxLength: null,
            unicode: null,
            precision: null,
            scale: null,
            providerPropertyType: null,
            valueGeneratorFactory: null,
            valueConverter: null,
            valueComparer: null,
            keyValueComparer: null,
            providerValueComparer: null,
            jsonValueReaderWriter: null,
            typeMapping: null,
            sentinel: null);

        // SyncId comes from DataEntity like Id, but it is nullable and never generated, so it
        // stays null until code assigns it. It is covered by its own unique index.
        var syncId = runtimeEntityType.AddProperty(
            "SyncId",
            typeof(long?),
            typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
            typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
            propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
            nullable: true,
            concurrencyToken: false,
            valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
            beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
            afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
            maxLength: null,
            unicode: null,
            precision: null,
            scale: null,
            providerPropertyType: null,
            valueGeneratorFactory: null,
            valueConverter: null,
            valueComparer: null,
            keyValueComparer: null,
            providerValueComparer: null,
            jsonValueReaderWriter: null,
            typeMapping: null,
            sentinel: null);

        // SyncStatus is non-nullable and declared with a null sentinel. The sentinel is replaced
        // on the next step.
        var syncStatus = runtimeEntityType.AddProperty(
            "SyncStatus",
            typeof(global::LordaLin.Imms.Data.DataSyncStatus),
            typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
            typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
            propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
            nullable: false,
            concurrencyToken: false,
            valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
            beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
            afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
            maxLength: null,
            unicode: null,
            precision: null,
            scale: null,
            providerPropertyType: null,
            valueGeneratorFactory: null,
            valueConverter: null,
            valueComparer: null,
            keyValueComparer: null,
            providerValueComparer: null,
            jsonValueReaderWriter: null,
            typeMapping: null,
            sentinel: null);
        // Sets the sentinel from the provider-side value 0, which Entity Framework converts
        // through the property's type mapping. A SyncStatus equal to that converted value is
        // treated as not set.
        syncStatus.SetSentinelFromProviderValue(0);

        // The key holds only id, so the primary key has exactly one column.
        var key = runtimeEntityType.AddKey(
            new[] { id });
        // Promoting the key to primary is what lets the context identify and track each
        // LocationType row by Id.
        runtimeEntityType.SetPrimaryKey(key);

        // The unique index on Name makes the database reject an insert or update that repeats an
        // existing name.
        var index = runtimeEntityType.AddIndex(
            new[] { name },
            unique: true);

        // The second unique index makes the database reject a second row that has the same SyncId.
        var index0 = runtimeEntityType.AddIndex(
            new[] { syncId },
            unique: true);

        // The entity returned here has its properties, key and indexes but no table mapping, which
        // CreateAnnotations adds.
        return runtimeEntityType;
    }

    /// <summary>
    /// Must receive the entity returned by Create. It only adds annotations and changes no
    /// properties or keys.
    /// </summary>
    public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
    {
        // A null function name means the entity is not read from a database function.
        runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
        // A null schema maps the table to the provider's default schema.
        runtimeEntityType.AddAnnotation("Relational:Schema", null);
        // A null SQL query means the entity is not read from a raw query.
        runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
        // Maps the entity to the table named LocationType, and queries and saves both use this
        // name.
        runtimeEntityType.AddAnnotation("Relational:TableName", "LocationType");
        // A null view name means the entity is not mapped to a view, so it is read straight from
        // the table.
        runtimeEntityType.AddAnnotation("Relational:ViewName", null);
        // The view schema is null to match the missing view.
        runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
    }
}
