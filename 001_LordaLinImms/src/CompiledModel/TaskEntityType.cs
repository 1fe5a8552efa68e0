/*
 * Builds the runtime metadata for the Task entity type. Ten static methods each link one Task
 * foreign-key property to the Id key of a principal entity type and register the matching
 * reference navigation on Task. CreateAnnotations then sets Task's relational table mapping. Every
 * method looks up properties and keys that must already exist on the entity types it is handed,
 * and each call adds new metadata rather than reading it. Two relationships, to TaskSet and
 * TaskTemplate, cascade deletes and also register inverse collections on the principal; the other
 * eight clear Task's key to null instead.
 */
#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public partial class TaskEntityType
    {
        /// <summary>
        /// Links Task.CompletedById to the principal's Id key and returns the new foreign key to
        /// the caller. The navigation declares User as its target, so the caller must pass User's
        /// runtime entity type as principalEntityType.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // FindProperty and FindKey only look up what is already there. The ! marks silence
            // nullable analysis and add no runtime check, so a missing CompletedById property or
            // Id key is not caught at this point. With SetNull, deleting User 5 keeps each Task
            // whose CompletedById is 5 and sets that value to null. CompletedById must therefore
            // be able to hold null.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CompletedById")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!, principalEntityType, deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull);

            // AddNavigation takes runtimeForeignKey, so it has to follow AddForeignKey.
            // onDependent: true puts CompletedBy on Task, the side that holds the key.
            // DeclaredOnly means the CompletedBy property must be declared on Task itself rather
            // than inherited. The private backing field must be named exactly completedBy.
            // Reflection returns null for a property or field it cannot find.
            declaringEntityType.AddNavigation("CompletedBy", runtimeForeignKey, onDependent: true, typeof(global::LordaLin.Imms.Data.Entities.User), typeof(global::LordaLin.Imms.Data.Entities.Task).GetProperty("CompletedBy", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), typeof(global::LordaLin.Imms.Data.Entities.Task).GetField("completedBy", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Same steps as CreateForeignKey1, here for the User recorded as creator.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // With SetNull, deleting the creating user keeps the Task row and only clears
            // CreatedById, so that column must accept null.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CreatedById")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!, principalEntityType, deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull);

            declaringEntityType.AddNavigation("CreatedBy", runtimeForeignKey, onDependent: true, typeof(global::LordaLin.Imms.Data.Entities.User), typeof(global::LordaLin.Imms.Data.Entities.Task).GetProperty("CreatedBy", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), typeof(global::LordaLin.Imms.Data.Entities.Task).GetField("createdBy", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey3(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // Links FormDataId to the Id key of the WorkFormData entity type with SetNull.
            // Removing that form data detaches the Task rather than deleting it.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("FormDataId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!, principalEntityType, deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull);

            // Only the Task side gets a navigation here, so WorkFormData has no collection of
            // Tasks registered by this relationship.
            declaringEntityType.AddNavigation("FormData", runtimeForeignKey, onDependent: true, typeof(global::LordaLin.Imms.Data.Entities.WorkFormData), typeof(global::LordaLin.Imms.Data.Entities.Task).GetProperty("FormData", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), typeof(global::LordaLin.Imms.Data.Entities.Task).GetField("formData", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey4(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // Links FormId to the Id key of the WorkForm entity type. SetNull keeps the Task when
            // its form is deleted.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("FormId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!, principalEntityType, deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull);

            declaringEntityType.AddNavigation("Form", runtimeForeignKey, onDependent: true, typeof(global::LordaLin.Imms.Data.Entities.WorkForm), typeof(global::LordaLin.Imms.Data.Entities.Task).GetProperty("Form", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), typeof(global::LordaLin.Imms.Data.Entities.Task).GetField("form", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey5(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // Links FormImageId to the Id key of the WorkFormImage entity type, again with
            // SetNull.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("FormImageId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!, principalEntityType, deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull);

            declaringEntityType.AddNavigation("FormImage", runtimeForeignKey, onDependent: true, typeof(global::LordaLin.Imms.Data.Entities.WorkFormImage), typeof(global::LordaLin.Imms.Data.Entities.Task).GetProperty("FormImage", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), typeof(global::LordaLin.Imms.Data.Entities.Task).GetField("formImage", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey6(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // Links LastCompletionUpdateId to the Id key of the TaskUpdate entity type with
            // SetNull. Deleting that update leaves the Task in place with no last completion
            // update set.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("LastCompletionUpdateId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!, principalEntityType, deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull);

            declaringEntityType.AddNavigation("LastCompletionUpdate", runtimeForeignKey, onDependent: true, typeof(global::LordaLin.Imms.Data.Entities.TaskUpdate), typeof(global::LordaLin.Imms.Data.Entities.Task).GetProperty("LastCompletionUpdate", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), typeof(global::LordaLin.Imms.Data.Entities.Task).GetField("lastCompletionUpdate", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey7(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // Links StatusReasonId to the Id key of the TaskStatusReason entity type. SetNull
            // keeps the Task if its reason is deleted.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("StatusReasonId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!, principalEntityType, deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull);

            declaringEntityType.AddNavigation("StatusReason", runtimeForeignKey, onDependent: true, typeof(global::LordaLin.Imms.Data.Entities.TaskStatusReason), typeof(global::LordaLin.Imms.Data.Entities.Task).GetProperty("StatusReason", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), typeof(global::LordaLin.Imms.Data.Entities.Task).GetField("statusReason", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey8(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // Unlike the SetNull keys, TaskSetId uses Cascade. Deleting TaskSet 3 also deletes
            // each Task whose TaskSetId is 3, so a Task never outlives its set.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("TaskSetId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!, principalEntityType, deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);

            declaringEntityType.AddNavigation("TaskSet", runtimeForeignKey, onDependent: true, typeof(global::LordaLin.Imms.Data.Entities.TaskSet), typeof(global::LordaLin.Imms.Data.Entities.Task).GetProperty("TaskSet", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), typeof(global::LordaLin.Imms.Data.Entities.Task).GetField("taskSet", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            // This relationship has two sides. onDependent: false places the Tasks collection,
            // typed ICollection<Task> and backed by the private field tasks, on TaskSet. Both
            // navigations are given the same runtimeForeignKey, which pairs Task.TaskSet and
            // TaskSet.Tasks as inverses. Renaming either member requires changing the matching
            // string here.
            principalEntityType.AddNavigation("Tasks", runtimeForeignKey, onDependent: false, typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.Task>), typeof(global::LordaLin.Imms.Data.Entities.TaskSet).GetProperty("Tasks", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), typeof(global::LordaLin.Imms.Data.Entities.TaskSet).GetField("tasks", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey9(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // TaskTemplateId also uses Cascade. Deleting TaskTemplate 7 deletes each Task whose
            // TaskTemplateId is 7.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("TaskTemplateId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!, principalEntityType, deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);

            declaringEntityType.AddNavigation("TaskTemplate", runtimeForeignKey, onDependent: true, typeof(global::LordaLin.Imms.Data.Entities.TaskTemplate), typeof(global::LordaLin.Imms.Data.Entities.Task).GetProperty("TaskTemplate", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), typeof(global::LordaLin.Imms.Data.Entities.Task).GetField("taskTemplate", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            // The inverse collection on TaskTemplate is TaskInstances. Its backing field is looked
            // up as _taskInstances, a different naming pattern from the other fields in this file,
            // so a rename of that field must be matched exactly here.
            principalEntityType.AddNavigation("TaskInstances", runtimeForeignKey, onDependent: false, typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.Task>), typeof(global::LordaLin.Imms.Data.Entities.TaskTemplate).GetProperty("TaskInstances", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), typeof(global::LordaLin.Imms.Data.Entities.TaskTemplate).GetField("_taskInstances", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links UpdatedById to the User entity type's Id key in the same way as CompletedById and
        /// CreatedById.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey10(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // SetNull keeps the Task and clears UpdatedById when that user is deleted.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("UpdatedById")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!, principalEntityType, deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull);

            declaringEntityType.AddNavigation("UpdatedBy", runtimeForeignKey, onDependent: true, typeof(global::LordaLin.Imms.Data.Entities.User), typeof(global::LordaLin.Imms.Data.Entities.Task).GetProperty("UpdatedBy", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), typeof(global::LordaLin.Imms.Data.Entities.Task).GetField("updatedBy", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Records Task's relational mapping as named annotations on the entity type. Keys with a
        /// null value are still added explicitly rather than left out.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // TPH (table per hierarchy) stores Task and any entity types derived from it in one
            // table.
            runtimeEntityType.AddAnnotation("Relational:MappingStrategy", "TPH");
            // A null schema means no schema name is set for the table by this annotation.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            // With SqlQuery, FunctionName and the view annotations all null, Task is read from its
            // table rather than from a raw query, function or view.
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Task maps to a table named Task.
            runtimeEntityType.AddAnnotation("Relational:TableName", "Task");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
