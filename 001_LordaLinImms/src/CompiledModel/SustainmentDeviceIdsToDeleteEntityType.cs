/*
 * Builds Entity Framework Core's runtime metadata for the SustainmentDeviceIdsToDelete entity.
 * Create adds the entity type to a RuntimeModel with four field-backed properties, a primary key
 * on Id and two unique indexes, then returns it. CreateAnnotations takes that returned type and
 * maps it to a table. Create must therefore run first.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.Json;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.ValueGeneration;

#pragma warning disable 219, 612, 618

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class SustainmentDeviceIdsToDeleteEntityType
    {
        /// <summary>
        /// The counts passed to AddEntityType must match what is added below: four properties, no
        /// foreign keys, two unnamed indexes and one key. The change-tracking strategy expects the
        /// entity to raise both changing and changed notifications, with original values kept.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.SustainmentDeviceIdsToDelete",
                typeof(global::LordaLin.Imms.Data.Entities.SustainmentDeviceIdsToDelete),
                baseEntityType,
                discriminatorProperty: null,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 4,
                foreignKeyCount: 0,
                unnamedIndexCount: 2,
                keyCount: 1);

            // Id lives on the DataEntity base class and is accessed through its private field id
            // rather than the property. Its sentinel is 0L, so a new entity with Id 0 counts as
            // unset and gets a value on add. Changing Id after a save throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Unlike the others, this property is declared on the entity class itself. It is never
            // generated, so callers must set it. With a sentinel of 0, a value of 0 reads as
            // unset.
            var deviceToDeleteSyncId = runtimeEntityType.AddProperty(
                "DeviceToDeleteSyncId",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SustainmentDeviceIdsToDelete).GetProperty("DeviceToDeleteSyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SustainmentDeviceIdsToDelete).GetField("deviceToDeleteSyncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.Never,
                sentinel: 0L);

            // Because SyncId is nullable and has no sentinel, null is its unset value.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never);

            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.Never);
            // The unset marker for the enum is whichever member is stored as provider value 0.
            syncStatus.SetSentinelFromProviderValue(0);

            // The primary key is Id alone, so no other column takes part in identity.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Two rows cannot share a DeviceToDeleteSyncId. The database rejects a duplicate on
            // insert or update.
            var index = runtimeEntityType.AddIndex(
                new[] { deviceToDeleteSyncId },
                unique: true);

            // A second unique index prevents two rows from holding the same SyncId.
            var index0 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Only the table name is set. Function, schema, SQL query and view entries are null, so
        /// the type maps to the SustainmentDeviceIdsToDelete table in the provider's default
        /// schema.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "SustainmentDeviceIdsToDelete");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
