/*
 * Builds the Entity Framework Core runtime metadata for the Holiday entity: its ten mapped
 * properties, primary key, two unique indexes, the foreign key to WorkCalendar with a navigation
 * on each end, and its table annotations. Create registers the entity type and its properties on a
 * RuntimeModel and returns it. CreateForeignKey1 can only run after that, because it looks up
 * CalendarId and the principal's Id key by name and asserts that both exist. CreateAnnotations
 * attaches the relational table mapping. Every property is read and written through its backing
 * field rather than through its accessors.
 */
#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class HolidayEntityType
    {
        /// <summary>
        /// Adds the Holiday entity type to the given model, optionally under a base entity type,
        /// and returns it so that it can be passed as the declaring type to CreateForeignKey1 and
        /// to CreateAnnotations.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // The declared counts must match what is added below: ten properties (Id, CalendarId,
            // Description, the five Holiday int fields and SyncId, SyncStatus), one navigation
            // (Calendar), one key, two unnamed indexes and one foreign key. Adding or removing any
            // member means updating these numbers. This change tracking strategy makes EF Core
            // expect the CLR type to raise property changing and changed notifications.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.Holiday",
                typeof(global::LordaLin.Imms.Data.Entities.Holiday),
                baseEntityType,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 10,
                navigationCount: 1,
                keyCount: 1,
                unnamedIndexCount: 2,
                foreignKeyCount: 1);

            // Id is declared on DataEntity, so the reflection lookups with DeclaredOnly target
            // that type. A value of 0L is the sentinel for "not set", which lets the database
            // generate the key on add. Throw after save makes SaveChanges fail if a persisted
            // entity's Id is changed.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);

            // CalendarId is a nullable long bound to the compiler-generated auto-property field.
            // It is kept in a local because it serves as the foreign key and as the first column
            // of the composite index.
            var calendarId = runtimeEntityType.AddProperty(
                "CalendarId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Holiday).GetProperty("CalendarId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Holiday).GetField("<CalendarId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // Description is a nullable string and is not stored in a local, since no key or index
            // uses it.
            runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Holiday).GetProperty("Description", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Holiday).GetField("description", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // HolidayDay uses 0 as its sentinel, the int default. It is kept in a local because it
            // is a column of the composite index.
            var holidayDay = runtimeEntityType.AddProperty(
                "HolidayDay",
                typeof(int),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Holiday).GetProperty("HolidayDay", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Holiday).GetField("holidayDay", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                sentinel: 0);

            // The two minute fields are plain non-null ints with sentinel 0. They take part in no
            // key or index, so they do not affect the uniqueness rule below.
            runtimeEntityType.AddProperty(
                "HolidayMinutesEnd",
                typeof(int),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Holiday).GetProperty("HolidayMinutesEnd", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Holiday).GetField("holidayMinutesEnd", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                sentinel: 0);

            runtimeEntityType.AddProperty(
                "HolidayMinutesStart",
                typeof(int),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Holiday).GetProperty("HolidayMinutesStart", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Holiday).GetField("holidayMinutesStart", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                sentinel: 0);

            // HolidayMonth is kept in a local for the composite index.
            var holidayMonth = runtimeEntityType.AddProperty(
                "HolidayMonth",
                typeof(int),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Holiday).GetProperty("HolidayMonth", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Holiday).GetField("holidayMonth", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                sentinel: 0);

            // HolidayYear is kept in a local for the composite index.
            var holidayYear = runtimeEntityType.AddProperty(
                "HolidayYear",
                typeof(int),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Holiday).GetProperty("HolidayYear", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Holiday).GetField("holidayYear", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                sentinel: 0);

            // SyncId comes from DataEntity, is nullable, and is kept in a local for its unique
            // index.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // SyncStatus is stored as DataSyncStatus. Its sentinel is the enum value that the
            // provider value 0 converts back to.
            runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field).SetSentinelFromProviderValue(0);

            // The primary key is Id alone.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // This unique index allows at most one Holiday per SyncId value.
            runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // This unique composite index allows one holiday per calendar per date. Two rows with
            // CalendarId 5, HolidayYear 1, HolidayMonth 2 and HolidayDay 3 conflict even when
            // their minute ranges differ. CalendarId leads the column order, so lookups by
            // calendar alone can use this index.
            runtimeEntityType.AddIndex(
                new[] { calendarId, holidayYear, holidayMonth, holidayDay },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Links Holiday.CalendarId to WorkCalendar's Id key and wires both navigations. Both
        /// entity types must already have those properties and that key, because the ! lookups
        /// assume each is found.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // With Cascade, deleting a WorkCalendar deletes its holidays. CalendarId is nullable,
            // so a Holiday may also exist with no calendar at all.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CalendarId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            // Calendar is the dependent-side reference on Holiday, backed by the field "calendar".
            declaringEntityType.AddNavigation("Calendar",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.WorkCalendar),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Holiday).GetProperty("Calendar", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Holiday).GetField("calendar", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            // Holidays is the principal-side collection on WorkCalendar, backed by the field
            // "hols".
            principalEntityType.AddNavigation("Holidays",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.Holiday>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkCalendar).GetProperty("Holidays", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkCalendar).GetField("hols", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Maps the entity to the table "Holiday" with a null schema. The null function, SQL query
        /// and view annotations leave it unmapped to those sources.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "Holiday");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
