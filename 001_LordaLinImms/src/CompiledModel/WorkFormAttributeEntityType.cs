/*
 * Describes WorkFormAttribute entities to Entity Framework Core as a prebuilt RuntimeModel entry,
 * so the context can map them without discovering the model by convention. Create registers the
 * entity type with its scalar properties, its primary key and its indexes, and returns it. The
 * CreateForeignKey methods then find those properties by name and link them to principal types
 * already in the same model, so they must run after Create. CreateAnnotations maps the type to its
 * table. The mapped members are spread over DataEntity, EavAssociation and WorkFormAttribute, and
 * each property is reached through a private field.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// The attribute marks this type as Entity Framework internal API, meant to be called while the
    /// runtime model is being assembled rather than from application code.
    /// </summary>
    [EntityFrameworkInternal]
    public class WorkFormAttributeEntityType
    {
        /// <summary>
        /// With baseEntityType left null, the type has no mapped base entity. The members inherited
        /// from DataEntity and EavAssociation are then mapped as columns of this type itself, which
        /// is why their PropertyInfo and FieldInfo are looked up on those base classes.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // This strategy relies on the entity raising both changing and changed notifications,
            // while EF still keeps original values for comparison. The counts should stay equal to
            // the AddProperty, AddNavigation, AddForeignKey, AddIndex and AddKey calls made for
            // this type (16, 5, 5, 7 and 1); update them whenever a member is added or removed.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.WorkFormAttribute",
                typeof(WorkFormAttribute),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 16,
                navigationCount: 5,
                complexPropertyCount: 0,
                foreignKeyCount: 5,
                unnamedIndexCount: 7,
                keyCount: 1);

            // Field access makes EF read and write the private field "id" directly, so setter
            // logic does not run when rows are materialized. The sentinel 0L means an Id of 0
            // counts as unset and the value is generated on insert. PropertySaveBehavior.Throw
            // makes any change to the key after it is saved raise an exception.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // The field name follows the auto-property backing field pattern. If AttributeId ever
            // gets an explicit field, this GetField lookup returns null and the mapping loses its
            // field. The same applies to ChoiceDefaultValueId, DefaultFileId, PassConditionId and
            // SectionId.
            var attributeId = runtimeEntityType.AddProperty(
                "AttributeId",
                typeof(long?),
                propertyInfo: typeof(EavAssociation).GetProperty("AttributeId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EavAssociation).GetField("<AttributeId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Because providerPropertyType is string, the nullable FieldBehavior enum is stored as
            // text rather than as an integer column.
            var behavior = runtimeEntityType.AddProperty(
                "Behavior",
                typeof(FieldBehavior?),
                propertyInfo: typeof(EavAssociation).GetProperty("Behavior", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EavAssociation).GetField("behavior", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));

            // BindingKey and Order are declared on WorkFormAttribute itself, not on a base class.
            // BindingKey sets no maxLength, so its column size is left to the provider.
            var bindingKey = runtimeEntityType.AddProperty(
                "BindingKey",
                typeof(string),
                propertyInfo: typeof(WorkFormAttribute).GetProperty("BindingKey", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WorkFormAttribute).GetField("bindingKey", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var choiceDefaultValueId = runtimeEntityType.AddProperty(
                "ChoiceDefaultValueId",
                typeof(long?),
                propertyInfo: typeof(EavAssociation).GetProperty("ChoiceDefaultValueId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EavAssociation).GetField("<ChoiceDefaultValueId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var defaultFileId = runtimeEntityType.AddProperty(
                "DefaultFileId",
                typeof(long?),
                propertyInfo: typeof(EavAssociation).GetProperty("DefaultFileId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EavAssociation).GetField("<DefaultFileId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // The maxLength of 10485760 equals 10 × 1024 × 1024 characters, which is far larger
            // than the 8000 allowed for Formula below.
            var defaultValue = runtimeEntityType.AddProperty(
                "DefaultValue",
                typeof(string),
                propertyInfo: typeof(EavAssociation).GetProperty("DefaultValue", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EavAssociation).GetField("defaultValue", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 10485760);

            var formula = runtimeEntityType.AddProperty(
                "Formula",
                typeof(string),
                propertyInfo: typeof(EavAssociation).GetProperty("Formula", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EavAssociation).GetField("formula", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 8000);

            var instanceCountMax = runtimeEntityType.AddProperty(
                "InstanceCountMax",
                typeof(int?),
                propertyInfo: typeof(EavAssociation).GetProperty("InstanceCountMax", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EavAssociation).GetField("instanceCountMax", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Values pass through DateTimeValueConverter on every read and write. Any query
            // comparing LastModified is therefore translated against the converted provider value.
            var lastModified = runtimeEntityType.AddProperty(
                "LastModified",
                typeof(DateTime?),
                propertyInfo: typeof(EavAssociation).GetProperty("LastModified", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EavAssociation).GetField("lastModified", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            var order = runtimeEntityType.AddProperty(
                "Order",
                typeof(int?),
                propertyInfo: typeof(WorkFormAttribute).GetProperty("Order", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WorkFormAttribute).GetField("order", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // PassConditionId and SectionId are the foreign key columns used by CreateForeignKey4
            // and CreateForeignKey5. Their names must match the FindProperty strings there.
            var passConditionId = runtimeEntityType.AddProperty(
                "PassConditionId",
                typeof(long?),
                propertyInfo: typeof(WorkFormAttribute).GetProperty("PassConditionId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WorkFormAttribute).GetField("<PassConditionId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var sectionId = runtimeEntityType.AddProperty(
                "SectionId",
                typeof(long?),
                propertyInfo: typeof(WorkFormAttribute).GetProperty("SectionId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WorkFormAttribute).GetField("<SectionId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Unlike the other scalar properties, SyncStatus is not nullable, so every row carries
            // a value.
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            // The sentinel is set to the enum value that corresponds to stored 0. EF treats a
            // SyncStatus equal to it as not set.
            syncStatus.SetSentinelFromProviderValue(0);

            var uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(EavAssociation).GetProperty("Uuid", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EavAssociation).GetField("uuid", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 36);

            // Every CreateForeignKey method finds its principal key by the principal's Id
            // property. This entity type follows the same single-column Id key, so other types can
            // reference it the same way.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);
            // Each nullable foreign key column (AttributeId, ChoiceDefaultValueId, DefaultFileId,
            // PassConditionId, SectionId) gets its own non-unique index. Many attributes can point
            // at the same principal.
            var index = runtimeEntityType.AddIndex(
                new[] { attributeId });

            var index0 = runtimeEntityType.AddIndex(
                new[] { choiceDefaultValueId });

            var index1 = runtimeEntityType.AddIndex(
                new[] { defaultFileId });

            var index2 = runtimeEntityType.AddIndex(
                new[] { passConditionId });

            var index3 = runtimeEntityType.AddIndex(
                new[] { sectionId });

            // SyncId is unique across WorkFormAttribute rows. Two rows with the same non-null
            // SyncId are rejected when saved.
            var index4 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // Uuid is likewise unique. Together with its maxLength of 36, this bounds the text an
            // entity may carry here.
            var index5 = runtimeEntityType.AddIndex(
                new[] { uuid },
                unique: true);

            // The foreign keys are not added here because their principal entity types may not
            // exist in the model yet. The caller adds them afterwards through the CreateForeignKey
            // methods.
            return runtimeEntityType;
        }

        /// <summary>
        /// Links AttributeId to the principal's Id with cascade delete, so deleting the principal
        /// also deletes its WorkFormAttribute rows. The null-forgiving lookups assume Create has
        /// already added AttributeId and the principal has an Id key; otherwise AddForeignKey
        /// receives null.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AttributeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            // The navigation's CLR type is taken from the generic
            // EavAssociation<WorkFormAttributeDefinition>, while its field "attribute" is on the
            // non-generic EavAssociation. PreferFieldDuringConstruction writes the field when
            // materializing and uses the property otherwise. With eagerLoaded false, the reference
            // stays unloaded unless a query includes it or something else loads it.
            declaringEntityType.AddNavigation("Attribute",
                runtimeForeignKey,
                onDependent: true,
                typeof(WorkFormAttributeDefinition),
                propertyInfo: typeof(EavAssociation<WorkFormAttributeDefinition>).GetProperty("Attribute", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EavAssociation).GetField("attribute", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferFieldDuringConstruction,
                eagerLoaded: false);

            // This is the inverse collection on the principal, backed by the field "assoc". Both
            // navigations share runtimeForeignKey, so EF fixup keeps Attribute and Associations
            // consistent when either side or AttributeId changes.
            principalEntityType.AddNavigation("Associations",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<WorkFormAttribute>),
                propertyInfo: typeof(WorkFormAttributeDefinition).GetProperty("Associations", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WorkFormAttributeDefinition).GetField("assoc", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferFieldDuringConstruction);

            return runtimeForeignKey;
        }

        /// <summary>
        /// ChoiceDefaultValueId uses SetNull. Deleting the referenced AttributeChoice clears the
        /// column instead of deleting this attribute row. No inverse navigation is added on the
        /// principal.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ChoiceDefaultValueId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            declaringEntityType.AddNavigation("ChoiceDefaultValue",
                runtimeForeignKey,
                onDependent: true,
                typeof(AttributeChoice),
                propertyInfo: typeof(EavAssociation).GetProperty("ChoiceDefaultValue", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EavAssociation).GetField("choiceDefaultValue", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferFieldDuringConstruction,
                eagerLoaded: false);

            return runtimeForeignKey;
        }

        /// <summary>
        /// DefaultFileId follows the same SetNull rule against FileMetaData. A removed file leaves
        /// the attribute in place with no default file, and there is no collection on the principal
        /// side.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey3(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("DefaultFileId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            declaringEntityType.AddNavigation("DefaultFile",
                runtimeForeignKey,
                onDependent: true,
                typeof(FileMetaData),
                propertyInfo: typeof(EavAssociation).GetProperty("DefaultFile", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EavAssociation).GetField("defaultFile", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferFieldDuringConstruction,
                eagerLoaded: false);

            return runtimeForeignKey;
        }

        /// <summary>
        /// PassConditionId cascades. Deleting the referenced ValueRange also deletes this
        /// WorkFormAttribute row, even though the navigation is reached through the field "pass".
        /// No inverse navigation is defined.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey4(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("PassConditionId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            declaringEntityType.AddNavigation("PassCondition",
                runtimeForeignKey,
                onDependent: true,
                typeof(ValueRange),
                propertyInfo: typeof(WorkFormAttribute).GetProperty("PassCondition", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WorkFormAttribute).GetField("pass", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferFieldDuringConstruction,
                eagerLoaded: false);

            return runtimeForeignKey;
        }

        /// <summary>
        /// SectionId cascades too. Deleting a WorkFormSection removes every WorkFormAttribute whose
        /// SectionId points to it, and its Attributes collection, backed by the field "attributes",
        /// is registered as the inverse below.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey5(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SectionId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            declaringEntityType.AddNavigation("Section",
                runtimeForeignKey,
                onDependent: true,
                typeof(WorkFormSection),
                propertyInfo: typeof(WorkFormAttribute).GetProperty("Section", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WorkFormAttribute).GetField("sec", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferFieldDuringConstruction,
                eagerLoaded: false);

            // Registering the inverse on the same foreign key lets EF fill
            // WorkFormSection.Attributes from loaded rows and keep it in step with Section and
            // SectionId.
            principalEntityType.AddNavigation("Attributes",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<WorkFormAttribute>),
                propertyInfo: typeof(WorkFormSection).GetProperty("Attributes", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WorkFormSection).GetField("attributes", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferFieldDuringConstruction);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Maps the entity to the table named WorkFormAttribute. The null schema leaves the
        /// provider's default schema in effect, and the null function, SQL query and view entries
        /// mean the type is not mapped to any of those.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "WorkFormAttribute");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
