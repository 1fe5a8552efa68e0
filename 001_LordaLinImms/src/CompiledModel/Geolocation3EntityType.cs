/*
 * Supplies the compiled EF Core metadata for the Geolocation owned by an SRUpdate. Create
 * registers a shared-type entity keyed by a shadow SRUpdateId and holding nullable float
 * coordinates. CreateForeignKey1 joins that key to the principal's Id and adds the Geolocation
 * navigation on SRUpdate, and CreateAnnotations places the type in the EntityUpdate table. Because
 * the foreign key resolves SRUpdateId by name, Create must come first.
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
    public class Geolocation3EntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // Sharing the Geolocation CLR type with other owners is allowed by sharedClrType, and
            // this name keeps the types apart. The counts mirror the three properties, one key and
            // one foreign key defined below.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.SRUpdate.Geolocation#Geolocation",
                typeof(global::LordaLin.Imms.Data.Entities.Geolocation),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 3,
                foreignKeyCount: 1,
                unnamedIndexCount: 0,
                keyCount: 1);

            // SRUpdateId exists only in EF's model. Throw rejects any change once the row is
            // saved, and 0 is the sentinel for an unassigned key.
            var sRUpdateId = runtimeEntityType.AddProperty(
                "SRUpdateId",
                typeof(long),
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Field access targets the private latitude field directly. Null stands for a missing
            // coordinate.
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

            // Taking the owner's id as the key limits each SRUpdate to one geolocation.
            var key = runtimeEntityType.AddKey(
                new[] { sRUpdateId });
            runtimeEntityType.SetPrimaryKey(key);
            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // The link is required, unique and owning, and Cascade removes the geolocation when
            // its SRUpdate is deleted. The principal's Id key must already be defined.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SRUpdateId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // The navigation lives on SRUpdate and uses its _geolocation backing field.
            // DeclaredOnly requires both members to be declared on SRUpdate itself, and
            // eagerLoaded loads the location whenever the owner loads.
            var sRUpdate = principalEntityType.AddNavigation("Geolocation",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::LordaLin.Imms.Data.Entities.Geolocation),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SRUpdate).GetProperty("Geolocation", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SRUpdate).GetField("_geolocation", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                eagerLoaded: true);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // The table name is EntityUpdate, not the entity's own name, so the coordinates sit in
            // the owner's EntityUpdate row. The null entries set no schema, function, query or
            // view.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "EntityUpdate");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
