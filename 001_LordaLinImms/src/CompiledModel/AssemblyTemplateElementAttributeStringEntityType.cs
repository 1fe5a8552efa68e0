/*
 * Builds the Entity Framework Core runtime metadata for the AssemblyTemplateElementAttributeString
 * entity, which stores one string value for an attribute of an assembly template element. Create
 * adds the entity type to the model with its seven properties, its Id primary key and four
 * indexes. CreateForeignKey1 and CreateForeignKey2 then look up the AttributeId and ElementId
 * properties by name, attach them to the principal types' Id keys and add navigations.
 * CreateAnnotations maps the type to its table. Create has to run before either foreign key
 * method, because those methods rely on the properties it registers.
 */
#pragma warning disable 219, 162

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// EntityFrameworkInternal marks the class as EF Core internal infrastructure, so only
    /// model-building code calls it and application code does not.
    /// </summary>
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class AssemblyTemplateElementAttributeStringEntityType
    {
        /// <summary>
        /// The baseEntityType parameter defaults to null, which registers the type with no
        /// inheritance parent. The counts passed to AddEntityType match what this class adds: seven
        /// AddProperty calls and four AddIndex calls here, one key, and two foreign keys with their
        /// two dependent-side navigations in the CreateForeignKey methods.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType? baseEntityType = null)
        {
            // With this change-tracking strategy, EF relies on the entity raising
            // property-changing and property-changed notifications and still keeps original values
            // for comparison.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.AssemblyTemplateElementAttributeString",
                typeof(global::LordaLin.Imms.Data.Entities.AssemblyTemplateElementAttributeString),
                baseEntityType,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 7,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 4,
                keyCount: 1);

            // Id is declared on DataEntity and bound to its private id field, so EF reads and
            // writes the field rather than the property. A new entity with Id 0, the sentinel,
            // gets its key generated on insert. A nonzero Id set before saving is inserted as
            // given. Changing Id after it has been saved throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: false,
                sentinel: 0L,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd);

            // AttributeId comes from the EavValue<string> base through its auto-property backing
            // field. It is nullable, so a value row can exist without an attribute, which matches
            // the optional foreign key in CreateForeignKey1.
            var attributeId = runtimeEntityType.AddProperty(
                "AttributeId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<string>).GetProperty("AttributeId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<string>).GetField("<AttributeId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                sentinel: null,
                nullable: true);

            // ElementId is declared on the entity class itself, unlike the inherited properties,
            // and is nullable for the optional relationship built in CreateForeignKey2.
            var elementId = runtimeEntityType.AddProperty(
                "ElementId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssemblyTemplateElementAttributeString).GetProperty("ElementId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssemblyTemplateElementAttributeString).GetField("<ElementId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                sentinel: null,
                nullable: true);

            // SyncId is nullable and, through index1 below, indexed uniquely.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                sentinel: null,
                nullable: true);

            // SyncStatus is a non-nullable DataSyncStatus enum from DataEntity, also accessed
            // through its backing field.
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: false);

            // The sentinel is given as the provider value 0 and converted to the enum, so a
            // SyncStatus whose stored form is 0 counts as not set.
            syncStatus.SetSentinelFromProviderValue(0);

            // Uuid holds at most 36 characters and, through index2, is indexed uniquely.
            var uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<string>).GetProperty("Uuid", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<string>).GetField("_uuid", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                maxLength: 36,
                sentinel: null,
                nullable: true);

            // Value is the payload, a nullable string bound to the _value field of EavString. Its
            // maximum length is recorded in the metadata as 10485760.
            var value = runtimeEntityType.AddProperty(
                "Value",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavString).GetProperty("Value", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavString).GetField("_value", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                maxLength: 10485760,
                sentinel: null,
                nullable: true);

            // The single-column key on Id becomes the primary key. It has to be set before
            // SetPrimaryKey and before any relationship looks this type up by key.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);
            // Non-unique indexes on AttributeId and ElementId let many value rows share one
            // attribute or one element.
            var index = runtimeEntityType.AddIndex(
                new[] { attributeId },
                unique: false);

            var index0 = runtimeEntityType.AddIndex(
                new[] { elementId },
                unique: false);

            // A unique index on SyncId allows no two rows to share a sync identifier.
            var index1 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // A unique index on Uuid, built the same way as the one on SyncId.
            var index2 = runtimeEntityType.AddIndex(
                new[] { uuid },
                unique: true);

            // The returned type has no relationships yet; the foreign key methods add them
            // afterwards.
            return runtimeEntityType;
        }

        /// <summary>
        /// The null-forgiving lookups assume Create has already registered AttributeId here and
        /// that the principal has a key on its Id property. The foreign key is optional and
        /// many-to-one. Cascade means deleting the principal attribute also deletes its dependent
        /// string values.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AttributeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                unique: false,
                required: false);

            // Adds only the dependent-side Attribute navigation, typed EavAttribute and bound to
            // the _attribute field of EavValue<string>. This method adds no inverse navigation on
            // the principal.
            var attribute = declaringEntityType.AddNavigation("Attribute",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.EavAttribute),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<string>).GetProperty("Attribute", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<string>).GetField("_attribute", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));
            // The caller receives the foreign key so it can be recorded with the model.
            return runtimeForeignKey;
        }

        /// <summary>
        /// The same pattern for ElementId: an optional, many-to-one, cascading foreign key to the
        /// principal's Id key. Deleting an element therefore removes its string attribute values.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ElementId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                unique: false,
                required: false);

            // The dependent-side Element navigation is bound to the _element field of the entity
            // class.
            var element = declaringEntityType.AddNavigation("Element",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.AssemblyTemplateElement),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssemblyTemplateElementAttributeString).GetProperty("Element", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssemblyTemplateElementAttributeString).GetField("_element", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            // The inverse collection navigation StringFields on the principal
            // AssemblyTemplateElement shares the same foreign key and is bound to its
            // stringAttributes field. This lets EF fix up both sides when an element's values are
            // loaded.
            var stringFields = principalEntityType.AddNavigation("StringFields",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.AssemblyTemplateElementAttributeString>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssemblyTemplateElement).GetProperty("StringFields", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssemblyTemplateElement).GetField("stringAttributes", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));
            // Returns the foreign key after both navigations are attached to it.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Relational annotations map the entity to a plain table. Null schema, view, SQL query and
        /// function entries leave those mappings unset, so the provider's default schema applies.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name equals the class name, AssemblyTemplateElementAttributeString.
            runtimeEntityType.AddAnnotation("Relational:TableName", "AssemblyTemplateElementAttributeString");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
