/*
 * Describes the DeviceHistoryString entity to Entity Framework Core's runtime model: its seven
 * mapped properties, its primary key, indexes and two foreign keys, and its table mapping. Create
 * must run first, because both foreign-key methods look up AttributeId, HistoryId and the
 * principal's Id key by name. CreateAnnotations then maps the type to the DeviceHistoryString
 * table. Each property is bound to a backing field on DataEntity, EavValue<string>, EavString or
 * DeviceHistoryString, so EF reads and writes fields rather than going through property setters.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#pragma warning disable 219, 612, 618
#nullable enable

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class DeviceHistoryStringEntityType
    {
        /// <summary>
        /// Registers the entity type on the given model and adds its properties, key and indexes.
        /// The returned object is what CreateForeignKey1, CreateForeignKey2 and CreateAnnotations
        /// later receive. baseEntityType is passed through unchanged; null means the type has no
        /// base type in the model.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // These counts match what is declared for this type: seven properties, two
            // dependent-side navigations (Attribute and History), two foreign keys, four unnamed
            // indexes and one key. StringFields is added to the principal, not to this type.
            // Change tracking relies on the entity raising changing and changed notifications,
            // with original values kept.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.DeviceHistoryString",
                typeof(DeviceHistoryString),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 7,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 4,
                namedIndexCount: 0,
                keyCount: 1);

            // Id is declared on DataEntity, so reflection targets that type, because a
            // DeclaredOnly lookup on DeviceHistoryString would find nothing. With a sentinel of
            // 0L, an entity whose Id is 0 counts as new and gets its key from the store on insert.
            // Throw makes any save that changes an already persisted Id fail.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // AttributeId is an auto-property, so EF binds to its automatic backing field under
            // that exact name. Turning it into a full property would change the field name, and
            // this string would then no longer match.
            var attributeId = runtimeEntityType.AddProperty(
                "AttributeId",
                typeof(long?),
                propertyInfo: typeof(EavValue<string>).GetProperty("AttributeId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EavValue<string>).GetField("<AttributeId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never);

            var historyId = runtimeEntityType.AddProperty(
                "HistoryId",
                typeof(long?),
                propertyInfo: typeof(DeviceHistoryString).GetProperty("HistoryId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DeviceHistoryString).GetField("<HistoryId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never);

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
            // The sentinel is set from the stored value 0, so the enum value that maps to 0 in the
            // database counts as unset rather than as a real status.
            syncStatus.SetSentinelFromProviderValue(0);

            // Uuid is limited to 36 characters. It also carries a unique index below, so no two
            // rows can share a value.
            var uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(EavValue<string>).GetProperty("Uuid", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EavValue<string>).GetField("_uuid", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 36,
                valueGenerated: ValueGenerated.Never);

            // The length cap is 10,485,760 characters, that is 10 × 1024 × 1024.
            var value = runtimeEntityType.AddProperty(
                "Value",
                typeof(string),
                propertyInfo: typeof(EavString).GetProperty("Value", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(EavString).GetField("_value", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 10485760,
                valueGenerated: ValueGenerated.Never);

            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // AttributeId and HistoryId get plain indexes, which back the two foreign keys. The
            // SyncId and Uuid indexes that follow are unique.
            var index = runtimeEntityType.AddIndex(
                new[] { attributeId });

            var index0 = runtimeEntityType.AddIndex(
                new[] { historyId });

            var index1 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            var index2 = runtimeEntityType.AddIndex(
                new[] { uuid },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Links AttributeId to the principal's Id key with cascade delete, so deleting the
        /// principal row also removes its DeviceHistoryString rows. Create must already have run on
        /// declaringEntityType, and the principal must already have its Id key. The ! operators
        /// only silence nullability warnings and do not guard against a missing property or key.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AttributeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            // Only the dependent side gets a navigation, Attribute. No collection is added on the
            // principal for this relationship.
            var eavAttribute = declaringEntityType.AddNavigation("Attribute", runtimeForeignKey, onDependent: true, typeof(EavAttribute), propertyInfo: typeof(EavValue<string>).GetProperty("Attribute", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly), fieldInfo: typeof(EavValue<string>).GetField("_attribute", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly), eagerLoaded: false);

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Links HistoryId to the principal's Id key, also with cascade delete, so removing a
            // DeviceHistory row deletes its string values.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("HistoryId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            var history = declaringEntityType.AddNavigation("History", runtimeForeignKey, onDependent: true, typeof(DeviceHistory), propertyInfo: typeof(DeviceHistoryString).GetProperty("History", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly), fieldInfo: typeof(DeviceHistoryString).GetField("history", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly), eagerLoaded: false);

            // The inverse collection is added to the principal, DeviceHistory, and bound to its
            // stringFields field. This lets the relationship be navigated from both ends.
            var stringFields = principalEntityType.AddNavigation("StringFields", runtimeForeignKey, onDependent: false, typeof(ICollection<DeviceHistoryString>), propertyInfo: typeof(DeviceHistory).GetProperty("StringFields", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly), fieldInfo: typeof(DeviceHistory).GetField("stringFields", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly), eagerLoaded: false);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Maps the type to the DeviceHistoryString table. The null annotations record that it has
        /// no schema, view, SQL query or function mapping.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "DeviceHistoryString");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
