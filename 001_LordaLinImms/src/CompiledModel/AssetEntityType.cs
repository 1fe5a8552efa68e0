/*
 * Builds the Entity Framework Core runtime metadata for the Asset entity by hand: its columns,
 * primary key, indexes, relationships and table mapping. Create adds the type to a RuntimeModel,
 * registers every property against a backing field found by reflection, then declares the key and
 * indexes. Each CreateForeignKeyN looks those properties up again by name and links one foreign
 * key column to the Id key of a principal type, adding a navigation on Asset and sometimes an
 * inverse one on the principal. CreateAnnotations maps the type to its table. Create must run on
 * this type and on each principal before any CreateForeignKeyN, because those methods depend on
 * FindProperty and FindKey finding what Create added.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;

using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using AssetUpdate = LordaLin.Imms.Data.Entities.AssetUpdate;

#pragma warning disable 219, 612, 618
#pragma warning disable EF1001
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// Holds only static members that add one entity type to a RuntimeModel. The attribute marks it
    /// as part of EF Core's internal surface, which is why the EF1001 warning for internal API use
    /// is turned off above.
    /// </summary>
    [EntityFrameworkInternal]
    public class AssetEntityType
    {
        #region Fields
        /// <summary>
        /// Flags for the public property lookups. DeclaredOnly restricts GetProperty to members
        /// declared on the exact type named, which is why each lookup below names DataEntity,
        /// HierarchicalObject&lt;Asset&gt;, AssetBase or Asset explicitly. If a property moves to
        /// another class in that hierarchy, its lookup here returns null.
        /// </summary>
        private const BindingFlags PublicMember  = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;
        /// <summary>
        /// Flags for the private backing field lookups, also DeclaredOnly. Names such as
        /// &lt;AssignedToId&gt;k__BackingField are the hidden fields of auto-implemented
        /// properties, so giving such a property an explicit field, or renaming it, changes the
        /// string these lookups must match.
        /// </summary>
        private const BindingFlags BackingField  = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
        #endregion

        #region Methods
        /// <summary>
        /// Adds the Asset entity type and returns it; baseEntityType is passed straight through,
        /// null meaning Asset has no base entity type. The property, index and key counts agree
        /// with what this method adds: 52 AddProperty calls, 16 AddIndex calls and one key. The
        /// change tracking strategy requires Asset to raise both property-changing and
        /// property-changed notifications, and EF Core still keeps original values for each tracked
        /// entity.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The string is the entity type name that later lookups of this type in the model go
            // by; it must stay in step with typeof(Asset).
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.Asset",
                typeof(Asset),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 52,
                navigationCount: 26,
                foreignKeyCount: 12,
                unnamedIndexCount: 16,
                keyCount: 1);

            // Primary key column, declared on DataEntity. The store generates it on insert: a new
            // Asset whose id field still holds the sentinel 0L is treated as unset and gets a
            // generated value, while a nonzero value is inserted as given. Throw after save means
            // SaveChanges fails if Id is modified on an entity that is already saved. Field access
            // mode, used by every property here, makes EF Core read and write the backing field
            // directly, so property setter logic does not run when rows are loaded or saved.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", PublicMember),
                fieldInfo: typeof(DataEntity).GetField("id", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Each nullable long column ending in Id is paired with one CreateForeignKeyN below;
            // null means no related row. The returned property object is kept only because the
            // index declarations at the end of Create need it, while the foreign key methods find
            // the column again by name.
            var assignedToId = runtimeEntityType.AddProperty(
                "AssignedToId",
                typeof(long?),
                propertyInfo: typeof(AssetBase).GetProperty("AssignedToId", PublicMember),
                fieldInfo: typeof(AssetBase).GetField("<AssignedToId>k__BackingField", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Declared on HierarchicalObject<Asset>, so the lookup uses that closed generic type;
            // with DeclaredOnly, looking it up on Asset would find nothing. As with the other
            // non-nullable value columns, the sentinel is the CLR default.
            runtimeEntityType.AddProperty(
                "ChildrenCount",
                typeof(int),
                propertyInfo: typeof(HierarchicalObject<Asset>).GetProperty("ChildrenCount", PublicMember),
                fieldInfo: typeof(HierarchicalObject<Asset>).GetField("childrenCount", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0);

            // Column for CreateForeignKey2; it also gets its own non-unique index at the end of
            // Create.
            var conditionCodeId = runtimeEntityType.AddProperty(
                "ConditionCodeId",
                typeof(long?),
                propertyInfo: typeof(AssetBase).GetProperty("ConditionCodeId", PublicMember),
                fieldInfo: typeof(AssetBase).GetField("<ConditionCodeId>k__BackingField", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var confirmById = runtimeEntityType.AddProperty(
                "ConfirmById",
                typeof(long?),
                propertyInfo: typeof(AssetBase).GetProperty("ConfirmById", PublicMember),
                fieldInfo: typeof(AssetBase).GetField("<ConfirmById>k__BackingField", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Every DateTime? column in this type passes through a DateTimeValueConverter on its
            // way to and from the store, twelve columns in all, so a change to that converter
            // class affects each of them.
            runtimeEntityType.AddProperty(
                "Confirmed",
                typeof(DateTime?),
                propertyInfo: typeof(AssetBase).GetProperty("Confirmed", PublicMember),
                fieldInfo: typeof(AssetBase).GetField("confirmed", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            // No maxLength is recorded for this string, unlike Description, UpdateNotes or Uuid,
            // so its column length is left to the provider's default string mapping.
            runtimeEntityType.AddProperty(
                "CostCode",
                typeof(string),
                propertyInfo: typeof(AssetBase).GetProperty("CostCode", PublicMember),
                fieldInfo: typeof(AssetBase).GetField("costCode", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Date column taken from AssetBase; like the other dates here it is nullable and
            // converted.
            runtimeEntityType.AddProperty(
                "Created",
                typeof(DateTime?),
                propertyInfo: typeof(AssetBase).GetProperty("Created", PublicMember),
                fieldInfo: typeof(AssetBase).GetField("created", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            // Column for CreateForeignKey4, one of four foreign keys from Asset to User.
            var createdById = runtimeEntityType.AddProperty(
                "CreatedById",
                typeof(long?),
                propertyInfo: typeof(AssetBase).GetProperty("CreatedById", PublicMember),
                fieldInfo: typeof(AssetBase).GetField("<CreatedById>k__BackingField", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // The 4096-character limit shapes the column type the provider maps to; a longer value
            // is rejected only where the database itself enforces that length.
            runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(HierarchicalObject<Asset>).GetProperty("Description", PublicMember),
                fieldInfo: typeof(HierarchicalObject<Asset>).GetField("description", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 4096);

            // Non-nullable bool with false as sentinel, the CLR default, the same pattern as
            // Leased, MarkedForPurge, Purchased and UnderWarranty.
            runtimeEntityType.AddProperty(
                "Disabled",
                typeof(bool),
                propertyInfo: typeof(HierarchicalObject<Asset>).GetProperty("Disabled", PublicMember),
                fieldInfo: typeof(HierarchicalObject<Asset>).GetField("disabled", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: false);

            runtimeEntityType.AddProperty(
                "Expires",
                typeof(DateTime?),
                propertyInfo: typeof(AssetBase).GetProperty("Expires", PublicMember),
                fieldInfo: typeof(AssetBase).GetField("expires", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            // 10485760 is 10 × 1024 × 1024; SortFullPathName and SortName carry the same cap.
            runtimeEntityType.AddProperty(
                "FullPathName",
                typeof(string),
                propertyInfo: typeof(HierarchicalObject<Asset>).GetProperty("FullPathName", PublicMember),
                fieldInfo: typeof(HierarchicalObject<Asset>).GetField("fullPathName", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 10485760);

            // Plain nullable string with no recorded length, read through the job field of
            // AssetBase.
            runtimeEntityType.AddProperty(
                "Job",
                typeof(string),
                propertyInfo: typeof(AssetBase).GetProperty("Job", PublicMember),
                fieldInfo: typeof(AssetBase).GetField("job", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Converted date column; its name says nothing here about who sets it, only how it is
            // stored.
            runtimeEntityType.AddProperty(
                "LastModified",
                typeof(DateTime?),
                propertyInfo: typeof(AssetBase).GetProperty("LastModified", PublicMember),
                fieldInfo: typeof(AssetBase).GetField("lastModified", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            // Paired with a unique index and with the unique foreign key in CreateForeignKey5,
            // which makes the link one-to-one: a given state update record can be the last state
            // update of at most one asset.
            var lastStateUpdateId = runtimeEntityType.AddProperty(
                "LastStateUpdateId",
                typeof(long?),
                propertyInfo: typeof(AssetBase).GetProperty("LastStateUpdateId", PublicMember),
                fieldInfo: typeof(AssetBase).GetField("<LastStateUpdateId>k__BackingField", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Same arrangement as LastStateUpdateId, through CreateForeignKey6: unique index plus
            // unique foreign key, so one update record belongs as last update to at most one
            // asset.
            var lastUpdateId = runtimeEntityType.AddProperty(
                "LastUpdateId",
                typeof(long?),
                propertyInfo: typeof(AssetBase).GetProperty("LastUpdateId", PublicMember),
                fieldInfo: typeof(AssetBase).GetField("<LastUpdateId>k__BackingField", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Non-nullable bool from AssetBase; false is both the sentinel and the CLR default.
            runtimeEntityType.AddProperty(
                "Leased",
                typeof(bool),
                propertyInfo: typeof(AssetBase).GetProperty("Leased", PublicMember),
                fieldInfo: typeof(AssetBase).GetField("leased", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: false);

            // Indexed on its own and also as the last column of the ModelId, StateId, LocationId
            // index.
            var locationId = runtimeEntityType.AddProperty(
                "LocationId",
                typeof(long?),
                propertyInfo: typeof(AssetBase).GetProperty("LocationId", PublicMember),
                fieldInfo: typeof(AssetBase).GetField("<LocationId>k__BackingField", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Converted date column read through the manufactured field of AssetBase.
            runtimeEntityType.AddProperty(
                "Manufactured",
                typeof(DateTime?),
                propertyInfo: typeof(AssetBase).GetProperty("Manufactured", PublicMember),
                fieldInfo: typeof(AssetBase).GetField("manufactured", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            // Declared on Asset itself with an underscore-prefixed field, unlike the AssetBase
            // members; the field name string must match that spelling exactly or the lookup
            // returns null.
            runtimeEntityType.AddProperty(
                "MarkedForPurge",
                typeof(bool),
                propertyInfo: typeof(Asset).GetProperty("MarkedForPurge", PublicMember),
                fieldInfo: typeof(Asset).GetField("_markedForPurge", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: false);

            // No single-column index is declared for ModelId; it leads both composite indexes at
            // the end of Create, and a leading index column also serves lookups on ModelId alone.
            var modelId = runtimeEntityType.AddProperty(
                "ModelId",
                typeof(long?),
                propertyInfo: typeof(AssetBase).GetProperty("ModelId", PublicMember),
                fieldInfo: typeof(AssetBase).GetField("<ModelId>k__BackingField", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Kept in a variable only for the composite ModelId, Name index; the column itself has
            // no unique rule, so two assets of one model may share a name.
            var name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(HierarchicalObject<Asset>).GetProperty("Name", PublicMember),
                fieldInfo: typeof(HierarchicalObject<Asset>).GetField("name", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Declared on Asset with an underscore field; a plain nullable string with no recorded
            // length.
            runtimeEntityType.AddProperty(
                "NotPermittedAttributesWithValues",
                typeof(string),
                propertyInfo: typeof(Asset).GetProperty("NotPermittedAttributesWithValues", PublicMember),
                fieldInfo: typeof(Asset).GetField("_notPermittedAttributesWithValues", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Leads the unique OwnerId, Tag index, which also covers lookups by owner alone; no
            // separate OwnerId index is declared.
            var ownerId = runtimeEntityType.AddProperty(
                "OwnerId",
                typeof(long?),
                propertyInfo: typeof(AssetBase).GetProperty("OwnerId", PublicMember),
                fieldInfo: typeof(AssetBase).GetField("<OwnerId>k__BackingField", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Self-referencing link to the parent Asset, wired up in CreateForeignKey10; null
            // places the asset at the top of the hierarchy.
            var parentId = runtimeEntityType.AddProperty(
                "ParentId",
                typeof(long?),
                propertyInfo: typeof(AssetBase).GetProperty("ParentId", PublicMember),
                fieldInfo: typeof(AssetBase).GetField("<ParentId>k__BackingField", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Nullable float from AssetBase, like SkuFraction; null and zero are distinct values
            // for it.
            runtimeEntityType.AddProperty(
                "PerSKURemain",
                typeof(float?),
                propertyInfo: typeof(AssetBase).GetProperty("PerSKURemain", PublicMember),
                fieldInfo: typeof(AssetBase).GetField("perSKURemain", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Non-nullable bool with sentinel false, read through the purchased field of
            // AssetBase.
            runtimeEntityType.AddProperty(
                "Purchased",
                typeof(bool),
                propertyInfo: typeof(AssetBase).GetProperty("Purchased", PublicMember),
                fieldInfo: typeof(AssetBase).GetField("purchased", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: false);

            // Kept for its non-unique index, so two assets may share a serial number.
            var serialNum = runtimeEntityType.AddProperty(
                "SerialNum",
                typeof(string),
                propertyInfo: typeof(AssetBase).GetProperty("SerialNum", PublicMember),
                fieldInfo: typeof(AssetBase).GetField("serialNum", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Declared on Asset, like the other Service and Useful dates and percentages, while
            // ServiceHours and UsefulHours come from AssetBase; each lookup must name the class
            // that really declares the member.
            runtimeEntityType.AddProperty(
                "ServiceAgePercent",
                typeof(float?),
                propertyInfo: typeof(Asset).GetProperty("ServiceAgePercent", PublicMember),
                fieldInfo: typeof(Asset).GetField("_serviceAgePercent", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            runtimeEntityType.AddProperty(
                "ServiceEnd",
                typeof(DateTime?),
                propertyInfo: typeof(Asset).GetProperty("ServiceEnd", PublicMember),
                fieldInfo: typeof(Asset).GetField("_serviceEnd", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            // Nullable int from AssetBase; the paired dates and percentage live on Asset.
            runtimeEntityType.AddProperty(
                "ServiceHours",
                typeof(int?),
                propertyInfo: typeof(AssetBase).GetProperty("ServiceHours", PublicMember),
                fieldInfo: typeof(AssetBase).GetField("serviceHours", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            runtimeEntityType.AddProperty(
                "ServiceStart",
                typeof(DateTime?),
                propertyInfo: typeof(Asset).GetProperty("ServiceStart", PublicMember),
                fieldInfo: typeof(Asset).GetField("_serviceStart", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            // Converted date column declared on Asset, read through its underscore field.
            runtimeEntityType.AddProperty(
                "ServiceUpdated",
                typeof(DateTime?),
                propertyInfo: typeof(Asset).GetProperty("ServiceUpdated", PublicMember),
                fieldInfo: typeof(Asset).GetField("_serviceUpdated", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            // Nullable int from AssetBase, stored as given with no conversion.
            runtimeEntityType.AddProperty(
                "SkuCount",
                typeof(int?),
                propertyInfo: typeof(AssetBase).GetProperty("SkuCount", PublicMember),
                fieldInfo: typeof(AssetBase).GetField("skuCount", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            runtimeEntityType.AddProperty(
                "SkuFraction",
                typeof(float?),
                propertyInfo: typeof(AssetBase).GetProperty("SkuFraction", PublicMember),
                fieldInfo: typeof(AssetBase).GetField("skuFraction", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Same 10485760 cap as FullPathName, declared on HierarchicalObject<Asset>.
            runtimeEntityType.AddProperty(
                "SortFullPathName",
                typeof(string),
                propertyInfo: typeof(HierarchicalObject<Asset>).GetProperty("SortFullPathName", PublicMember),
                fieldInfo: typeof(HierarchicalObject<Asset>).GetField("sortFullPathName", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 10485760);

            runtimeEntityType.AddProperty(
                "SortName",
                typeof(string),
                propertyInfo: typeof(HierarchicalObject<Asset>).GetProperty("SortName", PublicMember),
                fieldInfo: typeof(HierarchicalObject<Asset>).GetField("sortName", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 10485760);

            // Indexed on its own and as the middle column of the ModelId, StateId, LocationId
            // index; also the column for CreateForeignKey11.
            var stateId = runtimeEntityType.AddProperty(
                "StateId",
                typeof(long?),
                propertyInfo: typeof(AssetBase).GetProperty("StateId", PublicMember),
                fieldInfo: typeof(AssetBase).GetField("<StateId>k__BackingField", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Nullable yet covered by a unique index at the end of Create, so no two assets may
            // hold the same non-null SyncId.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(DataEntity).GetProperty("SyncId", PublicMember),
                fieldInfo: typeof(DataEntity).GetField("syncId", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Enum property with no nullable flag, so the column is required.
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", PublicMember),
                fieldInfo: typeof(DataEntity).GetField("syncStatus", BackingField),
                propertyAccessMode: PropertyAccessMode.Field);
            // The sentinel is given as the store-side value 0 and converted through the property's
            // mapping to a DataSyncStatus, so it is whichever value 0 maps to. It can only be set
            // once AddProperty has returned the property object.
            syncStatus.SetSentinelFromProviderValue(0);

            // Second column of the unique OwnerId, Tag index.
            var tag = runtimeEntityType.AddProperty(
                "Tag",
                typeof(string),
                propertyInfo: typeof(AssetBase).GetProperty("Tag", PublicMember),
                fieldInfo: typeof(AssetBase).GetField("tag", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Non-nullable bool from AssetBase; false is the sentinel.
            runtimeEntityType.AddProperty(
                "UnderWarranty",
                typeof(bool),
                propertyInfo: typeof(AssetBase).GetProperty("UnderWarranty", PublicMember),
                fieldInfo: typeof(AssetBase).GetField("underWarranty", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: false);

            // Limited to 8000 characters, a smaller cap than Description's 4096 only in name; the
            // two limits are independent.
            runtimeEntityType.AddProperty(
                "UpdateNotes",
                typeof(string),
                propertyInfo: typeof(AssetBase).GetProperty("UpdateNotes", PublicMember),
                fieldInfo: typeof(AssetBase).GetField("updateNotes", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 8000);

            // Converted date column read through the updated field of AssetBase.
            runtimeEntityType.AddProperty(
                "Updated",
                typeof(DateTime?),
                propertyInfo: typeof(AssetBase).GetProperty("Updated", PublicMember),
                fieldInfo: typeof(AssetBase).GetField("updated", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            // Column for CreateForeignKey12, the fourth foreign key to User.
            var updatedById = runtimeEntityType.AddProperty(
                "UpdatedById",
                typeof(long?),
                propertyInfo: typeof(AssetBase).GetProperty("UpdatedById", PublicMember),
                fieldInfo: typeof(AssetBase).GetField("<UpdatedById>k__BackingField", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            runtimeEntityType.AddProperty(
                "UsefulAgePercent",
                typeof(float?),
                propertyInfo: typeof(Asset).GetProperty("UsefulAgePercent", PublicMember),
                fieldInfo: typeof(Asset).GetField("_usefulAgePercent", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            runtimeEntityType.AddProperty(
                "UsefulEnd",
                typeof(DateTime?),
                propertyInfo: typeof(Asset).GetProperty("UsefulEnd", PublicMember),
                fieldInfo: typeof(Asset).GetField("_usefulEnd", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            // Nullable int from AssetBase, the hour counterpart of the Useful dates declared on
            // Asset.
            runtimeEntityType.AddProperty(
                "UsefulHours",
                typeof(int?),
                propertyInfo: typeof(AssetBase).GetProperty("UsefulHours", PublicMember),
                fieldInfo: typeof(AssetBase).GetField("usefulHours", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            runtimeEntityType.AddProperty(
                "UsefulStart",
                typeof(DateTime?),
                propertyInfo: typeof(Asset).GetProperty("UsefulStart", PublicMember),
                fieldInfo: typeof(Asset).GetField("_usefulStart", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            // Converted date column declared on Asset, the last of the twelve converted dates.
            runtimeEntityType.AddProperty(
                "UsefulUpdated",
                typeof(DateTime?),
                propertyInfo: typeof(Asset).GetProperty("UsefulUpdated", PublicMember),
                fieldInfo: typeof(Asset).GetField("_usefulUpdated", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            // Limited to 36 characters and covered by a unique index, so no two assets may share a
            // non-null Uuid.
            var uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(HierarchicalObject<Asset>).GetProperty("Uuid", PublicMember),
                fieldInfo: typeof(HierarchicalObject<Asset>).GetField("uuid", BackingField),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 36);

            // The single primary key over Id. Each CreateForeignKeyN finds a principal's key
            // through FindKey on its Id property, so for the self-reference in CreateForeignKey10
            // this key must exist before that method runs.
            var key = runtimeEntityType.AddKey(new[] { id });
            // AddKey only registers the key; SetPrimaryKey is what makes it the primary key, and
            // it needs the key object returned just above.
            runtimeEntityType.SetPrimaryKey(key);

            // One index per foreign key column, letting joins and the null-setting on principal
            // deletes find dependent rows by that column.
            runtimeEntityType.AddIndex(new[] { assignedToId });
            runtimeEntityType.AddIndex(new[] { conditionCodeId });
            runtimeEntityType.AddIndex(new[] { confirmById });
            runtimeEntityType.AddIndex(new[] { createdById });
            // Unique, matching the unique foreign key in CreateForeignKey5.
            runtimeEntityType.AddIndex(new[] { lastStateUpdateId }, unique: true);
            // Unique, matching the unique foreign key in CreateForeignKey6.
            runtimeEntityType.AddIndex(new[] { lastUpdateId }, unique: true);
            runtimeEntityType.AddIndex(new[] { locationId });
            runtimeEntityType.AddIndex(new[] { parentId });
            // Non-unique index; duplicate serial numbers are allowed.
            runtimeEntityType.AddIndex(new[] { serialNum });
            runtimeEntityType.AddIndex(new[] { stateId });
            // Unique, so SyncId identifies at most one asset.
            runtimeEntityType.AddIndex(new[] { syncId }, unique: true);
            runtimeEntityType.AddIndex(new[] { updatedById });
            // Unique, so Uuid identifies at most one asset.
            runtimeEntityType.AddIndex(new[] { uuid }, unique: true);
            // Composite index on ModelId then Name; not unique.
            runtimeEntityType.AddIndex(new[] { modelId, name });
            // Unique over the pair: two assets of the same owner may not share a Tag, while the
            // same Tag under different owners is allowed.
            runtimeEntityType.AddIndex(new[] { ownerId, tag }, unique: true);
            // Three-column index ordered ModelId, StateId, LocationId; it helps filters that fix
            // the leading columns in that order.
            runtimeEntityType.AddIndex(new[] { modelId, stateId, locationId });

            return runtimeEntityType;
        }

        /// <summary>
        /// Links AssignedToId to the Id key of principalEntityType and adds the AssignedTo
        /// navigation on Asset only, with no inverse collection. FindProperty and FindKey return
        /// null if Create has not run on both types, so call order matters. SetNull: deleting the
        /// principal clears AssignedToId on tracked assets instead of deleting them.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // The principal key is located through a property named Id, so every principal passed
            // to these methods must have its own key over Id.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(
                new[] { declaringEntityType.FindProperty("AssignedToId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            // onDependent true places the navigation on Asset; it is bound to the assignedTo field
            // of AssetBase with field access, the same rule as the columns.
            declaringEntityType.AddNavigation("AssignedTo",
                runtimeForeignKey,
                onDependent: true,
                typeof(User),
                propertyInfo: typeof(AssetBase).GetProperty("AssignedTo", PublicMember),
                fieldInfo: typeof(AssetBase).GetField("assignedTo", BackingField),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links ConditionCodeId to an AssetConditionCode principal, navigation on Asset only;
        /// SetNull on delete.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(
                new[] { declaringEntityType.FindProperty("ConditionCodeId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            declaringEntityType.AddNavigation("ConditionCode",
                runtimeForeignKey,
                onDependent: true,
                typeof(AssetConditionCode),
                propertyInfo: typeof(AssetBase).GetProperty("ConditionCode", PublicMember),
                fieldInfo: typeof(AssetBase).GetField("conditionCode", BackingField),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links ConfirmById to a User principal; SetNull on delete, navigation on Asset only.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey3(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(
                new[] { declaringEntityType.FindProperty("ConfirmById") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            declaringEntityType.AddNavigation("ConfirmBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(User),
                propertyInfo: typeof(AssetBase).GetProperty("ConfirmBy", PublicMember),
                fieldInfo: typeof(AssetBase).GetField("confirmBy", BackingField),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// AssignedTo, ConfirmBy, CreatedBy and UpdatedBy all take User as principal, giving Asset
        /// four independent foreign keys to the same type, each with its own column and navigation.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey4(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(
                new[] { declaringEntityType.FindProperty("CreatedById") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            declaringEntityType.AddNavigation("CreatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(User),
                propertyInfo: typeof(AssetBase).GetProperty("CreatedBy", PublicMember),
                fieldInfo: typeof(AssetBase).GetField("createdBy", BackingField),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// unique true makes this a one-to-one link from Asset to an AssetStateUpdateRecord,
        /// agreeing with the unique index on LastStateUpdateId; deleting the record nulls the
        /// column.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey5(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(
                new[] { declaringEntityType.FindProperty("LastStateUpdateId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                unique: true);

            // Navigation typed AssetStateUpdateRecord, bound to the lastStateUpdate field of
            // AssetBase.
            declaringEntityType.AddNavigation("LastStateUpdate",
                runtimeForeignKey,
                onDependent: true,
                typeof(AssetStateUpdateRecord),
                propertyInfo: typeof(AssetBase).GetProperty("LastStateUpdate", PublicMember),
                fieldInfo: typeof(AssetBase).GetField("lastStateUpdate", BackingField),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// One-to-one link from LastUpdateId to an AssetUpdate, unique like CreateForeignKey5;
        /// SetNull on delete.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey6(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(
                new[] { declaringEntityType.FindProperty("LastUpdateId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                unique: true);

            declaringEntityType.AddNavigation("LastUpdate",
                runtimeForeignKey,
                onDependent: true,
                typeof(AssetUpdate),
                propertyInfo: typeof(AssetBase).GetProperty("LastUpdate", PublicMember),
                fieldInfo: typeof(AssetBase).GetField("lastUpdate", BackingField),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links LocationId to a Location principal and adds navigations on both ends, so an
        /// Asset's Location and the Location's Assets collection are tied to one relationship.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey7(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(
                new[] { declaringEntityType.FindProperty("LocationId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            declaringEntityType.AddNavigation("Location",
                runtimeForeignKey,
                onDependent: true,
                typeof(Location),
                propertyInfo: typeof(AssetBase).GetProperty("Location", PublicMember),
                fieldInfo: typeof(AssetBase).GetField("location", BackingField),
                propertyAccessMode: PropertyAccessMode.Field);

            // onDependent false attaches this collection to the principal, Location, bound to its
            // assets field.
            principalEntityType.AddNavigation("Assets",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<Asset>),
                propertyInfo: typeof(Location).GetProperty("Assets", PublicMember),
                fieldInfo: typeof(Location).GetField("assets", BackingField),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// The only cascading foreign key here: deleting an AssetModel also deletes its dependent
        /// assets rather than clearing ModelId. The other eleven use SetNull.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey8(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(
                new[] { declaringEntityType.FindProperty("ModelId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            declaringEntityType.AddNavigation("Model",
                runtimeForeignKey,
                onDependent: true,
                typeof(AssetModel),
                propertyInfo: typeof(AssetBase).GetProperty("Model", PublicMember),
                fieldInfo: typeof(AssetBase).GetField("model", BackingField),
                propertyAccessMode: PropertyAccessMode.Field);

            // AssetModel's Assets is an auto-implemented property, hence the k__BackingField name
            // in its field lookup.
            principalEntityType.AddNavigation("Assets",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<Asset>),
                propertyInfo: typeof(AssetModel).GetProperty("Assets", PublicMember),
                fieldInfo: typeof(AssetModel).GetField("<Assets>k__BackingField", BackingField),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links OwnerId to an Organization principal; SetNull on delete, so the OwnerId, Tag
        /// uniqueness then applies to the pair with a null owner.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey9(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(
                new[] { declaringEntityType.FindProperty("OwnerId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            declaringEntityType.AddNavigation("Owner",
                runtimeForeignKey,
                onDependent: true,
                typeof(Organization),
                propertyInfo: typeof(AssetBase).GetProperty("Owner", PublicMember),
                fieldInfo: typeof(AssetBase).GetField("owner", BackingField),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Self-reference: Parent is typed Asset, so the principal passed in is the Asset type
        /// itself and both navigations land on it. SetNull: deleting a parent leaves its tracked
        /// children with ParentId null, at the top of the hierarchy, rather than deleting the
        /// subtree.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey10(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(
                new[] { declaringEntityType.FindProperty("ParentId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            declaringEntityType.AddNavigation("Parent",
                runtimeForeignKey,
                onDependent: true,
                typeof(Asset),
                propertyInfo: typeof(AssetBase).GetProperty("Parent", PublicMember),
                fieldInfo: typeof(AssetBase).GetField("parent", BackingField),
                propertyAccessMode: PropertyAccessMode.Field);

            // Inverse collection on the parent, declared on AssetBase and bound to its children
            // field.
            principalEntityType.AddNavigation("Children",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<Asset>),
                propertyInfo: typeof(AssetBase).GetProperty("Children", PublicMember),
                fieldInfo: typeof(AssetBase).GetField("children", BackingField),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links StateId to an AssetState principal; SetNull on delete.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey11(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(
                new[] { declaringEntityType.FindProperty("StateId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            declaringEntityType.AddNavigation("State",
                runtimeForeignKey,
                onDependent: true,
                typeof(AssetState),
                propertyInfo: typeof(AssetBase).GetProperty("State", PublicMember),
                fieldInfo: typeof(AssetBase).GetField("state", BackingField),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links UpdatedById to a User principal, the last of the four User links; SetNull on
        /// delete.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey12(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(
                new[] { declaringEntityType.FindProperty("UpdatedById") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            declaringEntityType.AddNavigation("UpdatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(User),
                propertyInfo: typeof(AssetBase).GetProperty("UpdatedBy", PublicMember),
                fieldInfo: typeof(AssetBase).GetField("updatedBy", BackingField),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Adds the relational mapping: the type maps to the table named Asset. Null schema leaves
        /// the provider's default schema; null function name, SQL query, view name and view schema
        /// mean the type is not mapped to a function, a raw query or a view.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "Asset");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
        #endregion
    }
}
