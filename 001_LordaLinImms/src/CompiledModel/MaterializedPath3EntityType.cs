/*
 * Produces the EF Core compiled-model metadata for the MaterializedPath owned by Location. Create
 * adds the type with a shadow key and a Path column. CreateForeignKey1 then links it to the owning
 * Location and puts the navigation on the owner. CreateAnnotations maps it to the owner's table.
 * Create has to come first, since CreateForeignKey1 looks up "LocationId"; the principal's "Id"
 * key must already exist.
 */
using System.Reflection;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class MaterializedPath3EntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // The same MaterializedPath class is mapped for several owners, and this name picks
            // out the Location mapping. The counts size the metadata for what is added below: two
            // properties, one foreign key, one index and one key. There are no navigations here,
            // since the navigation is added on Location.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.Location.MaterializedPath#MaterializedPath",
                typeof(LordaLin.Imms.Data.Entities.MaterializedPath),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 2,
                navigationCount: 0,
                complexPropertyCount: 0,
                foreignKeyCount: 1,
                unnamedIndexCount: 1,
                keyCount: 1);

            // This shadow property has no CLR member and carries the owning Location's id. After
            // saving it cannot change (Throw), and a value of 0 counts as unset.
            var LocationId = runtimeEntityType.AddProperty(
                "LocationId",
                typeof(long),
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            var Path = runtimeEntityType.AddProperty(
                "Path",
                typeof(string),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.MaterializedPath).GetProperty("Path", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.MaterializedPath).GetField("path", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.Field);

            // With the owner's id as the primary key, each Location has at most one path.
            var key = runtimeEntityType.AddKey(
                new[] { LocationId });
            runtimeEntityType.SetPrimaryKey(key);
            // Unique: no two Locations may store the same Path.
            var index = runtimeEntityType.AddIndex(
                new[] { Path },
                unique: true);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // The link is one-to-one, required and owned, so deleting a Location cascades to its
            // path.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("LocationId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // The navigation is set through the materializedPath backing field declared on
            // HierarchicalObject<Location>. The path is eager-loaded whenever a Location is
            // queried.
            var MaterializedPath = principalEntityType.AddNavigation("MaterializedPath",
                runtimeForeignKey,
                onDependent: false,
                typeof(LordaLin.Imms.Data.Entities.MaterializedPath),
                propertyInfo: typeof(HierarchicalObject<LordaLin.Imms.Data.Entities.Location>).GetProperty("MaterializedPath", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public),
                fieldInfo: typeof(HierarchicalObject<LordaLin.Imms.Data.Entities.Location>).GetField("materializedPath", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.Field,
                eagerLoaded: true,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Mapping to the owner's table stores Path as a column in the Location row. The null
            // annotations leave schema, view, function and SQL query unmapped.
            runtimeEntityType.AddAnnotation("Relational:TableName", "Location");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
