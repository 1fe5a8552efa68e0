/*
 * Builds the Entity Framework Core runtime description of the SupplyConditionCode entity: its
 * fifteen mapped properties, its primary key, five indexes, two optional foreign keys with their
 * navigations, and its relational table annotations. Three of the properties (Id, SyncId,
 * SyncStatus) are bound to members declared on DataEntity, and the rest to members of
 * SupplyConditionCode. Create has to run before the foreign-key methods, because CreateForeignKey1
 * and CreateForeignKey2 look up CreatedById, UpdatedById and the principal's Id by name on entity
 * types that must already hold them. CreateAnnotations then maps the type to the
 * SupplyConditionCode table.
 */
namespace LordaLin.Imms.CompiledModel
{
    using LordaLin.Imms.Client;
    using LordaLin.Imms.Data;
    using LordaLin.Imms.Data.Entities;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Metadata;

    /// <summary>
    /// Holds only static builders; it keeps no state between calls, and every result is stored on
    /// the RuntimeModel or RuntimeEntityType passed in.
    /// </summary>
    [EntityFrameworkInternal]
    public class SupplyConditionCodeEntityType
    {
        /// <summary>
        /// Registers the entity type on the model, adds each property, then the key and indexes,
        /// and returns the type so the foreign-key and annotation methods can work on it later;
        /// baseEntityType stays null unless a caller supplies a base.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts match the calls below: 15 AddProperty calls, 5 AddIndex calls, 1 key, and
            // the 2 foreign keys and 2 navigations that the two CreateForeignKey methods add, so
            // they must be kept in step when a member is added or removed.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.SupplyConditionCode",
                typeof(SupplyConditionCode),
                baseEntityType,
                sharedClrType: false,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                indexerPropertyInfo: null,
                propertyBag: false,
                discriminatorProperty: null,
                discriminatorValue: null,
                derivedTypesCount: 0,
                propertyCount: 15,
                complexPropertyCount: 0,
                navigationCount: 2,
                skipNavigationCount: 0,
                servicePropertyCount: 0,
                foreignKeyCount: 2,
                unnamedIndexCount: 5,
                namedIndexCount: 0,
                keyCount: 1,
                triggerCount: 0);

