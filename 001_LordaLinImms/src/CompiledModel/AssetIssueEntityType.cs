/*
 * Registers the AssetIssue entity with an Entity Framework Core RuntimeModel: its 67 mapped
 * properties, the Id primary key, its indexes, sixteen optional references to other entity types
 * and its relational table mapping. Create must run before any CreateForeignKeyN, because each of
 * those looks up by name a property that Create added on AssetIssue, plus the Id property and key
 * of the principal type. The null-forgiving operator is applied to those lookups, so a missing
 * property is not caught here. Each CreateForeignKeyN ties one nullable long column to a
 * principal's Id with SetNull deletion and attaches the matching navigation on AssetIssue.
 * CreateAnnotations maps the type to the AssetIssue table. Accessors are found by reflection using
 * string names, so renaming a property, or replacing an auto-property with a hand-written backing
 * field, needs the matching string here changed as well.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using System;
using System.Reflection;

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// Holds only static builder methods and no state. The EntityFrameworkInternal attribute marks
    /// the class as part of EF Core's internal surface rather than as API meant for ordinary
    /// application code.
    /// </summary>
    [EntityFrameworkInternal]
    public class AssetIssueEntityType
    {
        /// <summary>
        /// Adds the AssetIssue entity type and all of its scalar properties, its primary key and
        /// its indexes to the model, and returns the type so the caller can pass it to the
        /// foreign-key and annotation builders. baseEntityType is passed straight through to
        /// AddEntityType. When it is null the type is registered with no EF base entity, even
        /// though Id, SyncId and SyncStatus come from the DataEntity CLR class.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // The counts describe how many members of each kind this type is declared to hold.
            // There are 67 AddProperty calls below, and sixteen CreateForeignKeyN methods match
            // foreignKeyCount. The counts should be revised whenever a property, navigation,
            // foreign key or index is added or removed.
            // ChangingAndChangedNotificationsWithOriginalValues makes EF rely on the entity
            // raising INotifyPropertyChanging and INotifyPropertyChanged events instead of taking
            // snapshots, while still keeping original values. A setter that bypasses those events
            // leaves the change unseen by the tracker.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.AssetIssue",
                typeof(AssetIssue),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 67,
                navigationCount: 17,
                foreignKeyCount: 16,
                unnamedIndexCount: 18,
                keyCount: 1);

            // Id is declared on the DataEntity base class, so both the property and its "id" field
            // are looked up there. DeclaredOnly would not find them on AssetIssue.
            // ValueGenerated.OnAdd together with sentinel 0L means that a new entity whose Id is
            // still 0 has its key supplied on insert, while a nonzero Id is sent as given.
            // PropertySaveBehavior.Throw makes SaveChanges fail if Id is altered after the row has
            // been saved. For example, an entity loaded with Id 42 and then changed to 43 will
            // throw on save.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                afterSaveBehavior: PropertySaveBehavior.Throw,
                valueGenerated: ValueGenerated.OnAdd,
                sentinel: 0L);
            
            // This is the first of the nullable long foreign-key columns. Its local variable is
            // kept so that an index can be built on it below, and CreateForeignKey1 later finds
            // the property again by name. The field name "<AssetId>k__BackingField" is the C#
            // compiler's name for an auto-property's backing field, which lets EF read and write
            // the value without calling the property.
            var assetId = runtimeEntityType.AddProperty(
                "AssetId",
                typeof(long?),
                propertyInfo: typeof(AssetIssue).GetProperty("AssetId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<AssetId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            
            // Foreign-key column used by CreateForeignKey2. Being nullable is what makes the
            // reference optional and lets SetNull deletion clear it.
            var assetModelId = runtimeEntityType.AddProperty(
                "AssetModelId",
                typeof(long?),
                propertyInfo: typeof(AssetIssue).GetProperty("AssetModelId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<AssetModelId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            
            // Foreign-key column used by CreateForeignKey3, whose navigation targets Organization.
            // AssetOwnerId, below, targets the same principal type through a separate column.
            var assetModelManufacturerId = runtimeEntityType.AddProperty(
                "AssetModelManufacturerId",
                typeof(long?),
                propertyInfo: typeof(AssetIssue).GetProperty("AssetModelManufacturerId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<AssetModelManufacturerId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            
            // Like every DateTime? column in this type, the value passes through its own new
            // DateTimeValueConverter instance on the way to and from the database. Any change to
            // that converter therefore affects all of these date columns together.
            runtimeEntityType.AddProperty(
                "AssetModelManufacturerPurgedDate",
                typeof(DateTime?),
                propertyInfo: typeof(AssetIssue).GetProperty("AssetModelManufacturerPurgedDate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<AssetModelManufacturerPurgedDate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueConverter: new DateTimeValueConverter());
            
            // Each UUID-style text column in this type is capped at 36 characters. That is exactly
            // the length of a GUID in its usual hyphenated form: 32 hex digits plus 4 hyphens
            // gives 36. The names group these columns as Id, UUID and PurgedDate sets for each
            // reference.
            runtimeEntityType.AddProperty(
                "AssetModelManufacturerUUID",
                typeof(string),
                propertyInfo: typeof(AssetIssue).GetProperty("AssetModelManufacturerUUID", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<AssetModelManufacturerUUID>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                maxLength: 36,
                nullable: true);
            
            // Nullable date column with DateTimeValueConverter, matching the other PurgedDate
            // columns.
            runtimeEntityType.AddProperty(
                "AssetModelPurgedDate",
                typeof(DateTime?),
                propertyInfo: typeof(AssetIssue).GetProperty("AssetModelPurgedDate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<AssetModelPurgedDate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueConverter: new DateTimeValueConverter());
            
            // Maximum length 36, the same as the other UUID columns. A longer string would not fit
            // the declared column size.
            runtimeEntityType.AddProperty(
                "AssetModelUUID",
                typeof(string),
                propertyInfo: typeof(AssetIssue).GetProperty("AssetModelUUID", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<AssetModelUUID>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                maxLength: 36,
                nullable: true);
            
            // Foreign-key column for CreateForeignKey4. Its navigation, AssetOwner, targets the
            // same Organization type as AssetModelManufacturer, so the two relationships are told
            // apart only by their column names.
            var assetOwnerId = runtimeEntityType.AddProperty(
                "AssetOwnerId",
                typeof(long?),
                propertyInfo: typeof(AssetIssue).GetProperty("AssetOwnerId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<AssetOwnerId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            
            // Nullable date, converted through DateTimeValueConverter like the other PurgedDate
            // columns.
            runtimeEntityType.AddProperty(
                "AssetOwnerPurgedDate",
                typeof(DateTime?),
                propertyInfo: typeof(AssetIssue).GetProperty("AssetOwnerPurgedDate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<AssetOwnerPurgedDate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueConverter: new DateTimeValueConverter());
            
            // UUID column capped at 36 characters.
            runtimeEntityType.AddProperty(
                "AssetOwnerUUID",
                typeof(string),
                propertyInfo: typeof(AssetIssue).GetProperty("AssetOwnerUUID", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<AssetOwnerUUID>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                maxLength: 36,
                nullable: true);
            
            // Nullable date for the asset reference, converted like the other dates.
            runtimeEntityType.AddProperty(
                "AssetPurgedDate",
                typeof(DateTime?),
                propertyInfo: typeof(AssetIssue).GetProperty("AssetPurgedDate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<AssetPurgedDate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueConverter: new DateTimeValueConverter());
            
            // Foreign-key column for CreateForeignKey5, which points to AssetType. The local
            // variable feeds an index below.
            var assetTypeId = runtimeEntityType.AddProperty(
                "AssetTypeId",
                typeof(long?),
                propertyInfo: typeof(AssetIssue).GetProperty("AssetTypeId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<AssetTypeId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            
            // Nullable date column converted by DateTimeValueConverter.
            runtimeEntityType.AddProperty(
                "AssetTypePurgedDate",
                typeof(DateTime?),
                propertyInfo: typeof(AssetIssue).GetProperty("AssetTypePurgedDate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<AssetTypePurgedDate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueConverter: new DateTimeValueConverter());
            
            // UUID column capped at 36 characters.
            runtimeEntityType.AddProperty(
                "AssetTypeUUID",
                typeof(string),
                propertyInfo: typeof(AssetIssue).GetProperty("AssetTypeUUID", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<AssetTypeUUID>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                maxLength: 36,
                nullable: true);
            
            // Unlike the other UUID columns, AssetUUID is declared with no maxLength, so the model
            // places no length limit on it.
            runtimeEntityType.AddProperty(
                "AssetUUID",
                typeof(string),
                propertyInfo: typeof(AssetIssue).GetProperty("AssetUUID", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<AssetUUID>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            
            // Nullable creation timestamp, stored through DateTimeValueConverter. Nothing in this
            // model generates a value for it, so the column stays null unless code assigns it.
            runtimeEntityType.AddProperty(
                "Created",
                typeof(DateTime?),
                propertyInfo: typeof(AssetIssue).GetProperty("Created", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<Created>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueConverter: new DateTimeValueConverter());
            
            // Foreign-key column for CreateForeignKey6, whose navigation targets User.
            var createdById = runtimeEntityType.AddProperty(
                "CreatedById",
                typeof(long?),
                propertyInfo: typeof(AssetIssue).GetProperty("CreatedById", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<CreatedById>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            
            // Nullable date converted through DateTimeValueConverter.
            runtimeEntityType.AddProperty(
                "Deployed",
                typeof(DateTime?),
                propertyInfo: typeof(AssetIssue).GetProperty("Deployed", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<Deployed>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueConverter: new DateTimeValueConverter());
            
            // Free-text column limited to 8192 characters, twice the 4096 allowed for Name.
            runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(AssetIssue).GetProperty("Description", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<Description>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                maxLength: 8192,
                nullable: true);
            
            // Foreign-key column for CreateForeignKey7, which targets Device.
            var deviceId = runtimeEntityType.AddProperty(
                "DeviceId",
                typeof(long?),
                propertyInfo: typeof(AssetIssue).GetProperty("DeviceId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<DeviceId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            
            // Foreign-key column for CreateForeignKey8, which targets DeviceIssue.
            var deviceIssueId = runtimeEntityType.AddProperty(
                "DeviceIssueId",
                typeof(long?),
                propertyInfo: typeof(AssetIssue).GetProperty("DeviceIssueId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<DeviceIssueId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            
            // Nullable date converted through DateTimeValueConverter.
            runtimeEntityType.AddProperty(
                "DeviceIssuePurgedDate",
                typeof(DateTime?),
                propertyInfo: typeof(AssetIssue).GetProperty("DeviceIssuePurgedDate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<DeviceIssuePurgedDate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueConverter: new DateTimeValueConverter());
            
            // UUID column capped at 36 characters.
            runtimeEntityType.AddProperty(
                "DeviceIssueUUID",
                typeof(string),
                propertyInfo: typeof(AssetIssue).GetProperty("DeviceIssueUUID", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<DeviceIssueUUID>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                maxLength: 36,
                nullable: true);
            
            // Nullable date converted through DateTimeValueConverter.
            runtimeEntityType.AddProperty(
                "DevicePurgedDate",
                typeof(DateTime?),
                propertyInfo: typeof(AssetIssue).GetProperty("DevicePurgedDate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<DevicePurgedDate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueConverter: new DateTimeValueConverter());
            
            // Foreign-key column for CreateForeignKey9, which targets DeviceType.
            var deviceTypeId = runtimeEntityType.AddProperty(
                "DeviceTypeId",
                typeof(long?),
                propertyInfo: typeof(AssetIssue).GetProperty("DeviceTypeId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<DeviceTypeId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            
            // Nullable date converted through DateTimeValueConverter.
            runtimeEntityType.AddProperty(
                "DeviceTypePurgedDate",
                typeof(DateTime?),
                propertyInfo: typeof(AssetIssue).GetProperty("DeviceTypePurgedDate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<DeviceTypePurgedDate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueConverter: new DateTimeValueConverter());
            
            // UUID column capped at 36 characters.
            runtimeEntityType.AddProperty(
                "DeviceTypeUUID",
                typeof(string),
                propertyInfo: typeof(AssetIssue).GetProperty("DeviceTypeUUID", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<DeviceTypeUUID>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                maxLength: 36,
                nullable: true);
            
            // UUID column capped at 36 characters. Unlike AssetUUID, this one does have a limit.
            runtimeEntityType.AddProperty(
                "DeviceUUID",
                typeof(string),
                propertyInfo: typeof(AssetIssue).GetProperty("DeviceUUID", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<DeviceUUID>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                maxLength: 36,
                nullable: true);
            
            // Nullable end timestamp. This model does not link it to DowntimeStart or to
            // DowntimeMinutes, so any agreement between those three values must be kept by the
            // code that sets them.
            runtimeEntityType.AddProperty(
                "DowntimeEnd",
                typeof(DateTime?),
                propertyInfo: typeof(AssetIssue).GetProperty("DowntimeEnd", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<DowntimeEnd>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueConverter: new DateTimeValueConverter());
            
            // A non-nullable long, so it is always stored, with 0 for a new entity. The sentinel
            // 0L is the CLR default and marks the value EF treats as "not set". No value
            // generation is configured, so 0 is simply written as 0.
            runtimeEntityType.AddProperty(
                "DowntimeMinutes",
                typeof(long),
                propertyInfo: typeof(AssetIssue).GetProperty("DowntimeMinutes", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<DowntimeMinutes>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0L);
            
            // Nullable start timestamp converted through DateTimeValueConverter.
            runtimeEntityType.AddProperty(
                "DowntimeStart",
                typeof(DateTime?),
                propertyInfo: typeof(AssetIssue).GetProperty("DowntimeStart", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<DowntimeStart>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueConverter: new DateTimeValueConverter());
            
            // Nullable date converted through DateTimeValueConverter.
            runtimeEntityType.AddProperty(
                "IssueTimeOccurred",
                typeof(DateTime?),
                propertyInfo: typeof(AssetIssue).GetProperty("IssueTimeOccurred", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<IssueTimeOccurred>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueConverter: new DateTimeValueConverter());
            
            // Nullable date converted through DateTimeValueConverter.
            runtimeEntityType.AddProperty(
                "IssueTimeRestored",
                typeof(DateTime?),
                propertyInfo: typeof(AssetIssue).GetProperty("IssueTimeRestored", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<IssueTimeRestored>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueConverter: new DateTimeValueConverter());
            
            // Foreign-key column for CreateForeignKey10, which targets Location.
            var locationId = runtimeEntityType.AddProperty(
                "LocationId",
                typeof(long?),
                propertyInfo: typeof(AssetIssue).GetProperty("LocationId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<LocationId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            
            // Nullable date converted through DateTimeValueConverter.
            runtimeEntityType.AddProperty(
                "LocationPurgedDate",
                typeof(DateTime?),
                propertyInfo: typeof(AssetIssue).GetProperty("LocationPurgedDate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<LocationPurgedDate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueConverter: new DateTimeValueConverter());
            
            // UUID column capped at 36 characters.
            runtimeEntityType.AddProperty(
                "LocationUUID",
                typeof(string),
                propertyInfo: typeof(AssetIssue).GetProperty("LocationUUID", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<LocationUUID>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                maxLength: 36,
                nullable: true);
            
            // Foreign-key column for CreateForeignKey11. Its navigation, Log, targets
            // AssetIssueJobLog rather than a type named after the property.
            var logId = runtimeEntityType.AddProperty(
                "LogId",
                typeof(long?),
                propertyInfo: typeof(AssetIssue).GetProperty("LogId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<LogId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            
            // Nullable date converted through DateTimeValueConverter.
            runtimeEntityType.AddProperty(
                "LogPurgedDate",
                typeof(DateTime?),
                propertyInfo: typeof(AssetIssue).GetProperty("LogPurgedDate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<LogPurgedDate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueConverter: new DateTimeValueConverter());
            
            // UUID column capped at 36 characters.
            runtimeEntityType.AddProperty(
                "LogUUID",
                typeof(string),
                propertyInfo: typeof(AssetIssue).GetProperty("LogUUID", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<LogUUID>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                maxLength: 36,
                nullable: true);
            
            // Text column limited to 4096 characters.
            runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(AssetIssue).GetProperty("Name", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<Name>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                maxLength: 4096,
                nullable: true);
            
            // Foreign-key column for CreateForeignKey12, which targets ProblemCause.
            var problemCauseId = runtimeEntityType.AddProperty(
                "ProblemCauseId",
                typeof(long?),
                propertyInfo: typeof(AssetIssue).GetProperty("ProblemCauseId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<ProblemCauseId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            
            // Nullable date converted through DateTimeValueConverter.
            runtimeEntityType.AddProperty(
                "ProblemCausePurgedDate",
                typeof(DateTime?),
                propertyInfo: typeof(AssetIssue).GetProperty("ProblemCausePurgedDate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<ProblemCausePurgedDate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueConverter: new DateTimeValueConverter());
            
            // UUID column capped at 36 characters.
            runtimeEntityType.AddProperty(
                "ProblemCauseUUID",
                typeof(string),
                propertyInfo: typeof(AssetIssue).GetProperty("ProblemCauseUUID", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<ProblemCauseUUID>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                maxLength: 36,
                nullable: true);
            
            // Nullable date converted through DateTimeValueConverter.
            runtimeEntityType.AddProperty(
                "Removed",
                typeof(DateTime?),
                propertyInfo: typeof(AssetIssue).GetProperty("Removed", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<Removed>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueConverter: new DateTimeValueConverter());
            
            // Foreign-key column for CreateForeignKey13, which targets Resolution. It is separate
            // from the ResolutionType enum column below.
            var resolutionId = runtimeEntityType.AddProperty(
                "ResolutionId",
                typeof(long?),
                propertyInfo: typeof(AssetIssue).GetProperty("ResolutionId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<ResolutionId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            
            // Nullable date converted through DateTimeValueConverter.
            runtimeEntityType.AddProperty(
                "ResolutionPurgedDate",
                typeof(DateTime?),
                propertyInfo: typeof(AssetIssue).GetProperty("ResolutionPurgedDate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<ResolutionPurgedDate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            // The CLR type is a nullable AssetIssueResolutionType enum, but providerPropertyType
            // string means the database column holds text rather than a number. Renaming an enum
            // member therefore changes the stored value, and rows holding the old text will no
            // longer map back to that member.
            runtimeEntityType.AddProperty(
                "ResolutionType",
                typeof(AssetIssueResolutionType?),
                propertyInfo: typeof(AssetIssue).GetProperty("ResolutionType", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<ResolutionType>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                providerPropertyType: typeof(string));
            
            // UUID column capped at 36 characters.
            runtimeEntityType.AddProperty(
                "ResolutionUUID",
                typeof(string),
                propertyInfo: typeof(AssetIssue).GetProperty("ResolutionUUID", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<ResolutionUUID>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                maxLength: 36,
                nullable: true);
            
            // Text column with no maxLength, so the model sets no length limit.
            runtimeEntityType.AddProperty(
                "SerialNum",
                typeof(string),
                propertyInfo: typeof(AssetIssue).GetProperty("SerialNum", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<SerialNum>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            
            // Non-nullable long with sentinel 0L, handled the same way as DowntimeMinutes: a new
            // entity stores 0 unless code sets it.
            runtimeEntityType.AddProperty(
                "ServiceTimeMinutes",
                typeof(long),
                propertyInfo: typeof(AssetIssue).GetProperty("ServiceTimeMinutes", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<ServiceTimeMinutes>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                sentinel: 0L);
            
            // Nullable date converted through DateTimeValueConverter.
            runtimeEntityType.AddProperty(
                "SrClosed",
                typeof(DateTime?),
                propertyInfo: typeof(AssetIssue).GetProperty("SrClosed", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<SrClosed>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueConverter: new DateTimeValueConverter());
            
            // Foreign-key column for CreateForeignKey14, whose navigation, SrContract, targets
            // Contract.
            var srContractId = runtimeEntityType.AddProperty(
                "SrContractId",
                typeof(long?),
                propertyInfo: typeof(AssetIssue).GetProperty("SrContractId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<SrContractId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            
            // Nullable date converted through DateTimeValueConverter.
            runtimeEntityType.AddProperty(
                "SrContractPurgedDate",
                typeof(DateTime?),
                propertyInfo: typeof(AssetIssue).GetProperty("SrContractPurgedDate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<SrContractPurgedDate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueConverter: new DateTimeValueConverter());
            
            // UUID column capped at 36 characters.
            runtimeEntityType.AddProperty(
                "SrContractUUID",
                typeof(string),
                propertyInfo: typeof(AssetIssue).GetProperty("SrContractUUID", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<SrContractUUID>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                maxLength: 36,
                nullable: true);
            
            // Foreign-key column for CreateForeignKey15. Its local variable feeds an index below.
            var srId = runtimeEntityType.AddProperty(
                "SrId",
                typeof(long?),
                propertyInfo: typeof(AssetIssue).GetProperty("SrId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<SrId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            
            // Nullable date converted through DateTimeValueConverter.
            runtimeEntityType.AddProperty(
                "SrPurgedDate",
                typeof(DateTime?),
                propertyInfo: typeof(AssetIssue).GetProperty("SrPurgedDate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<SrPurgedDate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueConverter: new DateTimeValueConverter());
            
            // Nullable date converted through DateTimeValueConverter.
            runtimeEntityType.AddProperty(
                "SrReportedOn",
                typeof(DateTime?),
                propertyInfo: typeof(AssetIssue).GetProperty("SrReportedOn", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<SrReportedOn>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueConverter: new DateTimeValueConverter());
            
            // UUID column capped at 36 characters.
            runtimeEntityType.AddProperty(
                "SrUUID",
                typeof(string),
                propertyInfo: typeof(AssetIssue).GetProperty("SrUUID", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<SrUUID>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                maxLength: 36,
                nullable: true);
            
            // SyncId, like Id, lives on DataEntity, so it is looked up there through the plain
            // field "syncId" rather than an auto-property backing field. A unique index is placed
            // on it below.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            
            // A non-nullable DataSyncStatus, also declared on DataEntity.
            // SetSentinelFromProviderValue(0) derives the "not set" sentinel from the stored value
            // 0, converted back to the enum, rather than from a CLR literal. This keeps the
            // sentinel correct whatever enum member maps to 0.
            runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: false).SetSentinelFromProviderValue(0);
            
            // Text column with no maxLength.
            runtimeEntityType.AddProperty(
                "Tag",
                typeof(string),
                propertyInfo: typeof(AssetIssue).GetProperty("Tag", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<Tag>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            
            // The entity's own Uuid, capped at 36 characters, with a unique index below. It is
            // nullable, so uniqueness applies to the non-null values the database compares.
            var uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(AssetIssue).GetProperty("Uuid", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<Uuid>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                maxLength: 36,
                nullable: true);
            
            // Nullable date converted through DateTimeValueConverter.
            runtimeEntityType.AddProperty(
                "WtClosed",
                typeof(DateTime?),
                propertyInfo: typeof(AssetIssue).GetProperty("WtClosed", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<WtClosed>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueConverter: new DateTimeValueConverter());
            
            // Foreign-key column for CreateForeignKey16.
            var wtId = runtimeEntityType.AddProperty(
                "WtId",
                typeof(long?),
                propertyInfo: typeof(AssetIssue).GetProperty("WtId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<WtId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true);
            
            // Nullable date converted through DateTimeValueConverter.
            runtimeEntityType.AddProperty(
                "WtPurgedDate",
                typeof(DateTime?),
                propertyInfo: typeof(AssetIssue).GetProperty("WtPurgedDate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<WtPurgedDate>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                nullable: true,
                valueConverter: new DateTimeValueConverter());
            
            // This is the last property, bringing the total to the 67 declared in AddEntityType.
            // The UUID column is capped at 36 characters.
            runtimeEntityType.AddProperty(
                "WtUUID",
                typeof(string),
                propertyInfo: typeof(AssetIssue).GetProperty("WtUUID", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(AssetIssue).GetField("<WtUUID>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                maxLength: 36,
                nullable: true);

            // A single-column key built from the Id property above. It must exist before
            // SetPrimaryKey, and each CreateForeignKeyN that names AssetIssue's principal types
            // finds keys the same way.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            // Marks the Id key as primary. This is the key that PropertySaveBehavior.Throw on Id
            // protects from change after saving.
            runtimeEntityType.SetPrimaryKey(key);

            // Non-unique index on AssetId. One such index is built for each of the sixteen
            // foreign-key columns, which speeds both lookups by reference and the SetNull updates
            // when a referenced row is deleted.
            var index = runtimeEntityType.AddIndex(
                new[] { assetId });

            // Non-unique index on the AssetModelId foreign key.
            var index0 = runtimeEntityType.AddIndex(
                new[] { assetModelId });

            // Non-unique index on the AssetModelManufacturerId foreign key.
            var index1 = runtimeEntityType.AddIndex(
                new[] { assetModelManufacturerId });

            // Non-unique index on the AssetOwnerId foreign key.
            var index2 = runtimeEntityType.AddIndex(
                new[] { assetOwnerId });

            // Non-unique index on the AssetTypeId foreign key.
            var index3 = runtimeEntityType.AddIndex(
                new[] { assetTypeId });

            // Non-unique index on the CreatedById foreign key.
            var index4 = runtimeEntityType.AddIndex(
                new[] { createdById });

            // Non-unique index on the DeviceId foreign key.
            var index5 = runtimeEntityType.AddIndex(
                new[] { deviceId });

            // Non-unique index on the DeviceIssueId foreign key.
            var index6 = runtimeEntityType.AddIndex(
                new[] { deviceIssueId });

            // Non-unique index on the DeviceTypeId foreign key.
            var index7 = runtimeEntityType.AddIndex(
                new[] { deviceTypeId });

            // Non-unique index on the LocationId foreign key.
            var index8 = runtimeEntityType.AddIndex(
                new[] { locationId });

            // Non-unique index on the LogId foreign key.
            var index9 = runtimeEntityType.AddIndex(
                new[] { logId });

            // Non-unique index on the ProblemCauseId foreign key.
            var index10 = runtimeEntityType.AddIndex(
                new[] { problemCauseId });

            // Non-unique index on the ResolutionId foreign key.
            var index11 = runtimeEntityType.AddIndex(
                new[] { resolutionId });

            // Non-unique index on the SrContractId foreign key.
            var index12 = runtimeEntityType.AddIndex(
                new[] { srContractId });

            // Non-unique index on the SrId foreign key.
            var index13 = runtimeEntityType.AddIndex(
                new[] { srId });

            // Unique index on SyncId, so two AssetIssue rows cannot share the same non-null sync
            // identifier. Inserting a duplicate fails at the database.
            var index14 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // Unique index on Uuid, so saving a second row with the same Uuid text fails at the
            // database.
            var index15 = runtimeEntityType.AddIndex(
                new[] { uuid },
                unique: true);

            // Non-unique index on the WtId foreign key. This completes the per-foreign-key
            // indexes.
            var index16 = runtimeEntityType.AddIndex(
                new[] { wtId });

            // The returned type is the one the CreateForeignKeyN and CreateAnnotations methods
            // expect as their AssetIssue argument.
            return runtimeEntityType;
        }

        /// <summary>
        /// Links AssetIssue.AssetId to the Id key of principalEntityType and adds the Asset
        /// navigation. Both properties are found by name with the null-forgiving operator, so
        /// Create must already have run for this type and for the principal. DeleteBehavior.SetNull
        /// means that deleting an Asset clears AssetId on its issues rather than deleting them.
        /// Every CreateForeignKeyN below follows this same pattern, differing only in the column,
        /// the navigation and its target type.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // FindKey requires the principal to already have a key made of exactly its Id
            // property, as AddKey creates for AssetIssue in Create.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AssetId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            // onDependent true places the navigation on AssetIssue, the side holding the foreign
            // key. The Asset property and its backing field are looked up on AssetIssue in the
            // same way as the scalar properties.
            declaringEntityType.AddNavigation("Asset", runtimeForeignKey, onDependent: true, typeof(Asset), propertyInfo: typeof(AssetIssue).GetProperty("Asset", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!, fieldInfo: typeof(AssetIssue).GetField("<Asset>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            // The foreign key is returned so the caller can use it further, for example to add an
            // inverse navigation on the principal.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Same pattern as CreateForeignKey1, using AssetModelId and the AssetModel navigation.
        /// Deleting the referenced AssetModel sets AssetModelId to null.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // The column name must match the property added in Create, or FindProperty returns
            // null and the null-forgiving operator hides it until AddForeignKey uses the value.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AssetModelId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            // The navigation is typed as AssetModel, so the principal passed in must be the entity
            // type for that class.
            declaringEntityType.AddNavigation("AssetModel", runtimeForeignKey, onDependent: true, typeof(AssetModel), propertyInfo: typeof(AssetIssue).GetProperty("AssetModel", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!, fieldInfo: typeof(AssetIssue).GetField("<AssetModel>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Same pattern, with AssetModelManufacturerId and a navigation typed Organization. This
        /// and CreateForeignKey4 both point at Organization, so the same principal type is passed
        /// to both.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey3(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AssetModelManufacturerId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            // The navigation property AssetModelManufacturer is found through its compiler-named
            // backing field.
            declaringEntityType.AddNavigation("AssetModelManufacturer", runtimeForeignKey, onDependent: true, typeof(Organization), propertyInfo: typeof(AssetIssue).GetProperty("AssetModelManufacturer", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!, fieldInfo: typeof(AssetIssue).GetField("<AssetModelManufacturer>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Same pattern, with AssetOwnerId and a second navigation to Organization. Keeping the
        /// relationships separate relies on each one naming its own column.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey4(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AssetOwnerId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            // AssetOwner navigation, which loads the owning Organization through AssetOwnerId.
            declaringEntityType.AddNavigation("AssetOwner", runtimeForeignKey, onDependent: true, typeof(Organization), propertyInfo: typeof(AssetIssue).GetProperty("AssetOwner", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!, fieldInfo: typeof(AssetIssue).GetField("<AssetOwner>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Same pattern, with AssetTypeId and the AssetType navigation. Deleting that AssetType
        /// sets the column to null.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey5(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AssetTypeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            // AssetType navigation added on the dependent side.
            declaringEntityType.AddNavigation("AssetType", runtimeForeignKey, onDependent: true, typeof(AssetType), propertyInfo: typeof(AssetIssue).GetProperty("AssetType", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!, fieldInfo: typeof(AssetIssue).GetField("<AssetType>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Same pattern, with CreatedById and a navigation to User. Deleting that User keeps the
        /// issue but clears CreatedById.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey6(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CreatedById")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            // CreatedBy navigation of type User.
            declaringEntityType.AddNavigation("CreatedBy", runtimeForeignKey, onDependent: true, typeof(User), propertyInfo: typeof(AssetIssue).GetProperty("CreatedBy", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!, fieldInfo: typeof(AssetIssue).GetField("<CreatedBy>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Same pattern, with DeviceId and the Device navigation.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey7(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("DeviceId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            // Device navigation on AssetIssue.
            declaringEntityType.AddNavigation("Device", runtimeForeignKey, onDependent: true, typeof(Device), propertyInfo: typeof(AssetIssue).GetProperty("Device", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!, fieldInfo: typeof(AssetIssue).GetField("<Device>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Same pattern, with DeviceIssueId and a navigation to DeviceIssue.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey8(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("DeviceIssueId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            // DeviceIssue navigation on AssetIssue.
            declaringEntityType.AddNavigation("DeviceIssue", runtimeForeignKey, onDependent: true, typeof(DeviceIssue), propertyInfo: typeof(AssetIssue).GetProperty("DeviceIssue", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!, fieldInfo: typeof(AssetIssue).GetField("<DeviceIssue>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Same pattern, with DeviceTypeId and the DeviceType navigation.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey9(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("DeviceTypeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            // DeviceType navigation on AssetIssue.
            declaringEntityType.AddNavigation("DeviceType", runtimeForeignKey, onDependent: true, typeof(DeviceType), propertyInfo: typeof(AssetIssue).GetProperty("DeviceType", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!, fieldInfo: typeof(AssetIssue).GetField("<DeviceType>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Same pattern, with LocationId and the Location navigation.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey10(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("LocationId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            // Location navigation on AssetIssue.
            declaringEntityType.AddNavigation("Location", runtimeForeignKey, onDependent: true, typeof(Location), propertyInfo: typeof(AssetIssue).GetProperty("Location", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!, fieldInfo: typeof(AssetIssue).GetField("<Location>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Same pattern, with LogId. The principal passed in must be the entity type for
        /// AssetIssueJobLog, which is the navigation's type.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey11(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("LogId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            // The navigation is named Log while its type is AssetIssueJobLog, so searches by type
            // name will not match the property name.
            declaringEntityType.AddNavigation("Log", runtimeForeignKey, onDependent: true, typeof(AssetIssueJobLog), propertyInfo: typeof(AssetIssue).GetProperty("Log", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!, fieldInfo: typeof(AssetIssue).GetField("<Log>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Same pattern, with ProblemCauseId and the ProblemCause navigation.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey12(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ProblemCauseId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            // ProblemCause navigation on AssetIssue.
            declaringEntityType.AddNavigation("ProblemCause", runtimeForeignKey, onDependent: true, typeof(ProblemCause), propertyInfo: typeof(AssetIssue).GetProperty("ProblemCause", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!, fieldInfo: typeof(AssetIssue).GetField("<ProblemCause>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Same pattern, with ResolutionId and the Resolution navigation. The ResolutionType enum
        /// column is unaffected by this relationship.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey13(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ResolutionId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            // Resolution navigation on AssetIssue.
            declaringEntityType.AddNavigation("Resolution", runtimeForeignKey, onDependent: true, typeof(Resolution), propertyInfo: typeof(AssetIssue).GetProperty("Resolution", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!, fieldInfo: typeof(AssetIssue).GetField("<Resolution>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Same pattern, with SrContractId and a navigation named SrContract whose type is
        /// Contract.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey14(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SrContractId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            // SrContract navigation of type Contract.
            declaringEntityType.AddNavigation("SrContract", runtimeForeignKey, onDependent: true, typeof(Contract), propertyInfo: typeof(AssetIssue).GetProperty("SrContract", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!, fieldInfo: typeof(AssetIssue).GetField("<SrContract>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Same pattern, with SrId and the Sr navigation typed SR.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey15(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SrId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            // Sr navigation on AssetIssue.
            declaringEntityType.AddNavigation("Sr", runtimeForeignKey, onDependent: true, typeof(SR), propertyInfo: typeof(AssetIssue).GetProperty("Sr", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!, fieldInfo: typeof(AssetIssue).GetField("<Sr>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Same pattern, with WtId and the Wt navigation typed WT. This is the last of the sixteen
        /// foreign keys.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey16(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("WtId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            // Wt navigation on AssetIssue.
            declaringEntityType.AddNavigation("Wt", runtimeForeignKey, onDependent: true, typeof(WT), propertyInfo: typeof(AssetIssue).GetProperty("Wt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)!, fieldInfo: typeof(AssetIssue).GetField("<Wt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Sets the relational annotations that tell EF which database object AssetIssue rows live
        /// in. It needs the entity type that Create returned.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // A null function name means the type is not mapped to a table-valued function.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the table in the provider's default schema.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            // A null SQL query means the rows are not read from a defining raw SQL query.
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name equals the class name, AssetIssue. Renaming the class does not rename
            // the table unless this string is changed too.
            runtimeEntityType.AddAnnotation("Relational:TableName", "AssetIssue");
            // A null view name means the type is read from the table rather than from a view.
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            // Null view schema, which goes with the absence of a view mapping.
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
