/*
 * Creates the EF Core compiled-model metadata for the MaterializedPath owned by ProblemCause.
 * Create registers the type with a shadow key and a Path column. CreateForeignKey1 connects it to
 * its owner and adds the owner-side navigation. CreateAnnotations places it in the owner's table.
 * The order matters: CreateForeignKey1 finds the "ProblemCauseId" property that Create adds, and
 * it expects the principal to already hold an "Id" key.
 */
using System.Reflection;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class MaterializedPath4EntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // Because the MaterializedPath class is shared across owners, the name before "#"
            // identifies this mapping. The counts reserve room for the two properties, one foreign
            // key, one index and one key below. The count of navigations is 0 because the
            // navigation belongs to ProblemCause.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.ProblemCause.MaterializedPath#MaterializedPath",
                typeof(LordaLin.Imms.Data.Entities.MaterializedPath),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 2,
                navigationCount: 0,
                complexPropertyCount: 0,
                foreignKeyCount: 1,
                unnamedIndexCount: 1,
                keyCount: 1);

            // This shadow property has no property or field behind it and holds the owner's id. It
            // may not change after saving (Throw), and 0 is the sentinel for unset.
            var ProblemCauseId = runtimeEntityType.AddProperty(
                "ProblemCauseId",
                typeof(long),
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            var Path = runtimeEntityType.AddProperty(
                "Path",
                typeof(string),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.MaterializedPath).GetProperty("Path", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.MaterializedPath).GetField("path", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.Field);

            // Using the owner id as the key means each ProblemCause has at most one path.
            var key = runtimeEntityType.AddKey(
                new[] { ProblemCauseId });
            runtimeEntityType.SetPrimaryKey(key);
            // This index is unique, so a Path value can belong to only one ProblemCause.
            var index = runtimeEntityType.AddIndex(
                new[] { Path },
                unique: true);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // The owned relationship is one-to-one and required, and Cascade removes the path when
            // its ProblemCause is deleted.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ProblemCauseId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // Access goes through the materializedPath field of HierarchicalObject<ProblemCause>.
            // The eagerLoaded flag makes the path load with every ProblemCause.
            var MaterializedPath = principalEntityType.AddNavigation("MaterializedPath",
                runtimeForeignKey,
                onDependent: false,
                typeof(LordaLin.Imms.Data.Entities.MaterializedPath),
                propertyInfo: typeof(HierarchicalObject<LordaLin.Imms.Data.Entities.ProblemCause>).GetProperty("MaterializedPath", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public),
                fieldInfo: typeof(HierarchicalObject<LordaLin.Imms.Data.Entities.ProblemCause>).GetField("materializedPath", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic),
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
            // The owned type shares its owner's table, so Path is stored in the ProblemCause row.
            // The null values leave schema, view, function and SQL query unset.
            runtimeEntityType.AddAnnotation("Relational:TableName", "ProblemCause");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
