/*
 * Registers the ProblemCause entity with Entity Framework Core's runtime model and maps it to the
 * ProblemCause table. Create adds the 21 scalar properties, the primary key on Id and seven
 * indexes. The CreateForeignKey methods then attach four optional foreign keys, with navigations
 * to User and to ProblemCause itself, and CreateAnnotations sets the table mapping. The
 * foreign-key methods look up properties and keys by name with null-forgiving operators, so Create
 * must already have run for both the declaring and the principal type. Every member is bound to a
 * field found by reflection, so renaming a field or moving a member between ProblemCause,
 * HierarchicalObject<ProblemCause> and DataEntity makes these lookups return null.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// Marks the class as Entity Framework internal API, so EF's analyzers warn when other code
    /// uses it directly.
    /// </summary>
    [Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class ProblemCauseEntityType
    {
        /// <summary>
        /// Builds the ProblemCause entity type inside the given runtime model and returns it so the
        /// caller can pass it on to the foreign-key and annotation methods. A base entity type is
        /// passed through only when one is given; otherwise the type has no base.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // The change-tracking strategy means EF expects ProblemCause to raise
            // property-changing and property-changed notifications instead of finding changes by
            // snapshot comparison, while still keeping original values. The counts size the type's
            // collections up front: 21 AddProperty calls, one key and seven AddIndex calls follow
            // here.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.ProblemCause",
                typeof(ProblemCause),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 21,
                navigationCount: 8,
                foreignKeyCount: 4,
                unnamedIndexCount: 7,
                keyCount: 1);

            // Id is looked up on DataEntity because DeclaredOnly only finds members on the type
            // that declares them. With sentinel 0, an Id of 0 counts as unset, so the database
            // generates the value on insert. Changing Id after it has been saved throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Field access means EF reads and writes the approved field directly and skips the
            // property's getter and setter. Approved, Created, LastModified and Updated each get
            // their own DateTimeValueConverter instance.
            var approved = runtimeEntityType.AddProperty(
                "Approved",
                typeof(DateTime?),
                propertyInfo: typeof(ProblemCause).GetProperty("Approved", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ProblemCause).GetField("approved", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            // The field name is the backing field of an auto-property. Turning ApprovedById into a
            // property with an explicitly named field makes this GetField call return null.
            var approvedById = runtimeEntityType.AddProperty(
                "ApprovedById",
                typeof(long?),
                propertyInfo: typeof(ProblemCause).GetProperty("ApprovedById", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ProblemCause).GetField("<ApprovedById>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // providerPropertyType string stores the nullable enum as text in the database rather
            // than as a number.
            var category = runtimeEntityType.AddProperty(
                "Category",
                typeof(ProblemCauseCategory?),
                propertyInfo: typeof(ProblemCause).GetProperty("Category", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ProblemCause).GetField("category", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));

            // ChildrenCount is a stored, non-nullable column; its sentinel 0 is the value EF
            // treats as not explicitly set.
            var childrenCount = runtimeEntityType.AddProperty(
                "ChildrenCount",
                typeof(int),
                propertyInfo: typeof(HierarchicalObject<ProblemCause>).GetProperty("ChildrenCount", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(HierarchicalObject<ProblemCause>).GetField("childrenCount", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0);

            var created = runtimeEntityType.AddProperty(
                "Created",
                typeof(DateTime?),
                propertyInfo: typeof(ProblemCause).GetProperty("Created", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ProblemCause).GetField("created", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            var createdById = runtimeEntityType.AddProperty(
                "CreatedById",
                typeof(long?),
                propertyInfo: typeof(ProblemCause).GetProperty("CreatedById", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ProblemCause).GetField("<CreatedById>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Description is capped at 4096 characters, while the path and sort-name columns below
            // allow a much larger limit of 10485760.
            var description = runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(HierarchicalObject<ProblemCause>).GetProperty("Description", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(HierarchicalObject<ProblemCause>).GetField("description", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 4096);

            // Disabled is non-nullable, so false is both the CLR default and the sentinel.
            var disabled = runtimeEntityType.AddProperty(
                "Disabled",
                typeof(bool),
                propertyInfo: typeof(HierarchicalObject<ProblemCause>).GetProperty("Disabled", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(HierarchicalObject<ProblemCause>).GetField("disabled", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: false);

            // FullPathName is declared on HierarchicalObject<ProblemCause>, like the other
            // hierarchy members, so the lookup must use that closed generic type.
            var fullPathName = runtimeEntityType.AddProperty(
                "FullPathName",
                typeof(string),
                propertyInfo: typeof(HierarchicalObject<ProblemCause>).GetProperty("FullPathName", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(HierarchicalObject<ProblemCause>).GetField("fullPathName", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 10485760);

            var lastModified = runtimeEntityType.AddProperty(
                "LastModified",
                typeof(DateTime?),
                propertyInfo: typeof(ProblemCause).GetProperty("LastModified", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ProblemCause).GetField("lastModified", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            var name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(HierarchicalObject<ProblemCause>).GetProperty("Name", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(HierarchicalObject<ProblemCause>).GetField("name", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var order = runtimeEntityType.AddProperty(
                "Order",
                typeof(int?),
                propertyInfo: typeof(ProblemCause).GetProperty("Order", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ProblemCause).GetField("order", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // ParentId is the nullable column behind the self-referencing Parent/Children
            // relationship set up in CreateForeignKey3; null marks a row with no parent.
            var parentId = runtimeEntityType.AddProperty(
                "ParentId",
                typeof(long?),
                propertyInfo: typeof(ProblemCause).GetProperty("ParentId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ProblemCause).GetField("<ParentId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var sortFullPathName = runtimeEntityType.AddProperty(
                "SortFullPathName",
                typeof(string),
                propertyInfo: typeof(HierarchicalObject<ProblemCause>).GetProperty("SortFullPathName", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(HierarchicalObject<ProblemCause>).GetField("sortFullPathName", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 10485760);

            var sortName = runtimeEntityType.AddProperty(
                "SortName",
                typeof(string),
                propertyInfo: typeof(HierarchicalObject<ProblemCause>).GetProperty("SortName", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(HierarchicalObject<ProblemCause>).GetField("sortName", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 10485760);

            // SyncId and SyncStatus come from DataEntity, like Id, so every entity sharing that
            // base class is mapped through the same fields.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            // The sentinel is derived by converting provider value 0 back into a DataSyncStatus
            // through the property's mapping, rather than being given as an enum constant.
            syncStatus.SetSentinelFromProviderValue(0);

            var updated = runtimeEntityType.AddProperty(
                "Updated",
                typeof(DateTime?),
                propertyInfo: typeof(ProblemCause).GetProperty("Updated", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ProblemCause).GetField("updated", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            var updatedById = runtimeEntityType.AddProperty(
                "UpdatedById",
                typeof(long?),
                propertyInfo: typeof(ProblemCause).GetProperty("UpdatedById", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ProblemCause).GetField("<UpdatedById>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Uuid is limited to 36 characters and is kept unique by index5 below.
            var uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(HierarchicalObject<ProblemCause>).GetProperty("Uuid", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(HierarchicalObject<ProblemCause>).GetField("uuid", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 36);

            // The key uses only the Id property added above; the CreateForeignKey methods later
            // find a principal's key by its Id property, so this key must exist before they run.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // The non-unique indexes on ApprovedById, CreatedById, ParentId and UpdatedById cover
            // the four foreign-key columns.
            var index = runtimeEntityType.AddIndex(
                new[] { approvedById });

            var index0 = runtimeEntityType.AddIndex(
                new[] { createdById });

            // Name is unique across the whole table, not per parent, so two causes under different
            // parents still cannot share a name.
            var index1 = runtimeEntityType.AddIndex(
                new[] { name },
                unique: true);

            var index2 = runtimeEntityType.AddIndex(
                new[] { parentId });

            // SyncId is unique, so no two ProblemCause rows can carry the same sync identifier.
            var index3 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            var index4 = runtimeEntityType.AddIndex(
                new[] { updatedById });

            // With this index the type has seven indexes, three of them unique: Name, SyncId and
            // Uuid.
            var index5 = runtimeEntityType.AddIndex(
                new[] { uuid },
                unique: true);

            // The returned type still has no foreign keys or table annotations; the methods below
            // add them.
            return runtimeEntityType;
        }

        /// <summary>
        /// Links ApprovedById to the principal's Id key and adds the ApprovedBy navigation of type
        /// User on ProblemCause. FindProperty and FindKey return null if Create has not run for
        /// either type, and the null-forgiving operators let that pass on to AddForeignKey.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // The relationship is optional, and with SetNull, when a tracked principal is deleted,
            // EF clears ApprovedById on dependents instead of deleting them.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ApprovedById")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                required: false);

            // onDependent true puts the navigation on ProblemCause, the side that holds the
            // foreign key; no inverse navigation is added on User here.
            declaringEntityType.AddNavigation("ApprovedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(User),
                propertyInfo: typeof(ProblemCause).GetProperty("ApprovedBy", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ProblemCause).GetField("approvedBy", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Same shape as CreateForeignKey1, but for CreatedById and the CreatedBy navigation to
        /// User.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Optional with SetNull, so deleting the tracked creating user leaves the cause in
            // place with CreatedById cleared.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CreatedById")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                required: false);

            declaringEntityType.AddNavigation("CreatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(User),
                propertyInfo: typeof(ProblemCause).GetProperty("CreatedBy", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ProblemCause).GetField("createdBy", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Self-referencing relationship: the Parent navigation is typed ProblemCause, and the
        /// inverse Children navigation is read from ProblemCause, so the principal passed in is
        /// expected to be the ProblemCause entity type itself.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey3(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // With SetNull, deleting a tracked parent sets ParentId to null on its tracked
            // children, which become top-level causes instead of being deleted.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ParentId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                required: false);

            declaringEntityType.AddNavigation("Parent",
                runtimeForeignKey,
                onDependent: true,
                typeof(ProblemCause),
                propertyInfo: typeof(ProblemCause).GetProperty("Parent", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ProblemCause).GetField("parent", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            // Children is added on the principal side (onDependent false) as an
            // ICollection<ProblemCause>, read and written through the children field. It is the
            // only collection navigation set up in this file.
            principalEntityType.AddNavigation("Children",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<ProblemCause>),
                propertyInfo: typeof(ProblemCause).GetProperty("Children", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ProblemCause).GetField("children", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Same shape as CreateForeignKey1, but for UpdatedById and the UpdatedBy navigation to
        /// User, also optional with SetNull.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey4(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("UpdatedById")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                required: false);

            declaringEntityType.AddNavigation("UpdatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(User),
                propertyInfo: typeof(ProblemCause).GetProperty("UpdatedBy", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ProblemCause).GetField("updatedBy", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Adds the relational mapping annotations for the type; call it after Create with the
        /// entity type Create returned.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // A null function name, schema, SQL query, view name and view schema mean the type is
            // not mapped to a function, query or view, and it uses the database's default schema.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name is the only mapping value set here; changing it remaps the entity to
            // a different table.
            runtimeEntityType.AddAnnotation("Relational:TableName", "ProblemCause");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
