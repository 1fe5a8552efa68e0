/*
 * Builds Entity Framework Core runtime metadata for the WT entity. It covers the entity's 35
 * scalar properties, its primary key and indexes, the foreign keys and navigations that link it to
 * other entities, and its relational table mapping. Create must run first, because every
 * CreateForeignKey method looks up properties and keys by name on both WT and the principal type,
 * and those only exist once each type's Create has run. Each CreateForeignKeyN adds one
 * relationship plus the reference navigation on WT, and CreateAnnotations then attaches the table
 * mapping. No state is kept between calls; everything is stored on the RuntimeModel and
 * RuntimeEntityType objects passed in.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using WTUpdate = LordaLin.Imms.Data.Entities.WTUpdate;

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// Static-only holder for WT's metadata; it has no instance state. The EntityFrameworkInternal
    /// attribute marks these members as EF Core internal API, so calls from ordinary application
    /// code draw analyzer warnings.
    /// </summary>
    [EntityFrameworkInternal]
    public class WTEntityType
    {
        /// <summary>
        /// Adds WT to the model, registers its properties, key and indexes, and returns the new
        /// type so it can be passed to the CreateForeignKey methods and CreateAnnotations. With the
        /// default null base, WT is a root entity type, and the DataEntity members below are mapped
        /// as WT's own properties.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // This change-tracking strategy makes EF rely on the WT class raising
            // INotifyPropertyChanging and INotifyPropertyChanged rather than on snapshot
            // comparison, while still keeping original values. propertyCount 35 matches the
            // AddProperty calls below, so it must be kept in step when a property is added or
            // removed.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.WT",
                typeof(WT),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 35,
                navigationCount: 19,
                foreignKeyCount: 12,
                unnamedIndexCount: 15,
                keyCount: 1);

            // Id, SyncId and SyncStatus are looked up on DataEntity, because DeclaredOnly excludes
            // inherited members and the same lookup on typeof(WT) would return null. OnAdd with
            // sentinel 0L means a new entity whose Id is still 0 gets its key from the store on
            // insert. The Throw after-save behavior makes any change to Id after saving raise an
            // exception.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Throw,
                valueGenerated: ValueGenerated.OnAdd,
                sentinel: 0L);

            // The "<Name>k__BackingField" names are C# auto-property backing fields, so EF can
            // read and write the field directly instead of going through the setter. Renaming a
            // property, or turning it into a full property, changes that field name and makes
            // GetField return null.
            var categoryId = runtimeEntityType.AddProperty(
                "CategoryId",
                typeof(long?),
                propertyInfo: typeof(WT).GetProperty("CategoryId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WT).GetField("<CategoryId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // Every DateTime? property of WT is given its own DateTimeValueConverter instance.
            // Values pass through that converter between the CLR and the provider, but null values
            // bypass it because EF does not hand nulls to converters by default.
            var closed = runtimeEntityType.AddProperty(
                "Closed",
                typeof(DateTime?),
                propertyInfo: typeof(WT).GetProperty("Closed", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WT).GetField("<Closed>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            // Nullable int with no converter; a null Color is stored as a database null.
            var color = runtimeEntityType.AddProperty(
                "Color",
                typeof(int?),
                propertyInfo: typeof(WT).GetProperty("Color", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WT).GetField("<Color>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // Foreign-key column for the Contract relationship built in CreateForeignKey2; it is
            // kept in a variable so index0 can use it.
            var contractId = runtimeEntityType.AddProperty(
                "ContractId",
                typeof(long?),
                propertyInfo: typeof(WT).GetProperty("ContractId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WT).GetField("<ContractId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // Same nullable, converted DateTime mapping as Closed.
            var created = runtimeEntityType.AddProperty(
                "Created",
                typeof(DateTime?),
                propertyInfo: typeof(WT).GetProperty("Created", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WT).GetField("<Created>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            // One of three columns pointing at User, alongside LeadId and UpdatedById. Each of the
            // three has its own foreign key and navigation, so the relationships stay separate
            // even though they share a principal.
            var createdById = runtimeEntityType.AddProperty(
                "CreatedById",
                typeof(long?),
                propertyInfo: typeof(WT).GetProperty("CreatedById", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WT).GetField("<CreatedById>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // Not stored in a variable because no key or index uses it. maxLength 8000 sets the
            // mapped column width; EF does not check string length before saving, so any rejection
            // of longer text comes from the database.
            runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(WT).GetProperty("Description", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WT).GetField("<Description>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 8000);

            // Nullable, converted DateTime, like the other date columns.
            var due = runtimeEntityType.AddProperty(
                "Due",
                typeof(DateTime?),
                propertyInfo: typeof(WT).GetProperty("Due", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WT).GetField("<Due>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            // Plain nullable int; there is no converter and no index.
            runtimeEntityType.AddProperty(
                "Estimated",
                typeof(int?),
                propertyInfo: typeof(WT).GetProperty("Estimated", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WT).GetField("<Estimated>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // Nullable, converted DateTime; it is held in a variable even though no index below
            // uses it.
            var estimatedEndDate = runtimeEntityType.AddProperty(
                "EstimatedEndDate",
                typeof(DateTime?),
                propertyInfo: typeof(WT).GetProperty("EstimatedEndDate", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WT).GetField("<EstimatedEndDate>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            // Nullable, converted DateTime; it takes no part in any key or index.
            var lastModified = runtimeEntityType.AddProperty(
                "LastModified",
                typeof(DateTime?),
                propertyInfo: typeof(WT).GetProperty("LastModified", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WT).GetField("<LastModified>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            // Backs a one-to-one link. It has the unique index index2 here and a foreign key with
            // unique: true in CreateForeignKey4, so a given state-update record can be the last
            // state update of at most one WT.
            var lastStateUpdateId = runtimeEntityType.AddProperty(
                "LastStateUpdateId",
                typeof(long?),
                propertyInfo: typeof(WT).GetProperty("LastStateUpdateId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WT).GetField("<LastStateUpdateId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // Paired the same way as LastStateUpdateId: unique index index3 and a unique foreign
            // key in CreateForeignKey5, which makes the link to WTUpdate one-to-one.
            var lastUpdateId = runtimeEntityType.AddProperty(
                "LastUpdateId",
                typeof(long?),
                propertyInfo: typeof(WT).GetProperty("LastUpdateId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WT).GetField("<LastUpdateId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // A second column pointing at User, used by the Lead navigation with SetNull on
            // delete.
            var leadId = runtimeEntityType.AddProperty(
                "LeadId",
                typeof(long?),
                propertyInfo: typeof(WT).GetProperty("LeadId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WT).GetField("<LeadId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // Foreign-key column for Location; it is indexed by index5.
            var locationId = runtimeEntityType.AddProperty(
                "LocationId",
                typeof(long?),
                propertyInfo: typeof(WT).GetProperty("LocationId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WT).GetField("<LocationId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // maxLength 1000 caps the mapped column width; no index refers to Name.
            runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(WT).GetProperty("Name", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WT).GetField("<Name>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 1000);

            // Has no max length but carries the unique index index6, so two WTs with the same
            // non-null Number fail at the database when saved.
            var number = runtimeEntityType.AddProperty(
                "Number",
                typeof(string),
                propertyInfo: typeof(WT).GetProperty("Number", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WT).GetField("<Number>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // Nullable, converted DateTime with no index.
            var onScene = runtimeEntityType.AddProperty(
                "OnScene",
                typeof(DateTime?),
                propertyInfo: typeof(WT).GetProperty("OnScene", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WT).GetField("<OnScene>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            // Foreign-key column for PMRule, used in CreateForeignKey8.
            var pmRuleId = runtimeEntityType.AddProperty(
                "PmRuleId",
                typeof(long?),
                propertyInfo: typeof(WT).GetProperty("PmRuleId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WT).GetField("<PmRuleId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // Foreign-key column for Priority, used in CreateForeignKey9.
            var priorityId = runtimeEntityType.AddProperty(
                "PriorityId",
                typeof(long?),
                propertyInfo: typeof(WT).GetProperty("PriorityId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WT).GetField("<PriorityId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // Free-text string with no length cap and no index.
            runtimeEntityType.AddProperty(
                "Requester",
                typeof(string),
                propertyInfo: typeof(WT).GetProperty("Requester", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WT).GetField("<Requester>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // Same unbounded nullable string mapping as Requester.
            runtimeEntityType.AddProperty(
                "RequesterContact",
                typeof(string),
                propertyInfo: typeof(WT).GetProperty("RequesterContact", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WT).GetField("<RequesterContact>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // Nullable, converted DateTime.
            var scheduled = runtimeEntityType.AddProperty(
                "Scheduled",
                typeof(DateTime?),
                propertyInfo: typeof(WT).GetProperty("Scheduled", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WT).GetField("<Scheduled>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            // Foreign-key column for SR. Its relationship in CreateForeignKey10 cascades deletes
            // and is the only one in this type with an inverse collection.
            var srId = runtimeEntityType.AddProperty(
                "SrId",
                typeof(long?),
                propertyInfo: typeof(WT).GetProperty("SrId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WT).GetField("<SrId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // Foreign-key column for WTState, used in CreateForeignKey11.
            var stateId = runtimeEntityType.AddProperty(
                "StateId",
                typeof(long?),
                propertyInfo: typeof(WT).GetProperty("StateId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WT).GetField("<StateId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // Inherited from DataEntity through its field "syncId". It is nullable and covered by
            // the unique index index11, so at most one WT row can hold any given non-null sync id.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // Non-nullable enum from DataEntity. SetSentinelFromProviderValue(0) takes the
            // sentinel as the CLR value that maps to provider value 0, by converting through the
            // property's mapping rather than using an enum literal.
            runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncStatus", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)).SetSentinelFromProviderValue(0);

            // Non-nullable int, so every row stores a value. Sentinel 0 is the value EF treats as
            // "not set" for this property.
            var totalActivityMinutes = runtimeEntityType.AddProperty(
                "TotalActivityMinutes",
                typeof(int),
                propertyInfo: typeof(WT).GetProperty("TotalActivityMinutes", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WT).GetField("<TotalActivityMinutes>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0);

            // Same non-nullable int with sentinel 0 as TotalActivityMinutes.
            var totalBillableLaborMinutes = runtimeEntityType.AddProperty(
                "TotalBillableLaborMinutes",
                typeof(int),
                propertyInfo: typeof(WT).GetProperty("TotalBillableLaborMinutes", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WT).GetField("<TotalBillableLaborMinutes>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0);

            // Unbounded nullable string with no index.
            runtimeEntityType.AddProperty(
                "UpdateNotes",
                typeof(string),
                propertyInfo: typeof(WT).GetProperty("UpdateNotes", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WT).GetField("<UpdateNotes>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // Nullable, converted DateTime.
            var updated = runtimeEntityType.AddProperty(
                "Updated",
                typeof(DateTime?),
                propertyInfo: typeof(WT).GetProperty("Updated", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WT).GetField("<Updated>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            // The third column pointing at User, used by the UpdatedBy navigation.
            var updatedById = runtimeEntityType.AddProperty(
                "UpdatedById",
                typeof(long?),
                propertyInfo: typeof(WT).GetProperty("UpdatedById", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WT).GetField("<UpdatedById>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);

            // Capped at 36 characters and covered by the unique index index13, so duplicate
            // non-null values are rejected by the database.
            var uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(WT).GetProperty("Uuid", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WT).GetField("<Uuid>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 36);

            // Not stored in a variable because no index uses it; it still goes through
            // DateTimeValueConverter like the other dates.
            runtimeEntityType.AddProperty(
                "Warn",
                typeof(DateTime?),
                propertyInfo: typeof(WT).GetProperty("Warn", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WT).GetField("<Warn>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            // Single-column key on Id; the CreateForeignKey methods find principal keys the same
            // way, through the principal's Id property.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            // Marks the Id key as primary. Foreign keys from other entity types that point at WT
            // can only find this key after Create has returned.
            runtimeEntityType.SetPrimaryKey(key);

            // Non-unique indexes on foreign-key columns let many WTs share one principal while
            // speeding lookups by that column.
            var index = runtimeEntityType.AddIndex(
                new[] { categoryId });

            // Non-unique, so many WTs may reference the same contract.
            var index0 = runtimeEntityType.AddIndex(
                new[] { contractId });

            // Non-unique index for the CreatedBy relationship.
            var index1 = runtimeEntityType.AddIndex(
                new[] { createdById });

            // Unique index matching the unique foreign key in CreateForeignKey4.
            var index2 = runtimeEntityType.AddIndex(
                new[] { lastStateUpdateId },
                unique: true);

            // Unique index matching the unique foreign key in CreateForeignKey5.
            var index3 = runtimeEntityType.AddIndex(
                new[] { lastUpdateId },
                unique: true);

            // Non-unique index for the Lead relationship.
            var index4 = runtimeEntityType.AddIndex(
                new[] { leadId });

            // Non-unique index for the Location relationship.
            var index5 = runtimeEntityType.AddIndex(
                new[] { locationId });

            // The only unique index here on a column that is not a foreign key or a DataEntity
            // member, apart from Uuid.
            var index6 = runtimeEntityType.AddIndex(
                new[] { number },
                unique: true);

            // Non-unique index for the PmRule relationship.
            var index7 = runtimeEntityType.AddIndex(
                new[] { pmRuleId });

            // Non-unique index for the Priority relationship.
            var index8 = runtimeEntityType.AddIndex(
                new[] { priorityId });

            // Non-unique, so many WTs can belong to one SR; that matches the WorkTickets
            // collection added in CreateForeignKey10.
            var index9 = runtimeEntityType.AddIndex(
                new[] { srId });

            // Non-unique index for the State relationship.
            var index10 = runtimeEntityType.AddIndex(
                new[] { stateId });

            // Unique index on the inherited sync id.
            var index11 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // Non-unique index for the UpdatedBy relationship.
            var index12 = runtimeEntityType.AddIndex(
                new[] { updatedById });

            // Unique index on Uuid.
            var index13 = runtimeEntityType.AddIndex(
                new[] { uuid },
                unique: true);

            // The caller must keep this instance, because the CreateForeignKey methods and
            // CreateAnnotations all take it as input.
            return runtimeEntityType;
        }

        /// <summary>
        /// Links WT.CategoryId to the principal's Id key. The ! operators only silence nullable
        /// warnings, so if Create has not yet run for either type, a null reaches AddForeignKey or
        /// FindKey.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Cascade means deleting a category also deletes its dependent WTs. unique: false
            // allows many WTs per category.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CategoryId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: false);
            // onDependent: true puts the Category reference on WT; the principal gets no inverse
            // collection here.
            declaringEntityType.AddNavigation("Category",
                runtimeForeignKey,
                onDependent: true,
                typeof(SRCategory),
                propertyInfo: typeof(WT).GetProperty("Category", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WT).GetField("<Category>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            // The returned key can be used by the caller for further configuration or bookkeeping.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Links WT.ContractId to the principal's Id; the principal's Create must already have run
        /// so its Id key exists.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Cascade: deleting a contract deletes the WTs that reference it.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ContractId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: false);
            // Reference navigation on WT only, with no collection on Contract.
            declaringEntityType.AddNavigation("Contract",
                runtimeForeignKey,
                onDependent: true,
                typeof(Contract),
                propertyInfo: typeof(WT).GetProperty("Contract", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WT).GetField("<Contract>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            // Returns the new foreign key.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Links WT.CreatedById to the User principal's Id.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey3(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // SetNull: deleting the user clears CreatedById on dependent WTs instead of deleting
            // them.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CreatedById")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                unique: false);
            // The navigation name tells this User link apart from Lead and UpdatedBy, which share
            // the same principal type.
            declaringEntityType.AddNavigation("CreatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(User),
                propertyInfo: typeof(WT).GetProperty("CreatedBy", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WT).GetField("<CreatedBy>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            // Returns the new foreign key.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Links WT.LastStateUpdateId to a WTStateUpdateRecord's Id.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey4(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // unique: true pairs with index2 to make this one-to-one. SetNull clears the reference
            // when the record is deleted.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("LastStateUpdateId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                unique: true);
            // Reference navigation on WT only; the record type gets no back-reference here.
            declaringEntityType.AddNavigation("LastStateUpdate",
                runtimeForeignKey,
                onDependent: true,
                typeof(WTStateUpdateRecord),
                propertyInfo: typeof(WT).GetProperty("LastStateUpdate", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WT).GetField("<LastStateUpdate>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            // Returns the new foreign key.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Links WT.LastUpdateId to a WTUpdate's Id.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey5(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // unique: true matches index3, so each WTUpdate can be the last update of at most one
            // WT. SetNull applies when that update is deleted.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("LastUpdateId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                unique: true);
            // The using alias at the top pins WTUpdate to the entity class, so this typeof cannot
            // bind to a same-named type from another imported or enclosing namespace.
            declaringEntityType.AddNavigation("LastUpdate",
                runtimeForeignKey,
                onDependent: true,
                typeof(WTUpdate),
                propertyInfo: typeof(WT).GetProperty("LastUpdate", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WT).GetField("<LastUpdate>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            // Returns the new foreign key.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Links WT.LeadId to the User principal's Id.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey6(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // SetNull and non-unique: one user can lead many WTs, and deleting that user clears
            // LeadId.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("LeadId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                unique: false);
            // A second User reference, kept apart from CreatedBy and UpdatedBy by its own foreign
            // key.
            declaringEntityType.AddNavigation("Lead",
                runtimeForeignKey,
                onDependent: true,
                typeof(User),
                propertyInfo: typeof(WT).GetProperty("Lead", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WT).GetField("<Lead>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            // Returns the new foreign key.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Links WT.LocationId to a Location's Id.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey7(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // SetNull: deleting a location clears LocationId and leaves its WTs in place.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("LocationId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                unique: false);
            // Reference navigation on WT only.
            declaringEntityType.AddNavigation("Location",
                runtimeForeignKey,
                onDependent: true,
                typeof(Location),
                propertyInfo: typeof(WT).GetProperty("Location", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WT).GetField("<Location>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            // Returns the new foreign key.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Links WT.PmRuleId to a PMRule's Id.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey8(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // SetNull: deleting the rule clears PmRuleId on dependents.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("PmRuleId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                unique: false);
            // The navigation type is PMRule, while the property and field use the PmRule spelling;
            // each reflection lookup must match the member name exactly.
            declaringEntityType.AddNavigation("PmRule",
                runtimeForeignKey,
                onDependent: true,
                typeof(PMRule),
                propertyInfo: typeof(WT).GetProperty("PmRule", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WT).GetField("<PmRule>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            // Returns the new foreign key.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Links WT.PriorityId to a Priority's Id.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey9(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // SetNull: deleting a priority clears PriorityId.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("PriorityId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                unique: false);
            // Reference navigation on WT only.
            declaringEntityType.AddNavigation("Priority",
                runtimeForeignKey,
                onDependent: true,
                typeof(Priority),
                propertyInfo: typeof(WT).GetProperty("Priority", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WT).GetField("<Priority>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            // Returns the new foreign key.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Links WT.SrId to an SR's Id. This is the only method here that also adds a navigation on
        /// the principal side.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey10(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Cascade: deleting an SR deletes its WTs.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SrId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: false);
            // The dependent-side reference from a WT to its SR.
            declaringEntityType.AddNavigation("Sr",
                runtimeForeignKey,
                onDependent: true,
                typeof(SR),
                propertyInfo: typeof(WT).GetProperty("Sr", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WT).GetField("<Sr>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            // Inverse collection on SR. onDependent: false puts it on the principal, and it is
            // backed by the field "workTickets" rather than an auto-property field, so renaming
            // that field breaks this lookup.
            principalEntityType.AddNavigation("WorkTickets",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<WT>),
                propertyInfo: typeof(SR).GetProperty("WorkTickets", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SR).GetField("workTickets", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            // Returns the new foreign key.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Links WT.StateId to a WTState's Id.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey11(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // SetNull: deleting a state clears StateId.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("StateId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                unique: false);
            // Reference navigation on WT only.
            declaringEntityType.AddNavigation("State",
                runtimeForeignKey,
                onDependent: true,
                typeof(WTState),
                propertyInfo: typeof(WT).GetProperty("State", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WT).GetField("<State>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            // Returns the new foreign key.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Links WT.UpdatedById to the User principal's Id.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey12(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // SetNull and non-unique, the same as the other two User links.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("UpdatedById")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                unique: false);
            // The third User reference, kept apart by its navigation name.
            declaringEntityType.AddNavigation("UpdatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(User),
                propertyInfo: typeof(WT).GetProperty("UpdatedBy", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WT).GetField("<UpdatedBy>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            // Returns the new foreign key.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Adds relational mapping annotations to the type returned by Create.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // Null: WT is not mapped to a database function.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // Null schema, so the provider's default schema applies.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            // Null: WT is not mapped to a raw SQL query.
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table WT rows are read from and written to.
            runtimeEntityType.AddAnnotation("Relational:TableName", "WT");
            // Null: WT is not mapped to a view.
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            // Null: there is no view, so it has no view schema.
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
