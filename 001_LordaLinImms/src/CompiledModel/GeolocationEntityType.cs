/*
 * Builds the EF Core runtime metadata for the Geolocation value that CurrentGeolocation owns,
 * mapped into the "Person" table. Create adds the type with a shadow key and two nullable
 * coordinates. CreateForeignKey1 links that key to the owner's UserId key and adds the owner
 * navigation, and CreateAnnotations sets the table. Because properties are looked up by name,
 * Create must run first and the owner must already have its UserId key.
 */
namespace LordaLin.Imms.CompiledModel
{
    using LordaLin.Imms.Data.Entities;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.ChangeTracking;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Metadata;
    using Microsoft.EntityFrameworkCore.Storage;
    using Microsoft.EntityFrameworkCore.Storage.Json;
    using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

    [EntityFrameworkInternal]
    public class GeolocationEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // The Geolocation class is shared with the WTUpdate-owned type, and this
            // owner-qualified name tells the two apart. The counts match the three properties, one
            // key and one foreign key added below.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.CurrentGeolocation.Geolocation#Geolocation",
                typeof(Geolocation),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                derivedTypesCount: 0,
                propertyCount: 3,
                foreignKeyCount: 1,
                keyCount: 1);

            // This shadow key holds the owner's UserId. It cannot change after save, and 0 counts
            // as unset.
            var currentGeolocationUserId = runtimeEntityType.AddProperty(
                "CurrentGeolocationUserId",
                typeof(long),
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // There is no column override here, unlike the WTUpdate-owned type, so the coordinates
            // keep EF's own column names in Person. EF reads and writes them through the latitude
            // and longitude fields.
            runtimeEntityType.AddProperty(
                "Latitude",
                typeof(float?),
                propertyInfo: typeof(Geolocation).GetProperty("Latitude", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Geolocation).GetField("latitude", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            runtimeEntityType.AddProperty(
                "Longitude",
                typeof(float?),
                propertyInfo: typeof(Geolocation).GetProperty("Longitude", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Geolocation).GetField("longitude", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // The key is the owner's id alone, so there is at most one location per
            // CurrentGeolocation.
            var key = runtimeEntityType.AddKey(
                new[] { currentGeolocationUserId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // requiredDependent true, which the WTUpdate-owned mapping does not set, makes a
            // Geolocation mandatory for every CurrentGeolocation. Cascade delete removes it
            // together with the owner.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CurrentGeolocationUserId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("UserId")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                requiredDependent: true,
                ownership: true);

            // Adds CurrentGeolocation.Geolocation on the owner side, backed by the geolocation
            // field and loaded eagerly with the owner.
            principalEntityType.AddNavigation("Geolocation",
                runtimeForeignKey,
                onDependent: false,
                typeof(Geolocation),
                propertyInfo: typeof(CurrentGeolocation).GetProperty("Geolocation", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(CurrentGeolocation).GetField("geolocation", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                eagerLoaded: true);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // Maps the type only to the Person table, with no schema, view, function or SQL query.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "Person");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
