/*
 * Builds the runtime metadata for the latitude/longitude type that a Location owns, so the
 * compiled model can use it without building the model at startup. Create must run first:
 * CreateForeignKey1 looks up the LocationId property it adds, and also needs the principal type to
 * already have its Id property and key. The foreign key marks Geolocation as owned by Location,
 * one-to-one and required. CreateAnnotations then maps the type to the table named "Location".
 */
namespace LordaLin.Imms.CompiledModel
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class Geolocation0EntityType
    {
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // Registered under a name that differs from its CLR type, with sharedClrType set, so
            // the name rather than the CLR type identifies it. The notification strategy requires
            // Geolocation to raise both changing and changed property notifications. The counts
            // match the three properties, one key and one foreign key added below.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.Location.Geolocation#Geolocation",
                typeof(global::LordaLin.Imms.Data.Entities.Geolocation),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 3,
                foreignKeyCount: 1,
                unnamedIndexCount: 0,
                keyCount: 1);

            // With no property or field info, LocationId is a shadow property that exists only in
            // EF's metadata. It serves as both primary key and foreign key. A value of 0 counts as
            // unset, and changing it after a save throws.
            var LocationId = runtimeEntityType.AddProperty(
                "LocationId",
                typeof(long),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Field access means EF reads and writes the private latitude field directly and skips
            // the property accessors; a null value means no latitude was stored.
            var Latitude = runtimeEntityType.AddProperty(
                "Latitude",
                typeof(float?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Geolocation).GetProperty("Latitude", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Geolocation).GetField("latitude", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // Longitude is stored and read the same way, through the private longitude field.
            var Longitude = runtimeEntityType.AddProperty(
                "Longitude",
                typeof(float?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Geolocation).GetProperty("Longitude", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Geolocation).GetField("longitude", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // Each owned row is keyed by its owner's id, so at most one Geolocation exists per
            // Location.
            var key = runtimeEntityType.AddKey(
                new[] { LocationId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // Cascade delete removes the Geolocation when its Location is deleted. The unique,
            // required and ownership flags make it a required one-to-one owned dependent.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("LocationId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // The navigation is declared on Location, not on Geolocation, and is eager loaded, so
            // queries for a Location also bring its Geolocation.
            var Geolocation = principalEntityType.AddNavigation("Geolocation",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::LordaLin.Imms.Data.Entities.Geolocation),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Location).GetProperty("Geolocation", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Location).GetField("geolocation", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                eagerLoaded: true);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // Null values here mean no function, schema, SQL query or view mapping; only the table
            // name is set.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "Location");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
