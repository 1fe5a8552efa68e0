/*
 * Wires the ServiceTerms entity's PaymentTermsId foreign key to PaymentTerms and maps the entity
 * to its table. CreateForeignKey1 needs a PaymentTermsId property already on the declaring type
 * and an Id key on PaymentTerms.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;

namespace LordaLin.Imms.CompiledModel;

/// <summary>
///     Internal data structure to hold the static model data that describes this entity.
/// </summary>
[global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
public partial class ServiceTermsEntityType
{
    public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
    {
        // Restrict blocks deleting a PaymentTerms that ServiceTerms rows still reference, instead
        // of cascading the delete to them.
        var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("PaymentTermsId")! },
            principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
            principalEntityType,
            deleteBehavior: DeleteBehavior.Restrict);

        // This method adds only the dependent-side navigation, backed by _paymentTerms, and no
        // inverse navigation on PaymentTerms.
        var paymentTerms = declaringEntityType.AddNavigation("PaymentTerms",
            runtimeForeignKey,
            onDependent: true,
            typeof(global::LordaLin.Imms.Data.Entities.PaymentTerms),
            propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ServiceTerms).GetProperty("PaymentTerms", BindingFlags.Public | BindingFlags.DeclaredOnly | BindingFlags.Instance),
            fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ServiceTerms).GetField("_paymentTerms", BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
            propertyAccessMode: PropertyAccessMode.Field);
        return runtimeForeignKey;
    }

    public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
    {
        runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
        // TPH stores the whole ServiceTerms type hierarchy in the single ServiceTerms table, with
        // each row's type told apart by a discriminator.
        runtimeEntityType.AddAnnotation("Relational:MappingStrategy", "TPH");
        runtimeEntityType.AddAnnotation("Relational:Schema", null);
        runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
        runtimeEntityType.AddAnnotation("Relational:TableName", "ServiceTerms");
        runtimeEntityType.AddAnnotation("Relational:ViewName", null);
        runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
    }
}
