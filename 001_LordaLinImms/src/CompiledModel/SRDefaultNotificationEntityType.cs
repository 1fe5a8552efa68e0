/*
 * Builds the runtime Entity Framework Core metadata for SRDefaultNotification, an entity that
 * holds an optional UserId. Create adds the scalar properties, the primary key on Id and indexes
 * on SyncId and UserId. CreateForeignKey1 then finds UserId by name to link the entity to User, so
 * Create must run first. CreateAnnotations maps the entity to the SRDefaultNotification table.
 */
using System.Reflection;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class SRDefaultNotificationEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The change-tracking strategy needs SRDefaultNotification to raise property-changing
            // and property-changed notifications, and the counts size the entity type's
            // collections.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.SRDefaultNotification",
                typeof(SRDefaultNotification),
                baseEntityType,
                sharedClrType: false,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                indexerPropertyInfo: null,
                propertyCount: 4,
                navigationCount: 4,
                foreignKeyCount: 1,
                unnamedIndexCount: 2,
                keyCount: 1);

            // Id and the sync columns come from fields declared directly on DataEntity. An Id of 0
            // marks an unsaved entity whose key the database generates on insert, and changing Id
            // after saving throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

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
            // The sentinel is given as the stored value 0 and converted to DataSyncStatus through
            // the property's mapping.
            syncStatus.SetSentinelFromProviderValue(0);

            // UserId is nullable, so a notification need not belong to any user.
            var userId = runtimeEntityType.AddProperty(
                "UserId",
                typeof(long?),
                propertyInfo: typeof(SRDefaultNotification).GetProperty("UserId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRDefaultNotification).GetField("<UserId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Duplicate non-null SyncId values are rejected by the database.
            var index = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // Non-unique, so one user can have many default notifications; it backs lookups and
            // the foreign key on UserId.
            var index0 = runtimeEntityType.AddIndex(
                new[] { userId },
                unique: false);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Optional link to User on UserId. Rows with a null UserId have no user, and deleting
            // a user also deletes, through cascade, the notifications that reference it.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("UserId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: false,
                ownership: false);

            // Field access means Entity Framework sets _user directly when it fixes up the
            // relationship, without running the User property's setter.
            var user = declaringEntityType.AddNavigation("User",
                runtimeForeignKey,
                onDependent: true,
                typeof(User),
                propertyInfo: typeof(SRDefaultNotification).GetProperty("User", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRDefaultNotification).GetField("_user", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Only the table name is set; the null annotations keep the entity mapped to this
            // table in the database's default schema rather than to a view, function or SQL query.
            runtimeEntityType.AddAnnotation("Relational:TableName", "SRDefaultNotification");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
