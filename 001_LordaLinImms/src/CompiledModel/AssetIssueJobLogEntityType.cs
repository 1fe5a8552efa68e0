/*
 * Registers the AssetIssueJobLog entity with an Entity Framework Core RuntimeModel, so the context
 * can use prebuilt metadata rather than building it from configuration at startup. Create adds the
 * type, its 42 scalar properties, the Id primary key and four indexes, and returns the
 * RuntimeEntityType that the other methods take. CreateForeignKey1 and CreateForeignKey2 find the
 * CancelRequestedById and CreatedById properties by name and link each to the principal type's Id
 * key, adding a User navigation for each. CreateAnnotations maps the type to the AssetIssueJobLog
 * table and then runs the optional Customize hook. Create must therefore run before either
 * foreign-key method, and the principal type must already have its Id key.
 */
namespace LordaLin.Imms.CompiledModel
{
    using System;
    using System.Reflection;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Metadata;
    using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
    
    [EntityFrameworkInternal]
    public partial class AssetIssueJobLogEntityType
    {
        /// <summary>
        /// Adds the entity type to model and fills in its columns, key and indexes; baseEntityType
        /// is passed straight through, so null makes this type a root with no base entity in the
        /// model. The returned instance is the declaringEntityType that CreateForeignKey1,
        /// CreateForeignKey2 and CreateAnnotations expect.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // With ChangingAndChangedNotificationsWithOriginalValues, EF tracks changes through
            // the entity's INotifyPropertyChanging and INotifyPropertyChanged events instead of
            // comparing snapshots, yet still keeps original values. The counts give how many
            // properties, navigations, foreign keys, unnamed indexes and keys this type is
            // declared to hold.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.AssetIssueJobLog",
                typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 42,
                navigationCount: 3,
                foreignKeyCount: 2,
                unnamedIndexCount: 4,
                keyCount: 1);

