/*
 * Builds Entity Framework Core runtime metadata for the Price value that a ChargeSummary holds
 * through its GrandTotal navigation, as an owned entity type that shares the Price CLR class with
 * other owned uses. Create defines the type, its three properties and its primary key.
 * CreateForeignKey1 then links the type to the owning ChargeSummary and adds the GrandTotal
 * navigation on the owner. It relies on the ChargeSummaryWTId property from Create and on a key
 * over the principal's WTId already existing. CreateAnnotations maps the type to table WT as a
 * separate step.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.Json;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class Price31EntityType
    {
        /// <summary>
        /// The name carries the owner and navigation path because sharedClrType lets several entity
        /// types use Price, and each one needs a distinct name. The counts passed match what this
        /// method and CreateForeignKey1 add: three properties, one foreign key and one key.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // With this change tracking strategy, EF Core expects Price to raise
            // INotifyPropertyChanging and INotifyPropertyChanged events instead of comparing
            // snapshots, while still keeping original values.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.WT.ChargeSummary#ChargeSummary.GrandTotal#Price",
                typeof(global::LordaLin.Imms.Data.Entities.Price),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                indexerPropertyInfo: null,
                propertyBag: false,
                propertyCount: 3,
                foreignKeyCount: 1,
                unnamedIndexCount: 0,
                keyCount: 1);

            // No CLR property or field backs this shadow property, so its value lives only in the
            // change tracker. It serves as both key and foreign key: for a ChargeSummary with WTId
            // 42, it holds 42. The sentinel 0 marks it as unset, and Throw makes any change after
            // the row is saved an error.
            var wTId = runtimeEntityType.AddProperty(
                "ChargeSummaryWTId",
                typeof(long),
                propertyInfo: null,
                fieldInfo: null,
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Field access makes EF Core read and write the private amount field directly,
            // bypassing the Amount property's accessors.
            var amount = runtimeEntityType.AddProperty(
                "Amount",
                typeof(decimal?),
                typeof(global::LordaLin.Imms.Data.Entities.Price).GetProperty("Amount", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                typeof(global::LordaLin.Imms.Data.Entities.Price).GetField("amount", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                PropertyAccessMode.Field,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save);

            // The string provider type means the Currency enum is persisted as text, and nullable
            // allows a Price with no currency.
            var currency = runtimeEntityType.AddProperty(
                "Currency",
                typeof(global::LordaLin.Imms.Client.InternationalCurrency?),
                typeof(global::LordaLin.Imms.Data.Entities.Price).GetProperty("Currency", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                typeof(global::LordaLin.Imms.Data.Entities.Price).GetField("currency", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                PropertyAccessMode.Field,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                providerPropertyType: typeof(string));

            // Because the key reuses the owner's key value, each ChargeSummary can have at most
            // one GrandTotal Price.
            var key = runtimeEntityType.AddKey(
                new[] { wTId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // FindProperty and FindKey results are dereferenced with !, so Create must have run
            // and the principal must already have a key on WTId, or this call fails. Cascade
            // together with ownership removes the Price when its ChargeSummary is deleted. With
            // requiredDependent false, GrandTotal may be null.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ChargeSummaryWTId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("WTId")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true,
                requiredDependent: false,
                unique: true,
                ownership: true);

            // The navigation is added to the principal side. FieldDuringConstruction sets
            // _grandTotal directly while materializing and uses the GrandTotal property otherwise.
            // With eagerLoaded, queries for ChargeSummary bring GrandTotal along without an
            // explicit Include.
            var grandTotal = principalEntityType.AddNavigation("GrandTotal",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::LordaLin.Imms.Data.Entities.Price),
                typeof(global::LordaLin.Imms.Data.Entities.ChargeSummary).GetProperty("GrandTotal", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                typeof(global::LordaLin.Imms.Data.Entities.ChargeSummary).GetField("_grandTotal", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                PropertyAccessMode.FieldDuringConstruction,
                eagerLoaded: true,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // The null entries state that this type maps to no function, schema, raw SQL query or
            // view; only the table name carries a value.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The Amount, Currency and key columns of this Price are read from and written to
            // table WT.
            runtimeEntityType.AddAnnotation("Relational:TableName", "WT");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);

        }
    }
}
