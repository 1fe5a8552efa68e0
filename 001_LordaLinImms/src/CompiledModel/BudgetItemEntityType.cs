/*
 * Describes the BudgetItem entity to Entity Framework Core's runtime model as fixed metadata,
 * binding each mapped property and navigation to a field found by reflection. Create registers the
 * type with its twenty scalar properties, its primary key on Id and its indexes. Each
 * CreateForeignKey method then links one nullable id column to a principal type's Id key and adds
 * the navigations for that link. CreateAnnotations supplies the relational mapping, chiefly the
 * table name. The RuntimeEntityType returned by Create is the state these calls share. Create must
 * already have run for this type and for every principal type before the foreign-key methods run,
 * because they look up properties and keys by name.
 */
#pragma warning disable 219, 114

using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.Json;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.ValueGeneration;
using LordaLin.Imms.CompiledModel;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// The attribute marks the class as Entity Framework internal API. Its static methods only add
    /// to the RuntimeEntityType or model passed in and keep no state of their own.
    /// </summary>
    [EntityFrameworkInternal]
    public class BudgetItemEntityType
    {
        /// <summary>
        /// baseEntityType is passed straight to AddEntityType and defaults to null, which registers
        /// BudgetItem as a root type with no mapped base. The key, indexes and annotations all hang
        /// off the returned object, so callers must keep it for the later foreign-key and
        /// annotation calls.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts only size the new type's member collections ahead of time; the members
            // themselves are added by the calls below. The change-tracking strategy means Entity
            // Framework expects entities to raise property changing and changed notifications, yet
            // it still keeps a snapshot of original values.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.BudgetItem",
                typeof(BudgetItem),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 20,
                navigationCount: 8,
                foreignKeyCount: 7,
                unnamedIndexCount: 9,
                keyCount: 1);

            // Id, SyncId and SyncStatus are looked up on DataEntity, not BudgetItem, because
            // DeclaredOnly finds only members the searched type declares itself. With OnAdd and a
            // sentinel of 0, an Id still at 0 when an entity is added is taken as unset and a
            // value is generated. Throw means that changing Id after it has been saved raises an
            // error instead of writing an update.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Field access means Entity Framework reads and writes the auto-property backing field
            // directly, so any logic in the property setter does not run when rows are loaded. A
            // null sentinel makes null the "not set" value for this nullable foreign-key column.
            var assetModelId = runtimeEntityType.AddProperty(
                "AssetModelId",
                typeof(long?),
                propertyInfo: typeof(BudgetItem).GetProperty("AssetModelId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BudgetItem).GetField("<AssetModelId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            var assetTypeId = runtimeEntityType.AddProperty(
                "AssetTypeId",
                typeof(long?),
                propertyInfo: typeof(BudgetItem).GetProperty("AssetTypeId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BudgetItem).GetField("<AssetTypeId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            // Non-nullable numeric properties such as this one use 0 as their sentinel, so a
            // stored 0 and a value that was never set look the same to the change tracker.
            var averageReplacements = runtimeEntityType.AddProperty(
                "AverageReplacements",
                typeof(long),
                propertyInfo: typeof(BudgetItem).GetProperty("AverageReplacements", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BudgetItem).GetField("_averageReplacements", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0L);

            var budgetCategoryId = runtimeEntityType.AddProperty(
                "BudgetCategoryId",
                typeof(long?),
                propertyInfo: typeof(BudgetItem).GetProperty("BudgetCategoryId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BudgetItem).GetField("<BudgetCategoryId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            var budgetId = runtimeEntityType.AddProperty(
                "BudgetId",
                typeof(long?),
                propertyInfo: typeof(BudgetItem).GetProperty("BudgetId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BudgetItem).GetField("<BudgetId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            // Values of Created pass through DateTimeValueConverter whenever they are read from or
            // written to the database. Updated uses a second instance of the same converter.
            var created = runtimeEntityType.AddProperty(
                "Created",
                typeof(DateTime?),
                propertyInfo: typeof(BudgetItem).GetProperty("Created", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BudgetItem).GetField("_created", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter(),
                sentinel: null);

            var createdById = runtimeEntityType.AddProperty(
                "CreatedById",
                typeof(long?),
                propertyInfo: typeof(BudgetItem).GetProperty("CreatedById", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BudgetItem).GetField("<CreatedById>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            // maxLength caps Description at 8000 characters. Other length rules on the text are
            // left to the database and the entity class.
            var description = runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(BudgetItem).GetProperty("Description", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BudgetItem).GetField("_description", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 8000,
                sentinel: null);

            var deviceId = runtimeEntityType.AddProperty(
                "DeviceId",
                typeof(long?),
                propertyInfo: typeof(BudgetItem).GetProperty("DeviceId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BudgetItem).GetField("<DeviceId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            var individualReplacements = runtimeEntityType.AddProperty(
                "IndividualReplacements",
                typeof(long),
                propertyInfo: typeof(BudgetItem).GetProperty("IndividualReplacements", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BudgetItem).GetField("_individualReplacements", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0L);

            var installed = runtimeEntityType.AddProperty(
                "Installed",
                typeof(long),
                propertyInfo: typeof(BudgetItem).GetProperty("Installed", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BudgetItem).GetField("_installed", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0L);

            var installedTotal = runtimeEntityType.AddProperty(
                "InstalledTotal",
                typeof(long),
                propertyInfo: typeof(BudgetItem).GetProperty("InstalledTotal", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BudgetItem).GetField("_installedTotal", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0L);

            var lifetime = runtimeEntityType.AddProperty(
                "Lifetime",
                typeof(int),
                propertyInfo: typeof(BudgetItem).GetProperty("Lifetime", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BudgetItem).GetField("_lifetime", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0);

            var quantity = runtimeEntityType.AddProperty(
                "Quantity",
                typeof(long),
                propertyInfo: typeof(BudgetItem).GetProperty("Quantity", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BudgetItem).GetField("_quantity", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0L);

            // SyncId, like Uuid, is nullable but has a unique index below, so two rows may not
            // carry the same non-null value.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            // The sentinel for the DataSyncStatus enum is given as the stored value 0, not as an
            // enum member. It is converted back through the property's mapping, so an entity whose
            // status maps to 0 counts as having its default status.
            syncStatus.SetSentinelFromProviderValue(0);

            var updated = runtimeEntityType.AddProperty(
                "Updated",
                typeof(DateTime?),
                propertyInfo: typeof(BudgetItem).GetProperty("Updated", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BudgetItem).GetField("_updated", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter(),
                sentinel: null);

            var updatedById = runtimeEntityType.AddProperty(
                "UpdatedById",
                typeof(long?),
                propertyInfo: typeof(BudgetItem).GetProperty("UpdatedById", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BudgetItem).GetField("<UpdatedById>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            // A length of 36 is exactly the hyphenated text form of a UUID: 32 hex digits plus 4
            // hyphens. A longer string is not accepted for this column.
            var uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(BudgetItem).GetProperty("Uuid", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BudgetItem).GetField("_uuid", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 36,
                sentinel: null);

            // The primary key is the single Id column. Every principal type that these foreign-key
            // methods target must likewise have a key on a property named Id, since that is the
            // key they look up.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // There is one non-unique index for each foreign-key column (AssetModelId,
            // AssetTypeId, BudgetCategoryId, BudgetId, CreatedById, DeviceId, UpdatedById). This
            // lets lookups and joins from a principal to its budget items use an index. The index
            // variables are never read, and disabled warning 219 keeps this from raising a
            // warning.
            var index = runtimeEntityType.AddIndex(
                new[] { assetModelId });

            var index0 = runtimeEntityType.AddIndex(
                new[] { assetTypeId });

            var index1 = runtimeEntityType.AddIndex(
                new[] { budgetCategoryId });

            var index2 = runtimeEntityType.AddIndex(
                new[] { budgetId });

            var index3 = runtimeEntityType.AddIndex(
                new[] { createdById });

            var index4 = runtimeEntityType.AddIndex(
                new[] { deviceId });

            // Unique index on SyncId. A save that would give two budget items the same non-null
            // SyncId fails in the database.
            var index5 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            var index6 = runtimeEntityType.AddIndex(
                new[] { updatedById });

            // Unique index on Uuid, with the same rule as SyncId: two rows may not share a
            // non-null value.
            var index7 = runtimeEntityType.AddIndex(
                new[] { uuid },
                unique: true);

            // At this point the type has properties, a key and indexes but no relationships or
            // annotations. Those are added by the separate calls below, in the order the overview
            // describes.
            return runtimeEntityType;
        }

        /// <summary>
        /// Links AssetModelId to the principal's Id key. Cascade means that deleting an AssetModel
        /// also deletes its budget items. Because the column is nullable, a budget item can exist
        /// with no asset model.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // FindProperty and FindKey return null when nothing matches, and the ! operators only
            // silence nullability warnings. A renamed property or a principal built without an Id
            // key therefore fails here, not at compile time.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AssetModelId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            // The dependent-side navigation BudgetItem.AssetModel is stored in the _assetModel
            // field. It is not included in queries automatically, but it may be lazily loaded if
            // lazy loading is switched on for the context.
            declaringEntityType.AddNavigation("AssetModel",
                runtimeForeignKey,
                onDependent: true,
                typeof(AssetModel),
                propertyInfo: typeof(BudgetItem).GetProperty("AssetModel", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BudgetItem).GetField("_assetModel", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                eagerLoaded: false,
                lazyLoadingEnabled: true);

            // Adds the inverse collection AssetModel.BudgetItems on the principal type, so fixing
            // up either side of the relationship updates the other. The property search includes
            // NonPublic, so a non-public navigation property would still be found.
            principalEntityType.AddNavigation("BudgetItems",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<BudgetItem>),
                propertyInfo: typeof(AssetModel).GetProperty("BudgetItems", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(AssetModel).GetField("<BudgetItems>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                eagerLoaded: false,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Same pattern for AssetType with Cascade delete. Unlike AssetModel, no inverse collection
        /// is added, so the relationship can be navigated from a budget item only.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AssetTypeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            declaringEntityType.AddNavigation("AssetType",
                runtimeForeignKey,
                onDependent: true,
                typeof(AssetType),
                propertyInfo: typeof(BudgetItem).GetProperty("AssetType", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BudgetItem).GetField("_assetType", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                eagerLoaded: false,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// BudgetCategory uses Restrict. Deleting a category that still has budget items is refused
        /// instead of removing or orphaning those items.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey3(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("BudgetCategoryId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Restrict);

            declaringEntityType.AddNavigation("BudgetCategory",
                runtimeForeignKey,
                onDependent: true,
                typeof(BudgetCategory),
                propertyInfo: typeof(BudgetItem).GetProperty("BudgetCategory", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BudgetItem).GetField("_budgetCategory", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                eagerLoaded: false,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey4(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Budget uses Cascade, so deleting a budget deletes its items. This is the one link in
            // this class besides AssetModel that also gets an inverse collection.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("BudgetId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            declaringEntityType.AddNavigation("Budget",
                runtimeForeignKey,
                onDependent: true,
                typeof(Budget),
                propertyInfo: typeof(BudgetItem).GetProperty("Budget", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BudgetItem).GetField("_budget", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                eagerLoaded: false,
                lazyLoadingEnabled: true);

            // Budget.Items is bound to the field _items, not to an auto-property backing field, so
            // the Budget class controls how that collection is stored.
            principalEntityType.AddNavigation("Items",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<BudgetItem>),
                propertyInfo: typeof(Budget).GetProperty("Items", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Budget).GetField("_items", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                eagerLoaded: false,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey5(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // CreatedById and UpdatedById both point at User with Restrict delete. A user
            // referenced by any budget item as creator or updater cannot be deleted while those
            // references remain. No inverse collection is added on User.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CreatedById")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Restrict);

            declaringEntityType.AddNavigation("CreatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(User),
                propertyInfo: typeof(BudgetItem).GetProperty("CreatedBy", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BudgetItem).GetField("_createdBy", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                eagerLoaded: false,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey6(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Device uses Cascade: deleting a device deletes the budget items that reference it.
            // Device gets no inverse navigation here.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("DeviceId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            declaringEntityType.AddNavigation("Device",
                runtimeForeignKey,
                onDependent: true,
                typeof(Device),
                propertyInfo: typeof(BudgetItem).GetProperty("Device", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BudgetItem).GetField("_device", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                eagerLoaded: false,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey7(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // This is a second, separate foreign key to User alongside CreatedById. The two
            // navigation names, CreatedBy and UpdatedBy, keep the relationships apart, so the
            // principal type is passed in once for each call.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("UpdatedById")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Restrict);

            declaringEntityType.AddNavigation("UpdatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(User),
                propertyInfo: typeof(BudgetItem).GetProperty("UpdatedBy", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(BudgetItem).GetField("_updatedBy", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                eagerLoaded: false,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Relational annotations for the type. The null entries state outright that the type is
        /// not mapped to a table-valued function, an explicit schema, a raw SQL query or a view.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation(RelationalAnnotationNames.FunctionName, null);
            runtimeEntityType.AddAnnotation(RelationalAnnotationNames.Schema, null);
            runtimeEntityType.AddAnnotation(RelationalAnnotationNames.SqlQuery, null);
            // Rows live in the table BudgetItem, with no explicit schema, so the provider's
            // default schema applies. Renaming the table requires changing this value.
            runtimeEntityType.AddAnnotation(RelationalAnnotationNames.TableName, "BudgetItem");
            runtimeEntityType.AddAnnotation(RelationalAnnotationNames.ViewName, null);
            runtimeEntityType.AddAnnotation(RelationalAnnotationNames.ViewSchema, null);
        }
    }
}
