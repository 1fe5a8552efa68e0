/*
 * Describes to Entity Framework Core's runtime model the owned Price that hangs off an Invoice
 * through its TotalMaterialUsage navigation, and stores it in the Invoice table. Create registers
 * the entity type, its three properties and its key. CreateForeignKey1 then ties that key to the
 * Invoice's Id and adds the navigation on Invoice. CreateAnnotations sets the table mapping.
 * Create must run before CreateForeignKey1, because the foreign key looks up the InvoiceId
 * property that Create adds.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.Infrastructure;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class Price15EntityType
    {
        /// <summary>
        /// Returns the new entity type so the caller can pass it as declaringEntityType to
        /// CreateForeignKey1 and to CreateAnnotations.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // sharedClrType is true because typeof(Price) also backs the
            // TotalMiscellaneousUsage#Price type, so the name string, not the CLR type, identifies
            // this entity. The counts of 3 properties, 1 key and 1 foreign key match what this
            // class adds.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.Invoice.TotalMaterialUsage#Price",
                typeof(Price),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                indexerPropertyInfo: null,
                propertyBag: false,
                derivedTypesCount: 0,
                propertyCount: 3,
                complexPropertyCount: 0,
                foreignKeyCount: 1,
                keyCount: 1);

            // InvoiceId has neither a property nor a field, so it exists only in the model and its
            // value lives in the change tracker. A sentinel of 0 marks it as unset, and changing
            // it after a save throws.
            var InvoiceId = runtimeEntityType.AddProperty(
                "InvoiceId",
                typeof(long),
                propertyInfo: null,
                fieldInfo: null,
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);
            // Field access reads and writes the private amount field directly, bypassing the
            // Amount property's accessors.
            var Amount = runtimeEntityType.AddProperty(
                "Amount",
                typeof(decimal?),
                propertyInfo: typeof(Price).GetProperty("Amount", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Price).GetField("amount", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            // The nullable enum is converted to a string in the database, and a null Currency
            // stays null.
            var Currency = runtimeEntityType.AddProperty(
                "Currency",
                typeof(Nullable<InternationalCurrency>),
                propertyInfo: typeof(Price).GetProperty("Currency", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Price).GetField("currency", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));
            // The shadow InvoiceId is also the primary key, so there is at most one Price row per
            // Invoice.
            var key = runtimeEntityType.AddKey(
                new[] { InvoiceId });
            runtimeEntityType.SetPrimaryKey(key);
            return runtimeEntityType;
        }

        /// <summary>
        /// Both FindProperty lookups are followed by !, so the declaring type must already hold
        /// InvoiceId and the principal must hold Id with a key on it. With unique and ownership
        /// set, this is a one-to-one owned link that is deleted along with its Invoice. required
        /// makes an Invoice mandatory for the Price, while requiredDependent false lets an Invoice
        /// have no Price.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("InvoiceId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                requiredDependent: false,
                ownership: true);
            // The navigation lives on Invoice (onDependent false) and goes through the
            // _TotalMaterialUsage field. Because it is eager-loaded, the Price is read whenever
            // its Invoice is queried.
            var TotalMaterialUsage = principalEntityType.AddNavigation("TotalMaterialUsage",
                runtimeForeignKey,
                onDependent: false,
                typeof(Price),
                propertyInfo: typeof(Invoice).GetProperty("TotalMaterialUsage", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Invoice).GetField("_TotalMaterialUsage", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                eagerLoaded: true,
                lazyLoadingEnabled: true);
            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // With the table set to Invoice and the other mapping targets null, the Price columns
            // share the owning Invoice's row instead of getting a table of their own.
            runtimeEntityType.AddAnnotation("Relational:TableName", "Invoice");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
#pragma warning restore 219, 612, 618
