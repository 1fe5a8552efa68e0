/*
 * Registers the WorkCalendar entity in an Entity Framework Core runtime model and maps it to the
 * WorkCalendar table. Create adds the type, its seven scalar properties, a primary key on Id and a
 * unique index on SyncId, and returns the new RuntimeEntityType. CreateAnnotations takes that same
 * object and attaches the relational mapping, so Create must run first. Every property here is
 * read and written through a private backing field rather than its public accessor.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class WorkCalendarEntityType
    {
        /// <summary>
        /// Adds the entity to the given model and returns it for CreateAnnotations; baseEntityType
        /// stays null unless a caller places WorkCalendar under another entity type.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // This change tracking strategy relies on the entity raising property changing and
            // changed notifications, with original values kept for comparison, instead of snapshot
            // checks. The property, key and unnamed index counts agree with the seven properties,
            // one key and one index added below.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.WorkCalendar",
                typeof(global::LordaLin.Imms.Data.Entities.WorkCalendar),
                baseEntityType,
                sharedClrType: false,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                indexerPropertyInfo: null,
                propertyBag: false,
                discriminatorProperty: null,
                discriminatorValue: null,
                derivedTypesCount: 0,
                propertyCount: 7,
                complexPropertyCount: 0,
                navigationCount: 2,
                skipNavigationCount: 0,
                servicePropertyCount: 0,
                foreignKeyCount: 0,
                unnamedIndexCount: 1,
                namedIndexCount: 0,
                keyCount: 1,
                triggerCount: 0);

            // Id, SyncId and SyncStatus are declared on DataEntity, so their property and backing
            // field are looked up on that type. With sentinel 0L, an Id still at 0 counts as unset
            // and the database supplies the value on insert; after saving, the Throw behaviour
            // makes any later change to Id fail on save.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                PropertyAccessMode.Field,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.OnAdd,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // SyncId is nullable and never generated; it is the column under the unique index
            // below, so two WorkCalendar rows cannot both hold the same non-null SyncId, for
            // example 42.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                PropertyAccessMode.Field,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save);

            var sync_SyncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                PropertyAccessMode.Field,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save);
            // The sentinel is given as provider value 0 and converted to the enum, so a SyncStatus
            // whose stored value is 0 is treated as not set.
            sync_SyncStatus.SetSentinelFromProviderValue(0);

            // TimeZoneId and Weekend are nullable strings taken from the fields tz and wknd; no
            // length or format rule is placed on either here.
            var timeZoneId = runtimeEntityType.AddProperty(
                "TimeZoneId",
                typeof(string),
                typeof(global::LordaLin.Imms.Data.Entities.WorkCalendar).GetProperty("TimeZoneId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(global::LordaLin.Imms.Data.Entities.WorkCalendar).GetField("tz", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                PropertyAccessMode.Field,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save);

            var weekend = runtimeEntityType.AddProperty(
                "Weekend",
                typeof(string),
                typeof(global::LordaLin.Imms.Data.Entities.WorkCalendar).GetProperty("Weekend", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(global::LordaLin.Imms.Data.Entities.WorkCalendar).GetField("wknd", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                PropertyAccessMode.Field,
                nullable: true,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save);

            // WorkMinutesEnd and WorkMinutesStart are non-nullable ints held in fields pm and am,
            // each with sentinel 0. Nothing in this mapping bounds them or requires the start
            // value to be below the end value.
            var workMinutesEnd = runtimeEntityType.AddProperty(
                "WorkMinutesEnd",
                typeof(int),
                typeof(global::LordaLin.Imms.Data.Entities.WorkCalendar).GetProperty("WorkMinutesEnd", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(global::LordaLin.Imms.Data.Entities.WorkCalendar).GetField("pm", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                PropertyAccessMode.Field,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: 0);

            var workMinutesStart = runtimeEntityType.AddProperty(
                "WorkMinutesStart",
                typeof(int),
                typeof(global::LordaLin.Imms.Data.Entities.WorkCalendar).GetProperty("WorkMinutesStart", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                typeof(global::LordaLin.Imms.Data.Entities.WorkCalendar).GetField("am", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                PropertyAccessMode.Field,
                nullable: false,
                concurrencyToken: false,
                valueGenerated: ValueGenerated.Never,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                afterSaveBehavior: PropertySaveBehavior.Save,
                sentinel: 0);

            // The primary key is Id alone; AddKey takes the property object, so the key can only
            // be added after Id exists.
            var key = runtimeEntityType.AddKey(new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Name null leaves the database index name to EF Core conventions; unique makes
            // inserting a second row with an existing SyncId fail.
            var index = runtimeEntityType.AddIndex(new[] { syncId }, name: null, unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Maps the entity to the WorkCalendar table; null function, SQL query and view entries
        /// mean no function, raw SQL or view mapping applies, and a null schema means the default
        /// schema is used.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "WorkCalendar");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
