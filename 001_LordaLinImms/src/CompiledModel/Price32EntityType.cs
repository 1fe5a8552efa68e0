/*
 * Sets up Entity Framework Core runtime metadata for the Price reached from ChargeSummary through
 * TotalBillableLaborCharge, as an owned entity type that reuses the shared Price CLR class. Create
 * adds the type with its shadow key, Amount and Currency properties and makes the key primary.
 * CreateForeignKey1 must come afterwards: it looks up ChargeSummaryWTId and the principal's WTId
 * key, then ties them with an owning one-to-one foreign key and puts the TotalBillableLaborCharge
 * navigation on ChargeSummary. CreateAnnotations records table WT for the type.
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
    public class Price32EntityType
    {
        /// <summary>
        /// The owner and navigation in the name keep this type apart from other owned types built
        /// on Price. The property, foreign key and key counts equal those added here and in
        /// CreateForeignKey1.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // This strategy needs Price to send property changing and changed notifications, and
            // EF Core also retains original values for each property.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.WT.ChargeSummary#ChargeSummary.TotalBillableLaborCharge#Price",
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

            // No CLR member backs this property, so the change tracker alone holds it. It copies
            // the owner's key: a ChargeSummary with WTId 7 gives this Price a ChargeSummaryWTId of
            // 7. A value of 0 counts as not set, and modifying it once saved throws.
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

            // EF Core goes through the private amount field for reads and writes, so any logic in
            // the Amount property does not run during loads or saves.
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

            // Currency is converted to a string for storage and may be null.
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

            // Making the owner's key value the primary key limits each ChargeSummary to a single
            // TotalBillableLaborCharge Price.
            var key = runtimeEntityType.AddKey(
                new[] { wTId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // The ! operators assume Create has already added ChargeSummaryWTId and that the
            // principal has a key on WTId; otherwise the lookup fails here. A unique, owning
            // foreign key with Cascade deletes this Price along with its ChargeSummary. With
            // requiredDependent false, the navigation may be left null.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ChargeSummaryWTId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("WTId")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true,
                requiredDependent: false,
                unique: true,
                ownership: true);

            // The navigation lives on ChargeSummary. During materialization it writes
            // _totalBillableLaborCharge directly, and at other times it uses the
            // TotalBillableLaborCharge property. Eager loading returns this Price with every
            // ChargeSummary query without an Include.
            var totalBillableLaborCharge = principalEntityType.AddNavigation("TotalBillableLaborCharge",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::LordaLin.Imms.Data.Entities.Price),
                typeof(global::LordaLin.Imms.Data.Entities.ChargeSummary).GetProperty("TotalBillableLaborCharge", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                typeof(global::LordaLin.Imms.Data.Entities.ChargeSummary).GetField("_totalBillableLaborCharge", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                PropertyAccessMode.FieldDuringConstruction,
                eagerLoaded: true,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // The null values mark the type as not mapped to a function, schema, SQL query or
            // view.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The columns for this Price are stored in table WT.
            runtimeEntityType.AddAnnotation("Relational:TableName", "WT");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);

        }
    }
}
