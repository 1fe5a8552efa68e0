/*
 * Builds the runtime metadata that maps the AssetAttributeDatetime entity to its table: seven
 * properties, a primary key on Id, four indexes, two cascading foreign keys and the relational
 * annotations. Create has to run first, because both foreign-key methods look up the AssetId,
 * AttributeId and Id properties by name on entity types that already exist. Each property and
 * navigation binds to a backing field through reflection, so reads and writes skip the property
 * accessors.
 */
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.Json;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.ValueGeneration;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternalAttribute]
    public class AssetAttributeDatetimeEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts are sizing hints and match the additions below: seven AddProperty calls,
            // two dependent-side navigations, two foreign keys, four unnamed indexes and one key.
            // Adding or removing any of these means changing the matching count.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.AssetAttributeDatetime",
                typeof(AssetAttributeDatetime),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 7,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 4,
                keyCount: 1);

            // Id is declared on DataEntity, and DeclaredOnly only finds members declared on the
            // exact type given. So the lookup must name the declaring base type, or reflection
            // returns null; the ! only silences the warning. A sentinel of 0 marks the Id as
            // unset, so the store assigns it on insert. Changing it after a save throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Field access means EF Core writes the compiler backing field directly when loading
            // rows, so any logic in the AssetId setter does not run.
            var assetId = runtimeEntityType.AddProperty(
                "AssetId",
                typeof(long?),
                propertyInfo: typeof(AssetAttributeDatetime).GetProperty("AssetId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetAttributeDatetime).GetField("<AssetId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // AttributeId, Uuid and the Attribute navigation live on the generic base
            // EavValue<DateTime>, so their reflection lookups target that closed generic type.
            var attributeId = runtimeEntityType.AddProperty(
                "AttributeId",
                typeof(long?),
                propertyInfo: typeof(EavValue<DateTime>).GetProperty("AttributeId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(EavValue<DateTime>).GetField("<AttributeId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field);
            // The sentinel is given as the store value 0; an enum property holding the matching
            // value counts as not set.
            syncStatus.SetSentinelFromProviderValue(0);

            // A Uuid longer than 36 characters exceeds the declared column length. The unique
            // index below forbids two rows sharing one value.
            var uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(EavValue<DateTime>).GetProperty("Uuid", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(EavValue<DateTime>).GetField("_uuid", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 36,
                sentinel: null);

            // Never means the store supplies no value, so the value held in the entity is what
            // gets written.
            var value = runtimeEntityType.AddProperty(
                "Value",
                typeof(DateTime),
                propertyInfo: typeof(EavDatetime).GetProperty("Value", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(EavDatetime).GetField("_value", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.Never,
                valueConverter: new DateTimeValueConverter());
            // The sentinel is given in store form and mapped back to the model type through the
            // property's DateTimeValueConverter.
            value.SetSentinelFromProviderValue(new DateTime(1, 1, 1, 0, 1, 0, 0, DateTimeKind.Utc));

            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // The index on AssetId speeds loading the TimeFields collection of one asset.
            var index = runtimeEntityType.AddIndex(
                new[] { assetId });

            var index0 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            var index1 = runtimeEntityType.AddIndex(
                new[] { uuid },
                unique: true);

            // This composite index is ordered AttributeId first, so it serves queries that filter
            // on an attribute and then match or range over Value.
            var index2 = runtimeEntityType.AddIndex(
                new[] { attributeId, value });

            return runtimeEntityType;
        }

        /// <summary>
        /// Links AssetId to the principal's key on Id, with navigations on both ends. The principal
        /// must have a key made of exactly its Id property, or FindKey returns null. With Cascade,
        /// deleting an Asset deletes its datetime rows.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AssetId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            var asset = declaringEntityType.AddNavigation("Asset",
                runtimeForeignKey,
                onDependent: true,
                typeof(Data.Entities.Asset),
                propertyInfo: typeof(AssetAttributeDatetime).GetProperty("Asset", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetAttributeDatetime).GetField("asset", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field);

            // The inverse collection is bound to Asset's _timeFields field, so EF Core adds loaded
            // rows to that field directly rather than going through the TimeFields property.
            var timeFields = principalEntityType.AddNavigation("TimeFields",
                runtimeForeignKey,
                onDependent: false,
                typeof(System.Collections.Generic.ICollection<AssetAttributeDatetime>),
                propertyInfo: typeof(Asset).GetProperty("TimeFields", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(Asset).GetField("_timeFields", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links AttributeId to the EavAttribute key on Id, with Cascade delete. Only the dependent
        /// side gets a navigation, so an EavAttribute has no collection of these values.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AttributeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            var attribute = declaringEntityType.AddNavigation("Attribute",
                runtimeForeignKey,
                onDependent: true,
                typeof(EavAttribute),
                propertyInfo: typeof(EavValue<DateTime>).GetProperty("Attribute", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(EavValue<DateTime>).GetField("_attribute", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Maps the entity to the table AssetAttributeDatetime. The null schema leaves it in the
        /// provider's default schema, and the null function, SQL query and view entries mean it is
        /// not mapped to any of those.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "AssetAttributeDatetime");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
