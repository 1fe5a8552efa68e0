/*
 * Builds the Entity Framework Core runtime metadata for the AssetHistory entity. Create registers
 * the entity type on a RuntimeModel and adds its scalar properties, primary key and indexes. Each
 * CreateForeignKey method links one foreign-key column to a principal entity type passed in and
 * adds the matching navigation on AssetHistory, and CreateAnnotations maps the type to the
 * AssetHistory table. Every property and navigation is bound to a CLR property and a private field
 * found by reflection with DeclaredOnly, so each lookup must name the class that actually declares
 * that member. Create must run before the foreign-key methods, because they find its properties
 * with FindProperty and expect the principal type to already have a key on Id.
 */
using System;
using System.Reflection;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using AssetUpdate = LordaLin.Imms.Data.Entities.AssetUpdate;

namespace LordaLin.Imms.CompiledModel
{
    #pragma warning disable 219, 612, 618
    /// <summary>
    /// Marks the class as part of EF Core's internal API surface. Its static methods keep no state
    /// between calls and only act on the metadata objects handed to them.
    /// </summary>
    [EntityFrameworkInternal]
    public class AssetHistoryEntityType
    {
        /// <summary>
        /// Registers AssetHistory on the given model and returns the new entity type, which the
        /// caller then passes to the foreign-key methods and to CreateAnnotations. When
        /// baseEntityType is null, the type has no EF base type. In that case every member it
        /// inherits from DataEntity, HierarchicalObject&lt;Asset&gt; and AssetBase is mapped below
        /// as one of its own columns.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The name string is the key the model stores the type under, so anything that looks
            // the type up by name must use exactly this text. Setting sharedClrType to false ties
            // the AssetHistory CLR type to this one entity type. The change-tracking strategy
            // requires the entity to implement INotifyPropertyChanging and INotifyPropertyChanged,
            // and EF records original values instead of comparing snapshots, so a field changed
            // without raising those events is not seen as modified. The count arguments presize
            // the type's internal collections, and propertyCount 45 equals the number of
            // AddProperty calls below.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.AssetHistory",
                typeof(AssetHistory),
                baseEntityType,
                sharedClrType: false,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 45,
                navigationCount: 25,
                complexPropertyCount: 0,
                foreignKeyCount: 14,
                unnamedIndexCount: 15,
                keyCount: 1);

