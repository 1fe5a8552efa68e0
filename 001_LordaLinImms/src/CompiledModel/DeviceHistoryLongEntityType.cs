/*
 * Builds the compiled Entity Framework Core metadata for the DeviceHistoryLong entity, which
 * stores one long value per row and links it to an attribute and to a device history record.
 * Create registers the entity's seven properties, its primary key and its four indexes. Its
 * properties are read from three CLR types: DataEntity, EavValue<long> and EavLong. The two
 * CreateForeignKey methods then wire the relationships by finding those properties by name, so
 * Create must run first on this type and on each principal type. CreateAnnotations maps the entity
 * to its table.
 */
namespace LordaLin.Imms.CompiledModel
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.ChangeTracking;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Metadata;
    using Microsoft.EntityFrameworkCore.Metadata.Internal;
    using Microsoft.EntityFrameworkCore.Storage;
    using Microsoft.EntityFrameworkCore.Storage.Json;
    using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
    using Microsoft.EntityFrameworkCore.ValueGeneration;
    using LordaLin.Imms.Data;
    using LordaLin.Imms.Data.Entities;

    /// <summary>
    /// Holds only static factory methods. The model builder calls them in stages, and each stage
    /// reads metadata that an earlier stage registered.
    /// </summary>
    [EntityFrameworkInternal]
    public class DeviceHistoryLongEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts reserve space for metadata that is added later in this file: seven
            // properties and one key here, four indexes, then two foreign keys and two navigations
            // in the CreateForeignKey methods. The change tracking strategy relies on the entity
            // sending notifications both before and after a property changes.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.DeviceHistoryLong",
                typeof(DeviceHistoryLong),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 7,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 4,
                keyCount: 1);

            // Every property here uses PropertyAccessMode.Field, so EF reads and writes the
            // backing field directly and skips any logic in the property's getter or setter. With
            // sentinel 0 and OnAdd, an entity added with Id 0 gets its key generated by the
            // database. An entity added with Id 42 keeps 42. Changing Id after the row is saved
            // throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: false,
                valueGenerated: ValueGenerated.OnAdd,
                concurrencyToken: false,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                sentinel: 0L);

            // AttributeId is nullable, so a row can exist without an attribute. It is the
            // dependent side of CreateForeignKey1 and the first column of the composite index
            // added below.
            var attributeId = runtimeEntityType.AddProperty(
                "AttributeId",
                typeof(long?),
                propertyInfo: typeof(EavValue<long>).GetProperty("AttributeId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EavValue<long>).GetField("<AttributeId>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never,
                concurrencyToken: false,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save);

            // HistoryId is nullable and is the dependent side of CreateForeignKey2. That
            // relationship also gives DeviceHistory its LongFields collection.
            var historyId = runtimeEntityType.AddProperty(
                "HistoryId",
                typeof(long?),
                propertyInfo: typeof(DeviceHistoryLong).GetProperty("HistoryId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DeviceHistoryLong).GetField("<HistoryId>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never,
                concurrencyToken: false,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save);

            // SyncId has a unique index below, so two rows cannot share the same non-null SyncId.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncId", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never,
                concurrencyToken: false,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save);

            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncStatus", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: false,
                valueGenerated: ValueGenerated.Never,
                concurrencyToken: false,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save);
            // The enum's sentinel is set through its provider value. Whatever enum member is
            // stored as 0 counts as the default, unset value.
            syncStatus.SetSentinelFromProviderValue(0);

            // Uuid is limited to 36 characters and has a unique index below.
            var uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(EavValue<long>).GetProperty("Uuid", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EavValue<long>).GetField("_uuid", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never,
                concurrencyToken: false,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                maxLength: 36);

            // Value is not nullable, and 0 is its sentinel (the value EF treats as unset). It is
            // the second column of the (AttributeId, Value) index.
            var value = runtimeEntityType.AddProperty(
                "Value",
                typeof(long),
                propertyInfo: typeof(EavLong).GetProperty("Value", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EavLong).GetField("_value", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: false,
                valueGenerated: ValueGenerated.Never,
                concurrencyToken: false,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                sentinel: 0L);

            // The single-column key on Id is the only key on this type, which matches keyCount: 1
            // above.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);
            // Indexes HistoryId without uniqueness, because many rows may belong to one history
            // record.
            runtimeEntityType.AddIndex(
                new[] { historyId });

            runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            runtimeEntityType.AddIndex(
                new[] { uuid },
                unique: true);

            // The composite index sorts by AttributeId first and then by Value, so it serves
            // lookups that filter on an attribute and then on a value.
            runtimeEntityType.AddIndex(
                new[] { attributeId, value });

            return runtimeEntityType;
        }

        /// <summary>
        /// Requires Create to have already run on both types: "AttributeId" on this type and the
        /// "Id" key on the principal are looked up by name.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(
            RuntimeEntityType declaringEntityType,
            RuntimeEntityType principalEntityType)
        {
            // The key is not unique, so many value rows can point to one attribute. With Cascade,
            // deleting the attribute deletes its value rows.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(
                new[] { declaringEntityType.FindProperty("AttributeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: false);
            // The Attribute navigation exists only on this side. No inverse navigation is added to
            // the principal, and the navigation loads lazily through the _attribute field.
            declaringEntityType.AddNavigation("Attribute",
                runtimeForeignKey,
                onDependent: true,
                typeof(EavAttribute),
                propertyInfo: typeof(EavValue<long>).GetProperty("Attribute", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EavValue<long>).GetField("_attribute", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Has the same preconditions as CreateForeignKey1, this time for "HistoryId" and the
        /// principal's "Id".
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(
            RuntimeEntityType declaringEntityType,
            RuntimeEntityType principalEntityType)
        {
            // Cascade means that deleting a DeviceHistory row also deletes its DeviceHistoryLong
            // rows. A row whose HistoryId is null belongs to no history record.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(
                new[] { declaringEntityType.FindProperty("HistoryId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: false);
            declaringEntityType.AddNavigation("History",
                runtimeForeignKey,
                onDependent: true,
                typeof(DeviceHistory),
                propertyInfo: typeof(DeviceHistoryLong).GetProperty("History", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DeviceHistoryLong).GetField("history", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                lazyLoadingEnabled: true);
            // Adds the inverse side on the principal, so DeviceHistory.LongFields lists the rows
            // whose HistoryId matches its Id. This pairing is why this method adds two navigations
            // while CreateForeignKey1 adds one.
            principalEntityType.AddNavigation("LongFields",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<DeviceHistoryLong>),
                propertyInfo: typeof(DeviceHistory).GetProperty("LongFields", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DeviceHistory).GetField("longFields", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Maps the entity to a plain table named DeviceHistoryLong. The null annotations record
        /// that no schema, view, table-valued function or raw SQL query is used, so the provider's
        /// default schema applies.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "DeviceHistoryLong");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
