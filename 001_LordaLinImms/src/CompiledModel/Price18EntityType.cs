/*
 * Builds the runtime metadata for the Price value that each InvoiceItem owns as its UnitPrice,
 * following the same steps as the TotalPrice mapping. Create adds the owned type with a shadow
 * InvoiceItemId key, CreateForeignKey1 links that key to InvoiceItem's Id and adds the UnitPrice
 * navigation, and CreateAnnotations places its columns in the InvoiceItem table. The foreign key
 * step resolves properties by name, so both entity types must be built before it is called.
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
    public class Price18EntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The owner and navigation in the name tell this entity apart from the TotalPrice one
            // that uses the same Price class.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.InvoiceItem.UnitPrice#Price",
                typeof(Price),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 3,
                foreignKeyCount: 1,
                keyCount: 1);

            // No CLR property or field backs this key, so the change tracker holds it; zero means
            // not yet set, and it cannot change once saved.
            var invoiceItemId = runtimeEntityType.AddProperty(
                "InvoiceItemId",
                typeof(long),
                propertyInfo: null,
                fieldInfo: null,
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Nullable in the class, yet required in the database; the private amount field is
            // used for access instead of the property.
            runtimeEntityType.AddProperty(
                "Amount",
                typeof(decimal?),
                propertyInfo: typeof(Price).GetProperty("Amount", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Price).GetField("amount", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: false);

            // Enum values are persisted as strings, and the column allows null.
            runtimeEntityType
                .AddProperty(
                    "Currency",
                    typeof(InternationalCurrency?),
                    propertyInfo: typeof(Price).GetProperty("Currency", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                    fieldInfo: typeof(Price).GetField("currency", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                    propertyAccessMode: PropertyAccessMode.Field,
                    nullable: true,
                    providerPropertyType: typeof(string));

            // A primary key of the owner's id alone allows exactly one UnitPrice row per
            // InvoiceItem.
            var key = runtimeEntityType.AddKey(
                new[] { invoiceItemId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Ownership with cascade delete removes the UnitPrice together with its InvoiceItem,
            // and unique limits each owner to one.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("InvoiceItemId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // Placed on the principal, filled through the _UnitPrice field, and eager loaded so
            // every InvoiceItem query brings its unit price along.
            principalEntityType.AddNavigation("UnitPrice",
                runtimeForeignKey,
                onDependent: false,
                typeof(Price),
                propertyInfo: typeof(InvoiceItem).GetProperty("UnitPrice", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(InvoiceItem).GetField("_UnitPrice", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                eagerLoaded: true);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Mapping to the owner's table stores these columns inside the InvoiceItem row; the
            // other entries are explicitly null.
            runtimeEntityType.AddAnnotation("Relational:TableName", "InvoiceItem");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
