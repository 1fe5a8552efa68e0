/*
 * Describes the Activity entity to Entity Framework Core as runtime metadata built directly in
 * code. Create registers the entity type with its scalar properties, primary key and indexes, and
 * returns it. Each CreateForeignKey method takes that entity type plus one principal entity type
 * and adds one relationship with its navigations. CreateAnnotations maps the type to a table. The
 * foreign-key methods look up properties by name among those Create registered, so Create must run
 * first for Activity, and each principal passed in must already have a key on its Id property.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// Holds only static builders and no state of its own; every method works on the RuntimeModel
    /// or RuntimeEntityType objects passed in.
    /// </summary>
    [EntityFrameworkInternal]
    public class ActivityEntityType
    {
        /// <summary>
        /// Adds Activity to the given model, under the optional base type, and returns the new
        /// entity type; the other methods here expect that returned object as their Activity
        /// (declaring) argument.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts describe what is added below and in the foreign-key methods: 20
            // properties, 8 navigations on Activity, 8 foreign keys, 10 indexes and 1 key. Adding
            // or removing one of these means changing the matching number here. The
            // change-tracking strategy has EF Core rely on Activity raising property-changing and
            // property-changed notifications to detect edits, while still keeping original values
            // for each property.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.Activity",
                typeof(Activity),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 20,
                navigationCount: 8,
                foreignKeyCount: 8,
                unnamedIndexCount: 10,
                keyCount: 1);

            // Id is declared on the DataEntity base class and read through its field id. With
            // sentinel 0 and ValueGenerated.OnAdd, an entity still holding Id 0 when added is
            // treated as having no key value and gets a store-generated one on insert. A non-zero
            // Id set before the first save is sent as is. Changing Id after the entity has been
            // saved throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);
            // AssigneeId is an auto-property, like each other foreign-key property below, so the
            // field named is its backing field. Every scalar property in this method uses
            // PropertyAccessMode.Field, so EF Core reads and writes the fields directly, and logic
            // in the property accessors does not run during materialization or change tracking.
            var assigneeId = runtimeEntityType.AddProperty(
                "AssigneeId",
                typeof(long?),
                propertyInfo: typeof(Activity).GetProperty("AssigneeId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Activity).GetField("<AssigneeId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            // BillableLaborId is the only foreign key here with a unique index and a unique
            // relationship (CreateForeignKey2). As a result, no two activities can carry the same
            // BillableLaborId value.
            var billableLaborId = runtimeEntityType.AddProperty(
                "BillableLaborId",
                typeof(long?),
                propertyInfo: typeof(Activity).GetProperty("BillableLaborId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Activity).GetField("<BillableLaborId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            // CategoryId and ContractId are optional links; both relationships set them back to
            // null when the referenced row is deleted.
            var categoryId = runtimeEntityType.AddProperty(
                "CategoryId",
                typeof(long?),
                propertyInfo: typeof(Activity).GetProperty("CategoryId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Activity).GetField("<CategoryId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            var contractId = runtimeEntityType.AddProperty(
                "ContractId",
                typeof(long?),
                propertyInfo: typeof(Activity).GetProperty("ContractId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Activity).GetField("<ContractId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            // maxLength 8000 is the column length the provider uses for this optional string;
            // longer values do not fit the column.
            var description = runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(Activity).GetProperty("Description", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Activity).GetField("description", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 8000);
            // Disabled is a required bool. Sentinel false is the value EF Core treats as unset for
            // it, so a new row holding false looks the same as one where the flag was never
            // assigned.
            var disabled = runtimeEntityType.AddProperty(
                "Disabled",
                typeof(bool),
                propertyInfo: typeof(Activity).GetProperty("Disabled", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Activity).GetField("disabled", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: false);
            // Duration and Mileage are nullable ints, so null is stored as NULL and stays distinct
            // from 0.
            var duration = runtimeEntityType.AddProperty(
                "Duration",
                typeof(int?),
                propertyInfo: typeof(Activity).GetProperty("Duration", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Activity).GetField("duration", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            // EndDate and StartDate pass through DateTimeValueConverter on the way to and from the
            // database. The stored value is therefore whatever that converter produces rather than
            // the raw DateTime.
            var endDate = runtimeEntityType.AddProperty(
                "EndDate",
                typeof(DateTime?),
                propertyInfo: typeof(Activity).GetProperty("EndDate", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Activity).GetField("endDate", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());
            // IntegrationError allows up to 10,485,760 characters, that is 10 × 1,048,576. This is
            // far above the 8000 used for Description.
            var integrationError = runtimeEntityType.AddProperty(
                "IntegrationError",
                typeof(string),
                propertyInfo: typeof(Activity).GetProperty("IntegrationError", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Activity).GetField("integrationError", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 10485760);
            // IntegrationResult is a nullable enum given a string provider type, so the column
            // holds the enum member's name as text rather than its number. Renaming a member of
            // ActivityIntegrationResult changes what is written and leaves rows saved under the
            // old name unreadable as that member.
            var integrationResult = runtimeEntityType.AddProperty(
                "IntegrationResult",
                typeof(ActivityIntegrationResult?),
                propertyInfo: typeof(Activity).GetProperty("IntegrationResult", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Activity).GetField("integrationResult", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));
            var mileage = runtimeEntityType.AddProperty(
                "Mileage",
                typeof(int?),
                propertyInfo: typeof(Activity).GetProperty("Mileage", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Activity).GetField("mileage", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            // SrId, TaskId, UpdateId and WtId each feed a one-to-many relationship whose principal
            // exposes an Activities collection; CreateForeignKey5 to CreateForeignKey8 wire them.
            var srId = runtimeEntityType.AddProperty(
                "SrId",
                typeof(long?),
                propertyInfo: typeof(Activity).GetProperty("SrId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Activity).GetField("<SrId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            // StartDate uses the same converter as EndDate. It is also the second column of the
            // composite index built with AssigneeId.
            var startDate = runtimeEntityType.AddProperty(
                "StartDate",
                typeof(DateTime?),
                propertyInfo: typeof(Activity).GetProperty("StartDate", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Activity).GetField("startDate", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());
            // SyncId, like Id and SyncStatus, comes from DataEntity rather than Activity. Its
            // unique index keeps two activities from sharing the same SyncId value.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            // SyncStatus is a required DataSyncStatus taken from DataEntity's syncStatus field.
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncStatus", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            // The sentinel is set in provider terms: the unset value becomes whatever model value
            // the stored value 0 converts back to, instead of a DataSyncStatus literal.
            syncStatus.SetSentinelFromProviderValue(0);
            var taskId = runtimeEntityType.AddProperty(
                "TaskId",
                typeof(long?),
                propertyInfo: typeof(Activity).GetProperty("TaskId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Activity).GetField("<TaskId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            var updateId = runtimeEntityType.AddProperty(
                "UpdateId",
                typeof(long?),
                propertyInfo: typeof(Activity).GetProperty("UpdateId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Activity).GetField("<UpdateId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);
            // Uuid comes from Activity's own field. It is limited to 36 characters, and its unique
            // index keeps two activities from holding the same Uuid.
            var uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(Activity).GetProperty("Uuid", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Activity).GetField("uuid", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 36);
            var wtId = runtimeEntityType.AddProperty(
                "WtId",
                typeof(long?),
                propertyInfo: typeof(Activity).GetProperty("WtId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Activity).GetField("<WtId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Id alone forms the key. Making it primary turns it into the identity EF Core tracks
            // by, so attaching two Activity instances with the same Id to one context conflicts.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // This unique index mirrors the unique one-to-one foreign key in CreateForeignKey2.
            var index = runtimeEntityType.AddIndex(
                new[] { billableLaborId },
                unique: true);

            // Each single-column index on a foreign key serves lookups from the principal side;
            // for example, loading an ImmsTask's Activities filters on TaskId.
            var index0 = runtimeEntityType.AddIndex(
                new[] { categoryId });

            var index1 = runtimeEntityType.AddIndex(
                new[] { contractId });

            var index2 = runtimeEntityType.AddIndex(
                new[] { srId });

            // This unique index on SyncId backs the rule that no two activities share a SyncId
            // value.
            var index3 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            var index4 = runtimeEntityType.AddIndex(
                new[] { taskId });

            var index5 = runtimeEntityType.AddIndex(
                new[] { updateId });

            // This unique index on Uuid backs the rule that no two activities share a Uuid value.
            var index6 = runtimeEntityType.AddIndex(
                new[] { uuid },
                unique: true);

            var index7 = runtimeEntityType.AddIndex(
                new[] { wtId });

            // Column order matters in this composite index. It serves filters on AssigneeId alone,
            // or on AssigneeId plus a StartDate range, but not on StartDate alone. AssigneeId has
            // no single-column index of its own, so this one also covers the Assignee foreign key.
            var index8 = runtimeEntityType.AddIndex(
                new[] { assigneeId, startDate });

            // The caller passes this entity type back into the CreateForeignKey methods and
            // CreateAnnotations.
            return runtimeEntityType;
        }

        /// <summary>
        /// Links AssigneeId to the principal's Id, so principalEntityType must be the User entity
        /// type that the navigation is typed as. SetNull means deleting that user clears AssigneeId
        /// on its activities rather than deleting them. Only Activity gets a navigation here; no
        /// inverse collection is added on User.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // The null-forgiving lookups assume both names exist. If AssigneeId or the principal's
            // Id is renamed without updating these strings, FindProperty returns null and building
            // the relationship fails.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AssigneeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            // onDependent true puts the Assignee reference on Activity, the side that holds the
            // foreign key.
            var assignee = declaringEntityType.AddNavigation("Assignee",
                runtimeForeignKey,
                onDependent: true,
                typeof(User),
                propertyInfo: typeof(Activity).GetProperty("Assignee", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Activity).GetField("assignee", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Unique plus Cascade makes this a one-to-one relationship. Deleting a BillableLabor also
        /// deletes the Activity that references it. Navigations are added on both ends,
        /// Activity.BillableLabor and BillableLabor.Activity.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("BillableLaborId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true);

            var billableLabor = declaringEntityType.AddNavigation("BillableLabor",
                runtimeForeignKey,
                onDependent: true,
                typeof(BillableLabor),
                propertyInfo: typeof(Activity).GetProperty("BillableLabor", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Activity).GetField("billableLabor", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            // onDependent false places this single reference on the principal, BillableLabor, as
            // the inverse of Activity.BillableLabor; sharing runtimeForeignKey is what pairs the
            // two.
            var activity = principalEntityType.AddNavigation("Activity",
                runtimeForeignKey,
                onDependent: false,
                typeof(Activity),
                propertyInfo: typeof(BillableLabor).GetProperty("Activity", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BillableLabor).GetField("activity", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// CategoryId links to an ActivityCategory with SetNull on delete. Only Activity gets a
        /// navigation for it.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey3(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CategoryId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            var category = declaringEntityType.AddNavigation("Category",
                runtimeForeignKey,
                onDependent: true,
                typeof(ActivityCategory),
                propertyInfo: typeof(Activity).GetProperty("Category", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Activity).GetField("category", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// ContractId links to a Contract with the same shape as CreateForeignKey3: SetNull on
        /// delete, and a navigation only on Activity.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey4(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ContractId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            var contract = declaringEntityType.AddNavigation("Contract",
                runtimeForeignKey,
                onDependent: true,
                typeof(Contract),
                propertyInfo: typeof(Activity).GetProperty("Contract", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Activity).GetField("contract", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// One-to-many from SrId to the principal's Id. The principal gets an
        /// ICollection&lt;Activity&gt; named Activities, and Activity gets the Sr reference.
        /// Deleting the principal sets SrId to null on its activities. principalEntityType must be
        /// the SR entity type.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey5(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SrId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);
            // The collection goes on the principal and the reference on Activity. Both are built
            // on the same runtimeForeignKey, which makes them inverses of each other.
            var activitiesCollection = principalEntityType.AddNavigation("Activities",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<Activity>),
                propertyInfo: typeof(SR).GetProperty("Activities", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SR).GetField("activities", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            var sr = declaringEntityType.AddNavigation("Sr",
                runtimeForeignKey,
                onDependent: true,
                typeof(SR),
                propertyInfo: typeof(Activity).GetProperty("Sr", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Activity).GetField("sr", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Same shape as CreateForeignKey5 for TaskId: ImmsTask gets the Activities collection,
        /// Activity gets Task, and deleting the task nulls TaskId.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey6(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("TaskId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);
            var activitiesCollection = principalEntityType.AddNavigation("Activities",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<Activity>),
                propertyInfo: typeof(ImmsTask).GetProperty("Activities", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ImmsTask).GetField("activities", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            var task = declaringEntityType.AddNavigation("Task",
                runtimeForeignKey,
                onDependent: true,
                typeof(ImmsTask),
                propertyInfo: typeof(Activity).GetProperty("Task", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Activity).GetField("task", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Same shape for UpdateId: ImmsEntityUpdate gets the Activities collection, Activity gets
        /// Update, and deleting the update nulls UpdateId.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey7(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("UpdateId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);
            var activitiesCollection = principalEntityType.AddNavigation("Activities",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<Activity>),
                propertyInfo: typeof(ImmsEntityUpdate).GetProperty("Activities", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ImmsEntityUpdate).GetField("activities", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            var update = declaringEntityType.AddNavigation("Update",
                runtimeForeignKey,
                onDependent: true,
                typeof(ImmsEntityUpdate),
                propertyInfo: typeof(Activity).GetProperty("Update", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Activity).GetField("update", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Same shape for WtId. On the WT side, Activities is an auto-property, so its backing
        /// field is the one named.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey8(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("WtId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);
            var activitiesCollection = principalEntityType.AddNavigation("Activities",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<Activity>),
                propertyInfo: typeof(WT).GetProperty("Activities", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WT).GetField("<Activities>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            var wt = declaringEntityType.AddNavigation("Wt",
                runtimeForeignKey,
                onDependent: true,
                typeof(WT),
                propertyInfo: typeof(Activity).GetProperty("Wt", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Activity).GetField("wt", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Maps Activity to the table named Activity. A null schema leaves the provider's default
        /// schema in place. Null function, SQL query and view annotations mean the type is mapped
        /// only to that table. Call it with the entity type that Create returned.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "Activity");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
