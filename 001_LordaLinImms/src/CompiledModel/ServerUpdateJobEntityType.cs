/*
 * Describes the ServerUpdateJob entity to the EF Core runtime model: its columns, how each is read
 * and written, its primary key, a unique index and its relational table mapping. Create registers
 * the entity type, its twelve properties, the key on Id and the index on SyncId, then returns the
 * type. CreateAnnotations must then be given that returned type to attach the table mapping. Id,
 * SyncId and SyncStatus come from the DataEntity base class; the other properties are declared on
 * ServerUpdateJob itself.
 */
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.Metadata.Internal;

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// Holds no state; both static methods act only on the model and entity type passed to them.
    /// </summary>
    [EntityFrameworkInternal]
    public class ServerUpdateJobEntityType
    {
        /// <summary>
        /// Builds and returns the runtime entity type; baseEntityType is passed straight through to
        /// AddEntityType, and callers pass the result on to CreateAnnotations.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // The property, key and index counts match what the rest of this method adds (twelve
            // properties, one key, one unnamed index). They must be kept in step if a member is
            // added or removed. The change-tracking strategy makes EF rely on change notifications
            // from the entity rather than comparing snapshots.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.ServerUpdateJob",
                typeof(global::LordaLin.Imms.Data.Entities.ServerUpdateJob),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 12,
                navigationCount: 2,
                servicePropertyCount: 0,
                keyCount: 1,
                foreignKeyCount: 0,
                unnamedIndexCount: 1,
                namedIndexCount: 0,
                triggerCount: 0);

            // DeclaredOnly lookups find only members declared on the given type, so inherited Id
            // must be looked up on DataEntity rather than ServerUpdateJob. OnAdd with sentinel 0
            // means an Id of 0 is treated as unset and gets a generated value on insert. Throw
            // makes any change to Id after saving an error.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                valueGenerated: ValueGenerated.OnAdd,
                sentinel: 0L);

            // Field access makes EF read and write the private backing field directly, bypassing
            // any logic in the property's getter or setter; every property here uses it.
            runtimeEntityType.AddProperty(
                "Attempts",
                typeof(int),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ServerUpdateJob).GetProperty("Attempts", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ServerUpdateJob).GetField("_attempts", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0);

            runtimeEntityType.AddProperty(
                "Conflicts",
                typeof(int),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ServerUpdateJob).GetProperty("Conflicts", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ServerUpdateJob).GetField("_conflicts", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0);

            // The sentinel is given as a provider value, so DateTimeValueConverter turns it back
            // into the model value EF treats as unset for Created.
            runtimeEntityType.AddProperty(
                "Created",
                typeof(DateTime),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ServerUpdateJob).GetProperty("Created", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ServerUpdateJob).GetField("_created", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter())
                .SetSentinelFromProviderValue(new DateTime(1, 1, 1, 4, 57, 0, 0, DateTimeKind.Utc));

            // Description and ErrorMessage are marked nullable; Type, which has no such flag, is a
            // required string column.
            runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ServerUpdateJob).GetProperty("Description", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ServerUpdateJob).GetField("_description", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            runtimeEntityType.AddProperty(
                "ErrorMessage",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ServerUpdateJob).GetProperty("ErrorMessage", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ServerUpdateJob).GetField("_errorMessage", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // The enum is stored as a string column. The sentinel "Queued" is converted back to
            // the matching enum member, so a job whose Status is that member counts as not
            // explicitly set.
            runtimeEntityType.AddProperty(
                "Status",
                typeof(global::LordaLin.Imms.Data.Entities.ServerUpdateStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ServerUpdateJob).GetProperty("Status", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ServerUpdateJob).GetField("_status", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                providerPropertyType: typeof(string))
                .SetSentinelFromProviderValue("Queued");

            // Stored as a string like Status; the enum member that converts from "Default" is the
            // unset value for Strategy.
            runtimeEntityType.AddProperty(
                "Strategy",
                typeof(global::LordaLin.Imms.Data.Entities.ServerUpdateStrategy),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ServerUpdateJob).GetProperty("Strategy", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ServerUpdateJob).GetField("_strategy", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                providerPropertyType: typeof(string))
                .SetSentinelFromProviderValue("Default");

            // Kept in a local because the unique index below is built on it; it is inherited from
            // DataEntity, so it is looked up there.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // No provider type is given here, and the sentinel is the provider value 0 mapped back
            // to a DataSyncStatus value.
            runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field)
                .SetSentinelFromProviderValue(0);

            runtimeEntityType.AddProperty(
                "Type",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ServerUpdateJob).GetProperty("Type", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ServerUpdateJob).GetField("_type", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            // Uses the same converter and sentinel as Created, so both timestamps treat the same
            // value as unset.
            runtimeEntityType.AddProperty(
                "Updated",
                typeof(DateTime),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ServerUpdateJob).GetProperty("Updated", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ServerUpdateJob).GetField("_updated", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter())
                .SetSentinelFromProviderValue(new DateTime(1, 1, 1, 4, 57, 0, 0, DateTimeKind.Utc));

            // The key consists of Id alone and becomes the primary key on the next call.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // The unique index on SyncId stops two rows from sharing the same SyncId value.
            // Passing a null name registers it as an unnamed index, which matches
            // unnamedIndexCount: 1 above.
            var index = runtimeEntityType.AddIndex(
                new[] { syncId },
                name: null!,
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Must run after Create, on the type it returned. It maps the entity to a table named
        /// ServerUpdateJob.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // The null function, SQL query and view annotations mean the entity is backed by a
            // plain table rather than a function, raw query or view.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the table in the database's default schema.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "ServerUpdateJob");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
