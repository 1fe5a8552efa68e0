/*
 * Builds the Entity Framework Core runtime metadata for the
 * AssemblyTemplateElementAttributeDatetime entity: its seven scalar properties, a primary key on
 * Id, four indexes, two cascading foreign keys and the table mapping. Create must run first,
 * because both foreign-key methods look up the AttributeId and ElementId properties it adds by
 * name. The foreign-key methods also need the principal entity types to have an Id property with a
 * key on it already. CreateAnnotations then maps the type to a table of the same name. All state
 * lives in the RuntimeModel and RuntimeEntityType objects the caller passes in and gets back.
 */
namespace LordaLin.Imms.CompiledModel
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class AssemblyTemplateElementAttributeDatetimeEntityType
    {
        /// <summary>
        /// Registers the entity type and its scalar properties, key and indexes, but not its
        /// relationships. The returned entity type is what the caller later hands to
        /// CreateForeignKey1, CreateForeignKey2 and CreateAnnotations.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // The counts must match what is added below. That is seven properties, one key and
            // four indexes here, plus the two foreign keys and the two navigations (Attribute and
            // Element) that the foreign-key methods add to this type. The change-tracking strategy
            // means the CLR class must raise property-changing and property-changed notifications,
            // and EF still keeps original values.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.AssemblyTemplateElementAttributeDatetime",
                typeof(global::LordaLin.Imms.Data.Entities.AssemblyTemplateElementAttributeDatetime),
                baseEntityType,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 7,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 4,
                keyCount: 1);

            // Id is inherited from DataEntity and bound to its private id field. With OnAdd and a
            // sentinel of 0L, an entity whose Id is 0 counts as having no key yet, so a value is
            // generated on insert. The Throw after-save behaviour makes changing Id on an already
            // saved entity an error.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);
            // AttributeId and Uuid come from the generic base EavValue<DateTime>, so reflection
            // has to target that closed generic type rather than the derived class. AttributeId is
            // bound to a compiler-named auto-property backing field.
            var attributeId = runtimeEntityType.AddProperty(
                "AttributeId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<global::System.DateTime>).GetProperty("AttributeId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<global::System.DateTime>).GetField("<AttributeId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            // ElementId is the only scalar declared on the derived class itself. It is nullable,
            // and it feeds the Element relationship added in CreateForeignKey2.
            var elementId = runtimeEntityType.AddProperty(
                "ElementId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssemblyTemplateElementAttributeDatetime).GetProperty("ElementId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssemblyTemplateElementAttributeDatetime).GetField("<ElementId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            // SyncId is nullable, so an entity can exist before it has one; the unique index added
            // below still forbids two rows sharing a non-null value.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            // SyncStatus is not nullable, unlike the other inherited scalars, so every row stores
            // an enum value.
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            // The sentinel is given as the provider value 0, which EF converts to the CLR enum
            // value that then counts as "not set" for this property.
            syncStatus.SetSentinelFromProviderValue(0);
            // Uuid is backed by the _uuid field rather than an auto-property. The maxLength of 36
            // bounds the column size and is enforced as a facet of the model, not by the setter.
            var uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<global::System.DateTime>).GetProperty("Uuid", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<global::System.DateTime>).GetField("_uuid", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                maxLength: 36);
            // Value is declared on EavDatetime, a type between EavValue<DateTime> and this class.
            // Every read and write passes through DateTimeValueConverter, so the stored form is
            // whatever that converter produces.
            var value = runtimeEntityType.AddProperty(
                "Value",
                typeof(global::System.DateTime),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavDatetime).GetProperty("Value", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavDatetime).GetField("_value", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());
            // Because this sentinel is also given as a provider value, EF runs it back through
            // DateTimeValueConverter to get the CLR sentinel. Changing the converter can therefore
            // change which Value counts as unset.
            value.SetSentinelFromProviderValue(new global::System.DateTime(1, 1, 1, 0, 1, 0, 0, global::System.DateTimeKind.Utc));
            // This is the only key on the type, a single column, so the principal side of both
            // relationships must use their own Id keys.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);
            // This is a non-unique index on the ElementId foreign key. It serves lookups of all
            // datetime values for one element, and the TimeFields collection loads through it.
            var index = runtimeEntityType.AddIndex(
                new[] { elementId });
            // Unique constraint on SyncId, so at most one row can carry a given sync identifier.
            var index0 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);
            // Uuid is likewise unique, giving each row a second identifier that does not depend on
            // Id.
            var index1 = runtimeEntityType.AddIndex(
                new[] { uuid },
                unique: true);
            // This composite index is non-unique, so one attribute may hold the same datetime more
            // than once. AttributeId is the leading column, so filters on the attribute alone can
            // also use it.
            var index2 = runtimeEntityType.AddIndex(
                new[] { attributeId, value });

            return runtimeEntityType;
        }

        /// <summary>
        /// Links AttributeId to the Id key of the principal type, which the navigation type shows
        /// is EavAttribute. The null-forgiving operators only silence compiler warnings; they do
        /// not check that the properties or key exist.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // With Cascade, deleting an attribute also deletes every datetime value row that
            // points to it.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AttributeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);

            // Only the dependent-side Attribute navigation is added, bound to the _attribute field
            // on EavValue<DateTime>. Unlike CreateForeignKey2, no inverse collection is registered
            // on the principal.
            var attribute = declaringEntityType.AddNavigation("Attribute",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.EavAttribute),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<global::System.DateTime>).GetProperty("Attribute", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EavValue<global::System.DateTime>).GetField("_attribute", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links ElementId to the Id key of AssemblyTemplateElement and registers navigations on
        /// both ends of that relationship.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // Cascade here means deleting a template element removes all its datetime attribute
            // rows.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ElementId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);

            // Element is the dependent-to-principal reference, bound to the _element field on the
            // derived class.
            var element = declaringEntityType.AddNavigation("Element",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.AssemblyTemplateElement),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssemblyTemplateElementAttributeDatetime).GetProperty("Element", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssemblyTemplateElementAttributeDatetime).GetField("_element", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));
            // TimeFields is the principal-side collection of these rows. It is bound to a backing
            // field named timeAttributes, whose name differs from the property's, so that field
            // name must be kept in step with the entity class.
            var timeFields = principalEntityType.AddNavigation("TimeFields",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.AssemblyTemplateElementAttributeDatetime>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssemblyTemplateElement).GetProperty("TimeFields", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssemblyTemplateElement).GetField("timeAttributes", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            // The same foreign key object carries both the Element and TimeFields navigations.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Sets the relational mapping: a plain table with no schema, view, SQL query or function.
        /// The null entries record explicitly that none of those apply.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name is identical to the entity class name; renaming the class does not
            // change it unless this annotation changes too.
            runtimeEntityType.AddAnnotation("Relational:TableName", "AssemblyTemplateElementAttributeDatetime");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
