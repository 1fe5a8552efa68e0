/*
 * Builds the EF Core runtime metadata for the Geolocation value that WTUpdate owns, stored in the
 * same EntityUpdate table as its owner. Create registers the type with a shadow key and two
 * nullable coordinates. CreateForeignKey1 then ties that key to the owner's Id and adds the
 * owner's navigation, and CreateAnnotations sets the table mapping. CreateForeignKey1 finds
 * properties by name, so it must run after Create for this type and after the owner type has its
 * "Id" key.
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
    using WTUpdate = LordaLin.Imms.Data.Entities.WTUpdate;

    [EntityFrameworkInternal]
    public class Geolocation4EntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // The Geolocation class is shared with another owned entity type, so this
            // owner-qualified name is what tells the two apart. The counts must match what
            // follows: three properties, one key and one foreign key. Notification tracking needs
            // Geolocation to raise property changing and changed events.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.WTUpdate.Geolocation#Geolocation",
                typeof(Geolocation),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                derivedTypesCount: 0,
                propertyCount: 3,
                foreignKeyCount: 1,
                keyCount: 1);

            // This shadow property has no CLR member. It holds the owner's key and is also this
            // type's primary key. Changing it on a saved row throws, and a value of 0 counts as
            // unset.
            var wTUpdateId = runtimeEntityType.AddProperty(
                "WTUpdateId",
                typeof(long),
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            var latitude = runtimeEntityType.AddProperty(
                "Latitude",
                typeof(float?),
                propertyInfo: typeof(Geolocation).GetProperty("Latitude", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Geolocation).GetField("latitude", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            // In the EntityUpdate table, Latitude goes to the column "Geolocation_Latitude1"
            // rather than a derived name; the true argument marks that column name as overridden.
            var latitudeOverrides = new StoreObjectDictionary<RuntimeRelationalPropertyOverrides>();
            var latitudeEntityUpdate = new RuntimeRelationalPropertyOverrides(
                latitude,
                StoreObjectIdentifier.Table("EntityUpdate", null),
                true,
                "Geolocation_Latitude1");
            latitudeOverrides.Add(StoreObjectIdentifier.Table("EntityUpdate", null), latitudeEntityUpdate);
            latitude.AddAnnotation("Relational:RelationalOverrides", latitudeOverrides);

            var longitude = runtimeEntityType.AddProperty(
                "Longitude",
                typeof(float?),
                propertyInfo: typeof(Geolocation).GetProperty("Longitude", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Geolocation).GetField("longitude", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            // The same override for Longitude, with the column "Geolocation_Longitude1".
            var longitudeOverrides = new StoreObjectDictionary<RuntimeRelationalPropertyOverrides>();
            var longitudeEntityUpdate = new RuntimeRelationalPropertyOverrides(
                longitude,
                StoreObjectIdentifier.Table("EntityUpdate", null),
                true,
                "Geolocation_Longitude1");
            longitudeOverrides.Add(StoreObjectIdentifier.Table("EntityUpdate", null), longitudeEntityUpdate);
            longitude.AddAnnotation("Relational:RelationalOverrides", longitudeOverrides);

            // The key is the owner's id alone, so each WTUpdate row holds at most one Geolocation.
            var key = runtimeEntityType.AddKey(
                new[] { wTUpdateId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Builds a unique, required, owning link from WTUpdateId to WTUpdate.Id; cascade
            // delete removes the location together with its owner. The null-forgiving lookups
            // assume the property and the key already exist.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("WTUpdateId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // The navigation sits on the owner, since onDependent is false. WTUpdate.Geolocation
            // is accessed through its geolocation field and is loaded eagerly with each WTUpdate.
            principalEntityType.AddNavigation("Geolocation",
                runtimeForeignKey,
                onDependent: false,
                typeof(Geolocation),
                propertyInfo: typeof(WTUpdate).GetProperty("Geolocation", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WTUpdate).GetField("geolocation", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                eagerLoaded: true);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // The null entries for function, schema, SQL query and view leave only the
            // EntityUpdate table as this type's store object.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "EntityUpdate");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
