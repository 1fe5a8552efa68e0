/*
 * Builds the runtime EF Core metadata for the TaskSetTemplateAttributeChoice link entity, which
 * joins a TaskSetTemplate to an AttributeChoice. Create registers the type with its five scalar
 * properties, its primary key and three indexes. CreateForeignKey1 and CreateForeignKey2 then wire
 * the two required, cascading relationships and their navigations, and CreateAnnotations maps the
 * type to its table. The foreign-key methods find properties and keys by name, so Create must
 * already have run for this type and for each principal type. Every property and navigation uses
 * field access, so EF reads and writes the backing fields rather than calling the property
 * accessors.
 */
#pragma warning disable 219, 162

namespace LordaLin.Imms.CompiledModel
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class TaskSetTemplateAttributeChoiceEntityType
    {
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType? baseEntityType = null)
        {
            // The counts pre-size the model's internal collections and match what is added below:
            // five AddProperty calls, two navigations declared on this type, two foreign keys,
            // three indexes and one key. The AttributeChoices navigation belongs to
            // TaskSetTemplate, so it is not counted here. The change-tracking strategy needs the
            // entity to raise property-changing and property-changed notifications, and EF also
            // keeps original values.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.TaskSetTemplateAttributeChoice",
                typeof(global::LordaLin.Imms.Data.Entities.TaskSetTemplateAttributeChoice),
                baseEntityType,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 5,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 3,
                keyCount: 1);

            // Id comes from the DataEntity base class and is bound to its private id field. The
            // store generates it on insert, and 0 is the sentinel for "not yet assigned", so a new
            // entity with Id 0 gets a generated key. Changing Id after a save throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Foreign key to AttributeChoice, bound to the auto-property's backing field. EF never
            // generates it, so its value comes from the code or from the related AttributeChoice
            // through the relationship, and 0 counts as unset.
            var attributeChoiceId = runtimeEntityType.AddProperty(
                "AttributeChoiceId",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.TaskSetTemplateAttributeChoice).GetProperty("AttributeChoiceId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.TaskSetTemplateAttributeChoice).GetField("<AttributeChoiceId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: 0L);

            // Nullable sync identifier from the base class; the unique index below rejects a
            // second row with the same SyncId value.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);
            // The sentinel is given as the stored value 0 and converted to the matching
            // DataSyncStatus through the property's mapping. EF then treats that status as "not
            // set" when deciding whether a value was supplied.
            syncStatus.SetSentinelFromProviderValue(0);

            // Foreign key to TaskSetTemplate, never generated, with 0 as its unset sentinel. It is
            // the leading column of the composite unique index below.
            var taskSetTemplateId = runtimeEntityType.AddProperty(
                "TaskSetTemplateId",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.TaskSetTemplateAttributeChoice).GetProperty("TaskSetTemplateId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.TaskSetTemplateAttributeChoice).GetField("<TaskSetTemplateId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                sentinel: 0L);

            // The primary key is Id alone. The foreign-key methods locate a principal by finding
            // exactly this kind of single-column Id key.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Non-unique index for lookups by AttributeChoiceId alone. The composite index cannot
            // serve these well because its first column is TaskSetTemplateId.
            var index = runtimeEntityType.AddIndex(
                new[] { attributeChoiceId });

            var index0 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // A template may hold a given choice at most once. If the pair (TaskSetTemplateId 7,
            // AttributeChoiceId 42) already exists, inserting it again violates this index, while
            // (7, 43) or (8, 42) are accepted.
            var index1 = runtimeEntityType.AddIndex(
                new[] { taskSetTemplateId, attributeChoiceId },
                unique: true);

			return runtimeEntityType;
		}

		/// <summary>
		/// Makes AttributeChoiceId a required foreign key to the principal's Id key, reachable only
		/// through the AttributeChoice reference on this entity; no inverse collection is
		/// registered on AttributeChoice here. Cascade delete means removing an AttributeChoice
		/// also removes every link row pointing to it. The null-forgiving lookups assume
		/// AttributeChoiceId and the principal's Id key already exist.
		/// </summary>
		public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AttributeChoiceId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: true);

            var attributeChoice = declaringEntityType.AddNavigation("AttributeChoice",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.AttributeChoice),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.TaskSetTemplateAttributeChoice).GetProperty("AttributeChoice", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.TaskSetTemplateAttributeChoice).GetField("attributeChoice", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Same pattern for TaskSetTemplateId, but this relationship can be navigated both ways:
        /// TaskSetTemplate on this entity and the AttributeChoices collection on the template.
        /// Deleting a template cascades to all of its choice links.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("TaskSetTemplateId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: true);

            var taskSetTemplate = declaringEntityType.AddNavigation("TaskSetTemplate",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.TaskSetTemplate),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.TaskSetTemplateAttributeChoice).GetProperty("TaskSetTemplate", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.TaskSetTemplateAttributeChoice).GetField("taskSetTemplate", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

            // The collection navigation is declared on the principal type and bound to its private
            // _attributeChoices field. EF therefore adds loaded links to that field directly
            // instead of going through the AttributeChoices property.
            var attributeChoices = principalEntityType.AddNavigation("AttributeChoices",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.TaskSetTemplateAttributeChoice>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.TaskSetTemplate).GetProperty("AttributeChoices", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.TaskSetTemplate).GetField("_attributeChoices", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Maps the type to the TaskSetTemplateAttributeChoice table. A null schema leaves the
        /// database's default schema, and the null view, function and SQL query entries mean the
        /// type is mapped only to that table.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "TaskSetTemplateAttributeChoice");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
