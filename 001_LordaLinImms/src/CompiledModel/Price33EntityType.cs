/*
 * Adds to an Entity Framework Core runtime model the owned Price held by a ChargeSummary in
 * TotalMaterialUsage, stored in the owner's WT table. Create builds the entity type and its key.
 * CreateForeignKey1 then ties that key to the owner and adds the owner's navigation.
 * CreateAnnotations sets the table mapping. Create must run before CreateForeignKey1, because the
 * foreign key looks up ChargeSummaryWTId by name.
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
    public class Price33EntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // Price is a shared CLR type, so this string, not typeof(Price), identifies this owned
            // entry. The counts match the three properties, one key and one foreign key added
            // below.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.WT.ChargeSummary#ChargeSummary.TotalMaterialUsage#Price",
                typeof(global::LordaLin.Imms.Data.Entities.Price),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 3,
                namedIndexCount: 0,
                foreignKeyCount: 1,
                unnamedIndexCount: 0,
                keyCount: 1);

            // Shadow property with no CLR member that serves as both primary key and foreign key.
            // Throw rejects changing it after save, and a value of 0 counts as not yet set.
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
            // Nullable enum read through the currency field and stored with a string provider
            // type.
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
            // One-to-one ownership: deleting the ChargeSummary cascades to this Price. The
            // null-forgiving lookups fail if the owner lacks a WTId property and key.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ChargeSummaryWTId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("WTId")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // The navigation lives on the owner and uses the _totalMaterialUsage backing field.
            // Because it is eager loaded, ChargeSummary queries bring it without Include.
            principalEntityType.AddNavigation("TotalMaterialUsage",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::LordaLin.Imms.Data.Entities.Price),
                typeof(global::LordaLin.Imms.Data.Entities.ChargeSummary).GetProperty("TotalMaterialUsage", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                typeof(global::LordaLin.Imms.Data.Entities.ChargeSummary).GetField("_totalMaterialUsage", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                eagerLoaded: true);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Only the table name is set, to the owner's WT table, so these columns share the
            // owner's row.
            runtimeEntityType.AddAnnotation("Relational:TableName", "WT");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
