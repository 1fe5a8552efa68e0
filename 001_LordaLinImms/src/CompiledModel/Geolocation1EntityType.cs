/*
 * Builds compiled EF Core metadata for the Geolocation owned by a Person. Create registers a
 * shared-type entity keyed by a shadow PersonId, with two nullable float coordinates.
 * CreateForeignKey1 then ties that key to the principal's Id and adds the owner's
 * AddressGeolocation navigation, and CreateAnnotations maps the type to the Person table.
 * CreateForeignKey1 finds PersonId by name, so Create must run before it.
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
    public class Geolocation1EntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // sharedClrType lets other entity types reuse the Geolocation class, each told apart
            // by its name. The counts match the three properties, one key and one foreign key
            // added in this file, and should change with them.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.Person.AddressGeolocation#Geolocation",
                typeof(global::LordaLin.Imms.Data.Entities.Geolocation),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 3,
                foreignKeyCount: 1,
                unnamedIndexCount: 0,
                keyCount: 1);

            // With no property or field info, PersonId is a shadow property held only by EF. Throw
            // forbids changing it after save, and 0 is the sentinel for an unset value.
            var personId = runtimeEntityType.AddProperty(
                "PersonId",
                typeof(long),
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Field access reads and writes the private latitude field and bypasses the property
            // accessors. A null means no coordinate is stored.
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

            // Keying on the owner's id allows at most one geolocation per person.
            var key = runtimeEntityType.AddKey(
                new[] { personId });
            runtimeEntityType.SetPrimaryKey(key);
            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Unique, required and ownership make a one-to-one owned link, and Cascade deletes the
            // geolocation with its Person. The principal key over Id must already exist.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("PersonId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // The navigation sits on the owner. DeclaredOnly requires both members to be declared
            // on PersonBase itself, and eagerLoaded loads the geolocation along with its owner.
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
            // Only the table name has a value. Mapping to Person keeps the coordinates in the
            // owner's row, and the nulls declare no function, view or SQL query source.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "Person");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
