/*
 * Builds the runtime EF Core metadata for the Schedule entity, which is stored as an owned,
 * one-to-one part of a PMRule row. Create registers the entity, its eight mapped properties and a
 * primary key on PMRuleId. CreateForeignKey1 then ties that same PMRuleId to PMRule's key on Id
 * and adds the PMRule.Schedule navigation. CreateAnnotations maps the entity onto the PMRule
 * table. CreateForeignKey1 looks up PMRuleId and PMRule's Id key by name, so both entity types
 * must be created before it runs.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;
namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class ScheduleEntityType
    {
        /// <summary>
        /// The counts passed to AddEntityType (8 properties, 1 foreign key, 1 key) match what this
        /// method and CreateForeignKey1 add. With this change-tracking strategy, EF relies on
        /// Schedule instances raising property changing and changed notifications and keeps their
        /// original values, instead of snapshotting and comparing.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.Schedule",
                typeof(global::LordaLin.Imms.Data.Entities.Schedule),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 8,
                foreignKeyCount: 1,
                keyCount: 1);

            // PMRuleId is given no CLR property or field, so it exists only in EF's metadata as a
            // shadow property. Throw makes a change to it after the entity is saved an error, and
            // the sentinel 0 is the value EF reads as "not yet set".
            var pMRuleId = runtimeEntityType.AddProperty(
                "PMRuleId",
                typeof(long),
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Field access mode makes EF read and write the backing field _daysPattern directly,
            // so any logic in the public setter is skipped when loading or saving; the same holds
            // for each mapped property below.
            var daysPattern = runtimeEntityType.AddProperty(
                "DaysPattern",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Schedule).GetProperty("DaysPattern", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Schedule).GetField("_daysPattern", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // EndDate, like StartDate further down, passes through the project's
            // DateTimeValueConverter on every read and write, so the stored value is whatever that
            // converter produces.
            var endDate = runtimeEntityType.AddProperty(
                "EndDate",
                typeof(DateTime?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Schedule).GetProperty("EndDate", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Schedule).GetField("_endDate", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());

            var maxOccurrences = runtimeEntityType.AddProperty(
                "MaxOccurrences",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Schedule).GetProperty("MaxOccurrences", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Schedule).GetField("_maxOccurrences", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var minuteOfDay = runtimeEntityType.AddProperty(
                "MinuteOfDay",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Schedule).GetProperty("MinuteOfDay", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Schedule).GetField("_minuteOfDay", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Pattern is a nullable byte array whose configured maximum length is 64, so a 65-byte
            // array exceeds the mapping's limit.
            var pattern = runtimeEntityType.AddProperty(
                "Pattern",
                typeof(byte[]),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Schedule).GetProperty("Pattern", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Schedule).GetField("_pattern", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 64);

            // RecurrenceType is a nullable enum on the class, but its provider type is string, so
            // the database column holds a string rather than the enum's number.
            var recurrenceType = runtimeEntityType.AddProperty(
                "RecurrenceType",
                typeof(global::LordaLin.Imms.Client.RecurrenceType?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Schedule).GetProperty("RecurrenceType", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Schedule).GetField("_recurrenceType", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.Field,
                providerPropertyType: typeof(string));

            var startDate = runtimeEntityType.AddProperty(
                "StartDate",
                typeof(DateTime?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Schedule).GetProperty("StartDate", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Schedule).GetField("_startDate", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());

            // The primary key is the same PMRuleId that CreateForeignKey1 uses as the foreign key,
            // so each Schedule shares its key value with exactly one PMRule.
            var key = runtimeEntityType.AddKey(
                new[] { pMRuleId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        /// <summary>
        /// Links Schedule.PMRuleId to the key on PMRule's Id property. Unique, required and
        /// ownership together make Schedule an owned one-to-one dependent, and Cascade deletes it
        /// along with its PMRule. The null-forgiving lookups assume that Create has already added
        /// PMRuleId here and that the principal already has an Id key.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("PMRuleId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // The navigation sits on the principal (onDependent is false), so it is
            // PMRule.Schedule, backed by the _schedule field. eagerLoaded means a query for PMRule
            // brings its Schedule along without an explicit Include.
            var schedule = principalEntityType.AddNavigation("Schedule",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::LordaLin.Imms.Data.Entities.Schedule),
                typeof(global::LordaLin.Imms.Data.Entities.PMRule).GetProperty("Schedule", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public),
                typeof(global::LordaLin.Imms.Data.Entities.PMRule).GetField("_schedule", global::System.Reflection.BindingFlags.DeclaredOnly | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic),
                PropertyAccessMode.Field,
                eagerLoaded: true,
                lazyLoadingEnabled: true);
            return runtimeForeignKey;
        }

        /// <summary>
        /// The null function, SQL query, view and view schema annotations leave the entity mapped
        /// only to a table, and the null schema means the database's default schema.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Giving Schedule its owner's table name puts its columns in the PMRule table, so one
            // row holds both a rule and its schedule, matched on the shared key.
            runtimeEntityType.AddAnnotation("Relational:TableName", "PMRule");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