            // Id and its field "id" are declared on the DataEntity base class, so the lookups use
            // that type rather than AssetIssueJobLog. Field access means EF reads and writes the
            // field directly and skips the property setter. With OnAdd and a sentinel of 0L, an Id
            // of 0 counts as unset and the database supplies the value on insert. Throw makes
            // SaveChanges fail if Id is changed after the row is saved.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("Id", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // The long counters share one pattern: required, stored through a named private field,
            // with a sentinel of 0L that equals the default of long. Because access is by field,
            // any logic in the public setters is not run when EF loads a row.
            var assetCountUnique = runtimeEntityType.AddProperty(
                "AssetCountUnique",
                typeof(long),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetProperty("AssetCountUnique", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetField("_assetCountUnique", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0L);

            var assetIssueCreatedCount = runtimeEntityType.AddProperty(
                "AssetIssueCreatedCount",
                typeof(long),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetProperty("AssetIssueCreatedCount", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetField("_assetIssueCreatedCount", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0L);

            var assetIssueDeletedCount = runtimeEntityType.AddProperty(
                "AssetIssueDeletedCount",
                typeof(long),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetProperty("AssetIssueDeletedCount", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetField("_assetIssueDeletedCount", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0L);

            var assetModelCountUnique = runtimeEntityType.AddProperty(
                "AssetModelCountUnique",
                typeof(long),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetProperty("AssetModelCountUnique", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetField("_assetModelCountUnique", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0L);

            var assetModelManufacturerCountUnique = runtimeEntityType.AddProperty(
                "AssetModelManufacturerCountUnique",
                typeof(long),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetProperty("AssetModelManufacturerCountUnique", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetField("_assetModelManufacturerCountUnique", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0L);

            var assetOwnerCountUnique = runtimeEntityType.AddProperty(
                "AssetOwnerCountUnique",
                typeof(long),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetProperty("AssetOwnerCountUnique", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetField("_assetOwnerCountUnique", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0L);

            var assetTypeCountUnique = runtimeEntityType.AddProperty(
                "AssetTypeCountUnique",
                typeof(long),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetProperty("AssetTypeCountUnique", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetField("_assetTypeCountUnique", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0L);

            // Properties declared on the JobState base class are found through their auto-property
            // backing fields, so the field name in each lookup depends on the property staying an
            // auto-property with that exact name.
            var attempt = runtimeEntityType.AddProperty(
                "Attempt",
                typeof(int?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.JobState).GetProperty("Attempt", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.JobState).GetField("<Attempt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            // A nullable bool gives three states: null is kept apart from false when stored and
            // loaded.
            var cancelRequested = runtimeEntityType.AddProperty(
                "CancelRequested",
                typeof(bool?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.JobState).GetProperty("CancelRequested", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.JobState).GetField("<CancelRequested>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            // Every DateTime? property in this entity passes through DateTimeValueConverter on the
            // way to and from the database, so that converter decides the stored form of all eight
            // of them.
            var cancelRequestedAt = runtimeEntityType.AddProperty(
                "CancelRequestedAt",
                typeof(DateTime?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.JobState).GetProperty("CancelRequestedAt", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.JobState).GetField("<CancelRequestedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new LordaLin.Imms.Data.DateTimeValueConverter(),
                sentinel: null);

            // CreateForeignKey1 finds this property by the string "CancelRequestedById"; renaming
            // it here without changing that lookup leaves the foreign key with no property.
            var cancelRequestedById = runtimeEntityType.AddProperty(
                "CancelRequestedById",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.JobState).GetProperty("CancelRequestedById", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.JobState).GetField("<CancelRequestedById>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            var completed = runtimeEntityType.AddProperty(
                "Completed",
                typeof(DateTime?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.JobState).GetProperty("Completed", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.JobState).GetField("<Completed>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new LordaLin.Imms.Data.DateTimeValueConverter(),
                sentinel: null);

            var created = runtimeEntityType.AddProperty(
                "Created",
                typeof(DateTime?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.JobState).GetProperty("Created", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.JobState).GetField("<Created>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new LordaLin.Imms.Data.DateTimeValueConverter(),
                sentinel: null);

            // CreateForeignKey2 finds this property by name in the same way, so the two must stay
            // in step.
            var createdById = runtimeEntityType.AddProperty(
                "CreatedById",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.JobState).GetProperty("CreatedById", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.JobState).GetField("<CreatedById>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            // Description is the only string here with a length of 8192; Messages and Name have no
            // maxLength, so their column size is left to the provider's default.
            var description = runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetProperty("Description", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetField("_description", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 8192,
                sentinel: null);

            var deviceCountUnique = runtimeEntityType.AddProperty(
                "DeviceCountUnique",
                typeof(long),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetProperty("DeviceCountUnique", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetField("_deviceCountUnique", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0L);

            var deviceIssueCountTotal = runtimeEntityType.AddProperty(
                "DeviceIssueCountTotal",
                typeof(long),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetProperty("DeviceIssueCountTotal", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetField("_deviceIssueCountTotal", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0L);

            var deviceTypeCountUnique = runtimeEntityType.AddProperty(
                "DeviceTypeCountUnique",
                typeof(long),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetProperty("DeviceTypeCountUnique", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetField("_deviceTypeCountUnique", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0L);

            // Elapsed time is held as a plain long rather than a TimeSpan, so no value converter
            // is involved.
            var elapsedTimeMilliseconds = runtimeEntityType.AddProperty(
                "ElapsedTimeMilliseconds",
                typeof(long),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetProperty("ElapsedTimeMilliseconds", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetField("_elapsedTimeMilliseconds", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0L);

            // JobState is a nullable enum whose provider type is string, so the column holds a
            // text form of the value rather than its number, and the stored text must map back to
            // a member of AssetIssueJobState when read.
            var jobState = runtimeEntityType.AddProperty(
                "JobState",
                typeof(LordaLin.Imms.Client.AssetIssueJobState?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetProperty("JobState", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetField("_jobState", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string),
                sentinel: null);

            // JobType is stored as a string in the same way, tied to the members of
            // AssetIssueJobType.
            var jobType = runtimeEntityType.AddProperty(
                "JobType",
                typeof(LordaLin.Imms.Client.AssetIssueJobType?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetProperty("JobType", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetField("_jobType", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string),
                sentinel: null);

            var lastUpdated = runtimeEntityType.AddProperty(
                "LastUpdated",
                typeof(DateTime?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.JobState).GetProperty("LastUpdated", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.JobState).GetField("<LastUpdated>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new LordaLin.Imms.Data.DateTimeValueConverter(),
                sentinel: null);

            // The backing field here is "_locationCount", not "_locationCountUnique"; the lookup
            // must use the field's real name, or it finds nothing.
            var locationCountUnique = runtimeEntityType.AddProperty(
                "LocationCountUnique",
                typeof(long),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetProperty("LocationCountUnique", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetField("_locationCount", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0L);

            var messages = runtimeEntityType.AddProperty(
                "Messages",
                typeof(string),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.JobState).GetProperty("Messages", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.JobState).GetField("<Messages>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            var name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetProperty("Name", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetField("_name", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            var problemCauseCountUnique = runtimeEntityType.AddProperty(
                "ProblemCauseCountUnique",
                typeof(long),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetProperty("ProblemCauseCountUnique", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetField("_problemCauseCountUnique", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0L);

            // ProcessedCount comes from JobState and is a nullable int, unlike the non-nullable
            // long counters declared on AssetIssueJobLog itself.
            var processedCount = runtimeEntityType.AddProperty(
                "ProcessedCount",
                typeof(int?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.JobState).GetProperty("ProcessedCount", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.JobState).GetField("<ProcessedCount>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            // After Id, properties are added in name order, which is why RangeEnd comes before
            // RangeStart; both use the shared DateTime converter.
            var rangeEnd = runtimeEntityType.AddProperty(
                "RangeEnd",
                typeof(DateTime?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetProperty("RangeEnd", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetField("_rangeEnd", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new LordaLin.Imms.Data.DateTimeValueConverter(),
                sentinel: null);

            var rangeStart = runtimeEntityType.AddProperty(
                "RangeStart",
                typeof(DateTime?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetProperty("RangeStart", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetField("_rangeStart", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new LordaLin.Imms.Data.DateTimeValueConverter(),
                sentinel: null);

            var resolutionCountUnique = runtimeEntityType.AddProperty(
                "ResolutionCountUnique",
                typeof(long),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetProperty("ResolutionCountUnique", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetField("_resolutionCountUnique", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0L);

            var srContractCountUnique = runtimeEntityType.AddProperty(
                "SrContractCountUnique",
                typeof(long),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetProperty("SrContractCountUnique", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetField("_srContractCountUnique", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0L);

            var srCountIssues = runtimeEntityType.AddProperty(
                "SrCountIssues",
                typeof(long),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetProperty("SrCountIssues", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetField("_srCountIssues", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0L);

            var srCountTotal = runtimeEntityType.AddProperty(
                "SrCountTotal",
                typeof(long),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetProperty("SrCountTotal", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetField("_srCountTotal", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0L);

            var started = runtimeEntityType.AddProperty(
                "Started",
                typeof(DateTime?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.JobState).GetProperty("Started", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.JobState).GetField("<Started>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new LordaLin.Imms.Data.DateTimeValueConverter(),
                sentinel: null);

            // Status is another nullable enum held as a string column, so its stored text must
            // match a ProcessingStatus member for rows to load.
            var status = runtimeEntityType.AddProperty(
                "Status",
                typeof(LordaLin.Imms.Client.ProcessingStatus?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.JobState).GetProperty("Status", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.JobState).GetField("<Status>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string),
                sentinel: null);

            var submitted = runtimeEntityType.AddProperty(
                "Submitted",
                typeof(DateTime?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.JobState).GetProperty("Submitted", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.JobState).GetField("<Submitted>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new LordaLin.Imms.Data.DateTimeValueConverter(),
                sentinel: null);

            // Success stays null until set, which keeps "not yet known" apart from false.
            var success = runtimeEntityType.AddProperty(
                "Success",
                typeof(bool?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.JobState).GetProperty("Success", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.JobState).GetField("<Success>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            var symptomCountUnique = runtimeEntityType.AddProperty(
                "SymptomCountUnique",
                typeof(long),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetProperty("SymptomCountUnique", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetField("_symptomCountUnique", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0L);

            // SyncId comes from DataEntity and is nullable; index1 below makes each non-null value
            // unique across rows.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            // SyncStatus is a required enum with no providerPropertyType, so it is stored as the
            // enum's number; no sentinel is passed here because it is set on the next line.
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            // The sentinel is given as the provider value 0 and turned into the matching
            // DataSyncStatus value, so the enum member whose number is 0 counts as "not set".
            syncStatus.SetSentinelFromProviderValue(0);

            // Uuid holds at most 36 characters and is unique through index2; it is a separate
            // column from the numeric Id key.
            var uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetProperty("Uuid", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.AssetIssueJobLog).GetField("_uuid", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 36,
                sentinel: null);
            // The only key is the single Id column; FindKey in CreateForeignKey1 and
            // CreateForeignKey2 looks up keys of this shape on the principal type.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            // Marking the key as primary makes Id the identity EF uses for tracking and for
            // updates and deletes.
            runtimeEntityType.SetPrimaryKey(key);

            // A non-unique index on CancelRequestedById, the column behind the CancelRequestedBy
            // foreign key, so lookups by that user can use it.
            var index = runtimeEntityType.AddIndex(
                new[] { cancelRequestedById });

            // A non-unique index on CreatedById for the CreatedBy foreign key.
            var index0 = runtimeEntityType.AddIndex(
                new[] { createdById });

            // Unique index on SyncId; how several null values behave under it depends on the
            // database.
            var index1 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // Unique index on Uuid, so two rows may not share the same non-null value.
            var index2 = runtimeEntityType.AddIndex(
                new[] { uuid },
                unique: true);

            // The foreign keys and annotations are not added here; the caller adds them later by
            // passing this instance to the other methods.
            return runtimeEntityType;
        }

        /// <summary>
        /// Links CancelRequestedById to the principal's Id key and adds the CancelRequestedBy
        /// navigation. The null-forgiving operators mean that a missing property or key is not
        /// caught here: Create must already have run on declaringEntityType, and
        /// principalEntityType must have a property named Id that forms a key.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // unique: false lets many job logs point at the same principal row. SetNull means that
            // when the principal is deleted, EF sets CancelRequestedById to null on dependents it
            // is tracking; this works because the column is a nullable long.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CancelRequestedById")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                unique: false);

            // onDependent: true puts the navigation on this entity, pointing at the User. It is
            // declared on JobState through an auto-property backing field, like the scalar
            // JobState properties.
            var user = declaringEntityType.AddNavigation("CancelRequestedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.User),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.JobState).GetProperty("CancelRequestedBy", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.JobState).GetField("<CancelRequestedBy>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            // Returns the foreign key so the caller can use it, for example to add an inverse
            // navigation on the principal.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Same steps as CreateForeignKey1, but for CreatedById and the CreatedBy navigation, with
        /// the same preconditions on both entity types.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Deleting the principal also sets CreatedById to null on tracked dependents; many
            // logs may share one creator.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CreatedById")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                unique: false);

            // Adds the CreatedBy navigation on the dependent side, using the JobState backing
            // field for CreatedBy.
            var user0 = declaringEntityType.AddNavigation("CreatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.User),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.JobState).GetProperty("CreatedBy", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.JobState).GetField("<CreatedBy>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Adds the relational mapping annotations and then runs the Customize hook, so any
        /// customization sees these annotations already in place.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // The null function, SQL query, view and view schema annotations mark this type as
            // mapped to a table only; a null Schema leaves the schema to the provider's default.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Rows are stored in the table named AssetIssueJobLog.
            runtimeEntityType.AddAnnotation("Relational:TableName", "AssetIssueJobLog");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);

            // If no other part of the partial class implements Customize, the language removes
            // this call and nothing runs.
            Customize(runtimeEntityType);
        }

        /// <summary>
        /// Partial hook with no body here; another part of the class may implement it to change
        /// runtimeEntityType after the annotations are set.
        /// </summary>
        static partial void Customize(RuntimeEntityType runtimeEntityType);
    }
}
