/*
 * Registers the MaterializedPath type with EF Core's runtime model as a type owned by Asset.
 * Create adds the entity type keyed by AssetId with a Path value, CreateForeignKey1 ties AssetId
 * to the owner's Id and adds the Asset-side navigation, and CreateAnnotations puts it in the Asset
 * table. CreateForeignKey1 depends on the AssetId property that Create adds, so Create must come
 * first. Unlike the Symptom variant, no index is declared, so equal Path values are allowed across
 * assets.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Internal;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class MaterializedPathEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The "#MaterializedPath" suffix keeps this entry distinct from the Symptom-owned
            // registration of the same CLR type. There is no unnamedIndexCount because this type
            // declares no index.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.Asset.MaterializedPath#MaterializedPath",
                typeof(LordaLin.Imms.Data.Entities.MaterializedPath),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 2,
                foreignKeyCount: 1,
                keyCount: 1);

            // AssetId is a shadow value held only by EF. 0 marks it as unset, and changing it
            // after a save throws.
            var assetId = runtimeEntityType.AddProperty(
                "AssetId",
                typeof(long),
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Path is accessed through the private path field rather than through the property.
            var path = runtimeEntityType.AddProperty(
                "Path",
                typeof(string),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.MaterializedPath).GetProperty("Path", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.MaterializedPath).GetField("path", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            // Keying on the owner's id allows one path per asset.
            var key = runtimeEntityType.AddKey(
                new[] { assetId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // This needs Asset's Id property and its key to exist already. A required, unique,
            // owning link with cascade delete means the path is created and removed along with its
            // asset.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AssetId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true,
                ownership: true,
                unique: true);

            // Declared on HierarchicalObject<Asset> with materializedPath as its backing field,
            // and eager-loaded with each asset.
            principalEntityType.AddNavigation("MaterializedPath", runtimeForeignKey, onDependent: false,
                typeof(LordaLin.Imms.Data.Entities.MaterializedPath),
                typeof(LordaLin.Imms.Data.Entities.HierarchicalObject<LordaLin.Imms.Data.Entities.Asset>).GetProperty("MaterializedPath", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                typeof(LordaLin.Imms.Data.Entities.HierarchicalObject<LordaLin.Imms.Data.Entities.Asset>).GetField("materializedPath", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                PropertyAccessMode.Field,
                eagerLoaded: true,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Mapping to the owner's table stores the path columns inside the Asset rows.
            runtimeEntityType.AddAnnotation("Relational:TableName", "Asset");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