            // Id is declared on DataEntity, so both reflection lookups use that type; with
            // DeclaredOnly, asking typeof(AssetHistory) would return null. ValueGenerated.OnAdd
            // with sentinel 0L means an entity inserted with Id 0 gets its key from the store,
            // while any other value is sent as given. PropertySaveBehavior.Throw makes SaveChanges
            // fail if the Id of an already saved row has been changed.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                typeof(DataEntity).GetProperty("Id", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(DataEntity).GetField("id", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                valueGenerated: ValueGenerated.OnAdd,
                sentinel: 0L);
            // AssetId is declared on AssetHistory itself rather than on a base class. The field
            // name is the hidden backing field C# gives an auto-implemented property, so turning
            // AssetId into a property with an explicitly named field would make this GetField
            // return null. Because the column is nullable, a history row may exist without an
            // asset; CreateForeignKey1 builds the relationship on this column.
            var assetId = runtimeEntityType.AddProperty(
                "AssetId",
                typeof(long?),
                typeof(AssetHistory).GetProperty("AssetId", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetHistory).GetField("<AssetId>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                nullable: true);
            // PropertyAccessMode.Field, used on every property here, makes EF read and write the
            // backing field directly. As a result, logic in a property's getter or setter does not
            // run when EF loads or tracks values. AssignedToId is a nullable User key, and its
            // relationship in CreateForeignKey2 uses SetNull.
            var assignedToId = runtimeEntityType.AddProperty(
                "AssignedToId",
                typeof(long?),
                typeof(AssetBase).GetProperty("AssignedToId", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetBase).GetField("<AssignedToId>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                nullable: true);
            // ChildrenCount is a non-nullable int column, so every row must carry a value.
            // Sentinel 0 is the CLR value EF treats as "not set" for it. It comes from
            // HierarchicalObject<Asset> through the private childrenCount field and has no key or
            // index.
            runtimeEntityType.AddProperty(
                "ChildrenCount",
                typeof(int),
                typeof(HierarchicalObject<Asset>).GetProperty("ChildrenCount", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(HierarchicalObject<Asset>).GetField("childrenCount", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                sentinel: 0);
            // ConditionCodeId is nullable, and its relationship in CreateForeignKey3 cascades.
            // Deleting the referenced AssetConditionCode therefore also deletes the history rows
            // that point at it.
            var conditionCodeId = runtimeEntityType.AddProperty(
                "ConditionCodeId",
                typeof(long?),
                typeof(AssetBase).GetProperty("ConditionCodeId", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetBase).GetField("<ConditionCodeId>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                nullable: true);
            // ConfirmById links to a User through CreateForeignKey4. That relationship uses
            // SetNull, which needs this column to stay nullable: deleting the user clears the
            // value and keeps the row.
            var confirmById = runtimeEntityType.AddProperty(
                "ConfirmById",
                typeof(long?),
                typeof(AssetBase).GetProperty("ConfirmById", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetBase).GetField("<ConfirmById>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                nullable: true);
            // Each read and write of Confirmed passes through a DateTimeValueConverter. The same
            // converter type is also used for Created, Expires, LastModified, Manufactured and
            // Updated, so changing that converter changes how all six are stored. By default EF
            // Core does not pass null to value converters, so a null date stays null in both
            // directions.
            runtimeEntityType.AddProperty(
                "Confirmed",
                typeof(DateTime?),
                typeof(AssetBase).GetProperty("Confirmed", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetBase).GetField("confirmed", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());
            // CostCode is a nullable string with no maximum length set, unlike Description,
            // FullPathName, UpdateNotes and Uuid. Its column size is therefore left to the
            // provider's default mapping for strings.
            runtimeEntityType.AddProperty(
                "CostCode",
                typeof(string),
                typeof(AssetBase).GetProperty("CostCode", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetBase).GetField("costCode", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                nullable: true);
            runtimeEntityType.AddProperty(
                "Created",
                typeof(DateTime?),
                typeof(AssetBase).GetProperty("Created", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetBase).GetField("created", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());
            // CreatedById is another nullable User key. Like AssignedToId, ConfirmById and
            // UpdatedById, its relationship uses SetNull, so deleting a user never deletes the
            // history rows that mention them.
            var createdById = runtimeEntityType.AddProperty(
                "CreatedById",
                typeof(long?),
                typeof(AssetBase).GetProperty("CreatedById", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetBase).GetField("<CreatedById>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                nullable: true);
            // CustomFieldsMissing is declared on AssetHistory rather than AssetBase, so its
            // lookups must keep using typeof(AssetHistory). It is a required bool whose sentinel
            // is false.
            runtimeEntityType.AddProperty(
                "CustomFieldsMissing",
                typeof(bool),
                typeof(AssetHistory).GetProperty("CustomFieldsMissing", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetHistory).GetField("customFieldsMissing", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                sentinel: false);
            // maxLength 4096 sets the column's maximum length in the mapped schema. EF Core does
            // not cut longer strings itself, so what happens to an over-long Description is up to
            // the database column.
            runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                typeof(HierarchicalObject<Asset>).GetProperty("Description", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(HierarchicalObject<Asset>).GetField("description", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                nullable: true,
                maxLength: 4096);
            // Disabled is a required bool column with sentinel false. It comes from
            // HierarchicalObject<Asset>, as do Name, Description, ChildrenCount, the path and sort
            // columns, and Uuid.
            runtimeEntityType.AddProperty(
                "Disabled",
                typeof(bool),
                typeof(HierarchicalObject<Asset>).GetProperty("Disabled", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(HierarchicalObject<Asset>).GetField("disabled", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                sentinel: false);
            runtimeEntityType.AddProperty(
                "Expires",
                typeof(DateTime?),
                typeof(AssetBase).GetProperty("Expires", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetBase).GetField("expires", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());
            // FullPathName shares the 10485760-character limit with SortFullPathName and SortName,
            // and all three are declared on HierarchicalObject<Asset>. Changing the limit on one
            // of them leaves the other two unchanged.
            runtimeEntityType.AddProperty(
                "FullPathName",
                typeof(string),
                typeof(HierarchicalObject<Asset>).GetProperty("FullPathName", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(HierarchicalObject<Asset>).GetField("fullPathName", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                nullable: true,
                maxLength: 10485760);
            runtimeEntityType.AddProperty(
                "Job",
                typeof(string),
                typeof(AssetBase).GetProperty("Job", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetBase).GetField("job", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                nullable: true);
            runtimeEntityType.AddProperty(
                "LastModified",
                typeof(DateTime?),
                typeof(AssetBase).GetProperty("LastModified", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetBase).GetField("lastModified", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());
            // LastStateUpdateId has both a unique index (index4) and a unique foreign key
            // (CreateForeignKey6). Together they let each AssetStateUpdateRecord be the last state
            // update of at most one AssetHistory row. A second row with the same non-null value
            // conflicts with the unique index when it is saved.
            var lastStateUpdateId = runtimeEntityType.AddProperty(
                "LastStateUpdateId",
                typeof(long?),
                typeof(AssetBase).GetProperty("LastStateUpdateId", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetBase).GetField("<LastStateUpdateId>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                nullable: true);
            // LastUpdateId follows the same one-to-one rule through index5 and CreateForeignKey7,
            // but points at AssetUpdate records. That type name resolves through the using alias
            // at the top of the file to LordaLin.Imms.Data.Entities.AssetUpdate.
            var lastUpdateId = runtimeEntityType.AddProperty(
                "LastUpdateId",
                typeof(long?),
                typeof(AssetBase).GetProperty("LastUpdateId", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetBase).GetField("<LastUpdateId>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                nullable: true);
            // Leased, Purchased and UnderWarranty are all required bool columns with sentinel
            // false. None of them has an index.
            runtimeEntityType.AddProperty(
                "Leased",
                typeof(bool),
                typeof(AssetBase).GetProperty("Leased", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetBase).GetField("leased", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                sentinel: false);
            // LocationId's relationship in CreateForeignKey8 uses SetNull. Deleting a Location
            // keeps its history rows and clears this value on them.
            var locationId = runtimeEntityType.AddProperty(
                "LocationId",
                typeof(long?),
                typeof(AssetBase).GetProperty("LocationId", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetBase).GetField("<LocationId>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                nullable: true);
            runtimeEntityType.AddProperty(
                "Manufactured",
                typeof(DateTime?),
                typeof(AssetBase).GetProperty("Manufactured", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetBase).GetField("manufactured", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());
            // ModelId's relationship in CreateForeignKey9 cascades. Deleting an AssetModel
            // therefore also deletes every history row that references it.
            var modelId = runtimeEntityType.AddProperty(
                "ModelId",
                typeof(long?),
                typeof(AssetBase).GetProperty("ModelId", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetBase).GetField("<ModelId>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                nullable: true);
            // Name is nullable and has no length limit set here. SortName, by contrast, is capped
            // at 10485760 characters.
            runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                typeof(HierarchicalObject<Asset>).GetProperty("Name", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(HierarchicalObject<Asset>).GetField("name", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                nullable: true);
            // OwnerId refers to an Organization through CreateForeignKey10. That relationship
            // cascades, so deleting the organization deletes the history rows it owns.
            var ownerId = runtimeEntityType.AddProperty(
                "OwnerId",
                typeof(long?),
                typeof(AssetBase).GetProperty("OwnerId", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetBase).GetField("<OwnerId>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                nullable: true);
            // ParentId is declared on AssetBase, but the navigation built for it in
            // CreateForeignKey11 is typed Asset, not AssetHistory. A history row's parent is
            // therefore an Asset row, not another history row.
            var parentId = runtimeEntityType.AddProperty(
                "ParentId",
                typeof(long?),
                typeof(AssetBase).GetProperty("ParentId", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetBase).GetField("<ParentId>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                nullable: true);
            runtimeEntityType.AddProperty(
                "PerSKURemain",
                typeof(float?),
                typeof(AssetBase).GetProperty("PerSKURemain", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetBase).GetField("perSKURemain", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                nullable: true);
            // PreviousId is declared on AssetHistory and points at another AssetHistory row.
            // CreateForeignKey12 makes AssetHistory its own principal, which chains history rows
            // together.
            var previousId = runtimeEntityType.AddProperty(
                "PreviousId",
                typeof(long?),
                typeof(AssetHistory).GetProperty("PreviousId", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetHistory).GetField("<PreviousId>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                nullable: true);
            runtimeEntityType.AddProperty(
                "Purchased",
                typeof(bool),
                typeof(AssetBase).GetProperty("Purchased", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetBase).GetField("purchased", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                sentinel: false);
            runtimeEntityType.AddProperty(
                "SerialNum",
                typeof(string),
                typeof(AssetBase).GetProperty("SerialNum", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetBase).GetField("serialNum", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                nullable: true);
            // ServiceHours is a nullable int, as are UsefulHours and SkuCount. Null and 0 are
            // stored as different values, and no sentinel is set for any of them.
            runtimeEntityType.AddProperty(
                "ServiceHours",
                typeof(int?),
                typeof(AssetBase).GetProperty("ServiceHours", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetBase).GetField("serviceHours", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                nullable: true);
            runtimeEntityType.AddProperty(
                "SkuCount",
                typeof(int?),
                typeof(AssetBase).GetProperty("SkuCount", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetBase).GetField("skuCount", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                nullable: true);
            // SkuFraction and PerSKURemain are nullable floats with no converter. They are mapped
            // as the provider's default floating-point column.
            runtimeEntityType.AddProperty(
                "SkuFraction",
                typeof(float?),
                typeof(AssetBase).GetProperty("SkuFraction", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetBase).GetField("skuFraction", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                nullable: true);
            runtimeEntityType.AddProperty(
                "SortFullPathName",
                typeof(string),
                typeof(HierarchicalObject<Asset>).GetProperty("SortFullPathName", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(HierarchicalObject<Asset>).GetField("sortFullPathName", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                nullable: true,
                maxLength: 10485760);
            runtimeEntityType.AddProperty(
                "SortName",
                typeof(string),
                typeof(HierarchicalObject<Asset>).GetProperty("SortName", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(HierarchicalObject<Asset>).GetField("sortName", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                nullable: true,
                maxLength: 10485760);
            // StateId's relationship in CreateForeignKey13 cascades. Deleting the referenced
            // AssetState also deletes history rows that point at it.
            var stateId = runtimeEntityType.AddProperty(
                "StateId",
                typeof(long?),
                typeof(AssetBase).GetProperty("StateId", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetBase).GetField("<StateId>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                nullable: true);
            // SyncId comes from DataEntity through the private syncId field. No foreign key uses
            // it in this file; it is covered only by the unique index12.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                typeof(DataEntity).GetProperty("SyncId", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(DataEntity).GetField("syncId", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                nullable: true);
            // SyncStatus is a non-nullable enum column, so every row needs a value. No sentinel is
            // passed here because the next line sets it.
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                typeof(DataEntity).GetProperty("SyncStatus", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(DataEntity).GetField("syncStatus", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field);
            // The sentinel is given as the stored value 0 and converted back to a DataSyncStatus.
            // Whichever enum member the provider maps to 0 therefore counts as "not set"; with a
            // plain integer mapping, that is the member whose numeric value is 0. This call needs
            // the property object, so it must come after AddProperty.
            syncStatus.SetSentinelFromProviderValue(0);
            runtimeEntityType.AddProperty(
                "Tag",
                typeof(string),
                typeof(AssetBase).GetProperty("Tag", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetBase).GetField("tag", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                nullable: true);
            runtimeEntityType.AddProperty(
                "UnderWarranty",
                typeof(bool),
                typeof(AssetBase).GetProperty("UnderWarranty", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetBase).GetField("underWarranty", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                sentinel: false);
            // maxLength 8000 caps the UpdateNotes column in the mapped schema. As with
            // Description, EF Core does not trim longer text before saving.
            runtimeEntityType.AddProperty(
                "UpdateNotes",
                typeof(string),
                typeof(AssetBase).GetProperty("UpdateNotes", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetBase).GetField("updateNotes", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                nullable: true,
                maxLength: 8000);
            runtimeEntityType.AddProperty(
                "Updated",
                typeof(DateTime?),
                typeof(AssetBase).GetProperty("Updated", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetBase).GetField("updated", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());
            // UpdatedById is a nullable User key whose relationship in CreateForeignKey14 uses
            // SetNull. Deleting the user clears the value and keeps the row.
            var updatedById = runtimeEntityType.AddProperty(
                "UpdatedById",
                typeof(long?),
                typeof(AssetBase).GetProperty("UpdatedById", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetBase).GetField("<UpdatedById>k__BackingField", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                nullable: true);
            runtimeEntityType.AddProperty(
                "UsefulHours",
                typeof(int?),
                typeof(AssetBase).GetProperty("UsefulHours", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetBase).GetField("usefulHours", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                nullable: true);
            // Uuid is nullable and limited to 36 characters in the mapped schema. It has no index
            // here, so lookups by Uuid are not backed by one from this type.
            runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                typeof(HierarchicalObject<Asset>).GetProperty("Uuid", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(HierarchicalObject<Asset>).GetField("uuid", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                nullable: true,
                maxLength: 36);

            // The key consists of Id alone. When AssetHistory is the principal, as in
            // CreateForeignKey12, this is the key FindKey returns for the Id property.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            // SetPrimaryKey promotes the key just added to the primary key. EF uses it to identify
            // tracked entities and to target updates and deletes.
            runtimeEntityType.SetPrimaryKey(key);

            // Each foreign-key column gets its own single-column index. This lets the store find
            // the dependent rows by that column for joins and for the cascade and set-null work on
            // delete.
            var index = runtimeEntityType.AddIndex(
                new[] { assetId });

            var index0 = runtimeEntityType.AddIndex(
                new[] { assignedToId });

            var index1 = runtimeEntityType.AddIndex(
                new[] { conditionCodeId });

            var index2 = runtimeEntityType.AddIndex(
                new[] { confirmById });

            var index3 = runtimeEntityType.AddIndex(
                new[] { createdById });

            // index4 is unique and matches the unique foreign key in CreateForeignKey6. Two rows
            // with LastStateUpdateId 7 cannot both be saved.
            var index4 = runtimeEntityType.AddIndex(
                new[] { lastStateUpdateId },
                unique: true);

            // index5 is unique in the same way and matches the unique foreign key in
            // CreateForeignKey7 on LastUpdateId.
            var index5 = runtimeEntityType.AddIndex(
                new[] { lastUpdateId },
                unique: true);

            var index6 = runtimeEntityType.AddIndex(
                new[] { locationId });

            var index7 = runtimeEntityType.AddIndex(
                new[] { modelId });

            var index8 = runtimeEntityType.AddIndex(
                new[] { ownerId });

            var index9 = runtimeEntityType.AddIndex(
                new[] { parentId });

            // The index on PreviousId lets the store find the row that follows a given history
            // row. For example, it finds the row whose PreviousId is 2 starting from row 2.
            var index10 = runtimeEntityType.AddIndex(
                new[] { previousId });

            var index11 = runtimeEntityType.AddIndex(
                new[] { stateId });

            // The unique index on SyncId rejects two rows with the same non-null SyncId. Whether
            // several rows with a null SyncId may coexist depends on how the provider treats nulls
            // in unique indexes.
            var index12 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            var index13 = runtimeEntityType.AddIndex(
                new[] { updatedById });

            // The returned type has properties, key and indexes but no relationships yet. The
            // CreateForeignKey methods and CreateAnnotations fill those in afterwards.
            return runtimeEntityType;
        }

        /// <summary>
        /// Links AssetHistory.AssetId to the principal's Id key with Cascade. When an Asset is
        /// deleted, EF deletes the tracked history rows for it on SaveChanges, and rows not loaded
        /// rely on any cascade the database schema has. The ! operators only silence nullable
        /// warnings: if AssetId was never added or the principal has no key on Id, null reaches
        /// AddForeignKey.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AssetId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            // With onDependent true, the navigation sits on AssetHistory, the side holding the
            // foreign key, and no inverse navigation is added here. Setting lazyLoadingEnabled
            // lets a configured lazy loader fill the navigation on first access, and eagerLoaded
            // false keeps it out of queries unless Include asks for it.
            declaringEntityType.AddNavigation("Asset",
                runtimeForeignKey,
                onDependent: true,
                typeof(Asset),
                typeof(AssetHistory).GetProperty("Asset", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetHistory).GetField("asset", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                eagerLoaded: false,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links AssignedToId to a User's Id with SetNull. Deleting the user sets AssignedToId to
        /// null on tracked history rows and keeps them, and the AssignedTo navigation is bound to
        /// AssetBase's assignedTo field.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AssignedToId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            declaringEntityType.AddNavigation("AssignedTo",
                runtimeForeignKey,
                onDependent: true,
                typeof(User),
                typeof(AssetBase).GetProperty("AssignedTo", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetBase).GetField("assignedTo", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                eagerLoaded: false,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links ConditionCodeId to an AssetConditionCode with Cascade. Deleting the condition code
        /// deletes every history row that references it.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey3(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ConditionCodeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            declaringEntityType.AddNavigation("ConditionCode",
                runtimeForeignKey,
                onDependent: true,
                typeof(AssetConditionCode),
                typeof(AssetBase).GetProperty("ConditionCode", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetBase).GetField("conditionCode", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                eagerLoaded: false,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links ConfirmById to a User with SetNull. The ConfirmBy navigation and its confirmBy
        /// field are declared on AssetBase, so the reflection lookups use that type.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey4(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ConfirmById")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            declaringEntityType.AddNavigation("ConfirmBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(User),
                typeof(AssetBase).GetProperty("ConfirmBy", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetBase).GetField("confirmBy", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                eagerLoaded: false,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links CreatedById to a User with SetNull. History rows survive the deletion of their
        /// creator, with CreatedById cleared.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey5(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CreatedById")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            declaringEntityType.AddNavigation("CreatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(User),
                typeof(AssetBase).GetProperty("CreatedBy", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetBase).GetField("createdBy", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                eagerLoaded: false,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links LastStateUpdateId to an AssetStateUpdateRecord as a unique, one-to-one
        /// relationship. For example, if row 10 has LastStateUpdateId 7, no other history row may
        /// also use 7. Deleting record 7 sets row 10's LastStateUpdateId to null instead of
        /// deleting row 10.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey6(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("LastStateUpdateId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                unique: true);

            declaringEntityType.AddNavigation("LastStateUpdate",
                runtimeForeignKey,
                onDependent: true,
                typeof(AssetStateUpdateRecord),
                typeof(AssetBase).GetProperty("LastStateUpdate", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetBase).GetField("lastStateUpdate", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                eagerLoaded: false,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links LastUpdateId to an AssetUpdate, also unique with SetNull. Each AssetUpdate is the
        /// last update of at most one history row, and deleting it only clears the link.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey7(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("LastUpdateId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                unique: true);

            declaringEntityType.AddNavigation("LastUpdate",
                runtimeForeignKey,
                onDependent: true,
                typeof(AssetUpdate),
                typeof(AssetBase).GetProperty("LastUpdate", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetBase).GetField("lastUpdate", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                eagerLoaded: false,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links LocationId to a Location with SetNull. Deleting a location leaves its history rows
        /// in place with no location.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey8(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("LocationId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            declaringEntityType.AddNavigation("Location",
                runtimeForeignKey,
                onDependent: true,
                typeof(Location),
                typeof(AssetBase).GetProperty("Location", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetBase).GetField("location", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                eagerLoaded: false,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links ModelId to an AssetModel with Cascade. Deleting the model deletes the history rows
        /// that reference it.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey9(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ModelId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            declaringEntityType.AddNavigation("Model",
                runtimeForeignKey,
                onDependent: true,
                typeof(AssetModel),
                typeof(AssetBase).GetProperty("Model", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetBase).GetField("model", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                eagerLoaded: false,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links OwnerId to an Organization with Cascade. Deleting the organization deletes the
        /// history rows it owns.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey10(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("OwnerId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            declaringEntityType.AddNavigation("Owner",
                runtimeForeignKey,
                onDependent: true,
                typeof(Organization),
                typeof(AssetBase).GetProperty("Owner", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetBase).GetField("owner", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                eagerLoaded: false,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links ParentId to an Asset with Cascade. Deleting the parent asset deletes history rows
        /// whose ParentId points at it, and the Parent navigation is typed Asset even though it is
        /// declared on AssetBase.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey11(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ParentId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            declaringEntityType.AddNavigation("Parent",
                runtimeForeignKey,
                onDependent: true,
                typeof(Asset),
                typeof(AssetBase).GetProperty("Parent", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetBase).GetField("parent", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                eagerLoaded: false,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links PreviousId to the Id of another AssetHistory row, so declaringEntityType and
        /// principalEntityType are both the AssetHistory type. Because the relationship cascades,
        /// deletion runs down the chain. For example, if row 3 has PreviousId 2 and row 2 has
        /// PreviousId 1, deleting row 1 deletes row 2, which in turn deletes row 3. The Previous
        /// navigation is declared on AssetHistory, not AssetBase.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey12(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("PreviousId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            declaringEntityType.AddNavigation("Previous",
                runtimeForeignKey,
                onDependent: true,
                typeof(AssetHistory),
                typeof(AssetHistory).GetProperty("Previous", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetHistory).GetField("previous", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                eagerLoaded: false,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links StateId to an AssetState with Cascade. Deleting the state deletes the history rows
        /// that reference it.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey13(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("StateId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            declaringEntityType.AddNavigation("State",
                runtimeForeignKey,
                onDependent: true,
                typeof(AssetState),
                typeof(AssetBase).GetProperty("State", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetBase).GetField("state", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                eagerLoaded: false,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links UpdatedById to a User with SetNull. Deleting the user clears UpdatedById and keeps
        /// the row.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey14(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("UpdatedById")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            declaringEntityType.AddNavigation("UpdatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(User),
                typeof(AssetBase).GetProperty("UpdatedBy", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                typeof(AssetBase).GetField("updatedBy", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance),
                PropertyAccessMode.Field,
                eagerLoaded: false,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Adds the relational annotations that decide which database object the entity reads from
        /// and writes to. It runs on the type returned by Create.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // A null function name, together with the null SqlQuery and ViewName below, means the
            // type is mapped to neither a database function, a raw SQL query nor a view. It is
            // mapped only to the table named further down.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the table in the provider's default schema.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Queries and saves for AssetHistory target a table with exactly this name. Changing
            // the string changes which table EF addresses.
            runtimeEntityType.AddAnnotation("Relational:TableName", "AssetHistory");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
