/*
 * Registers the ValueRange entity in Entity Framework Core's compiled runtime model, so the model
 * is prebuilt rather than built by scanning classes at startup. Create builds the entity type with
 * eight scalar properties, an Id primary key and two unique indexes, and returns it.
 * CreateAnnotations must then receive that returned object to attach its relational table mapping.
 * Every property uses PropertyAccessMode.Field, so EF reads and writes the private backing fields
 * directly and bypasses the property accessors.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class ValueRangeEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts presize the entity's internal collections. This method adds 8 properties,
            // 2 unnamed indexes and 1 key to match them. The change tracking strategy requires
            // ValueRange to raise property-changing and property-changed notifications, while EF
            // still keeps original values for comparison.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.ValueRange",
                typeof(LordaLin.Imms.Data.Entities.ValueRange),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 8,
                navigationCount: 1,
                unnamedIndexCount: 2,
                keyCount: 1);

            // Id and its field "id" are declared on the DataEntity base class, so the reflection
            // lookups target DataEntity. With DeclaredOnly, looking them up on ValueRange would
            // return null. A value equal to the 0L sentinel marks the key as unset, so a value is
            // generated on add. Changing Id after saving throws.
            var Id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                valueGenerated: ValueGenerated.OnAdd,
                sentinel: 0L);

            // Max, Min, Regex and RegexMessage are nullable strings, so their columns accept null.
            var Max = runtimeEntityType.AddProperty(
                "Max",
                typeof(string),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.ValueRange).GetProperty("Max", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.ValueRange).GetField("max", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var Min = runtimeEntityType.AddProperty(
                "Min",
                typeof(string),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.ValueRange).GetProperty("Min", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.ValueRange).GetField("min", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // OwnerSyncId is a non-nullable long with sentinel 0. Together with the unique index
            // below, each OwnerSyncId value can belong to at most one ValueRange row.
            var OwnerSyncId = runtimeEntityType.AddProperty(
                "OwnerSyncId",
                typeof(long),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.ValueRange).GetProperty("OwnerSyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.ValueRange).GetField("ownerSyncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0L);

            var Regex = runtimeEntityType.AddProperty(
                "Regex",
                typeof(string),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.ValueRange).GetProperty("Regex", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.ValueRange).GetField("regex", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var RegexMessage = runtimeEntityType.AddProperty(
                "RegexMessage",
                typeof(string),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.ValueRange).GetProperty("RegexMessage", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.ValueRange).GetField("regexMessage", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // SyncId, unlike Id, is declared nullable as long? and is also looked up on the
            // DataEntity base class.
            var SyncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var SyncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            // The sentinel is given in provider terms. The stored value 0 is converted back to a
            // DataSyncStatus, and that result counts as "not set" when EF decides whether a value
            // was supplied.
            SyncStatus.SetSentinelFromProviderValue(0);

            // Id alone forms the key, and SetPrimaryKey makes it the primary key used for identity
            // resolution and updates.
            var key = runtimeEntityType.AddKey(
                new[] { Id });
            runtimeEntityType.SetPrimaryKey(key);

            // Unique index on OwnerSyncId: inserting a second row with the same OwnerSyncId
            // violates this index.
            var index = runtimeEntityType.AddIndex(
                new[] { OwnerSyncId },
                unique: true);

            // Unique index on SyncId, so no two rows may share a non-null SyncId.
            var index0 = runtimeEntityType.AddIndex(
                new[] { SyncId },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Must run on the entity type returned by Create. It only adds annotations and does not
        /// change the properties, keys or indexes.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // The null function, SQL query and view annotations mean the entity is mapped only to
            // a table.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the table in the provider's default schema.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Rows are stored in the table named "ValueRange".
            runtimeEntityType.AddAnnotation("Relational:TableName", "ValueRange");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
