/*
 * Describes the owned Dimensions entity to the Entity Framework Core runtime model, as a
 * shared-type entity named by string, keyed by AssetModelId and mapped to the AssetModel table.
 * Create registers the six properties and the primary key. CreateForeignKey1 ties AssetModelId to
 * the principal's Id as a one-to-one ownership and adds the SkuDimensions navigation on the
 * principal. CreateAnnotations adds the relational mapping. CreateForeignKey1 looks up both sides
 * with FindProperty and FindKey, so both entity types need to be created before it runs.
 */
#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class Dimensions0EntityType
    {
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // With sharedClrType set, the Dimensions class can back more than one entity type, so
            // this one is told apart by its string name rather than its CLR type. The counts match
            // what follows: six properties (AssetModelId, Defined, Height, Length, Units, Width),
            // one key and one foreign key. The change-tracking strategy has EF rely on the
            // entity's changing and changed notifications while still keeping original values.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.AssetModel.SkuDimensions#Dimensions",
                typeof(global::LordaLin.Imms.Data.Entities.Dimensions),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 6,
                foreignKeyCount: 1,
                keyCount: 1);

            // Passing no property or field info makes AssetModelId a shadow property that exists
            // only in EF's model, not on the Dimensions class. Throw after save means changing it
            // once the row is stored raises an exception, and 0 is the sentinel EF treats as
            // unset.
            var assetModelId = runtimeEntityType.AddProperty(
                "AssetModelId",
                typeof(long),
                propertyInfo: null,
                fieldInfo: null,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Field access mode makes EF read and write the _isDefined backing field directly,
            // bypassing the Defined property's accessors. False is the sentinel value.
            var defined = runtimeEntityType.AddProperty(
                "Defined",
                typeof(bool),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Dimensions).GetProperty("Defined", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Dimensions).GetField("_isDefined", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                sentinel: false);

            // Height, Length and Width follow the same pattern: a nullable float read and written
            // through its backing field, so null means no value was given.
            var height = runtimeEntityType.AddProperty(
                "Height",
                typeof(float?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Dimensions).GetProperty("Height", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Dimensions).GetField("_height", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            var length = runtimeEntityType.AddProperty(
                "Length",
                typeof(float?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Dimensions).GetProperty("Length", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Dimensions).GetField("_length", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // Units is a nullable MeasureUnit whose provider type is string, so the database
            // column holds text rather than a number.
            var units = runtimeEntityType.AddProperty(
                "Units",
                typeof(global::LordaLin.Imms.Client.MeasureUnit?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Dimensions).GetProperty("Units", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Dimensions).GetField("_units", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));

            var width = runtimeEntityType.AddProperty(
                "Width",
                typeof(float?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Dimensions).GetProperty("Width", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Dimensions).GetField("_width", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // The primary key is the same AssetModelId that serves as the foreign key. Each
            // Dimensions row therefore shares its owner's key, which allows at most one row per
            // owner.
            var key = runtimeEntityType.AddKey(
                new[] { assetModelId });
            runtimeEntityType.SetPrimaryKey(key);


            return runtimeEntityType;
        }

        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // Unique and required together with ownership make the owner hold exactly one
            // Dimensions. Cascade deletes it along with its owner. FindKey expects the principal
            // to already have a key on its Id property.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AssetModelId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // The navigation is declared on the principal, the SKU class (onDependent false), and
            // backed by its _skuDimensions field. Because it is eager-loaded, the dimensions come
            // back with the owner without an explicit Include.
            principalEntityType.AddNavigation("SkuDimensions", runtimeForeignKey, onDependent: false, typeof(global::LordaLin.Imms.Data.Entities.Dimensions), propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SKU).GetProperty("SkuDimensions", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SKU).GetField("_skuDimensions", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field, eagerLoaded: true);
            return runtimeForeignKey;
        }

        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // Only TableName carries a value, which maps the entity to the AssetModel table. The
            // null annotations record that no schema, function, raw SQL query or view mapping is
            // set.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "AssetModel");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
