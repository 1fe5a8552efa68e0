/*
 * Builds the runtime metadata for the Price value that each InvoiceItem owns as its TotalPrice,
 * stored in the InvoiceItem table next to its owner's columns. Create registers the owned type
 * with a shadow key column, CreateForeignKey1 ties that key to the owner's Id and adds the
 * TotalPrice navigation on InvoiceItem, and CreateAnnotations maps the type to its table.
 * CreateForeignKey1 looks up InvoiceItemId and Id by name, so both entity types must already exist
 * when it runs.
 */
using System.Reflection;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class Price17EntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The name combines owner, navigation and CLR type so that Price can back more than
            // one owned entity, such as TotalPrice and UnitPrice, which is why sharedClrType is
            // true; the counts match the three properties, one foreign key and one key added
            // below.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.InvoiceItem.TotalPrice#Price",
                typeof(Price),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 3,
                foreignKeyCount: 1,
                keyCount: 1);

            // Shadow property with no CLR member, so its value exists only in the change tracker;
            // a value of 0 counts as unset, and changing it after saving throws.
            var invoiceItemId = runtimeEntityType.AddProperty(
                "InvoiceItemId",
                typeof(long),
                propertyInfo: null,
                fieldInfo: null,
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Declared decimal? on the class but marked non-nullable, so the column is required;
            // reads and writes go through the private amount field.
            runtimeEntityType.AddProperty(
                "Amount",
                typeof(decimal?),
                propertyInfo: typeof(Price).GetProperty("Amount", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Price).GetField("amount", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: false);

            // The currency enum is stored in a nullable string column rather than as a number.
            runtimeEntityType
                .AddProperty(
                    "Currency",
                    typeof(InternationalCurrency?),
                    propertyInfo: typeof(Price).GetProperty("Currency", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                    fieldInfo: typeof(Price).GetField("currency", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                    propertyAccessMode: PropertyAccessMode.Field,
                    nullable: true,
                    providerPropertyType: typeof(string));

            // Keying on the owner's id alone means one Price row per InvoiceItem.
            var key = runtimeEntityType.AddKey(
                new[] { invoiceItemId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Cascade delete, unique and ownership together mean a TotalPrice is removed with its
            // InvoiceItem and no owner can have two.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("InvoiceItemId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // The navigation sits on InvoiceItem rather than on Price, is set through the
            // _TotalPrice field, and is loaded with every InvoiceItem query.
            principalEntityType.AddNavigation("TotalPrice",
                runtimeForeignKey,
                onDependent: false,
                typeof(Price),
                propertyInfo: typeof(InvoiceItem).GetProperty("TotalPrice", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(InvoiceItem).GetField("_TotalPrice", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                eagerLoaded: true);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Sharing the owner's table name keeps the price columns in the InvoiceItem row; the
            // null entries state that no schema, view, function or SQL query mapping applies.
            runtimeEntityType.AddAnnotation("Relational:TableName", "InvoiceItem");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
