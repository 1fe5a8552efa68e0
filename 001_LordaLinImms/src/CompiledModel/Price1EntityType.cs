/*
 * Describes to Entity Framework Core, at run time, how the Price value behind the WarrantyCost
 * navigation of a Warranty is stored, where the Warranty is itself owned by an Asset. Create
 * registers the type with three properties and a primary key on WarrantyAssetId. CreateForeignKey1
 * ties that key to the Warranty key on AssetId as a required one-to-one ownership and adds the
 * WarrantyCost navigation. It finds properties by name, so it depends on Create having run and on
 * the Warranty already having a key on AssetId. CreateAnnotations places the columns in the Asset
 * table.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion.Internal;
using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class Price1EntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The two-level name records the owner chain Asset, then Warranty, then Price, which
            // keeps this entry apart from other uses of the same Price class.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.Asset.Warranty#Warranty.WarrantyCost#Price",
                typeof(Price),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                indexerPropertyInfo: null,
                propertyBag: false,
                propertyCount: 3,
                foreignKeyCount: 1,
                keyCount: 1);

            // WarrantyAssetId has no CLR member, so EF keeps it as a shadow value; 0 counts as
            // unset, and altering it after a save throws.
            var warrantyAssetId = runtimeEntityType.AddProperty(
                "WarrantyAssetId",
                typeof(long),
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            runtimeEntityType.AddProperty(
                "Amount",
                typeof(decimal?),
                propertyInfo: typeof(Price).GetProperty("Amount", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Price).GetField("amount", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            // Currency is converted to a string for storage and may be null.
            runtimeEntityType.AddProperty(
                "Currency",
                typeof(InternationalCurrency?),
                propertyInfo: typeof(Price).GetProperty("Currency", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Price).GetField("currency", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));

            // Using the owner's key as the primary key allows at most one Price per Warranty, so a
            // Warranty with AssetId 12 owns the Price keyed 12.
            var key = runtimeEntityType.AddKey(
                new[] { warrantyAssetId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // The principal key is on AssetId, not Id, because the Warranty is keyed by its own
            // owner's key; cascade and required delete the Price along with its Warranty.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("WarrantyAssetId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("AssetId") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // The navigation is set through the private warrantyCost field, and eager loading
            // brings the Price back with every Warranty.
            principalEntityType.AddNavigation("WarrantyCost", runtimeForeignKey,
                false,
                typeof(Price),
                typeof(Warranty).GetProperty("WarrantyCost", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                typeof(Warranty).GetField("warrantyCost", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                eagerLoaded: true);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Naming the Asset table puts the cost columns in the same row as the Asset and its
            // Warranty; the null entries leave the other relational mappings unset.
            runtimeEntityType.AddAnnotation("Relational:TableName", "Asset");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
