/*
 * Describes to Entity Framework Core's runtime model the owned Price that an Invoice exposes as
 * TotalMiscellaneousUsage, stored inside the Invoice table. Create adds the entity type, its
 * properties and its primary key. CreateForeignKey1 connects that key to Invoice.Id and registers
 * the navigation on Invoice. CreateAnnotations fixes the table name. Create has to run first,
 * since CreateForeignKey1 looks up the InvoiceId property that Create adds.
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
    public class Price16EntityType
    {
        /// <summary>
        /// Returns the entity type so it can be handed to CreateForeignKey1 as the declaring side
        /// and to CreateAnnotations.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // Price is a shared CLR type, also used for TotalMaterialUsage#Price, so this entity
            // is found by its name string. The declared counts of 3 properties, 1 foreign key and
            // 1 key equal the members added below.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.Invoice.TotalMiscellaneousUsage#Price",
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

            // InvoiceId has no CLR member, so its value is kept only by the change tracker. A
            // value of 0 means not yet set, and changing it once saved throws.
            var InvoiceId = runtimeEntityType.AddProperty(
                "InvoiceId",
                typeof(long),
                propertyInfo: null,
                fieldInfo: null,
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);
            // Amount is read and written through the private amount field, not through its
            // property.
            var Amount = runtimeEntityType.AddProperty(
                "Amount",
                typeof(decimal?),
                propertyInfo: typeof(Price).GetProperty("Amount", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Price).GetField("amount", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            // Currency is an optional enum that is persisted as a string column, and null maps to
            // null.
            var Currency = runtimeEntityType.AddProperty(
                "Currency",
                typeof(Nullable<InternationalCurrency>),
                propertyInfo: typeof(Price).GetProperty("Currency", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Price).GetField("currency", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));
            // Keying on InvoiceId alone allows one miscellaneous-usage Price for each Invoice.
            var key = runtimeEntityType.AddKey(
                new[] { InvoiceId });
            runtimeEntityType.SetPrimaryKey(key);
            return runtimeEntityType;
        }

        /// <summary>
        /// The ! lookups require InvoiceId on the declaring type and an Id property with a key on
        /// the principal. This makes a unique, owned relation that cascades deletes from the
        /// Invoice. A Price cannot exist without an Invoice, but an Invoice may lack this Price.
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
            // The navigation sits on the Invoice side, uses the _TotalMiscellaneousUsage field and
            // is eager-loaded, so querying an Invoice brings this Price along.
            var TotalMiscellaneousUsage = principalEntityType.AddNavigation("TotalMiscellaneousUsage",
                runtimeForeignKey,
                onDependent: false,
                typeof(Price),
                propertyInfo: typeof(Invoice).GetProperty("TotalMiscellaneousUsage", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Invoice).GetField("_TotalMiscellaneousUsage", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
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
            // Only the table name is set. Pointing it at Invoice places these columns in the
            // owner's row, with no view, function or SQL query mapping.
            runtimeEntityType.AddAnnotation("Relational:TableName", "Invoice");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
#pragma warning restore 219, 612, 618
