/*
 * Adds to an EF Core runtime model the Price that an Invoice owns as its Discount, keyed by a
 * model-only InvoiceId. Create builds the entity type, its three properties and its primary key.
 * CreateForeignKey1 links that key to the Invoice's Id key and puts the Discount navigation on
 * Invoice. CreateAnnotations sets the table mapping. The foreign key step looks up InvoiceId and
 * Id by name, so it needs Create to have run first and the Invoice type to have a key on Id.
 */
using System;
using System.Reflection;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
using Microsoft.EntityFrameworkCore.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class Price10EntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // Because Price is registered as a shared CLR type, this Discount entry is identified
            // by its full name string rather than its class.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.Invoice.Discount#Price",
                typeof(Price),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 3,
                foreignKeyCount: 1,
                keyCount: 1);

            // InvoiceId has no property or field on Price, so it lives only in the model. It may
            // not change once saved, and a value of 0 counts as unset.
            var invoiceId = runtimeEntityType.AddProperty(
                "InvoiceId",
                typeof(long),
                propertyInfo: (PropertyInfo?)null,
                fieldInfo: (FieldInfo?)null,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            var amount = runtimeEntityType.AddProperty(
                "Amount",
                typeof(Nullable<decimal>),
                propertyInfo: typeof(Price).GetProperty("Amount", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(Price).GetField("amount", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));

            // Currency is stored in the database as a string, so enum values are persisted by
            // their text and null is allowed.
            runtimeEntityType.AddProperty(
                "Currency",
                typeof(Nullable<InternationalCurrency>),
                propertyInfo: typeof(Price).GetProperty("Currency", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(Price).GetField("currency", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                nullable: true,
                providerPropertyType: typeof(string));

            // Keying on the owner's id lets each Invoice hold at most one Discount.
            var key = runtimeEntityType.AddKey(
                new[] { invoiceId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Required, unique ownership with cascade delete binds the Discount to exactly one
            // Invoice and deletes it with that Invoice.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("InvoiceId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // The navigation lives on Invoice and is set through the _Discount field. eagerLoaded
            // means every Invoice query also loads it.
            principalEntityType.AddNavigation("Discount", runtimeForeignKey, onDependent: false, typeof(Price),
                propertyInfo: typeof(Invoice).GetProperty("Discount", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(Invoice).GetField("_Discount", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                eagerLoaded: true);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name is the only annotation with a value, so the Discount columns map into
            // the Invoice table.
            runtimeEntityType.AddAnnotation("Relational:TableName", "Invoice");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
