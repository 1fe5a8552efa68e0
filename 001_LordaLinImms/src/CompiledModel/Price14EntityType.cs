/*
 * Sets up runtime metadata for the Price value stored in Invoice.TotalBillableLabor, kept as an
 * owned one-to-one part of its Invoice beside the other owned Price uses. Create adds the entity
 * type, its shadow InvoiceId key and the Amount and Currency columns. CreateForeignKey1 links
 * InvoiceId to Invoice.Id and registers the TotalBillableLabor navigation on Invoice.
 * CreateAnnotations places the columns in the Invoice table. The foreign key step needs Create to
 * have run first and needs Invoice to already have its Id key.
 */
namespace LordaLin.Imms.CompiledModel
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class Price14EntityType
    {
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType? baseEntityType = null)
        {
            // The TotalBillableLabor#Price name is what separates this type from other owned Price
            // types, since sharedClrType lets several entity types share the Price class. EF Core
            // depends on Price sending change notifications while still keeping original values.
            // The counts must stay equal to the properties, keys and foreign keys added below.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.Invoice.TotalBillableLabor#Price",
                typeof(global::LordaLin.Imms.Data.Entities.Price),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 3,
                foreignKeyCount: 1,
                keyCount: 1);

            // Shadow property: with no CLR member, EF Core keeps InvoiceId in its own state,
            // copying it from the owner. A value of 0 is taken as unset, and altering it once
            // saved throws.
            var invoiceId = runtimeEntityType.AddProperty(
                "InvoiceId",
                typeof(long),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);

            // EF Core uses the amount backing field, not the Amount property. No value is
            // generated for it on insert or update.
            var amount = runtimeEntityType.AddProperty(
                "Amount",
                typeof(decimal?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Price).GetProperty("Amount", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Price).GetField("amount", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never);

            // Currency is nullable and its provider type is string, so it is written and read as
            // text.
            var Currency = runtimeEntityType.AddProperty(
                "Currency",
                typeof(global::LordaLin.Imms.Client.InternationalCurrency?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Price).GetProperty("Currency", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Price).GetField("currency", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never);

            // Because InvoiceId is the whole key, each Invoice can have only one
            // TotalBillableLabor.
            var key = runtimeEntityType.AddKey(
                new[] { invoiceId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // The foreign key reuses the key property, so each owned row shares its owner's
            // identity. Ownership with unique and required marks a one-to-one owned dependent.
            // Deleting an Invoice cascades to it. A missing InvoiceId or Id would throw at the !
            // operators.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("InvoiceId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // The navigation lives on Invoice (onDependent false) and uses the _TotalBillableLabor
            // field. eagerLoaded means queries for Invoice bring it along automatically.
            principalEntityType.AddNavigation("TotalBillableLabor",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::LordaLin.Imms.Data.Entities.Price),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetProperty("TotalBillableLabor", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Invoice).GetField("_TotalBillableLabor", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                eagerLoaded: true);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // Nulls state that no function, schema, SQL query, view or view schema applies.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Sharing the Invoice table means both owned Price types and Invoice occupy one row,
            // keyed by the invoice Id.
            runtimeEntityType.AddAnnotation("Relational:TableName", "Invoice");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
