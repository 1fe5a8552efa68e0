/*
 * Builds Entity Framework Core's runtime metadata for the Location entity: its columns, key,
 * indexes, relationships and table mapping. Create registers the entity type and all its scalar
 * properties, key and indexes on the shared RuntimeModel. Each CreateForeignKeyN method then links
 * one foreign-key column to a principal type's Id key and attaches the navigation properties.
 * Those methods look properties up by name, so they can only run after Create has built both the
 * dependent and the principal type. CreateAnnotations adds the relational settings that map the
 * type to the Location table.
 */
namespace LordaLin.Imms.CompiledModel
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Reflection;
    using global::Microsoft.EntityFrameworkCore;
    using global::Microsoft.EntityFrameworkCore.Metadata;
    using global::Microsoft.EntityFrameworkCore.Update;
    using global::Microsoft.EntityFrameworkCore.ValueGeneration;
    using global::LordaLin.Imms.Client;
    using global::LordaLin.Imms.Data;
    using global::LordaLin.Imms.Data.Entities;
    using global::Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
    using global::Microsoft.EntityFrameworkCore.Infrastructure;

    /// <summary>
    /// Every member is static and takes the model pieces it works on as arguments, so the class
    /// holds no state of its own.
    /// </summary>
    [EntityFrameworkInternal]
    public class LocationEntityType
    {
        /// <summary>
        /// Builds the Location entity type on the given model and returns it, so the caller can
        /// pass it to the foreign-key methods and CreateAnnotations. The counts given to
        /// AddEntityType size the type's internal collections up front. The 20 AddProperty calls
        /// below match propertyCount, and keyCount is 1 for the single primary key.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // With this change-tracking strategy the entity raises both changing and changed
            // notifications, and EF Core still keeps a snapshot of original values. Because every
            // property uses field access, EF Core's own writes go straight to the backing fields
            // and skip the setters that would raise those notifications.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.Location",
                typeof(Location),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                indexerPropertyInfo: null,
                propertyBag: false,
                propertyCount: 20,
                navigationCount: 19,
                complexPropertyCount: 0,
                foreignKeyCount: 4,
                unnamedIndexCount: 10,
                namedIndexCount: 0,
                keyCount: 1);

            // Id is declared on DataEntity, and DeclaredOnly makes reflection search only that
            // exact type, so it must be looked up there and not on Location. A sentinel of 0 means
            // an entity whose Id is still 0 counts as new, and the store generates the value on
            // insert. Once the row is saved, changing Id throws instead of being written.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // The CLR type is the nullable LocationCategory, but the provider column type is
            // string, so the value is stored in text form and null stays null.
            var category = runtimeEntityType.AddProperty(
                "Category",
                typeof(LocationCategory?),
                propertyInfo: typeof(Location).GetProperty("Category", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Location).GetField("category", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));

            // ChildrenCount is an ordinary stored int column on the hierarchical base type.
            // Nothing in this metadata derives it from the Children collection, so whatever sets
            // the field is responsible for keeping it consistent.
            var childrenCount = runtimeEntityType.AddProperty(
                "ChildrenCount",
                typeof(int),
                propertyInfo: typeof(HierarchicalObject<Location>).GetProperty("ChildrenCount", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(HierarchicalObject<Location>).GetField("childrenCount", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0);

            // Created and Updated pass through DateTimeValueConverter on every read and write, so
            // any change to that converter changes how both columns are stored.
            var created = runtimeEntityType.AddProperty(
                "Created",
                typeof(DateTime?),
                propertyInfo: typeof(Location).GetProperty("Created", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Location).GetField("created", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            // CreatedById is an auto-property, so its compiler-named backing field is looked up by
            // that name. Renaming the property or turning it into a full property breaks this
            // lookup.
            var createdById = runtimeEntityType.AddProperty(
                "CreatedById",
                typeof(long?),
                propertyInfo: typeof(Location).GetProperty("CreatedById", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Location).GetField("<CreatedById>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Description is limited to 4096 characters. It is also the second column of a
            // composite index with Name further down.
            var description = runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(HierarchicalObject<Location>).GetProperty("Description", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(HierarchicalObject<Location>).GetField("description", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 4096);

            var disabled = runtimeEntityType.AddProperty(
                "Disabled",
                typeof(bool),
                propertyInfo: typeof(HierarchicalObject<Location>).GetProperty("Disabled", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(HierarchicalObject<Location>).GetField("disabled", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: false,
                sentinel: false);

            // FullPathName, SortFullPathName and SortName share a maxLength of 10485760, which is
            // 10 × 1024 × 1024 characters.
            var fullPathName = runtimeEntityType.AddProperty(
                "FullPathName",
                typeof(string),
                propertyInfo: typeof(HierarchicalObject<Location>).GetProperty("FullPathName", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(HierarchicalObject<Location>).GetField("fullPathName", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 10485760);

            // Disabled and MarkedForPurge are non-nullable bools with a sentinel of false, so
            // false is what EF Core treats as "not set" for them.
            var markedForPurge = runtimeEntityType.AddProperty(
                "MarkedForPurge",
                typeof(bool),
                propertyInfo: typeof(Location).GetProperty("MarkedForPurge", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Location).GetField("markedForPurge", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: false,
                sentinel: false);

            var name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(HierarchicalObject<Location>).GetProperty("Name", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(HierarchicalObject<Location>).GetField("name", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // This string has no maxLength, so its column length is left to the provider's default
            // for strings.
            var notPermittedAttributesWithValues = runtimeEntityType.AddProperty(
                "NotPermittedAttributesWithValues",
                typeof(string),
                propertyInfo: typeof(Location).GetProperty("NotPermittedAttributesWithValues", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Location).GetField("notPermittedAttributesWithValues", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // ParentId is the self-referencing key used by CreateForeignKey2. Null means the
            // location has no parent, and that is also the value it gets when its parent is
            // deleted.
            var parentId = runtimeEntityType.AddProperty(
                "ParentId",
                typeof(long?),
                propertyInfo: typeof(Location).GetProperty("ParentId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Location).GetField("<ParentId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var sortFullPathName = runtimeEntityType.AddProperty(
                "SortFullPathName",
                typeof(string),
                propertyInfo: typeof(HierarchicalObject<Location>).GetProperty("SortFullPathName", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(HierarchicalObject<Location>).GetField("sortFullPathName", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 10485760);

            var sortName = runtimeEntityType.AddProperty(
                "SortName",
                typeof(string),
                propertyInfo: typeof(HierarchicalObject<Location>).GetProperty("SortName", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(HierarchicalObject<Location>).GetField("sortName", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 10485760);

            // SyncId is declared on DataEntity. Its sentinel is null, and a unique index on it is
            // defined below.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            // SyncStatus is a non-nullable DataSyncStatus declared on DataEntity.
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: false);
            // The sentinel is given as a provider value: 0 is converted back to the matching
            // DataSyncStatus value, and that model value then counts as unset.
            syncStatus.SetSentinelFromProviderValue(0);

            // TypeId is nullable in the model, but its relationship to LocationType uses cascade
            // delete.
            var typeId = runtimeEntityType.AddProperty(
                "TypeId",
                typeof(long?),
                propertyInfo: typeof(Location).GetProperty("TypeId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Location).GetField("<TypeId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var updated = runtimeEntityType.AddProperty(
                "Updated",
                typeof(DateTime?),
                propertyInfo: typeof(Location).GetProperty("Updated", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Location).GetField("updated", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            var updatedById = runtimeEntityType.AddProperty(
                "UpdatedById",
                typeof(long?),
                propertyInfo: typeof(Location).GetProperty("UpdatedById", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Location).GetField("<UpdatedById>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Uuid is limited to 36 characters and has a unique index, so no two locations can
            // share a Uuid value.
            var uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(HierarchicalObject<Location>).GetProperty("Uuid", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(HierarchicalObject<Location>).GetField("uuid", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 36);

            // The single primary key is Id alone. Every CreateForeignKeyN method looks up a
            // principal key in this same Id-only form.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Each foreign-key column gets its own single-column index: here and at index0, index4
            // and index5 for CreatedById, ParentId, TypeId and UpdatedById.
            var index = runtimeEntityType.AddIndex(
                new[] { createdById });

            var index0 = runtimeEntityType.AddIndex(
                new[] { parentId });

            // These two indexes on the sort columns are not unique, so two locations may have the
            // same sort strings.
            var index1 = runtimeEntityType.AddIndex(
                new[] { sortFullPathName });

            var index2 = runtimeEntityType.AddIndex(
                new[] { sortName });

            // A unique index on SyncId: two locations holding the same non-null SyncId fail on
            // save.
            var index3 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            var index4 = runtimeEntityType.AddIndex(
                new[] { typeId });

            var index5 = runtimeEntityType.AddIndex(
                new[] { updatedById });

            var index6 = runtimeEntityType.AddIndex(
                new[] { uuid },
                unique: true);

            // A non-unique composite index with Name as its leading column followed by
            // Description.
            var index7 = runtimeEntityType.AddIndex(
                new[] { name, description });

            // This unique pair keeps sibling names distinct. For example, two locations both named
            // "Shelf" with ParentId 7 violate the index when the second is saved. The same name
            // under ParentId 8 is allowed.
            var index8 = runtimeEntityType.AddIndex(
                new[] { name, parentId },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Links CreatedById to the Id key of the given principal type. The navigation is typed as
        /// User, so the caller must pass the User entity type. The dependent type must already hold
        /// a CreatedById property from Create.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // With SetNull, deleting the referenced user clears CreatedById on its locations
            // instead of deleting them.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CreatedById") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            // Only the dependent side gets a navigation (CreatedBy). No collection navigation is
            // added on the principal for this relationship.
            var createdBy = declaringEntityType.AddNavigation("CreatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(User),
                propertyInfo: typeof(Location).GetProperty("CreatedBy", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Location).GetField("createdBy", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Builds Location's self-reference, so declaringEntityType and principalEntityType must
        /// both be the Location entity type. Both navigations are attached to the same
        /// relationship.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // SetNull here means deleting a location clears ParentId on its direct children, so
            // they become top-level locations rather than being deleted along with it.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ParentId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            var parent = declaringEntityType.AddNavigation("Parent",
                runtimeForeignKey,
                onDependent: true,
                typeof(Location),
                propertyInfo: typeof(Location).GetProperty("Parent", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Location).GetField("parent", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            // Children is added on the principal side (onDependent false) as a collection backed
            // by the children field. Parent and Children are the two ends of the single ParentId
            // relationship.
            var children = principalEntityType.AddNavigation("Children",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<Location>),
                propertyInfo: typeof(Location).GetProperty("Children", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Location).GetField("children", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links TypeId to the Id key of the principal type, which must be the LocationType entity
        /// type to match the navigation's CLR type.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey3(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Cascade means deleting a LocationType also deletes every Location that refers to it
            // through TypeId. This is unlike the user and parent links, which only clear the
            // column.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("TypeId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            var type = declaringEntityType.AddNavigation("Type",
                runtimeForeignKey,
                onDependent: true,
                typeof(LocationType),
                propertyInfo: typeof(Location).GetProperty("Type", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Location).GetField("type", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links UpdatedById to a User's Id key, mirroring CreateForeignKey1 with its own column,
        /// navigation and backing field.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey4(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Deleting the referenced user clears UpdatedById with SetNull and leaves the location
            // in place.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("UpdatedById") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            var updatedBy = declaringEntityType.AddNavigation("UpdatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(User),
                propertyInfo: typeof(Location).GetProperty("UpdatedBy", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Location).GetField("updatedBy", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Adds the relational annotations that tell EF Core where this type lives in the database.
        /// It takes the type returned by Create.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // A null function name, schema, SQL query, view name and view schema mean the type is
            // mapped to none of those. The schema falls back to the provider's default.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name is fixed as "Location", independent of the CLR type name or the DbSet
            // name, so a rename of the class does not move the table.
            runtimeEntityType.AddAnnotation("Relational:TableName", "Location");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
