/*
 * Registers the runtime metadata for TaskToTaskTemplatePrecondition entities, each of which ties a
 * TaskSetEntityStateTaskTemplateLink to a TaskTemplate that precedes it. Create builds the entity
 * type with its scalar properties, primary key and indexes. CreateForeignKey1 and
 * CreateForeignKey2 then relate it to the link and to the template. CreateAnnotations maps it to
 * its table. The foreign-key methods look up properties and keys by name, so Create must already
 * have run for this type and for both principal types.
 */
using System.Collections.Generic;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class TaskToTaskTemplatePreconditionEntityType
    {
        /// <summary>
        /// Returns the new entity type after adding five properties, one key and three indexes;
        /// foreign keys and navigations are added later by the CreateForeignKey methods.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The notification strategy means EF Core expects the entity to raise
            // property-changing and property-changed events and keeps original values, so it does
            // not snapshot-compare on save; the counts preallocate exactly what the calls below
            // add.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.TaskToTaskTemplatePrecondition",
                typeof(TaskToTaskTemplatePrecondition),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                indexerPropertyInfo: null,
                propertyCount: 5,
                foreignKeyCount: 2,
                unnamedIndexCount: 3,
                keyCount: 1,
                navigationCount: 2,
                skipNavigationCount: 0,
                servicePropertyCount: 0);

            // Id, SyncId and SyncStatus are reflected from DataEntity rather than this class. Id
            // is generated on insert, and the 0L sentinel makes an Id of 0 count as unset. Throw
            // makes saving a changed Id after the first save raise an exception.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                valueGenerated: ValueGenerated.OnAdd,
                sentinel: 0L);

            // Field access mode means EF Core reads and writes the compiler backing field
            // directly, so any logic in the LinkId setter is skipped when loading or tracking.
            var LinkId = runtimeEntityType.AddProperty(
                "LinkId",
                typeof(long?),
                propertyInfo: typeof(TaskToTaskTemplatePrecondition).GetProperty("LinkId", BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(TaskToTaskTemplatePrecondition).GetField("<LinkId>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var PrecedingTaskTemplateId = runtimeEntityType.AddProperty(
                "PrecedingTaskTemplateId",
                typeof(long?),
                propertyInfo: typeof(TaskToTaskTemplatePrecondition).GetProperty("PrecedingTaskTemplateId", BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(TaskToTaskTemplatePrecondition).GetField("<PrecedingTaskTemplateId>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // SyncId is nullable here and is also the only column of a unique index below.
            var SyncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(DataEntity).GetProperty("SyncId", BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncId", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var SyncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncStatus", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            // The sentinel is given as the stored value 0 and converted to a SyncStatus, so an
            // entity whose status converts from 0 is treated as not yet set.
            SyncStatus.SetSentinelFromProviderValue(0);

            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Non-unique index on PrecedingTaskTemplateId, which backs the foreign key built in
            // CreateForeignKey2.
            var index = runtimeEntityType.AddIndex(
                new[] { PrecedingTaskTemplateId });

            // Unique index: two tracked or stored rows may not share a SyncId value.
            var index0 = runtimeEntityType.AddIndex(
                new[] { SyncId },
                unique: true);

            // Unique pair: a template can be a precondition of a given link only once. For
            // example, rows (LinkId 5, PrecedingTaskTemplateId 9) and (5, 9) conflict, while (5,
            // 9) and (6, 9) are allowed.
            var index1 = runtimeEntityType.AddIndex(
                new[] { LinkId, PrecedingTaskTemplateId },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Links LinkId to the Id key of the TaskSetEntityStateTaskTemplateLink type passed in as
        /// principal; that type's Id property and key must already exist.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // The relationship is optional, so LinkId may be null. Cascade means deleting a link
            // also deletes its tracked preconditions.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("LinkId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: false,
                required: false,
                requiredDependent: false,
                ownership: false);

            var link = declaringEntityType.AddNavigation("Link",
                runtimeForeignKey,
                onDependent: true,
                typeof(TaskSetEntityStateTaskTemplateLink),
                propertyInfo: typeof(TaskToTaskTemplatePrecondition).GetProperty("Link", BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(TaskToTaskTemplatePrecondition).GetField("link", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));

            // The inverse collection lives on the principal and is accessed through its
            // _preconditions field, so EF Core fills that field rather than calling the property.
            var preconditions = principalEntityType.AddNavigation("Preconditions",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<TaskToTaskTemplatePrecondition>),
                propertyInfo: typeof(TaskSetEntityStateTaskTemplateLink).GetProperty("Preconditions", BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(TaskSetEntityStateTaskTemplateLink).GetField("_preconditions", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links PrecedingTaskTemplateId to TaskTemplate.Id with cascade delete, so removing a
        /// template removes the preconditions that name it as predecessor.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("PrecedingTaskTemplateId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: false,
                required: false,
                requiredDependent: false,
                ownership: false);

            // Only the dependent side gets a navigation; TaskTemplate gets no collection pointing
            // back here.
            var precedingTaskTemplate = declaringEntityType.AddNavigation("PrecedingTaskTemplate",
                runtimeForeignKey,
                onDependent: true,
                typeof(TaskTemplate),
                propertyInfo: typeof(TaskToTaskTemplatePrecondition).GetProperty("PrecedingTaskTemplate", BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(TaskToTaskTemplatePrecondition).GetField("precedingTaskTemplate", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Maps the entity to the TaskToTaskTemplatePrecondition table; schema, view, SQL query and
        /// function annotations are explicitly null.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "TaskToTaskTemplatePrecondition");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
