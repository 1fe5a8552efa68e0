/*
 * Adds EF Core runtime metadata for the DeletedTask entity type: three optional many-to-one
 * relationships, each with a navigation on the dependent side, plus the relational annotations
 * that map it to a table. Each CreateForeignKey method finds the dependent's foreign key property
 * and the principal's key by name. Both entity types must therefore already have those properties
 * and a key on Id before these methods run. EF reads and writes each navigation through its
 * private backing field rather than the public property.
 */
namespace LordaLin.Imms.CompiledModel
{
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Metadata;
    using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
    
    [EntityFrameworkInternal]
    public partial class DeletedTaskEntityType
    {
    
        /// <summary>
        /// Links DeletedById to a user's Id. SetNull means that when that user is deleted, tracked
        /// DeletedTask rows stay and only have DeletedById cleared. required false lets DeletedById
        /// be null from the start.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("DeletedById") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                unique: false,
                required: false,
                requiredDependent: false,
                ownership: false);
    
            // The DeletedBy property and its deletedBy field are looked up on DeletedEntity, not
            // DeletedTask, because DeclaredOnly finds only members declared on the named type
            // itself. Moving either member to another class would make this lookup fail.
            declaringEntityType.AddNavigation("DeletedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.User),
                typeof(LordaLin.Imms.Data.Entities.DeletedEntity).GetProperty("DeletedBy", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                typeof(LordaLin.Imms.Data.Entities.DeletedEntity).GetField("deletedBy", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                PropertyAccessMode.PreferField,
                eagerLoaded: false,
                lazyLoadingEnabled: true);
    
            return runtimeForeignKey;
        }
    
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Links FormId to a WorkForm's Id with Cascade, so deleting a form also deletes the
            // DeletedTask rows pointing at it; FormId itself may be null.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("FormId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: false,
                required: false,
                requiredDependent: false,
                ownership: false);
    
            // Lazy loading is enabled but eager loading is not, so Form is filled only on access
            // when lazy loading is in use, or through an explicit Include.
            declaringEntityType.AddNavigation("Form",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.WorkForm),
                typeof(LordaLin.Imms.Data.Entities.DeletedTask).GetProperty("Form", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                typeof(LordaLin.Imms.Data.Entities.DeletedTask).GetField("form", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                PropertyAccessMode.PreferField,
                eagerLoaded: false,
                lazyLoadingEnabled: true);
    
            return runtimeForeignKey;
        }
    
        public static RuntimeForeignKey CreateForeignKey3(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Same shape as the form relationship: TaskTemplateId is optional, and deleting the
            // template cascades to the dependent rows.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("TaskTemplateId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: false,
                required: false,
                requiredDependent: false,
                ownership: false);
    
            declaringEntityType.AddNavigation("TaskTemplate",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.TaskTemplate),
                typeof(LordaLin.Imms.Data.Entities.DeletedTask).GetProperty("TaskTemplate", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                typeof(LordaLin.Imms.Data.Entities.DeletedTask).GetField("taskTemplate", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                PropertyAccessMode.PreferField,
                eagerLoaded: false,
                lazyLoadingEnabled: true);
    
            return runtimeForeignKey;
        }
    
        /// <summary>
        /// The null values record that the type has no function, raw SQL query, view or explicit
        /// schema mapping, so the database default schema applies.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // TPH maps the whole inheritance hierarchy this type belongs to into the single table
            // named below.
            runtimeEntityType.AddAnnotation("Relational:MappingStrategy", "TPH");
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "DeletedTask");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
