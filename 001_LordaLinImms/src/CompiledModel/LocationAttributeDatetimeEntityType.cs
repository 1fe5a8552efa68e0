/*
 * Builds the runtime metadata that maps the LocationAttributeDatetime entity to a table: seven
 * properties, a primary key on Id, four indexes, two foreign keys with their navigations, and the
 * relational annotations. Create must run first, because CreateForeignKey1 and CreateForeignKey2
 * look up "AttributeId", "LocationId" and the principal's "Id" by name and would find nothing
 * before those properties exist. The foreign-key methods also need the principal entity types
 * already built. CreateAnnotations only adds table-mapping values to the entity type that Create
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// Holds only static builder methods with no shared state, so it is never instantiated.
    /// </summary>
    [EntityFrameworkInternal]
    public class LocationAttributeDatetimeEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts passed here match what the rest of this file adds to this type: seven
            // properties, the Attribute and Location navigations, two foreign keys, four indexes
            // and one key.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.LocationAttributeDatetime",
                typeof(LocationAttributeDatetime),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 7,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 4,
                keyCount: 1);

            // Id is declared on the DataEntity base type. Field access makes EF read and write the
            // private id field directly rather than the property. With sentinel 0L, an entity
            // whose Id is still 0 counts as unsaved, so the store generates the value on insert.
            // Changing Id after a save throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // AttributeId lives on the generic EavValue<DateTime> base and is stored through the
            // auto-property's backing field; it can be null.
            var attributeId = runtimeEntityType.AddProperty(
                "AttributeId",
                typeof(long?),
                propertyInfo: typeof(EavValue<DateTime>).GetProperty("AttributeId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EavValue<DateTime>).GetField("<AttributeId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never);

            // LocationId is declared on LocationAttributeDatetime itself, unlike the inherited
            // columns, and is the column behind the Location foreign key.
            var locationId = runtimeEntityType.AddProperty(
                "LocationId",
                typeof(long?),
                propertyInfo: typeof(LocationAttributeDatetime).GetProperty("LocationId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LocationAttributeDatetime).GetField("<LocationId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never);

            // SyncId is nullable and gets a unique index below.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never);

            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            // The sentinel is given as a provider value, so 0 is converted back through the
            // property's mapping to get the model value that EF treats as unset.
            syncStatus.SetSentinelFromProviderValue(0);

            // Uuid is capped at 36 characters and read through the _uuid field; it is unique via
            // the index below.
            var uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(EavValue<DateTime>).GetProperty("Uuid", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EavValue<DateTime>).GetField("_uuid", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never,
                maxLength: 36);

            // Value is declared on EavDatetime and passes through DateTimeValueConverter between
            // the model DateTime and the stored value.
            var value = runtimeEntityType.AddProperty(
                "Value",
                typeof(DateTime),
                propertyInfo: typeof(EavDatetime).GetProperty("Value", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EavDatetime).GetField("_value", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueConverter: new DateTimeValueConverter());
            // This sentinel is also a provider value, so it passes through DateTimeValueConverter
            // to get the model DateTime that counts as unset.
            value.SetSentinelFromProviderValue(new DateTime(1, 1, 1, 4, 57, 0, 0, DateTimeKind.Utc));

            var key = runtimeEntityType.AddKey(
                new[] { id });
            // The single-column key on Id is the key that other types' foreign keys point to.
            runtimeEntityType.SetPrimaryKey(key);

            // This index is non-unique, so one location can have many datetime rows.
            var index = runtimeEntityType.AddIndex(
                new[] { locationId });

            // A unique index, so no two rows may share a SyncId.
            var index0 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // Unique, so each row's Uuid identifies at most one row.
            var index1 = runtimeEntityType.AddIndex(
                new[] { uuid },
                unique: true);

            // Composite index with AttributeId leading, so it serves lookups by attribute alone
            // and by attribute plus value.
            var index2 = runtimeEntityType.AddIndex(
                new[] { attributeId, value });

            return runtimeEntityType;
        }

        /// <summary>
        /// Links AttributeId to the principal's Id key. Cascade means deleting an attribute deletes
        /// its datetime values. Because unique is false, many values can share one attribute.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AttributeId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: false);

            // Only the dependent side gets a navigation here; no inverse collection is registered
            // on the attribute type.
            declaringEntityType.AddNavigation("Attribute",
                runtimeForeignKey,
                onDependent: true,
                typeof(EavAttribute),
                propertyInfo: typeof(EavValue<DateTime>).GetProperty("Attribute", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EavValue<DateTime>).GetField("_attribute", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Links LocationId to the Location key with cascade delete, so removing a location
            // removes its datetime rows.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("LocationId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            declaringEntityType.AddNavigation("Location",
                runtimeForeignKey,
                onDependent: true,
                typeof(Location),
                propertyInfo: typeof(LocationAttributeDatetime).GetProperty("Location", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LocationAttributeDatetime).GetField("location", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            // Registers the inverse collection on Location, read through its timeFields field, so
            // both ends of this relationship can be navigated.
            principalEntityType.AddNavigation("TimeFields",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<LocationAttributeDatetime>),
                propertyInfo: typeof(Location).GetProperty("TimeFields", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Location).GetField("timeFields", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // Only the table name is set. Schema, view, SQL query and function are recorded as
            // null, so the entity maps straight to the LocationAttributeDatetime table.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "LocationAttributeDatetime");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
