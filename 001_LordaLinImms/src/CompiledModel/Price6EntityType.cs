/*
 * Registers with EF Core's runtime model the Price value an AssetModel owns as InsCost. Create
 * adds the entity type with a shadow key and two nullable value properties, CreateForeignKey1
 * binds it to AssetModel through that key, and CreateAnnotations stores it in the owner's table.
 * CreateForeignKey1 finds AssetModelId and the principal's Id by name, so it depends on both
 * entity types having been created first.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.CompiledModel;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class Price6EntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The name AssetModel.InsCost#Price keeps this type apart from the AvgPrice one that
            // also uses the Price class. sharedClrType true is what allows one CLR type for both.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.AssetModel.InsCost#Price",
                typeof(Price),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                indexerPropertyInfo: null,
                derivedTypesCount: 0,
                propertyCount: 3,
                complexPropertyCount: 0,
                foreignKeyCount: 1,
                keyCount: 1);

            // This is a shadow key with no member on Price. A value of 0 counts as unset, and any
            // change after the row is saved throws.
            var assetModelId = runtimeEntityType.AddProperty(
                "AssetModelId",
                typeof(long),
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            var amount = runtimeEntityType.AddProperty(
                "Amount",
                typeof(decimal?),
                propertyInfo: typeof(Price).GetProperty("Amount", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Price).GetField("amount", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))!;

            // The currency value is converted to a string for storage and allows null, just like
            // the nullable Amount.
            var currency = runtimeEntityType.AddProperty(
                "Currency",
                typeof(InternationalCurrency?),
                propertyInfo: typeof(Price).GetProperty("Currency", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Price).GetField("currency", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                providerPropertyType: typeof(string));

            // Keying on the owner's id alone allows only one InsCost per AssetModel.
            var key = runtimeEntityType.AddKey(
                new[] { assetModelId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // The link is unique, required and owning, and deletes cascade. An InsCost therefore
            // follows its AssetModel's lifetime and never stands alone.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AssetModelId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // The navigation is declared on the owner side and bound to the compiler-named backing
            // field of AssetModel.InsCost. Eager loading brings the cost in with each loaded
            // AssetModel.
            var insCost = principalEntityType.AddNavigation("InsCost",
                runtimeForeignKey,
                onDependent: false,
                typeof(Price),
                propertyInfo: typeof(AssetModel).GetProperty("InsCost", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssetModel).GetField("<InsCost>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                eagerLoaded: true);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Like the AvgPrice type, these columns go into the AssetModel table, so one row holds
            // the owner and both prices. The other mappings are left null.
            runtimeEntityType.AddAnnotation("Relational:TableName", "AssetModel");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
