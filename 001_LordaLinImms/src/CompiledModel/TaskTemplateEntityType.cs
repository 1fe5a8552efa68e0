/*
 * Builds the runtime EF Core metadata for the TaskTemplate entity: four foreign keys from its
 * CreatedById, PermissionId, TypeId and UpdatedById properties to the Id key of a principal
 * entity, each with navigations, plus the relational annotations that map it to a table. Each
 * CreateForeignKeyN looks up properties and keys by name, so both entity types must already have
 * their properties and their Id key registered before it is called. All navigations use
 * PropertyAccessMode.Field, so EF reads and writes the named backing fields directly rather than
 * going through the property accessors.
 */
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.Json;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
using Microsoft.EntityFrameworkCore.ValueGeneration;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public partial class TaskTemplateEntityType
    {
        /// <summary>
        /// Links CreatedById to the principal's Id key and adds a CreatedBy navigation to User.
        /// SetNull means deleting a User clears CreatedById on its templates instead of deleting
        /// them. No inverse collection is registered on User here.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CreatedById")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!, principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            // BindingFlags.DeclaredOnly means both the CreatedBy property and the createdBy field
            // must be declared on TaskTemplate itself; a member inherited from a base class would
            // not be found.
            declaringEntityType.AddNavigation("CreatedBy", runtimeForeignKey, onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.User),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.TaskTemplate).GetProperty("CreatedBy", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.TaskTemplate).GetField("createdBy", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            return runtimeForeignKey;
        }

        /// <summary>
        /// Same pattern for PermissionId: deleting a Permission nulls the reference on dependent
        /// templates and keeps the templates.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("PermissionId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!, principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            declaringEntityType.AddNavigation("Permission", runtimeForeignKey, onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.Permission),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.TaskTemplate).GetProperty("Permission", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.TaskTemplate).GetField("permission", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            return runtimeForeignKey;
        }

        /// <summary>
        /// TypeId uses Cascade, unlike the other three keys. Deleting a TaskTemplateType also
        /// deletes every TaskTemplate that points at it.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey3(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("TypeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!, principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            declaringEntityType.AddNavigation("Type", runtimeForeignKey, onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.TaskTemplateType),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.TaskTemplate).GetProperty("Type", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.TaskTemplate).GetField("type", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            // Registers the inverse side on the principal (onDependent: false), so
            // TaskTemplateType.Templates and TaskTemplate.Type describe one relationship. It is
            // backed by the templates field.
            principalEntityType.AddNavigation("Templates", runtimeForeignKey, onDependent: false,
                typeof(System.Collections.Generic.ICollection<LordaLin.Imms.Data.Entities.TaskTemplate>),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.TaskTemplateType).GetProperty("Templates", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.TaskTemplateType).GetField("templates", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            return runtimeForeignKey;
        }

        /// <summary>
        /// A second foreign key to User. Having separate UpdatedBy and CreatedBy navigations lets
        /// two relationships to the same principal type stay distinct. SetNull again keeps the
        /// template when the user is removed.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey4(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("UpdatedById")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!, principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            declaringEntityType.AddNavigation("UpdatedBy", runtimeForeignKey, onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.User),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.TaskTemplate).GetProperty("UpdatedBy", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.TaskTemplate).GetField("updatedBy", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            return runtimeForeignKey;
        }

        /// <summary>
        /// TPH maps this type and any subtypes into a single TaskTemplate table. The null schema,
        /// function, SQL query and view entries leave it mapped to that table in the default schema
        /// only.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:MappingStrategy", "TPH");
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "TaskTemplate");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
