/*
 * Registers with an EF Core RuntimeModel the owned Price reached through Purchase.PurchasePrice,
 * stored in the AssetHistory table. Create adds the type with three properties and a primary key
 * on a shadow PurchaseAssetHistoryId. CreateForeignKey1 ties that key to the principal's
 * AssetHistoryId key and adds the PurchasePrice navigation. CreateAnnotations sets the relational
 * mapping. Create has to run before CreateForeignKey1, because the foreign key finds
 * PurchaseAssetHistoryId by name on the type Create built.
 */
using System.Reflection;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using ReactiveUI;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class Price3EntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // Price is a shared CLR type, so the entity name carries the owner path to tell this
            // mapping apart from other Price mappings. The counts passed here match what Create
            // and CreateForeignKey1 add: three properties, one foreign key and one key.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.AssetHistory.Purchase#Purchase.PurchasePrice#Price",
                typeof(Price),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                indexerPropertyInfo: null,
                propertyCount: 3,
                foreignKeyCount: 1,
                unnamedIndexCount: 0,
                keyCount: 1);

            // A shadow property with no CLR property or field. Throw as the after-save behavior
            // makes changing the key after saving an error, and the sentinel 0L marks a value that
            // has not been set.
            var PurchaseAssetHistoryId = runtimeEntityType.AddProperty(
                "PurchaseAssetHistoryId",
                typeof(long),
                propertyInfo: null,
                fieldInfo: null,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            runtimeEntityType.AddProperty(
                "Amount",
                typeof(decimal?),
                typeof(Price).GetProperty("Amount", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                typeof(Price).GetField("amount", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            // Currency may be null and is stored in the database as a string.
            runtimeEntityType.AddProperty(
                "Currency",
                typeof(InternationalCurrency?),
                typeof(Price).GetProperty("Currency", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                typeof(Price).GetField("currency", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                providerPropertyType: typeof(string));

            // Keying the owned row by the same column as its foreign key makes it one-to-one with
            // the owning purchase.
            var key = runtimeEntityType.AddKey(
                new[] { PurchaseAssetHistoryId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Cascade delete with required ownership removes the price together with its purchase.
            // The unique flag allows at most one price per purchase.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("PurchaseAssetHistoryId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("AssetHistoryId") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // The navigation sits on the principal and uses the _purchasePrice backing field. With
            // eagerLoaded set, the price loads with each Purchase even without an explicit
            // Include.
            principalEntityType.AddNavigation("PurchasePrice", runtimeForeignKey, onDependent: false, clrType: typeof(Price), propertyInfo: typeof(Purchase).GetProperty("PurchasePrice", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly), fieldInfo: typeof(Purchase).GetField("_purchasePrice", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly), eagerLoaded: true);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The price columns share the owner's AssetHistory table. The null function, schema,
            // SQL query and view annotations mark that none of these are mapped.
            runtimeEntityType.AddAnnotation("Relational:TableName", "AssetHistory");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