            // Id is bound to DataEntity's declared property and its private id field; with field
            // access EF reads and writes the field directly, bypassing the property's accessors. A
            // sentinel of 0 marks the key as unset, so a new entity with Id 0 gets its value from
            // the store on insert, while one with Id 42 is inserted with 42; changing Id after
            // saving throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(DataEntity).GetField("id", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: false,
                valueGenerated: ValueGenerated.OnAdd,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Color is non-nullable, so 0 is treated as the unset value, the same as the default
            // of an int field.
            var color = runtimeEntityType.AddProperty(
                "Color",
                typeof(int),
                propertyInfo: typeof(SupplyConditionCode).GetProperty("Color", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(SupplyConditionCode).GetField("color", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: 0);

            // The nullable enum is stored in the database as a string (providerPropertyType), and
            // null is kept as null; it also forms the second column of the unique index on Name.
            var compliance = runtimeEntityType.AddProperty(
                "Compliance",
                typeof(AssetConditionCompliance?),
                propertyInfo: typeof(SupplyConditionCode).GetProperty("Compliance", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(SupplyConditionCode).GetField("compliance", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                providerPropertyType: typeof(string));

            // Created, LastModified and Updated all pass through DateTimeValueConverter between
            // the entity's DateTime? and the stored value.
            var created = runtimeEntityType.AddProperty(
                "Created",
                typeof(global::System.DateTime?),
                propertyInfo: typeof(SupplyConditionCode).GetProperty("Created", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(SupplyConditionCode).GetField("created", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                valueConverter: new DateTimeValueConverter());

            // The field is the auto-property's backing field, because the property has no named
            // field of its own; this column is the dependent side of the first foreign key.
            var createdById = runtimeEntityType.AddProperty(
                "CreatedById",
                typeof(long?),
                propertyInfo: typeof(SupplyConditionCode).GetProperty("CreatedById", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(SupplyConditionCode).GetField("<CreatedById>k__BackingField", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save);

            // Description is limited to 4096 characters, and this length is what the database
            // column is sized to.
            var description = runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(SupplyConditionCode).GetProperty("Description", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(SupplyConditionCode).GetField("description", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                maxLength: 4096);

            // Disabled is non-nullable, with false as its unset value.
            var disabled = runtimeEntityType.AddProperty(
                "Disabled",
                typeof(bool),
                propertyInfo: typeof(SupplyConditionCode).GetProperty("Disabled", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(SupplyConditionCode).GetField("disabled", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: false);

            var lastModified = runtimeEntityType.AddProperty(
                "LastModified",
                typeof(global::System.DateTime?),
                propertyInfo: typeof(SupplyConditionCode).GetProperty("LastModified", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(SupplyConditionCode).GetField("lastModified", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                valueConverter: new DateTimeValueConverter());

            // Name is nullable and has no length limit here; together with Compliance it is
            // covered by the unique index built below.
            var name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(SupplyConditionCode).GetProperty("Name", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(SupplyConditionCode).GetField("name", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save);

            // Precedence is a nullable int with no generation and no converter, so it is saved
            // exactly as it is set.
            var precedence = runtimeEntityType.AddProperty(
                "Precedence",
                typeof(int?),
                propertyInfo: typeof(SupplyConditionCode).GetProperty("Precedence", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(SupplyConditionCode).GetField("precedence", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save);

            // SyncId comes from DataEntity like Id, but it is nullable and never generated by the
            // store; the unique index below stops two rows from sharing one non-null value.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save);

            // No variable is kept because no key or index uses SyncStatus. The sentinel is given
            // as the stored value 0 rather than as a DataSyncStatus member, so EF derives the
            // unset value through the property's conversion.
            runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save).SetSentinelFromProviderValue(0);

            // Title has its own non-unique index, so lookups by title can use it without any
            // uniqueness rule.
            var title = runtimeEntityType.AddProperty(
                "Title",
                typeof(string),
                propertyInfo: typeof(SupplyConditionCode).GetProperty("Title", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(SupplyConditionCode).GetField("title", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save);

            var updated = runtimeEntityType.AddProperty(
                "Updated",
                typeof(global::System.DateTime?),
                propertyInfo: typeof(SupplyConditionCode).GetProperty("Updated", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(SupplyConditionCode).GetField("updated", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                valueConverter: new DateTimeValueConverter());

            // This uses a backing field in the same way as CreatedById, and it is the dependent
            // column of the second foreign key.
            var updatedById = runtimeEntityType.AddProperty(
                "UpdatedById",
                typeof(long?),
                propertyInfo: typeof(SupplyConditionCode).GetProperty("UpdatedById", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(SupplyConditionCode).GetField("<UpdatedById>k__BackingField", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save);

            // The only key is the single Id column; CreateForeignKey1 and CreateForeignKey2 find
            // the principal's key through this same Id lookup on the User side.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            // Making the key primary is what gives Id its identity role in change tracking, and it
            // goes with the Throw after-save behaviour set on Id.
            runtimeEntityType.SetPrimaryKey(key);

            // These indexes on CreatedById and UpdatedById back the two foreign-key columns.
            var index = runtimeEntityType.AddIndex(
                new[] { createdById });

            // This index is unique on a nullable column: a duplicate non-null SyncId fails on
            // save.
            var index0 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            var index1 = runtimeEntityType.AddIndex(
                new[] { title });

            var index2 = runtimeEntityType.AddIndex(
                new[] { updatedById });

            // Uniqueness is on the pair, so ("A", one compliance value) and ("A", another) can
            // both exist, but saving a second row with the same Name and Compliance fails.
            var index3 = runtimeEntityType.AddIndex(
                new[] { name, compliance },
                unique: true);

            // At this point the type has properties, a key and indexes but no foreign keys,
            // navigations or table annotations; those come from the later calls.
            return runtimeEntityType;
        }

        /// <summary>
        /// Links CreatedById to the principal's Id key and returns the new foreign key. It needs
        /// Create to have run on this type, and the principal to already have its Id key; otherwise
        /// the lookups find nothing.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // The link is optional and non-unique, so many codes can point at one principal, and
            // deleting that principal sets CreatedById to null rather than deleting the codes.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { (RuntimeProperty)declaringEntityType.FindProperty("CreatedById") },
                principalEntityType.FindKey(new[] { (RuntimeProperty)principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                required: false,
                requiredDependent: false,
                unique: false,
                ownership: false);

            // The CreatedBy navigation sits on the dependent side and uses the createdBy field; it
            // is not eagerly loaded, but it can be lazily loaded when lazy loading is enabled.
            var createdBy = declaringEntityType.AddNavigation("CreatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(User),
                propertyInfo: typeof(SupplyConditionCode).GetProperty("CreatedBy", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(SupplyConditionCode).GetField("createdBy", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.Field,
                eagerLoaded: false,
                lazyLoadingEnabled: true);

            // The caller receives the foreign key; the navigation is already attached to the
            // declaring type.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Does the same as CreateForeignKey1 for UpdatedById, with the same preconditions on both
        /// entity types.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // As with CreatedById, the link is optional and non-unique, and deleting the principal
            // sets UpdatedById to null.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { (RuntimeProperty)declaringEntityType.FindProperty("UpdatedById") },
                principalEntityType.FindKey(new[] { (RuntimeProperty)principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                required: false,
                requiredDependent: false,
                unique: false,
                ownership: false);

            // The UpdatedBy navigation follows the same rules: field access through updatedBy, no
            // eager loading, lazy loading allowed.
            var updatedBy = declaringEntityType.AddNavigation("UpdatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(User),
                propertyInfo: typeof(SupplyConditionCode).GetProperty("UpdatedBy", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(SupplyConditionCode).GetField("updatedBy", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.Field,
                eagerLoaded: false,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Adds the relational mapping for the type; it is separate from Create, so it can be
        /// applied once the type exists.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // A null function, schema and SQL query mean the type is not mapped to a function or
            // raw query, and no schema is named for it.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // SupplyConditionCode is the table that every query and save for this entity reads
            // from or writes to.
            runtimeEntityType.AddAnnotation("Relational:TableName", "SupplyConditionCode");
            // With no view name or view schema set, the entity is read from its table and not from
            // a view.
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
