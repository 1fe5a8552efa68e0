/*
 * Registers in an EF Core runtime model the Price value that a Purchase owns through its
 * PurchasePrice navigation, and describes how it is stored. Create adds the entity type with its
 * three properties and a primary key. CreateForeignKey1 then ties that key to the owner's AssetId
 * key and adds the navigation. CreateAnnotations maps the type to a table. CreateForeignKey1 finds
 * properties by name, so it works only after Create has run on this type and the owner already has
 * a key on AssetId.
 */
using System;
using System.Reflection;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
using Microsoft.EntityFrameworkCore.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class Price0EntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // Price is a shared CLR type that other owned entries also use, so this entry is told
            // apart by the full name string rather than by its class. The counts size its
            // property, foreign key and key collections up front.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.Asset.Purchase#Purchase.PurchasePrice#Price",
                typeof(Price),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 3,
                foreignKeyCount: 1,
                keyCount: 1);

            // No property or field info is passed, so PurchaseAssetId exists only in the model and
            // not on Price. Throw makes any change to it after saving an error, and the 0 sentinel
            // marks a key that is not yet set.
            var purchaseAssetId = runtimeEntityType.AddProperty(
                "PurchaseAssetId",
                typeof(long),
                propertyInfo: (PropertyInfo?)null,
                fieldInfo: (FieldInfo?)null,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            var amount = runtimeEntityType.AddProperty(
                "Amount",
                typeof(Nullable<decimal>),
                propertyInfo: typeof(Price).GetProperty("Amount", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(Price).GetField("amount", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));

            // The nullable enum is stored as a string, so a Currency value is written as text and
            // null stays null.
            runtimeEntityType.AddProperty(
                "Currency",
                typeof(Nullable<InternationalCurrency>),
                propertyInfo: typeof(Price).GetProperty("Currency", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(Price).GetField("currency", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                nullable: true,
                providerPropertyType: typeof(string));

            // The primary key is the same property that points at the owner, so each owner can
            // have at most one Price.
            var key = runtimeEntityType.AddKey(
                new[] { purchaseAssetId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Cascade delete with required ownership removes the Price along with its owner, and
            // unique makes the link one-to-one.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("PurchaseAssetId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("AssetId")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // eagerLoaded brings the Price in with every query for its Purchase, and the
            // _purchasePrice field is used to set it.
            principalEntityType.AddNavigation("PurchasePrice", runtimeForeignKey, onDependent: false, typeof(Price),
                propertyInfo: typeof(Purchase).GetProperty("PurchasePrice", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(Purchase).GetField("_purchasePrice", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                eagerLoaded: true);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Of these six annotations only the table name has a value, so the Price columns map
            // into the Asset table.
            runtimeEntityType.AddAnnotation("Relational:TableName", "Asset");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
