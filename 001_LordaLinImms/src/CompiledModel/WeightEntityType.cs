/*
 * Adds to an Entity Framework Core runtime model a second owned entity built on the Weight class,
 * named ModelWeight#Weight and reached from AssetModel. The steps run in a fixed order. Create
 * defines the entity, its properties and its primary key. CreateForeignKey1 ties it to a principal
 * that already has an "Id" key and adds the ModelWeight navigation. CreateAnnotations maps it to
 * the "AssetModel" table. Apart from its name and navigation, it has the same shape as the
 * SkuWeight#Weight entry, so two rows of one Weight class can be tracked separately.
 */
#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class WeightEntityType
    {
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // sharedClrType true lets this name use the Weight class, which the SkuWeight entry
            // also uses. propertyCount 3 matches the three AddProperty calls below. The tracking
            // strategy relies on Weight raising changing and changed notifications.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.AssetModel.ModelWeight#Weight",
                typeof(global::LordaLin.Imms.Data.Entities.Weight),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 3,
                complexPropertyCount: 0,
                foreignKeyCount: 1,
                keyCount: 1);

            // This shadow property has neither propertyInfo nor fieldInfo, so EF alone holds its
            // value: the owning AssetModel's Id. Changing it once it has been saved makes the save
            // throw. A value of 0L counts as unset.
            var assetModelId = runtimeEntityType.AddProperty(
                "AssetModelId",
                typeof(long),
                propertyInfo: null,
                fieldInfo: null,
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                afterSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);

            // The provider type is string, so the nullable MeasureUnit is written as text. A null
            // units field stays null in the column.
            var units = runtimeEntityType.AddProperty(
                "Units",
                typeof(global::LordaLin.Imms.Client.MeasureUnit?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Weight).GetProperty("Units", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Weight).GetField("units", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));
            // The field named amount backs Value. EF writes to it directly and skips the property
            // setter.
            runtimeEntityType.AddProperty(
                "Value",
                typeof(float?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Weight).GetProperty("Value", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Weight).GetField("amount", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

            // This one-column key doubles as the foreign key, so there is one weight per
            // AssetModel.
            var key = runtimeEntityType.AddKey(
                new[] { assetModelId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // The principal's "Id" key must already exist, or FindKey has nothing to return. With
            // ownership, cascade delete, unique and required, the weight lives and dies with its
            // single owner.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AssetModelId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // The navigation sits on the principal, since onDependent is false. It binds to
            // AssetModel.ModelWeight through that auto-property's compiler-named backing field,
            // which EF writes under Field access. It is eager-loaded with the owner.
            var modelWeight = principalEntityType.AddNavigation("ModelWeight",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::LordaLin.Imms.Data.Entities.Weight),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetProperty("ModelWeight", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetModel).GetField("<ModelWeight>k__BackingField", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                eagerLoaded: true,
                lazyLoadingEnabled: true);
            return runtimeForeignKey;
        }

        public static void CreateAnnotations(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // Only TableName has a value. With a null schema, view, function and SQL query, the
            // entity is stored in the AssetModel table, the same table the SkuWeight#Weight entry
            // names.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "AssetModel");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
