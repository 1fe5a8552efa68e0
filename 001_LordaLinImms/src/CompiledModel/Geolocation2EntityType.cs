/*
 * Defines the compiled EF Core metadata for the Geolocation owned by a PersonHistory row. Create
 * adds a shared-type entity whose primary key is a shadow PersonHistoryId, next to nullable
 * Latitude and Longitude. CreateForeignKey1 links that key to the principal's Id and hangs the
 * AddressGeolocation navigation on the owner, and CreateAnnotations maps everything to the
 * PersonHistory table. The foreign key looks up PersonHistoryId by name, so Create has to run
 * first.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class Geolocation2EntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The name distinguishes this entity from the other types built on the same
            // Geolocation class. The property, key and foreign key counts must agree with what the
            // code below adds.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.PersonHistory.AddressGeolocation#Geolocation",
                typeof(global::LordaLin.Imms.Data.Entities.Geolocation),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 3,
                foreignKeyCount: 1,
                unnamedIndexCount: 0,
                keyCount: 1);

            // PersonHistoryId is a shadow property with no CLR member. After saving, any change to
            // it throws, and 0 marks it as not yet set.
            var personHistoryId = runtimeEntityType.AddProperty(
                "PersonHistoryId",
                typeof(long),
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // EF goes through the private latitude field, not the property. The nullable type lets
            // a history row carry no location.
            var latitude = runtimeEntityType.AddProperty(
                "Latitude",
                typeof(float?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Geolocation).GetProperty("Latitude", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Geolocation).GetField("latitude", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var longitude = runtimeEntityType.AddProperty(
                "Longitude",
                typeof(float?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Geolocation).GetProperty("Longitude", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Geolocation).GetField("longitude", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Reusing the owner's id as the key gives each history row at most one geolocation.
            var key = runtimeEntityType.AddKey(
                new[] { personHistoryId });
            runtimeEntityType.SetPrimaryKey(key);
            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // This makes a required, unique, owned one-to-one relationship, so removing a
            // PersonHistory cascades to its geolocation. The principal must already have a key
            // over Id.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("PersonHistoryId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // Although the principal is PersonHistory, the reflected property and field come from
            // PersonBase. DeclaredOnly means they must be declared on PersonBase and not
            // inherited, and eagerLoaded brings the geolocation in with each owner.
            var personBase = principalEntityType.AddNavigation("AddressGeolocation",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::LordaLin.Imms.Data.Entities.Geolocation),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.PersonBase).GetProperty("AddressGeolocation", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.PersonBase).GetField("addressGeolocation", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                eagerLoaded: true);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // The coordinates share the PersonHistory table with their owner. The null annotations
            // leave the type without a schema, function, SQL query or view mapping.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "PersonHistory");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
