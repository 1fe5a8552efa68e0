/*
 * Builds the runtime EF Core metadata for the BenchmarkTime entity: twenty properties mapped
 * through private fields, a primary key on Id, three unique indexes, a SetNull relationship from
 * SrId to an SR principal, and relational annotations naming the table. Create must run first,
 * because CreateForeignKey1 looks up the SrId property by name on the entity type that Create
 * returned. The principal SR type must already have a key on its own Id property before the
 * foreign key is added. CreateAnnotations then adds the table and schema settings to that same
 * instance. The only state the three methods share is the RuntimeEntityType passed between them.
 */
namespace LordaLin.Imms.CompiledModel
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
        public class BenchmarkTimeEntityType
        {
            /// <summary>
            /// Registers the entity type on the model and returns it for the foreign key and
            /// annotation steps. Pass baseEntityType as null to make BenchmarkTime a root type. Any
            /// property, key or index defined here can later be found by name, for example through
            /// FindProperty("SrId").
            /// </summary>
            public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
            {
                // The entity is registered under its CLR full name. The count arguments match the
                // Add calls below: 20 properties, 1 key, 3 unnamed indexes, 1 foreign key and 1
                // navigation on this type. Keep them in step when members are added or removed.
                // The change tracking strategy requires BenchmarkTime to raise both
                // property-changing and property-changed notifications, and EF still keeps
                // original values for every property.
                var runtimeEntityType = model.AddEntityType(
                    "LordaLin.Imms.Data.Entities.BenchmarkTime",
                    typeof(global::LordaLin.Imms.Data.Entities.BenchmarkTime),
                    baseEntityType,
                    changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                    propertyCount: 20,
                    navigationCount: 1,
                    foreignKeyCount: 1,
                    unnamedIndexCount: 3,
                    namedIndexCount: 0,
                    keyCount: 1);

                // Id and the Sync properties are declared on the DataEntity base class, so their
                // reflection lookups target DataEntity rather than BenchmarkTime. The sentinel 0L
                // means an Id of 0 counts as unset, and the store generates a value when the
                // entity is inserted. With afterSaveBehavior Throw, changing Id on an entity that
                // has already been saved makes SaveChanges throw.
                var id = runtimeEntityType.AddProperty(
                    "Id",
                    typeof(long),
                    propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                    fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                    propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                    afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                    valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                    sentinel: 0L);

                // All field lookups use DeclaredOnly and an exact private field name, such as
                // "atRiskNotified". Renaming a field in the entity class breaks this lookup. Field
                // access mode means EF reads and writes the field directly when materializing and
                // saving, so any logic in the property setter is skipped.
                var atRiskNotified = runtimeEntityType.AddProperty(
                    "AtRiskNotified",
                    typeof(bool?),
                    propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.BenchmarkTime).GetProperty("AtRiskNotified", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                    fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.BenchmarkTime).GetField("atRiskNotified", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                    propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                    nullable: true);

                // CalendarMilestone and Milestone are separate nullable int columns, both read and
                // written through their own fields.
                var calendarMilestone = runtimeEntityType.AddProperty(
                    "CalendarMilestone",
                    typeof(int?),
                    propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.BenchmarkTime).GetProperty("CalendarMilestone", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                    fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.BenchmarkTime).GetField("calendarMilestone", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                    propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                    nullable: true);

                // Compliance is a nullable enum whose provider type is string. The column holds
                // text rather than the enum's numeric value, so renaming an enum member changes
                // the value the database must contain.
                var compliance = runtimeEntityType.AddProperty(
                    "Compliance",
                    typeof(global::LordaLin.Imms.Client.SLACompliance?),
                    propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.BenchmarkTime).GetProperty("Compliance", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                    fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.BenchmarkTime).GetField("compliance", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                    propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                    nullable: true,
                    providerPropertyType: typeof(string));

                // Like every other property here except Id and SyncStatus, Milestone is nullable,
                // so rows may leave it empty.
                var milestone = runtimeEntityType.AddProperty(
                    "Milestone",
                    typeof(int?),
                    propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.BenchmarkTime).GetProperty("Milestone", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                    fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.BenchmarkTime).GetField("milestone", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                    propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                    nullable: true);

                // MilestoneDate values pass through DateTimeValueConverter on every read and
                // write. TargetDate uses the same converter, so the two date columns share one
                // stored form.
                var milestoneDate = runtimeEntityType.AddProperty(
                    "MilestoneDate",
                    typeof(global::System.DateTime?),
                    propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.BenchmarkTime).GetProperty("MilestoneDate", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                    fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.BenchmarkTime).GetField("milestoneDate", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                    propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                    nullable: true,
                    valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());

                // NetCalendarTime and NetWorkTime pair with TotalCalendarTime and TotalWorkTime
                // further down. All four are nullable ints mapped one-to-one to their fields, with
                // no converter.
                var netCalendarTime = runtimeEntityType.AddProperty(
                    "NetCalendarTime",
                    typeof(int?),
                    propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.BenchmarkTime).GetProperty("NetCalendarTime", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                    fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.BenchmarkTime).GetField("netCalendarTime", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                    propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                    nullable: true);

                var netWorkTime = runtimeEntityType.AddProperty(
                    "NetWorkTime",
                    typeof(int?),
                    propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.BenchmarkTime).GetProperty("NetWorkTime", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                    fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.BenchmarkTime).GetField("netWorkTime", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                    propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                    nullable: true);

                // PastDueNotified is the second nullable bool flag, mapped the same way as
                // AtRiskNotified.
                var pastDueNotified = runtimeEntityType.AddProperty(
                    "PastDueNotified",
                    typeof(bool?),
                    propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.BenchmarkTime).GetProperty("PastDueNotified", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                    fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.BenchmarkTime).GetField("pastDueNotified", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                    propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                    nullable: true);

                // SrId is an auto-property, so its field is found by the auto-property backing
                // field name rather than a hand-written field. It is the foreign key column for
                // the Sr relationship in CreateForeignKey1 and the first column of the (SrId,
                // Type) unique index.
                var srId = runtimeEntityType.AddProperty(
                    "SrId",
                    typeof(long?),
                    propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.BenchmarkTime).GetProperty("SrId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                    fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.BenchmarkTime).GetField("<SrId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                    propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                    nullable: true);

                // Status, like Compliance and Type, is a nullable enum stored with a string
                // provider type.
                var status = runtimeEntityType.AddProperty(
                    "Status",
                    typeof(global::LordaLin.Imms.Client.SLAStatus?),
                    propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.BenchmarkTime).GetProperty("Status", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                    fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.BenchmarkTime).GetField("status", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                    propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                    nullable: true,
                    providerPropertyType: typeof(string));

                // SyncId comes from DataEntity and carries its own unique index below, so two
                // BenchmarkTime rows cannot share a non-null SyncId.
                var syncId = runtimeEntityType.AddProperty(
                    "SyncId",
                    typeof(long?),
                    propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                    fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                    propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                    nullable: true);

                // SyncStatus is the only non-nullable property besides Id, so every row must hold
                // a DataSyncStatus value.
                var syncStatus = runtimeEntityType.AddProperty(
                    "SyncStatus",
                    typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                    propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                    fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                    propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);
                // Sets the sentinel to the CLR value whose provider value is 0. A SyncStatus equal
                // to that value is treated as not explicitly set when EF decides whether a store
                // default or generated value should apply.
                syncStatus.SetSentinelFromProviderValue(0);

                // TargetDate uses the same DateTimeValueConverter as MilestoneDate, with its own
                // instance.
                var targetDate = runtimeEntityType.AddProperty(
                    "TargetDate",
                    typeof(global::System.DateTime?),
                    propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.BenchmarkTime).GetProperty("TargetDate", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                    fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.BenchmarkTime).GetField("targetDate", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                    propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                    nullable: true,
                    valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());

                // TimerFirstStart and TimerStart are nullable longs with no converter, so the raw
                // long is stored as-is.
                var timerFirstStart = runtimeEntityType.AddProperty(
                    "TimerFirstStart",
                    typeof(long?),
                    propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.BenchmarkTime).GetProperty("TimerFirstStart", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                    fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.BenchmarkTime).GetField("timerFirstStart", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                    propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                    nullable: true);

                var timerStart = runtimeEntityType.AddProperty(
                    "TimerStart",
                    typeof(long?),
                    propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.BenchmarkTime).GetProperty("TimerStart", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                    fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.BenchmarkTime).GetField("timerStart", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                    propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                    nullable: true);

                // TotalCalendarTime and TotalWorkTime are nullable ints mapped directly through
                // their fields.
                var totalCalendarTime = runtimeEntityType.AddProperty(
                    "TotalCalendarTime",
                    typeof(int?),
                    propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.BenchmarkTime).GetProperty("TotalCalendarTime", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                    fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.BenchmarkTime).GetField("totalCalendarTime", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                    propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                    nullable: true);

                var totalWorkTime = runtimeEntityType.AddProperty(
                    "TotalWorkTime",
                    typeof(int?),
                    propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.BenchmarkTime).GetProperty("TotalWorkTime", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                    fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.BenchmarkTime).GetField("totalWorkTime", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                    propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                    nullable: true);

                // Type is a nullable enum stored as a string. It is the second column of the
                // (SrId, Type) unique index, so changing its stored text also changes how
                // uniqueness is judged.
                var type = runtimeEntityType.AddProperty(
                    "Type",
                    typeof(global::LordaLin.Imms.Client.MetricType?),
                    propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.BenchmarkTime).GetProperty("Type", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                    fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.BenchmarkTime).GetField("type", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                    propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                    nullable: true,
                    providerPropertyType: typeof(string));

                // Uuid is the only reference-type property, and its column length is limited to
                // 36. It has its own unique index, so each non-null value may appear on only one
                // row.
                var uuid = runtimeEntityType.AddProperty(
                    "Uuid",
                    typeof(string),
                    propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.BenchmarkTime).GetProperty("Uuid", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                    fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.BenchmarkTime).GetField("uuid", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                    propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                    nullable: true,
                    maxLength: 36);

                // Builds the single key from Id alone and makes it primary. CreateForeignKey1
                // looks up keys on the principal type in the same way with FindKey over an Id
                // property.
                var key = runtimeEntityType.AddKey(
                    new[] { id });
                runtimeEntityType.SetPrimaryKey(key);

                // Declares a unique index on SyncId. unnamedIndexCount counts this index and the
                // next two.
                var index = runtimeEntityType.AddIndex(
                    new[] { syncId },
                    unique: true);

                // Declares a unique index on Uuid, separate from the primary key.
                var index0 = runtimeEntityType.AddIndex(
                    new[] { uuid },
                    unique: true);

                // Declares a composite unique index on SrId and Type, which allows at most one row
                // per SR and metric type. For example, rows (SrId 5, Type A) and (SrId 5, Type B)
                // can coexist, but a second (SrId 5, Type A) violates the index.
                var index1 = runtimeEntityType.AddIndex(
                    new[] { srId, type },
                    unique: true);

                return runtimeEntityType;
            }

            /// <summary>
            /// Links BenchmarkTime to SR through SrId and adds navigations on both sides. The
            /// declaring type must already contain SrId from Create, and the principal type must
            /// have a key on its Id property. FindProperty and FindKey are resolved by name, so
            /// renaming either property breaks this method.
            /// </summary>
            public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
            {
                // unique false makes this a many-to-one relationship: many BenchmarkTime rows can
                // reference one SR. With DeleteBehavior.SetNull, deleting an SR clears SrId on the
                // dependents, so those rows remain without an SR. This works only because SrId is
                // nullable.
                var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SrId") },
                    principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                    principalEntityType,
                    deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull,
                    unique: false);

                // Declares the reference navigation Sr on the dependent side, backed by the
                // private field sr. This is the one navigation counted in Create.
                declaringEntityType.AddNavigation("Sr",
                    runtimeForeignKey,
                    onDependent: true,
                    typeof(global::LordaLin.Imms.Data.Entities.SR),
                    propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.BenchmarkTime).GetProperty("Sr", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                    fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.BenchmarkTime).GetField("sr", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

                // Declares the inverse collection BenchmarkTimes on SR, typed as ICollection and
                // backed by SR's field benchmarkTimes. Because it is added to the principal type,
                // it does not count toward BenchmarkTime's navigationCount.
                principalEntityType.AddNavigation("BenchmarkTimes",
                    runtimeForeignKey,
                    onDependent: false,
                    typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.BenchmarkTime>),
                    propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SR).GetProperty("BenchmarkTimes", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                    fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SR).GetField("benchmarkTimes", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

                return runtimeForeignKey;
            }

            /// <summary>
            /// Adds the relational mapping settings to the entity type returned by Create. It maps
            /// the entity to a plain table and sets null for the schema, view, function and SQL
            /// query annotations.
            /// </summary>
            public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
            {
                runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
                // A null schema leaves the table in the provider's default schema.
                runtimeEntityType.AddAnnotation("Relational:Schema", null);
                runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
                // The table name is the bare entity name BenchmarkTime, so renaming the table in
                // the database requires changing this annotation.
                runtimeEntityType.AddAnnotation("Relational:TableName", "BenchmarkTime");
                runtimeEntityType.AddAnnotation("Relational:ViewName", null);
                // A null view name and view schema mean the entity has no view mapping; reads and
                // writes both go to the table.
                runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
            }
        }
}
