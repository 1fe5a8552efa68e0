/*
 * Registers with EF Core's runtime model the Price value held as LeaseCost by the Lease that an
 * Asset owns, so the ownership is two levels deep. Create adds the owned type with its key and its
 * two value properties. CreateForeignKey1 ties it to the Lease type and adds the navigation.
 * CreateAnnotations places its columns in the Asset table. Create must run before
 * CreateForeignKey1, and the Lease type must already have its AssetId key.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Internal;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class PriceEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The name traces the ownership path Asset, then Lease, then LeaseCost. It is needed
            // because Price is a shared CLR type, also used for BudgetItem's unit cost. The counts
            // match the three properties, one key and one foreign key defined for this type.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.Asset.Lease#Lease.LeaseCost#Price",
                typeof(global::LordaLin.Imms.Data.Entities.Price),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 3,
                foreignKeyCount: 1,
                keyCount: 1);

            // LeaseAssetId exists only in EF's state, with no member on Price. It carries the
            // owning Lease's AssetId. Zero marks it unset, and a change after saving throws.
            var leaseAssetId = runtimeEntityType.AddProperty(
                "LeaseAssetId",
                typeof(long),
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: (long)0L);

            // EF goes straight to the private amount field rather than the Amount property.
            var amount = runtimeEntityType.AddProperty(
                "Amount",
                typeof(decimal?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Price).GetProperty("Amount", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Price).GetField("amount", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            // The nullable currency enum is converted to a string column value.
            var currency = runtimeEntityType.AddProperty(
                "Currency",
                typeof(global::LordaLin.Imms.Client.InternationalCurrency?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Price).GetProperty("Currency", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Price).GetField("currency", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));

            // Keying on the lease's asset id allows at most one LeaseCost per Lease, and so per
            // Asset.
            var key = runtimeEntityType.AddKey(
                new[] { leaseAssetId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // The principal here is the Lease type, keyed by AssetId rather than by an Id. Cascade
            // deletes the cost with its lease. Uniqueness and required ownership make the link
            // one-to-one.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("LeaseAssetId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("AssetId") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // The navigation sits on Lease, backed by the LeaseCost auto-property's field. It is
            // eager loaded, so the cost arrives with the lease.
            var leaseCost = principalEntityType.AddNavigation("LeaseCost",
                runtimeForeignKey,
                    onDependent: false,
                    typeof(global::LordaLin.Imms.Data.Entities.Price),
                    propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Lease).GetProperty("LeaseCost", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                    fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Lease).GetField("<LeaseCost>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                    propertyAccessMode: PropertyAccessMode.Field,
                    eagerLoaded: true);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Both the lease and its cost are stored in the Asset table rather than tables of
            // their own. The null entries leave schema, view, function and SQL query mappings
            // unset.
            runtimeEntityType.AddAnnotation("Relational:TableName", "Asset");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
