/*
 * Registers, in an Entity Framework Core compiled model, the owned Price value held as the
 * EstimatedCost of an SR row. Create adds the type with a shadow SRId key and two field-backed
 * columns. CreateForeignKey1 then ties SRId to the SR Id key and adds the SR.EstimatedCost
 * navigation. CreateAnnotations maps the type to the SR table. Create must run before
 * CreateForeignKey1, which looks up the SRId property that Create adds, and the SR type's Id key
 * must already be registered by then.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal] public class Price26EntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The name, not the CLR type, identifies this entity type, and sharedClrType lets
            // Price be registered again under another name, as in the InitialEstimatedCost
            // mapping. The counts match the three properties, one key and one foreign key added
            // below.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.SR.EstimatedCost#Price",
                typeof(global::LordaLin.Imms.Data.Entities.Price),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                indexerPropertyInfo: null,
                propertyCount: 3,
                navigationCount: 0,
                complexPropertyCount: 0,
                keyCount: 1,
                foreignKeyCount: 1,
                unnamedIndexCount: 0,
                derivedTypesCount: 0);

            // SRId has no CLR property or field, so it is a shadow property whose value comes from
            // the owning SR. 0 is the sentinel treated as unset, and changing the value after a
            // save throws.
            var sRId = runtimeEntityType.AddProperty("SRId", typeof(long),
                propertyInfo: null,
                fieldInfo: null,
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0L,
                afterSaveBehavior: PropertySaveBehavior.Throw);

            // Field access makes EF read and write the amount field directly rather than going
            // through the Amount accessors.
            var amount = runtimeEntityType.AddProperty("Amount", typeof(decimal?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Price).GetProperty("Amount", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Price).GetField("amount", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field);

            // The currency enum is stored as a string column and may be null.
            var currency = runtimeEntityType.AddProperty("Currency", typeof(global::LordaLin.Imms.Client.InternationalCurrency?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Price).GetProperty("Currency", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Price).GetField("currency", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));

            // Because the key is SRId alone, each SR row can have at most one EstimatedCost price.
            var key = runtimeEntityType.AddKey(
                new[] { sRId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Makes the link an owned one-to-one: deleting an SR cascades to its price, and the
            // unique, required key lets the price share the SR row.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SRId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // With onDependent false the navigation sits on SR. eagerLoaded makes queries for SR
            // bring the price along without an explicit Include.
            var estimatedCost = principalEntityType.AddNavigation("EstimatedCost",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::LordaLin.Imms.Data.Entities.Price),
                typeof(global::LordaLin.Imms.Data.Entities.SR).GetProperty("EstimatedCost", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(global::LordaLin.Imms.Data.Entities.SR).GetField("estimatedCost", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                eagerLoaded: true);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // Only a table is mapped: there is no schema, function, SQL query or view, and the
            // table is SR itself, so the Amount and Currency columns sit beside their owner's
            // columns.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "SR");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
