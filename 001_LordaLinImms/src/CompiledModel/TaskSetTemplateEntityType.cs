/*
 * Adds three optional relationships from TaskSetTemplate to other entity types, plus its
 * relational table mapping. Each CreateForeignKey method finds an existing foreign-key property
 * and the principal's Id key by name and registers the foreign key with its delete behavior. It
 * then adds a navigation on the template side only. The template and the principal type must
 * already have those properties and keys.
 */
#pragma warning disable 219, 162

namespace LordaLin.Imms.CompiledModel
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public partial class TaskSetTemplateEntityType
    {
        /// <summary>
        /// CreatedById points at User. No required flag is passed, so the relationship is optional.
        /// SetNull means deleting the User clears CreatedById on its templates instead of deleting
        /// them. User gets no inverse navigation here.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CreatedById")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull);

            // With field access, EF assigns the loaded User straight to the private createdBy
            // field.
            var createdBy = declaringEntityType.AddNavigation("CreatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.User),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.TaskSetTemplate).GetProperty("CreatedBy", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.TaskSetTemplate).GetField("createdBy", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// StateMachineId points at EntityStateMachine and is optional, but unlike the User links
        /// it cascades. Deleting a state machine deletes every template that references it, and
        /// that in turn cascades to the templates' attribute-choice link rows.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("StateMachineId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);

            var stateMachine = declaringEntityType.AddNavigation("StateMachine",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.EntityStateMachine),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.TaskSetTemplate).GetProperty("StateMachine", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.TaskSetTemplate).GetField("stateMachine", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// A second, independent foreign key to User, through UpdatedById. CreatedBy and UpdatedBy
        /// both target User, so each relationship is told apart by its own foreign-key property.
        /// Deleting a User nulls whichever of the two references it.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey3(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("UpdatedById")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull);

            var updatedBy = declaringEntityType.AddNavigation("UpdatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.User),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.TaskSetTemplate).GetProperty("UpdatedBy", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.TaskSetTemplate).GetField("updatedBy", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// TPH mapping means the template and any types derived from it share the single
        /// TaskSetTemplate table. The null schema, view, function and SQL query entries leave it
        /// mapped to that table in the default schema.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:MappingStrategy", "TPH");
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "TaskSetTemplate");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
