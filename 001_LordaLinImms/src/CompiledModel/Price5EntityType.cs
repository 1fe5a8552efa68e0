/*
 * Describes the Price value an AssetModel owns as AvgPrice to EF Core's runtime model. Create
 * registers the entity type, its three properties and its key. CreateForeignKey1 then ties the
 * type to AssetModel and adds the navigation, and CreateAnnotations places its columns in the
 * AssetModel table. Create must run for both this type and AssetModel before CreateForeignKey1,
 * because that method looks up properties and keys by name on both.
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
    public class Price5EntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The name AssetModel.AvgPrice#Price, together with sharedClrType true, lets the one
            // Price class back more than one owned entity type. The counts passed here (3
            // properties, 1 key, 1 foreign key) match what the rest of this class adds.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.AssetModel.AvgPrice#Price",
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

            // AssetModelId has no CLR property or field, so EF holds it only as a shadow value. A
            // sentinel of 0 marks it as not yet set, and changing it after save throws.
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

            // Currency is stored as a string column (providerPropertyType) and may be null. Amount
            // is nullable as well, so either part of a price can be missing.
            var currency = runtimeEntityType.AddProperty(
                "Currency",
                typeof(InternationalCurrency?),
                propertyInfo: typeof(Price).GetProperty("Currency", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Price).GetField("currency", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                providerPropertyType: typeof(string));

            // The primary key is the same column as the foreign key to the owner, so each
            // AssetModel has at most one AvgPrice.
            var key = runtimeEntityType.AddKey(
                new[] { assetModelId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Together, cascade, unique, required and ownership make the Price part of its
            // AssetModel: it shares the owner's key, is deleted with it and cannot exist without
            // it.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AssetModelId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // The navigation sits on AssetModel (onDependent false) and is read and written
            // through the auto-property's backing field. eagerLoaded makes the price load together
            // with its AssetModel.
            var avgPrice = principalEntityType.AddNavigation("AvgPrice",
                runtimeForeignKey,
                onDependent: false,
                typeof(Price),
                propertyInfo: typeof(AssetModel).GetProperty("AvgPrice", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssetModel).GetField("<AvgPrice>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                eagerLoaded: true);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Naming the owner's table places these columns in the AssetModel row rather than in a
            // separate table. The null entries leave schema, view, function and SQL query
            // unmapped.
            runtimeEntityType.AddAnnotation("Relational:TableName", "AssetModel");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
