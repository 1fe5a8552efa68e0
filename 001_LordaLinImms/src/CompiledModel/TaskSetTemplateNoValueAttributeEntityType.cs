/*
 * Describes the TaskSetTemplateNoValueAttribute entity to Entity Framework Core as a prebuilt
 * runtime model, so that this entity's shape is not worked out by convention at startup. Create
 * registers the entity type with its five scalar properties, a primary key on Id and two
 * non-unique indexes. CreateForeignKey1 and CreateForeignKey2 then link AttributeId to
 * EavAttribute and TaskSetTemplateId to TaskSetTemplate and add the matching navigations.
 * CreateAnnotations maps the type to its table. The foreign key methods find properties and keys
 * by name, so Create must already have run for both this type and the principal type.
 */
namespace LordaLin.Imms.CompiledModel
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class TaskSetTemplateNoValueAttributeEntityType
    {
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType? baseEntityType = null)
        {
            // The counts must equal what the calls below add: five properties, two navigations on
            // this type (Attribute and TaskSetTemplate), two foreign keys, two unnamed indexes and
            // one key. The change tracking strategy expects the entity to raise property changing
            // and changed notifications, while EF Core still keeps original values. With
            // baseEntityType left null the type has no base in the model.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.TaskSetTemplateNoValueAttribute",
                typeof(global::LordaLin.Imms.Data.Entities.TaskSetTemplateNoValueAttribute),
                baseEntityType,
                sharedClrType: false,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                indexerPropertyInfo: null,
                propertyCount: 5,
                navigationCount: 2,
                complexPropertyCount: 0,
                foreignKeyCount: 2,
                unnamedIndexCount: 2,
                keyCount: 1);

            // Id is declared on DataEntity, the shared base class, and is read and written through
            // its private field "id". Field access mode bypasses the property accessors. OnAdd
            // generation with a sentinel of 0L means an entity whose Id is still 0 gets its key
            // from the database on insert. Changing Id after a save throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);

            // AttributeId lives on the entity class itself and is stored in the auto-property's
            // backing field. It is nullable, so a row may exist without an attribute.
            var attributeId = runtimeEntityType.AddProperty(
                "AttributeId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.TaskSetTemplateNoValueAttribute).GetProperty("AttributeId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.TaskSetTemplateNoValueAttribute).GetField("<AttributeId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // SyncId and SyncStatus come from DataEntity like Id, so every entity sharing that
            // base carries the same sync columns.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // SyncStatus is not marked nullable, so a value of the DataSyncStatus enum is always
            // stored.
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);
            // The sentinel is taken from the stored value 0, so the enum member whose value is 0
            // counts as "not set" when EF Core decides whether to send the property on insert.
            syncStatus.SetSentinelFromProviderValue(0);

            var taskSetTemplateId = runtimeEntityType.AddProperty(
                "TaskSetTemplateId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.TaskSetTemplateNoValueAttribute).GetProperty("TaskSetTemplateId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.TaskSetTemplateNoValueAttribute).GetField("<TaskSetTemplateId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // The primary key is Id alone, so two rows with the same AttributeId and
            // TaskSetTemplateId are not blocked by the key.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Both indexes cover the foreign key columns to speed up joins and cascade deletes.
            // Their names are null here and are counted in unnamedIndexCount above.
            var index = runtimeEntityType.AddIndex(
                new[] { attributeId },
                name: null,
                unique: false);

            var index0 = runtimeEntityType.AddIndex(
                new[] { taskSetTemplateId },
                name: null,
                unique: false);

            return runtimeEntityType;
        }

        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // Cascade delete removes these rows when their EavAttribute is deleted, even though
            // the relationship is optional. FindProperty and FindKey assume Create has already
            // added AttributeId here and Id on the principal.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AttributeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: false);

            // Only the dependent side gets a navigation for this key, so EavAttribute has no
            // collection pointing back at these rows.
            var attribute = declaringEntityType.AddNavigation("Attribute",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.EavAttribute),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.TaskSetTemplateNoValueAttribute).GetProperty("Attribute", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.TaskSetTemplateNoValueAttribute).GetField("attribute", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);
            return runtimeForeignKey;
        }

        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // This mirrors CreateForeignKey1 for the template link. Deleting a TaskSetTemplate
            // cascades to its rows here.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("TaskSetTemplateId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: false);

            var taskSetTemplate = declaringEntityType.AddNavigation("TaskSetTemplate",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.TaskSetTemplate),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.TaskSetTemplateNoValueAttribute).GetProperty("TaskSetTemplate", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.TaskSetTemplateNoValueAttribute).GetField("taskSetTemplate", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);
            // Unlike the attribute link, this relationship is navigable both ways. TaskSetTemplate
            // exposes the rows as NoValueAttributes, backed by the _noValueAttributes field, which
            // EF Core fills directly.
            var noValueAttributes = principalEntityType.AddNavigation("NoValueAttributes",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.TaskSetTemplateNoValueAttribute>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.TaskSetTemplate).GetProperty("NoValueAttributes", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.TaskSetTemplate).GetField("_noValueAttributes", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // The null function, SQL query and view annotations tell the relational provider that
            // the type maps to a plain table, not a function, a raw query or a view.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the table in the database's default schema.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name matches the class name, so queries and migrations target
            // TaskSetTemplateNoValueAttribute.
            runtimeEntityType.AddAnnotation("Relational:TableName", "TaskSetTemplateNoValueAttribute");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
