/*
 * Builds the Entity Framework Core runtime metadata for SRUpdateAssignee, a row that links one
 * SRUpdate to one User. Create registers the type with its six field-backed properties, a primary
 * key on Id and four indexes. CreateForeignKey1 and CreateForeignKey2 then look those properties
 * up by name to wire UpdateId to SRUpdate and UserId to User, so they must run after Create and
 * after each principal type has its Id key. CreateForeignKey1 also adds SRUpdate's Assigned
 * collection, so the reverse side of that relationship is set up here. CreateAnnotations maps the
 * type to its table.
 */
namespace LordaLin.Imms.CompiledModel
{
    using LordaLin.Imms.Data;
    using LordaLin.Imms.Data.Entities;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Metadata;
    using SRUpdate = LordaLin.Imms.Data.Entities.SRUpdate;

    [EntityFrameworkInternal]
    public class SRUpdateAssigneeEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts size the entity type's storage and match what this class adds: six
            // properties, one key, four indexes, and the Update and User navigations with their
            // two foreign keys. Change them together when a member is added. The change-tracking
            // strategy means SRUpdateAssignee must raise property-changing and property-changed
            // notifications, and original values are still kept for updates.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.SRUpdateAssignee",
                typeof(SRUpdateAssignee),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 6,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 4,
                keyCount: 1);

            // Id, SyncId and SyncStatus are declared on the DataEntity base class. Because
            // DeclaredOnly excludes inherited members, these lookups must target DataEntity rather
            // than SRUpdateAssignee, or they find nothing. With sentinel 0, an Id of 0 counts as
            // unset, so the value is generated on add. Changing Id after the entity is saved
            // throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // SyncId is nullable, yet a unique index is placed on it below.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // SyncStatus is a DataSyncStatus value. Its sentinel is taken from provider value 0,
            // so the member stored as 0 is treated as the unset default.
            runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field).SetSentinelFromProviderValue(0);

            // UpdateId and UserId are read and written through the auto-property backing fields,
            // bypassing any setter logic. Never means EF does not generate them, so they come from
            // the related entity's key or from the caller.
            var updateId = runtimeEntityType.AddProperty(
                "UpdateId",
                typeof(long?),
                propertyInfo: typeof(SRUpdateAssignee).GetProperty("UpdateId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRUpdateAssignee).GetField("<UpdateId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never);

            var userId = runtimeEntityType.AddProperty(
                "UserId",
                typeof(long?),
                propertyInfo: typeof(SRUpdateAssignee).GetProperty("UserId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRUpdateAssignee).GetField("<UserId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never);

            // Uuid is a nullable string of at most 36 characters held in _uuid. It is unique among
            // rows that have one.
            var uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(SRUpdateAssignee).GetProperty("Uuid", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRUpdateAssignee).GetField("_uuid", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 36);

            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // How several null SyncId values fare under this unique index depends on the database
            // provider's null handling.
            runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // This index is not unique: one user can have many assignment rows, and the index
            // speeds lookups by user.
            runtimeEntityType.AddIndex(
                new[] { userId });

            runtimeEntityType.AddIndex(
                new[] { uuid },
                unique: true);

            // A user can be assigned to a given update only once, because a second row with the
            // same UpdateId and UserId pair violates this index.
            runtimeEntityType.AddIndex(
                new[] { updateId, userId },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Links UpdateId to SRUpdate's Id key. Cascade means deleting an SRUpdate also deletes its
        /// assignee rows. This needs Create to have added UpdateId and SRUpdate to already have its
        /// Id key.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("UpdateId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            var update = declaringEntityType.AddNavigation("Update",
                runtimeForeignKey,
                onDependent: true,
                typeof(SRUpdate),
                propertyInfo: typeof(SRUpdateAssignee).GetProperty("Update", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRUpdateAssignee).GetField("_update", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            // Adds the principal-side collection SRUpdate.Assigned, backed by _assigned. Because
            // it shares this foreign key, it and Update form one relationship whose two ends EF
            // keeps in step.
            var assigned = principalEntityType.AddNavigation("Assigned",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<SRUpdateAssignee>),
                propertyInfo: typeof(SRUpdate).GetProperty("Assigned", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRUpdate).GetField("_assigned", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));
            return runtimeForeignKey;
        }

        /// <summary>
        /// Uses the same pattern for UserId and User's Id key. Cascade means deleting a user also
        /// deletes that user's assignee rows.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("UserId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            var user = declaringEntityType.AddNavigation("User",
                runtimeForeignKey,
                onDependent: true,
                typeof(User),
                propertyInfo: typeof(SRUpdateAssignee).GetProperty("User", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRUpdateAssignee).GetField("_user", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));
            return runtimeForeignKey;
        }

        /// <summary>
        /// Maps the type to table SRUpdateAssignee in the default schema. The null entries state
        /// that it is not mapped to a function, SQL query or view.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "SRUpdateAssignee");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
