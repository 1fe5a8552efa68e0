/*
 * Builds the Entity Framework Core runtime metadata for the SRDefaultNotificationEvent entity, so
 * the model is described in code rather than by convention. Create registers the entity type with
 * its five properties, primary key and two indexes. CreateForeignKey1 links it to
 * SRDefaultNotification through NotificationId and adds navigations on both sides.
 * CreateAnnotations maps the type to its table. CreateForeignKey1 looks up properties and keys by
 * name, so Create must already have run for both this type and the principal type before it is
 * called.
 */
namespace LordaLin.Imms.CompiledModel {
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class SRDefaultNotificationEventEntityType
    {
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // The counts match what this method and CreateForeignKey1 add to this type: 5
            // properties, 1 navigation (Notification, since Events belongs to the principal), 1
            // foreign key, 2 indexes and 1 key. The change-tracking strategy expects the entity to
            // raise both changing and changed property notifications, and it keeps original values
            // as well.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.SRDefaultNotificationEvent",
                typeof(global::LordaLin.Imms.Data.Entities.SRDefaultNotificationEvent),
                baseEntityType,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 5,
                navigationCount: 1,
                foreignKeyCount: 1,
                unnamedIndexCount: 2,
                keyCount: 1);

            // Id and its field id are declared on the DataEntity base class, so reflection looks
            // there. With OnAdd and sentinel 0L, an entity whose Id is 0 counts as new and gets
            // its key from the store. Throw makes any change to Id after saving raise an
            // exception.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                sentinel: 0L);

            // The @ prefix is needed because event is a C# keyword. The string is nullable, and
            // null is its unset value.
            var @event = runtimeEntityType.AddProperty(
                "Event",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SRDefaultNotificationEvent).GetProperty("Event", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SRDefaultNotificationEvent).GetField("_event", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            // Reads the auto-property's backing field directly. The nullable long makes the
            // Notification relationship optional, which matches required: false in
            // CreateForeignKey1.
            var notificationId = runtimeEntityType.AddProperty(
                "NotificationId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SRDefaultNotificationEvent).GetProperty("NotificationId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SRDefaultNotificationEvent).GetField("<NotificationId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // SyncId also comes from DataEntity and may be null.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);
            // SyncStatus is not nullable, so its sentinel is given as the provider value 0 and
            // mapped back to DataSyncStatus. A status stored as 0 is treated as not set.
            syncStatus.SetSentinelFromProviderValue(0);

            // The single-column key on Id becomes the primary key used to identify and track rows.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // A non-unique index on NotificationId supports finding all events of one
            // notification.
            var index = runtimeEntityType.AddIndex(
                new[] { notificationId });

            // A unique index, so no two rows may share a non-null SyncId value.
            var index0 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Makes NotificationId on this type reference the principal's key on its Id property.
        /// FindKey returns that key only if the principal's Create has already added it. With
        /// Cascade, deleting a notification deletes its events. With required false, an event may
        /// have no notification at all.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("NotificationId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: false);

            // The dependent-side reference navigation is accessed through the _notification field
            // and is not loaded automatically.
            var notification = declaringEntityType.AddNavigation("Notification",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.SRDefaultNotification),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SRDefaultNotificationEvent).GetProperty("Notification", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SRDefaultNotificationEvent).GetField("_notification", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                eagerLoaded: false);

            // The principal-side collection navigation, typed as ICollection and backed by
            // _events, is attached to the principal type, not to this one. It shares the same
            // foreign key, so both navigations describe one relationship.
            var events = principalEntityType.AddNavigation("Events",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.SRDefaultNotificationEvent>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SRDefaultNotification).GetProperty("Events", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SRDefaultNotification).GetField("_events", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                eagerLoaded: false);
            return runtimeForeignKey;
        }

        /// <summary>
        /// Maps the entity to the table SRDefaultNotificationEvent. With the schema left null, the
        /// database's default schema applies. The view, function and SQL query entries are also
        /// null, so the entity is read from the table itself.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "SRDefaultNotificationEvent");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
