/*
 * Builds the Entity Framework Core runtime metadata for the UnavailableScheduleBlock entity so the
 * model can map it to a database table. Create registers the type with its twelve scalar
 * properties, primary key and five indexes and returns the type. Each CreateForeignKey method then
 * links one id column to a principal type's Id key and adds the matching navigation, and
 * CreateAnnotations sets the relational table mapping. The foreign key methods find properties by
 * name, so Create must already have run on this type, and the principal type must have a key on
 * Id.
 */
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.Json;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.ValueGeneration;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// The attribute marks the class as EF Core internal API surface; it holds no state and exposes
    /// only static methods that take and return runtime metadata objects.
    /// </summary>
    [EntityFrameworkInternal]
    public class UnavailableScheduleBlockEntityType
    {
        /// <summary>
        /// The counts passed to AddEntityType must match what is added later: 12 properties and 5
        /// indexes in this method, plus 4 foreign keys and 4 navigations in CreateForeignKey1 to
        /// CreateForeignKey4. Adding a property, index or relationship means raising the matching
        /// count. A null baseEntityType registers the type with no parent in an inheritance
        /// hierarchy.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // With this change tracking strategy the entity must raise both property-changing and
            // property-changed notifications, and EF still keeps original values for detecting
            // changes.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.UnavailableScheduleBlock",
                typeof(UnavailableScheduleBlock),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 12,
                navigationCount: 4,
                foreignKeyCount: 4,
                unnamedIndexCount: 5,
                keyCount: 1);

            // Id is declared on DataEntity, not on UnavailableScheduleBlock, so reflection targets
            // the base type. With OnAdd and a sentinel of 0L, an entity whose Id is 0 counts as
            // new and gets a store-generated key on insert. Because afterSaveBehavior is Throw,
            // changing Id on an entity that is already saved makes SaveChanges fail.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Field access mode makes EF read and write the compiler backing field directly,
            // bypassing the property setter. Code in a setter, such as change notification, does
            // not run when EF loads rows. The id is nullable, so a block can exist with no related
            // row.
            var assigneeId = runtimeEntityType.AddProperty(
                "AssigneeId",
                typeof(long?),
                propertyInfo: typeof(UnavailableScheduleBlock).GetProperty("AssigneeId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(UnavailableScheduleBlock).GetField("<AssigneeId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            var categoryId = runtimeEntityType.AddProperty(
                "CategoryId",
                typeof(long?),
                propertyInfo: typeof(UnavailableScheduleBlock).GetProperty("CategoryId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(UnavailableScheduleBlock).GetField("<CategoryId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            // Created, StartDateTime, EndDateTime and Updated all pass through
            // DateTimeValueConverter on every read and write. Any change to that converter affects
            // all four columns at once.
            var created = runtimeEntityType.AddProperty(
                "Created",
                typeof(DateTime?),
                propertyInfo: typeof(UnavailableScheduleBlock).GetProperty("Created", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(UnavailableScheduleBlock).GetField("created", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());
            var createdById = runtimeEntityType.AddProperty(
                "CreatedById",
                typeof(long?),
                propertyInfo: typeof(UnavailableScheduleBlock).GetProperty("CreatedById", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(UnavailableScheduleBlock).GetField("<CreatedById>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            // A Description longer than 8000 characters does not fit the column as mapped; null is
            // allowed.
            var description = runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(UnavailableScheduleBlock).GetProperty("Description", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(UnavailableScheduleBlock).GetField("description", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 8000);
            var endDateTime = runtimeEntityType.AddProperty(
                "EndDateTime",
                typeof(DateTime?),
                propertyInfo: typeof(UnavailableScheduleBlock).GetProperty("EndDateTime", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(UnavailableScheduleBlock).GetField("endDateTime", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());
            var startDateTime = runtimeEntityType.AddProperty(
                "StartDateTime",
                typeof(DateTime?),
                propertyInfo: typeof(UnavailableScheduleBlock).GetProperty("StartDateTime", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(UnavailableScheduleBlock).GetField("startDateTime", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());
            // SyncId also comes from DataEntity and is backed by the unique index added further
            // below.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            // SyncStatus is the only non-nullable property here besides Id, so every row must
            // carry a DataSyncStatus value.
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            // The sentinel becomes whatever enum value the stored value 0 maps to. EF treats a
            // property holding that value as unset rather than as an explicit value.
            syncStatus.SetSentinelFromProviderValue(0);
            var updated = runtimeEntityType.AddProperty(
                "Updated",
                typeof(DateTime?),
                propertyInfo: typeof(UnavailableScheduleBlock).GetProperty("Updated", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(UnavailableScheduleBlock).GetField("updated", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());
            var updatedById = runtimeEntityType.AddProperty(
                "UpdatedById",
                typeof(long?),
                propertyInfo: typeof(UnavailableScheduleBlock).GetProperty("UpdatedById", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(UnavailableScheduleBlock).GetField("<UpdatedById>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // The single primary key is Id alone. Other types' foreign key setups that point at
            // this entity have to find the key through a one-column Id lookup.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);
            // One single-column, non-unique index is added for each foreign key column:
            // AssigneeId, CategoryId, CreatedById and UpdatedById.
            runtimeEntityType.AddIndex(
                new[] { assigneeId });

            runtimeEntityType.AddIndex(
                new[] { categoryId });

            runtimeEntityType.AddIndex(
                new[] { createdById });

            // SyncId is the only unique index: two blocks cannot share the same SyncId value.
            runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            runtimeEntityType.AddIndex(
                new[] { updatedById });

            return runtimeEntityType;
        }

        /// <summary>
        /// The `!` operators assume both lookups succeed. If Create has not run for this type, or
        /// the principal has no key on Id, a null reaches AddForeignKey. With Cascade, deleting the
        /// principal User also deletes the blocks assigned to it.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AssigneeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            // The navigation is added only on the dependent side and has no inverse here. Field
            // access uses the private assignee field rather than the Assignee property.
            var assignee = declaringEntityType.AddNavigation("Assignee",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.User),
                propertyInfo: typeof(UnavailableScheduleBlock).GetProperty("Assignee", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(UnavailableScheduleBlock).GetField("assignee", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Same shape as CreateForeignKey1, for CategoryId against the category principal. Cascade
        /// means deleting a category removes every block that references it.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CategoryId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            // The navigation is typed to UnavailableBlockCategory. The caller must pass that
            // type's metadata as principalEntityType so the FindProperty call on Id matches.
            var category = declaringEntityType.AddNavigation("Category",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.UnavailableBlockCategory),
                propertyInfo: typeof(UnavailableScheduleBlock).GetProperty("Category", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(UnavailableScheduleBlock).GetField("category", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// CreatedById uses Restrict instead of Cascade, so a User who still appears as a block's
        /// creator cannot be deleted while that reference remains.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey3(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CreatedById")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Restrict);

            // This is a second navigation to User from the same entity. Assignee, CreatedBy and
            // UpdatedBy are kept apart only by their foreign key property.
            var createdBy = declaringEntityType.AddNavigation("CreatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.User),
                propertyInfo: typeof(UnavailableScheduleBlock).GetProperty("CreatedBy", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(UnavailableScheduleBlock).GetField("createdBy", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// UpdatedById mirrors CreatedById: Restrict blocks deleting a User still recorded as a
        /// block's last updater.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey4(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("UpdatedById")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Restrict);

            var updatedBy = declaringEntityType.AddNavigation("UpdatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.User),
                propertyInfo: typeof(UnavailableScheduleBlock).GetProperty("UpdatedBy", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(UnavailableScheduleBlock).GetField("updatedBy", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// The null annotations record that the entity maps to no function, custom SQL query or
        /// view. Reads and writes therefore go only to the table named below.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the table in the connection's default schema rather than a
            // named one.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name is fixed here, so renaming the entity class does not change the
            // mapped table unless this value is changed too.
            runtimeEntityType.AddAnnotation("Relational:TableName", "UnavailableScheduleBlock");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
