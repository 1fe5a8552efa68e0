/*
 * Builds the EF Core compiled-model metadata for the MaterializedPath owned by DeviceHistory.
 * Create registers the type with a shadow key and a Path column. CreateForeignKey1 ties it to its
 * owner and adds the owner's navigation. CreateAnnotations maps it into the owner's table. Create
 * must run first, because CreateForeignKey1 looks up the "DeviceHistoryId" property it adds; the
 * principal must already have its "Id" key.
 */
using System.Reflection;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class MaterializedPath2EntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // MaterializedPath is a shared CLR type, so the text before "#" tells this mapping
            // apart from the class's other mappings. The counts match the two properties, one
            // foreign key, one index and one key added below. Navigations stay at 0 because the
            // navigation sits on the owner.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.DeviceHistory.MaterializedPath#MaterializedPath",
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

            // No CLR member is passed, so this is a shadow property holding the owner's id. Throw
            // rejects any change after saving, and the 0 sentinel marks the value as not set.
            var DeviceHistoryId = runtimeEntityType.AddProperty(
                "DeviceHistoryId",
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

            // Keying on the owner's id allows at most one path per owner.
            var key = runtimeEntityType.AddKey(
                new[] { DeviceHistoryId });
            runtimeEntityType.SetPrimaryKey(key);
            // This index is not unique, so two rows may hold the same Path value.
            var index = runtimeEntityType.AddIndex(
                new[] { Path });

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Unique, required and ownership together make a one-to-one owned link, and Cascade
            // deletes the path along with its owner.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("DeviceHistoryId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // Reads and writes go through the materializedPath field of
            // HierarchicalObject<Device>. Because eagerLoaded is set, the path loads with its
            // owner.
            var MaterializedPath = principalEntityType.AddNavigation("MaterializedPath",
                runtimeForeignKey,
                onDependent: false,
                typeof(LordaLin.Imms.Data.Entities.MaterializedPath),
                propertyInfo: typeof(HierarchicalObject<LordaLin.Imms.Data.Entities.Device>).GetProperty("MaterializedPath", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public),
                fieldInfo: typeof(HierarchicalObject<LordaLin.Imms.Data.Entities.Device>).GetField("materializedPath", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic),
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
            // The owned type uses its owner's table, so Path becomes a column of the DeviceHistory
            // row. The null entries leave schema, view, function and SQL query unset.
            runtimeEntityType.AddAnnotation("Relational:TableName", "DeviceHistory");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
