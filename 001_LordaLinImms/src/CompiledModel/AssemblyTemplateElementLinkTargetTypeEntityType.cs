/*
 * Describes the entity AssemblyTemplateElementLinkTargetType to Entity Framework Core at runtime:
 * its properties, key, indexes, two required relationships and its table mapping. Create must run
 * first, because both foreign key methods look up TargetTypeId, TemplateElementId and the
 * principal's Id key by name and need them to exist. The principals passed to CreateForeignKey1
 * and CreateForeignKey2 must already have an Id key. CreateAnnotations then maps the type to its
 * table, with no schema, view, function or SQL query set.
 */
namespace LordaLin.Imms.CompiledModel
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class AssemblyTemplateElementLinkTargetTypeEntityType
    {
        /// <summary>
        /// Registers the entity type in the model and returns it so the caller can attach foreign
        /// keys and annotations afterwards. baseEntityType is passed through to AddEntityType and
        /// is null by default.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // The capacity counts match what this class adds: 5 properties, 3 unnamed indexes and
            // 1 key here, plus 2 foreign keys and 2 dependent-side navigations in the foreign key
            // methods. ChangingAndChangedNotificationsWithOriginalValues means the entity must
            // raise property changing and changed notifications, and EF still keeps original
            // values for detecting changes.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.AssemblyTemplateElementLinkTargetType",
                typeof(global::LordaLin.Imms.Data.Entities.AssemblyTemplateElementLinkTargetType),
                baseEntityType,
                sharedClrType: false,
                indexerPropertyInfo: null,
                propertyBag: false,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                discriminatorProperty: null,
                discriminatorValue: null,
                derivedTypesCount: 0,
                propertyCount: 5,
                complexPropertyCount: 0,
                navigationCount: 2,
                skipNavigationCount: 0,
                servicePropertyCount: 0,
                foreignKeyCount: 2,
                unnamedIndexCount: 3,
                namedIndexCount: 0,
                keyCount: 1,
                triggerCount: 0);

            // Id, SyncId and SyncStatus are resolved with DeclaredOnly on DataEntity, so they are
            // the base class's members. PreferField makes EF read and write the private fields id,
            // syncId and syncStatus directly instead of going through the property setters.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: 0L);

            // SyncId is the only nullable property here and is never generated by the database.
            // Whatever value the code assigns is saved as-is.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: true,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);

            // SyncStatus is stored through the DataSyncStatus enum type and is saved both before
            // and after the first insert.
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);
            // The sentinel is given as provider value 0 and converted back to a DataSyncStatus
            // value. EF uses it to decide whether SyncStatus was left at its default.
            syncStatus.SetSentinelFromProviderValue(0);

            // TargetTypeId and TemplateElementId are auto-properties, so their fields are the
            // compiler-named backing fields. A sentinel of 0 marks each as not yet set. Both
            // become required foreign keys in the methods below.
            var targetTypeId = runtimeEntityType.AddProperty(
                "TargetTypeId",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssemblyTemplateElementLinkTargetType).GetProperty("TargetTypeId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssemblyTemplateElementLinkTargetType).GetField("<TargetTypeId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: 0L);

            var templateElementId = runtimeEntityType.AddProperty(
                "TemplateElementId",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssemblyTemplateElementLinkTargetType).GetProperty("TemplateElementId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssemblyTemplateElementLinkTargetType).GetField("<TemplateElementId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField,
                nullable: false,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
                sentinel: 0L);

            // The primary key is Id alone. The principals' Id keys are found the same way when the
            // foreign keys are created.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // The unique index on SyncId lets no two rows share a non-null SyncId.
            var index = runtimeEntityType.AddIndex(
                new[] { syncId },
                name: null,
                unique: true);

            // The composite index below starts with TargetTypeId, so it cannot serve lookups by
            // TemplateElementId alone. This single-column index covers those, such as loading a
            // template element's LinkTargetTypes.
            index = runtimeEntityType.AddIndex(
                new[] { templateElementId },
                name: null,
                unique: false);

            // The unique index makes each TargetTypeId and TemplateElementId pair appear at most
            // once. A second link between the same target type and template element fails on save.
            index = runtimeEntityType.AddIndex(
                new[] { targetTypeId, templateElementId },
                name: null,
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Links TargetTypeId to the principal's Id key and returns the foreign key. It expects
        /// Create to have run on declaringEntityType. The navigation's CLR type is DeviceType, so
        /// principalEntityType is expected to describe that type.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // required: true pairs with the non-nullable TargetTypeId. Cascade deletes these link
            // rows when the referenced principal row is deleted.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("TargetTypeId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: true);

            // Only the dependent side gets a navigation, TargetType, backed by _targetType. No
            // inverse collection is added on the principal. The navigation is not eagerly loaded
            // and can be lazy-loaded.
            declaringEntityType.AddNavigation("TargetType", runtimeForeignKey, onDependent: true, typeof(global::LordaLin.Imms.Data.Entities.DeviceType), propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssemblyTemplateElementLinkTargetType).GetProperty("TargetType", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssemblyTemplateElementLinkTargetType).GetField("_targetType", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField, eagerLoaded: false, lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Same pattern as CreateForeignKey1, for TemplateElementId against
        /// AssemblyTemplateElement. This one is navigable from both ends.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // Cascade delete means removing a template element also removes every link row that
            // references it.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("TemplateElementId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: true);

            // TemplateElement on the dependent is backed by the field _templateElement. Like
            // TargetType, it is lazy-loadable rather than eagerly loaded.
            declaringEntityType.AddNavigation("TemplateElement", runtimeForeignKey, onDependent: true, typeof(global::LordaLin.Imms.Data.Entities.AssemblyTemplateElement), propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssemblyTemplateElementLinkTargetType).GetProperty("TemplateElement", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssemblyTemplateElementLinkTargetType).GetField("_templateElement", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField, eagerLoaded: false, lazyLoadingEnabled: true);
            // The inverse collection LinkTargetTypes on AssemblyTemplateElement is backed by the
            // field linkTargetTypes and accessed field-first. It holds every link row whose
            // TemplateElementId matches that element's Id.
            principalEntityType.AddNavigation("LinkTargetTypes", runtimeForeignKey, onDependent: false, typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.AssemblyTemplateElementLinkTargetType>), propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssemblyTemplateElement).GetProperty("LinkTargetTypes", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssemblyTemplateElement).GetField("linkTargetTypes", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.PreferField, eagerLoaded: false, lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Adds the relational annotations after the entity type exists. Only the table name has a
        /// value; the other annotations are set to null.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // With FunctionName, SqlQuery, ViewName and ViewSchema null, the entity is not mapped
            // to a function, a raw SQL query or a view. With Schema null, the table uses the
            // provider's default schema.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name equals the entity's CLR type name.
            runtimeEntityType.AddAnnotation("Relational:TableName", "AssemblyTemplateElementLinkTargetType");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
