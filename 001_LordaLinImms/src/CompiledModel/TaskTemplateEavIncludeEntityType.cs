/*
 * Builds Entity Framework Core runtime metadata for the TaskTemplateEavInclude entity, a row that
 * links a TaskTemplate to an EavAttribute and carries an optional FieldBehavior. Create registers
 * the entity type with its six scalar properties, its primary key and its three indexes.
 * CreateForeignKey1 and CreateForeignKey2 then attach the two relationships, and CreateAnnotations
 * maps the type to its table. Both foreign-key methods find properties by name, so Create must
 * already have run on the declaring type, and each principal type must already have its "Id" key.
 * Every property and navigation is read and written through a backing field rather than through
 * its property accessors.
 */
using System;
using System.Reflection;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class TaskTemplateEavIncludeEntityType
    {
        /// <summary>
        /// The counts passed to AddEntityType size the type for what is added later: 6 properties
        /// and 3 unnamed indexes here, and 2 navigations and 2 foreign keys from the foreign-key
        /// methods. The change-tracking strategy makes EF rely on the entity's changing and changed
        /// notifications while still keeping original values.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.TaskTemplateEavInclude",
                typeof(TaskTemplateEavInclude),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 6,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 3,
                keyCount: 1);

            // Id is declared on DataEntity and stored in its "id" field. With sentinel 0L, an Id
            // of 0 counts as unset, so the value is generated on insert.
            // PropertySaveBehavior.Throw makes SaveChanges fail if the Id of an already saved row
            // is modified.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);
            // AttributeId uses the automatic property's backing field. It is nullable, which
            // matches the optional relationship set up in CreateForeignKey1.
            var attributeId = runtimeEntityType.AddProperty(
                "AttributeId",
                typeof(long?),
                typeof(TaskTemplateEavInclude).GetProperty("AttributeId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(TaskTemplateEavInclude).GetField("<AttributeId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never);
            // The enum is stored as a string in the database. Because it is nullable, a null
            // Behavior is saved as a null column.
            runtimeEntityType.AddProperty(
                "Behavior",
                typeof(FieldBehavior?),
                typeof(TaskTemplateEavInclude).GetProperty("Behavior", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(TaskTemplateEavInclude).GetField("behavior", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));
            // SyncId comes from DataEntity, is never generated, and is the column behind the
            // unique index declared below.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                typeof(DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never);
            // SyncStatus is not nullable. Its sentinel is whichever DataSyncStatus value the
            // provider value 0 converts to, and EF uses that value to tell an unset status from a
            // set one.
            runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                typeof(DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field)
                .SetSentinelFromProviderValue(0);
            var taskTemplateId = runtimeEntityType.AddProperty(
                "TaskTemplateId",
                typeof(long?),
                typeof(TaskTemplateEavInclude).GetProperty("TaskTemplateId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(TaskTemplateEavInclude).GetField("<TaskTemplateId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never);

            // The primary key is Id alone. Both foreign keys target the same single-column "Id"
            // key on their principal types.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);
            // This is a non-unique index on AttributeId and is not declared unique. It serves
            // lookups of includes by attribute.
            runtimeEntityType.AddIndex(
                new[] { attributeId });

            // This index is unique on SyncId. A null name lets the provider choose its default
            // index name.
            var index = runtimeEntityType.AddIndex(
                new[] { syncId },
                name: null,
                unique: true);

            // The composite unique index stops a template from including the same attribute twice.
            // For example, a second row with TaskTemplateId 5 and AttributeId 12 is rejected by
            // the database.
            var index0 = runtimeEntityType.AddIndex(
                new[] { taskTemplateId, attributeId },
                name: null,
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// This relationship links AttributeId to the EavAttribute "Id" key. It is optional, so
        /// AttributeId may be null. Cascade means deleting an attribute also deletes its include
        /// rows. Only the dependent-side "Attribute" navigation is added, with no collection on
        /// EavAttribute.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AttributeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: false);

            declaringEntityType.AddNavigation("Attribute",
                runtimeForeignKey,
                onDependent: true,
                typeof(EavAttribute),
                typeof(TaskTemplateEavInclude).GetProperty("Attribute", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(TaskTemplateEavInclude).GetField("attribute", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// This relationship links TaskTemplateId to the TaskTemplate "Id" key, as an optional,
        /// cascading relationship. Deleting a template also removes its include rows.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("TaskTemplateId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: false);

            declaringEntityType.AddNavigation("TaskTemplate",
                runtimeForeignKey,
                onDependent: true,
                typeof(TaskTemplate),
                typeof(TaskTemplateEavInclude).GetProperty("TaskTemplate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(TaskTemplateEavInclude).GetField("taskTemplate", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                PropertyAccessMode.Field);

            // The inverse collection on TaskTemplate is bound to its "_eavIncludes" field. This
            // lets EF fill the collection on load and keep both navigation sides consistent when
            // either side changes.
            principalEntityType.AddNavigation("EavIncludes",
                runtimeForeignKey,
                onDependent: false,
                typeof(System.Collections.Generic.ICollection<TaskTemplateEavInclude>),
                typeof(TaskTemplate).GetProperty("EavIncludes", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(TaskTemplate).GetField("_eavIncludes", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// The null values leave schema, view, SQL query and function mapping unset, so the entity
        /// maps only to the table "TaskTemplateEavInclude" in the provider's default schema.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "TaskTemplateEavInclude");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);

        }
    }
}
