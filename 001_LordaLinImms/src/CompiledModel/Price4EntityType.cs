/*
 * Registers with an EF Core RuntimeModel the owned Price reached through Warranty.WarrantyCost,
 * mapped into the AssetHistory table. Create builds the type, its Amount and Currency properties,
 * and a primary key on the shadow WarrantyAssetHistoryId. CreateForeignKey1 then links that key to
 * the warranty's AssetHistoryId and adds the WarrantyCost navigation. CreateAnnotations supplies
 * the table mapping. CreateForeignKey1 depends on Create having added WarrantyAssetHistoryId,
 * since it looks that property up by name.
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
    public class Price4EntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The owner path in the name keeps this Price mapping separate from other uses of the
            // same shared Price class. The counts must match the additions below: three
            // properties, one foreign key and one key.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.AssetHistory.Warranty#Warranty.WarrantyCost#Price",
                typeof(Price),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                indexerPropertyInfo: null,
                propertyCount: 3,
                foreignKeyCount: 1,
                unnamedIndexCount: 0,
                keyCount: 1);

            // A shadow key column with no CLR member. Writing a new value after saving throws, and
            // 0L is the sentinel treated as unset.
            var WarrantyAssetHistoryId = runtimeEntityType.AddProperty(
                "WarrantyAssetHistoryId",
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

            // Currency is nullable and is converted to a string column in the database.
            runtimeEntityType.AddProperty(
                "Currency",
                typeof(InternationalCurrency?),
                typeof(Price).GetProperty("Currency", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                typeof(Price).GetField("currency", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                providerPropertyType: typeof(string));

            // Using the foreign key column as the primary key gives each warranty at most one cost
            // row.
            var key = runtimeEntityType.AddKey(
                new[] { WarrantyAssetHistoryId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Ownership is required and cascades, so deleting the warranty deletes its cost. The
            // unique flag keeps the relationship one-to-one.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("WarrantyAssetHistoryId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("AssetHistoryId") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // The navigation is declared on Warranty and backed by the warrantyCost field. With
            // eagerLoaded set, queries load the cost automatically with each warranty.
            principalEntityType.AddNavigation("WarrantyCost", runtimeForeignKey, onDependent: false, clrType: typeof(Price), propertyInfo: typeof(Warranty).GetProperty("WarrantyCost", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly), fieldInfo: typeof(Warranty).GetField("warrantyCost", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly), eagerLoaded: true);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The cost columns live in the owner's AssetHistory table. The null annotations mean
            // no function, schema, SQL query or view mapping applies.
            runtimeEntityType.AddAnnotation("Relational:TableName", "AssetHistory");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
