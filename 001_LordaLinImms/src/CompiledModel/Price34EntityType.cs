/*
 * Adds to an Entity Framework Core runtime model the owned Price that a ChargeSummary keeps in
 * TotalMiscellaneousExpense, mapped into the owner's WT table. Create sets up the entity type with
 * its key and value properties. CreateForeignKey1 joins that key to the owner's WTId key and puts
 * the navigation on ChargeSummary. CreateAnnotations then fixes the table mapping. The foreign key
 * step finds ChargeSummaryWTId by name, so Create has to run first.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.Storage.Json;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.ValueGeneration;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Diagnostics;
#pragma warning disable 219, 612, 618
#nullable enable

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class Price34EntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // Several owned entries share the Price class, so this name, built from owner,
            // navigation and target, is what distinguishes this one. The counts fit the members
            // added below.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.WT.ChargeSummary#ChargeSummary.TotalMiscellaneousExpense#Price",
                typeof(global::LordaLin.Imms.Data.Entities.Price),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 3,
                namedIndexCount: 0,
                foreignKeyCount: 1,
                unnamedIndexCount: 0,
                keyCount: 1);

            // Shadow key column that also acts as the foreign key to the owner. Saving a change to
            // it after insert throws, and 0 is the sentinel meaning unset.
            var chargeSummaryWTId = runtimeEntityType.AddProperty(
                "ChargeSummaryWTId",
                typeof(long),
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);
            runtimeEntityType.AddProperty(
                "Amount",
                typeof(decimal?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Price).GetProperty("Amount", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Price).GetField("amount", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            // Nullable enum backed by the currency field and mapped to a string column type.
            runtimeEntityType.AddProperty(
                "Currency",
                typeof(global::LordaLin.Imms.Client.InternationalCurrency?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Price).GetProperty("Currency", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Price).GetField("currency", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                providerPropertyType: typeof(string));

            var key = runtimeEntityType.AddKey(
                new[] { chargeSummaryWTId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Unique, required and owning: each ChargeSummary has at most one such Price, which is
            // deleted along with it. The ! lookups fail if the owner lacks WTId.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ChargeSummaryWTId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("WTId")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // onDependent false places this navigation on ChargeSummary, filled through
            // _totalMiscellaneousExpense. Eager loading includes it in every owner query.
            principalEntityType.AddNavigation("TotalMiscellaneousExpense",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::LordaLin.Imms.Data.Entities.Price),
                typeof(global::LordaLin.Imms.Data.Entities.ChargeSummary).GetProperty("TotalMiscellaneousExpense", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                typeof(global::LordaLin.Imms.Data.Entities.ChargeSummary).GetField("_totalMiscellaneousExpense", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                eagerLoaded: true);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // WT is the owner's table, so this Price is stored in the owner's row. The null
            // entries leave schema, views, functions and SQL queries unmapped.
            runtimeEntityType.AddAnnotation("Relational:TableName", "WT");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
