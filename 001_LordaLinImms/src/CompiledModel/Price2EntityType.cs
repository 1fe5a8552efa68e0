/*
 * Registers, in an Entity Framework Core compiled runtime model, the owned Price value held in a
 * Lease's LeaseCost, with the Lease type named under AssetHistory. Create adds the entity type
 * with its key column, Amount and Currency. CreateForeignKey1 then ties that key to the owning
 * Lease type's AssetHistoryId key and adds the LeaseCost navigation. CreateAnnotations maps the
 * type to the AssetHistory table, so its columns share rows with the owner. Create must run before
 * CreateForeignKey1, because CreateForeignKey1 looks up the LeaseAssetHistoryId property that
 * Create adds.
 */
using System.Reflection;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using LordaLin.Imms.Data.Entities;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class Price2EntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The name, not the CLR type, identifies this entry: sharedClrType lets the same Price
            // class back several entity types, each under its own path-like name. The counts size
            // the type's internal collections and match the three properties, one foreign key and
            // one key added below.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.AssetHistory.Lease#Lease.LeaseCost#Price",
                typeof(Price),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 3,
                foreignKeyCount: 1,
                keyCount: 1);

            // Shadow property with no CLR member that holds the owner's id as both primary and
            // foreign key. Throw means changing it after the row is saved raises an error, and 0
            // is the sentinel EF treats as not yet set.
            var leaseAssetHistoryIdProperty = runtimeEntityType.AddProperty(
                "LeaseAssetHistoryId",
                typeof(long),
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);
            // Field access makes EF read and write the private amount field directly instead of
            // going through the Amount property's accessors.
            var amountProperty = runtimeEntityType.AddProperty(
                "Amount",
                typeof(decimal?),
                propertyInfo: typeof(Price).GetProperty("Amount", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Price).GetField("amount", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            // providerPropertyType makes the enum travel to the database as a string, and nullable
            // allows a Price with no currency.
            runtimeEntityType.AddProperty(
                "Currency",
                typeof(InternationalCurrency?),
                propertyInfo: typeof(Price).GetProperty("Currency", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Price).GetField("currency", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));

            // The key is the owner id alone, so each owner has at most one LeaseCost Price.
            var key = runtimeEntityType.AddKey(
                new[] { leaseAssetHistoryIdProperty });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Required, unique and ownership together make this a one-to-one owned link, and
            // Cascade deletes the Price with its owner. The principal must already have an
            // AssetHistoryId property and a key on it, because both lookups are assumed to
            // succeed.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("LeaseAssetHistoryId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("AssetHistoryId")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true,
                unique: true,
                ownership: true);
            // The navigation sits on the principal (onDependent false) and is written through the
            // backing field of the Lease.LeaseCost auto-property. Eager loading brings the Price
            // along whenever a Lease is queried.
            principalEntityType.AddNavigation("LeaseCost",
                runtimeForeignKey,
                onDependent: false,
                typeof(Price),
                propertyInfo: typeof(Lease).GetProperty("LeaseCost", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Lease).GetField("<LeaseCost>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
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
            // Only TableName is given a value. The null entries leave function, schema, SQL query
            // and view mappings unset.
            runtimeEntityType.AddAnnotation("Relational:TableName", "AssetHistory");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
