/*
 * Builds the runtime Entity Framework Core metadata for the SRSubscriptionDevice entity, which
 * links a device to a subscription. Create must run first: it registers the entity with its five
 * properties, the primary key and three indexes. CreateForeignKey1 and CreateForeignKey2 then find
 * properties by name on that entity and tie them to the Device and subscription principals, so
 * they must run after Create and after each principal has its key on Id. CreateAnnotations maps
 * the entity to its table.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using LordaLin.Imms.Data;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// Holds only static builders; the runtime model calls them while it assembles itself.
    /// </summary>
    [EntityFrameworkInternal]
    public class SRSubscriptionDeviceEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts size the metadata up front and match what this file adds: five
            // properties, one key, three indexes, two foreign keys and two navigations on this
            // entity (Devices goes on the principal). Adding or removing a member here means
            // updating the matching count. The change-tracking strategy requires the entity to
            // raise INotifyPropertyChanging and INotifyPropertyChanged notifications.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.SRSubscriptionDevice",
                typeof(LordaLin.Imms.Data.Entities.SRSubscriptionDevice),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 5,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 3,
                keyCount: 1);

            // Field access reads and writes the backing field directly, bypassing property
            // setters. A sentinel of 0 marks the key as unset, so the store generates it on
            // insert. Changing Id after a save throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Nullable long, so a row can exist without a device.
            var deviceId = runtimeEntityType.AddProperty(
                "DeviceId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.SRSubscriptionDevice).GetProperty("DeviceId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.SRSubscriptionDevice).GetField("<DeviceId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Nullable, so a row can exist without a subscription.
            var subscriptionId = runtimeEntityType.AddProperty(
                "SubscriptionId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.SRSubscriptionOption).GetProperty("SubscriptionId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.SRSubscriptionOption).GetField("<SubscriptionId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field);
            // A SyncStatus whose stored value is 0 counts as unset, the same way 0 does for Id.
            syncStatus.SetSentinelFromProviderValue(0);

            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Non-unique index on DeviceId alone, used for lookups by device.
            runtimeEntityType.AddIndex(
                new[] { deviceId });

            var index = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // Unique pair: a device can join a subscription only once. Rows (5, 7) and (5, 7)
            // conflict, while (5, 7) and (6, 7) are allowed.
            var index0 = runtimeEntityType.AddIndex(
                new[] { subscriptionId, deviceId },
                unique: true);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // DeviceId references the principal's Id key. With Cascade, deleting a principal
            // deletes its linking rows.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("DeviceId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            // Only the dependent side gets a navigation here, so the principal has no collection
            // of these rows.
            var device = declaringEntityType.AddNavigation("Device",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.Device),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.SRSubscriptionDevice).GetProperty("Device", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.SRSubscriptionDevice).GetField("_device", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // SubscriptionId references the principal's Id key, also with cascade delete.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SubscriptionId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            var subscription = declaringEntityType.AddNavigation("Subscription",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.SRSubscription),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.SRSubscriptionOption).GetProperty("Subscription", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.SRSubscriptionOption).GetField("subscription", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field);

            // Inverse collection on the subscription side of the same foreign key. Together with
            // Subscription, it lets either end reach the other.
            var devices = principalEntityType.AddNavigation("Devices",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<LordaLin.Imms.Data.Entities.SRSubscriptionDevice>),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.SRSubscription).GetProperty("Devices", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.SRSubscription).GetField("_devices", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // Null values leave the function, schema, SQL query and view unset, so the table is
            // used under the default schema.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "SRSubscriptionDevice");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
