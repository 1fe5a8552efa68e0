/*
 * Describes the Price value held in Invoice.Total as runtime metadata, so that it is stored as an
 * owned one-to-one part of an Invoice. Create builds the entity type with three properties and a
 * key on InvoiceId. CreateForeignKey1 ties that InvoiceId to the Invoice key Id and adds the Total
 * navigation. CreateAnnotations maps the type onto the Invoice table. Create must run before
 * CreateForeignKey1, because its FindProperty lookups with ! expect InvoiceId and Id to exist
 * already.
 */
namespace LordaLin.Imms.CompiledModel
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class Price13EntityType
    {
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType? baseEntityType = null)
        {
            // Price is a shared CLR type, so this owned use is told apart by the name ending in
            // Total#Price, not by the CLR type. The tracking strategy relies on Price raising
            // changing and changed notifications. The three counts match the properties, foreign
            // key and key added below.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.Invoice.Total#Price",
                typeof(global::LordaLin.Imms.Data.Entities.Price),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 3,
                foreignKeyCount: 1,
                keyCount: 1);

            // InvoiceId has no property or field info, so it lives only in EF Core state and not
            // on Price. It is both primary key and foreign key. Sentinel 0 counts as unset, and
            // Throw makes changing it after a save an error.
            var invoiceId = runtimeEntityType.AddProperty(
                "InvoiceId",
                typeof(long),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Field access means EF Core reads and writes the amount field directly rather than
            // the Amount property; Never means the database supplies no value.
            var amount = runtimeEntityType.AddProperty(
                "Amount",
                typeof(decimal?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Price).GetProperty("Amount", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Price).GetField("amount", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never);

            // The nullable InternationalCurrency enum has a string provider type, so its column
            // holds text rather than a number.
            var Currency = runtimeEntityType.AddProperty(
                "Currency",
                typeof(global::LordaLin.Imms.Client.InternationalCurrency?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Price).GetProperty("Currency", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Price).GetField("currency", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never);

            // Keying on InvoiceId alone allows at most one Total per Invoice, matching the unique
            // foreign key below.
            var key = runtimeEntityType.AddKey(
                new[] { invoiceId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // Unique, required and ownership together make Total a one-to-one owned dependent.
            // Cascade removes it with its Invoice. Id must already be a key on Invoice, or FindKey
            // returns null.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("InvoiceId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // onDependent false places the navigation on Invoice. eagerLoaded makes Total load
            // with each Invoice without an Include.
            principalEntityType.AddNavigation("Total",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::LordaLin.Imms.Data.Entities.Price),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetProperty("Total", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetField("_Total", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                eagerLoaded: true);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // The null annotations leave the type unmapped to any function, view or raw SQL query
            // and in the default schema.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Naming the owner's table puts Amount and Currency in the Invoice row, with InvoiceId
            // matching Id.
            runtimeEntityType.AddAnnotation("Relational:TableName", "Invoice");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
