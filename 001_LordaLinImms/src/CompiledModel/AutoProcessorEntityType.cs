/*
 * Adds AutoProcessor's two optional links to User, one for the creator and one for the last
 * updater, together with its relational annotations. Each foreign key method expects AutoProcessor
 * to already have its CreatedById or UpdatedById property, and User to have its key on Id. The
 * annotations map the whole AutoProcessor hierarchy to the single AutoProcessor table.
 */
namespace LordaLin.Imms.CompiledModel;

[global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
public partial class AutoProcessorEntityType
{
    public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
    {
        // There is no required flag, so the link is optional. With SetNull, deleting a user clears
        // CreatedById on the processors that user created instead of deleting those processors.
        var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CreatedById")! }, principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!, principalEntityType,
            deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull);

        declaringEntityType.AddNavigation("CreatedBy", runtimeForeignKey, onDependent: true, typeof(global::LordaLin.Imms.Data.Entities.User), propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AutoProcessor).GetProperty("CreatedBy", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AutoProcessor).GetField("createdBy", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

        return runtimeForeignKey;
    }

    public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
    {
        // Follows the same pattern for the updater: deleting that user sets UpdatedById to null,
        // so a processor can outlive both of its users.
        var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("UpdatedById")! }, principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!, principalEntityType,
            deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull);

        declaringEntityType.AddNavigation("UpdatedBy", runtimeForeignKey, onDependent: true, typeof(global::LordaLin.Imms.Data.Entities.User), propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AutoProcessor).GetProperty("UpdatedBy", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AutoProcessor).GetField("updatedBy", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

        return runtimeForeignKey;
    }

    public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
    {
        runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
        // TPH stores the rows of every type in the hierarchy in this one table.
        runtimeEntityType.AddAnnotation("Relational:MappingStrategy", @"TPH");
        runtimeEntityType.AddAnnotation("Relational:Schema", null);
        runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
        runtimeEntityType.AddAnnotation("Relational:TableName", @"AutoProcessor");
        runtimeEntityType.AddAnnotation("Relational:ViewName", null);
        runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
    }
}
