/*
 * Builds Entity Framework Core runtime metadata for an owned Address entity that lives in the
 * Location table, as part of a compiled model. Create registers the entity type, its ten
 * properties and a primary key on a LocationId value that exists only in EF. CreateForeignKey1
 * ties that key to the Location principal's Id key as a required one-to-one ownership and adds the
 * Address navigation to Location. CreateAnnotations maps the type to the "Location" table. Create
 * must run before CreateForeignKey1, which looks up LocationId by name, and the principal must
 * already define an Id property and a key on it.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;

namespace LordaLin.Imms.CompiledModel;

/// <summary>
/// Static holder of builder methods; EntityFrameworkInternal marks it as EF infrastructure rather
/// than application-facing API.
/// </summary>
[EntityFrameworkInternal]
public class Address0EntityType
{
    /// <summary>
    /// Registers the type under the name "...Location.Address#Address" with sharedClrType true, so
    /// the Address CLR class can back more than one entity type. propertyCount 10 matches the ten
    /// AddProperty calls below, and the single foreign key and single key are counted up front. The
    /// change tracking strategy makes EF rely on the entity raising changing and changed
    /// notifications rather than on snapshot comparison.
    /// </summary>
    public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
    {
        var runtimeEntityType = model.AddEntityType(
            "LordaLin.Imms.Data.Entities.Location.Address#Address",
            typeof(global::LordaLin.Imms.Data.Entities.Address),
            baseEntityType,
            sharedClrType: true,
            changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
            indexerPropertyInfo: null,
            propertyCount: 10,
            navigationCount: 0,
            complexPropertyCount: 0,
            foreignKeyCount: 1,
            unnamedIndexCount: 0,
            keyCount: 1);

        // LocationId has no CLR property or field, so EF holds it as a shadow value. Throw on
        // after-save rejects any change once the row is saved. The sentinel 0L means a value of 0
        // counts as not yet set.
        var locationId = runtimeEntityType.AddProperty(
            "LocationId",
            typeof(long),
            propertyInfo: null,
            fieldInfo: null,
            propertyAccessMode: PropertyAccessMode.Field,
            afterSaveBehavior: PropertySaveBehavior.Throw,
            sentinel: 0L,
            nullable: false);

        // Like every mapped property here, this is read and written through its private backing
        // field because access mode is Field, so property setter code does not run when EF
        // materializes or updates the value.
        var address1 = runtimeEntityType.AddProperty(
            "Address1",
            typeof(string),
            propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Address).GetProperty("Address1", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Address).GetField("address1", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            propertyAccessMode: PropertyAccessMode.Field,
            nullable: true);

        var address2 = runtimeEntityType.AddProperty(
            "Address2",
            typeof(string),
            propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Address).GetProperty("Address2", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Address).GetField("address2", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            propertyAccessMode: PropertyAccessMode.Field,
            nullable: true);

        var city = runtimeEntityType.AddProperty(
            "City",
            typeof(string),
            propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Address).GetProperty("City", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Address).GetField("city", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            propertyAccessMode: PropertyAccessMode.Field,
            nullable: true);

        // Country is a nullable enum stored in the database as a string, since the provider type
        // is string; a null value stays null in the column.
        var country = runtimeEntityType.AddProperty(
            "Country",
            typeof(Nullable<global::LordaLin.Imms.Client.InternationalCountry>),
            propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Address).GetProperty("Country", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Address).GetField("country", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            propertyAccessMode: PropertyAccessMode.Field,
            nullable: true,
            providerPropertyType: typeof(string));

        // Defined is a non-nullable bool whose sentinel is false, so false is treated as the unset
        // value.
        var defined = runtimeEntityType.AddProperty(
            "Defined",
            typeof(bool),
            propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Address).GetProperty("Defined", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Address).GetField("defined", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            propertyAccessMode: PropertyAccessMode.Field,
            sentinel: false);

        var region = runtimeEntityType.AddProperty(
            "Region",
            typeof(Nullable<global::LordaLin.Imms.Client.InternationalRegion>),
            propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Address).GetProperty("Region", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Address).GetField("region", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            propertyAccessMode: PropertyAccessMode.Field,
            nullable: true,
            providerPropertyType: typeof(string));

        var region2 = runtimeEntityType.AddProperty(
            "Region2",
            typeof(string),
            propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Address).GetProperty("Region2", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Address).GetField("region2", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            propertyAccessMode: PropertyAccessMode.Field,
            nullable: true);

        // Validated is a nullable bool, so it holds three states: true, false, or null for not
        // recorded.
        var validated = runtimeEntityType.AddProperty(
            "Validated",
            typeof(Nullable<bool>),
            propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Address).GetProperty("Validated", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Address).GetField("validated", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            propertyAccessMode: PropertyAccessMode.Field,
            nullable: true);

        var zipCode = runtimeEntityType.AddProperty(
            "ZipCode",
            typeof(string),
            propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Address).GetProperty("ZipCode", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Address).GetField("zipCode", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            propertyAccessMode: PropertyAccessMode.Field,
            nullable: true);

        // The key is LocationId alone, so each Location can have at most one Address row and the
        // dependent's key equals its owner's key.
        var key = runtimeEntityType.AddKey(
            new[] { locationId });
        runtimeEntityType.SetPrimaryKey(key);

        return runtimeEntityType;
    }

    /// <summary>
    /// Links the Address entity to its Location principal; the principal's Id property and its key
    /// must exist when this runs.
    /// </summary>
    public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
    {
        // unique, ownership and required together make this a one-to-one owned dependent that
        // cannot exist without its Location; Cascade deletes the Address along with its Location.
        var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("LocationId")! },
            principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
            principalEntityType,
            deleteBehavior: DeleteBehavior.Cascade,
            unique: true,
            ownership: true,
            required: true);

        // The navigation sits on the principal (onDependent false), and eagerLoaded true means
        // queries for Location bring Address in with it.
        principalEntityType.AddNavigation("Address",
            runtimeForeignKey,
            onDependent: false,
            typeof(global::LordaLin.Imms.Data.Entities.Address),
            propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Location).GetProperty("Address", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Location).GetField("address", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
            propertyAccessMode: PropertyAccessMode.Field,
            eagerLoaded: true,
            lazyLoadingEnabled: true);

        return runtimeForeignKey;
    }

    /// <summary>
    /// Sets the relational mapping for the owned type.
    /// </summary>
    public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
    {
        runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
        runtimeEntityType.AddAnnotation("Relational:Schema", null);
        runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
        // Mapping to "Location" stores the Address columns in the owner's table; the null schema,
        // view, function and SQL query entries leave those mappings unset.
        runtimeEntityType.AddAnnotation("Relational:TableName", "Location");
        runtimeEntityType.AddAnnotation("Relational:ViewName", null);
        runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
    }
}
