/*
 * Registers, in Entity Framework Core's runtime model, the tax of an invoice as a Price owned by
 * Invoice and kept in the Invoice table. Create adds the entity type with its columns and shadow
 * key. CreateForeignKey1 joins it to Invoice's Id key and exposes it through Invoice's Tax
 * navigation. CreateAnnotations sets where it is stored. CreateForeignKey1 finds properties by
 * name on both types, so it must follow the creation of each.
 */
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.Storage.Json;
using Microsoft.EntityFrameworkCore.ValueGeneration;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using System.Reflection;

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class Price12EntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // Several owned entries share the Price class, so the name ending in Tax#Price is what
            // identifies this one. The declared counts agree with the three AddProperty calls, the
            // single key and the single foreign key. Under this tracking strategy Price must send
            // notifications before and after each property change.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.Invoice.Tax#Price",
                typeof(Price),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 3,
                foreignKeyCount: 1,
                keyCount: 1);

            // With neither property nor field given, InvoiceId is a shadow property. Its sentinel
            // 0 marks it as not yet set, and altering it once saved throws.
            var InvoiceId = runtimeEntityType.AddProperty(
                "InvoiceId",
                typeof(long),
                propertyInfo: null,
                fieldInfo: null,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            var Amount = runtimeEntityType.AddProperty(
                "Amount",
                typeof(decimal?),
                propertyInfo: typeof(Price).GetProperty("Amount", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Price).GetField("amount", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            // Currency may be null and is persisted through a string column.
            var Currency = runtimeEntityType.AddProperty(
                "Currency",
                typeof(InternationalCurrency?),
                propertyInfo: typeof(Price).GetProperty("Currency", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Price).GetField("currency", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                providerPropertyType: typeof(string));

            // Keying on the foreign key column allows only one tax row per invoice.
            var key = runtimeEntityType.AddKey(
                new[] { InvoiceId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Ownership plus cascade delete means removing an invoice removes its tax; required
            // and unique make the link one-to-one and mandatory.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("InvoiceId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // The navigation sits on Invoice, not on Price, and is loaded together with every
            // invoice query.
            var Tax = principalEntityType.AddNavigation("Tax",
                runtimeForeignKey,
                onDependent: false,
                typeof(Price),
                propertyInfo: typeof(Invoice).GetProperty("Tax", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Invoice).GetField("_Tax", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                eagerLoaded: true);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Sharing the Invoice table stores the tax amount and currency as columns of the
            // invoice row.
            runtimeEntityType.AddAnnotation("Relational:TableName", "Invoice");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
