/*
 * Builds the owned Price that holds a BillableLabor's hourly rate, stored in the BillableLabor
 * table and reached through the HourlyRate navigation. Create registers the type with a shadow
 * BillableLaborId key, Amount and Currency, and makes that column the primary key.
 * CreateForeignKey1 then reuses BillableLaborId as a required, unique foreign key to the owner's
 * Id and adds the navigation. CreateAnnotations points the type at its owner's table, and
 * CreateForeignKey1 depends on Create having added BillableLaborId first.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class Price8EntityType
    {
        // <summary>
        //  Creates and configures the <see cref="RuntimeEntityType" />.
        // </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // Because Price is also mapped as other owned types, this one is told apart by the
            // owner.navigation#type name; propertyCount 3, foreignKeyCount 1 and keyCount 1 must
            // stay equal to what is actually added.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.BillableLabor.HourlyRate#Price",
                typeof(LordaLin.Imms.Data.Entities.Price),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 3,
                foreignKeyCount: 1,
                keyCount: 1);

            // Shadow key: it exists only in the model and change tracker, not on Price; 0 is the
            // sentinel for a new row, and changing it after saving throws.
            var billableLaborId = runtimeEntityType.AddProperty(
                "BillableLaborId",
                typeof(long),
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);
            runtimeEntityType.AddProperty(
                "Amount",
                typeof(decimal?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.Price).GetProperty("Amount", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.Price).GetField("amount", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Static)!,
                propertyAccessMode: PropertyAccessMode.Field);
            // Currency goes to the database as a string through the provider type, and nullable
            // allows rows with no currency.
            runtimeEntityType.AddProperty(
                "Currency",
                typeof(LordaLin.Imms.Client.InternationalCurrency?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.Price).GetProperty("Currency", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.Price).GetField("currency", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Static)!,
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));

            // Keying on the owner's id limits each BillableLabor to one HourlyRate.
            var key = runtimeEntityType.AddKey(
                new[] { billableLaborId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // The same BillableLaborId column is both key and foreign key; ownership with Cascade
            // means the rate is deleted with its labor row.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("BillableLaborId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // HourlyRate is read and written through the BillableLabor field hourlyRate
            // (PropertyAccessMode.Field), and eagerLoaded includes the rate automatically in
            // queries for the owner.
            var hourlyRateNavigation = principalEntityType.AddNavigation("HourlyRate",
                runtimeForeignKey,
                onDependent: false,
                clrType: typeof(LordaLin.Imms.Data.Entities.Price),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.BillableLabor).GetProperty("HourlyRate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.BillableLabor).GetField("hourlyRate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Static),
                propertyAccessMode: PropertyAccessMode.Field,
                eagerLoaded: true);
            return runtimeForeignKey;
        }

        /// <summary>
        ///     Performs the configuration of the relational annotations on the <see cref="RuntimeEntityType" />.
        /// </summary>
        /// <remarks>
        ///     This method is called from OnModelCreating when using runtime configuration and
        ///     as part of model finalization when using compiled configuration.
        /// </remarks>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name matches the owner's, so the rate shares the BillableLabor row instead
            // of getting a separate table.
            runtimeEntityType.AddAnnotation("Relational:TableName", "BillableLabor");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
