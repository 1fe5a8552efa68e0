/*
 * Builds the Entity Framework Core runtime metadata for the DevicesAssetModelBoundValuesJob
 * entity: its columns, primary key, indexes, three optional foreign keys with their navigations,
 * and its relational table annotations. Create registers the entity type and returns it. The three
 * CreateForeignKey methods then look up its properties by name and link them to principal entity
 * types that must already hold an "Id" key. CreateAnnotations sets the table mapping. Properties
 * are spread over three classes (DataEntity, the job class and the JobState alias), and each is
 * read from the class that declares it.
 */
namespace LordaLin.Imms.CompiledModel
{
    using System;
    using System.Reflection;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Metadata;
    using Microsoft.EntityFrameworkCore.Metadata.Internal;
    using Microsoft.EntityFrameworkCore.Storage;
    using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
    using LordaLin.Imms.Client;
    using LordaLin.Imms.Data;
    using LordaLin.Imms.Data.Entities;
    using JobState = LordaLin.Imms.Data.Entities.JobState;

    /// <summary>
    /// Holds only static builder methods and no state; each call adds metadata to the RuntimeModel
    /// or entity types passed in.
    /// </summary>
    [EntityFrameworkInternal]
    public class DevicesAssetModelBoundValuesJobEntityType
    {
        /// <summary>
        /// Adds the entity type to the model, then its 19 properties, its single primary key and
        /// four indexes, and returns it so the foreign-key and annotation methods can work on it;
        /// baseEntityType is passed straight through to AddEntityType.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts given here size the entity's metadata and match what the method adds: 19
            // AddProperty calls, 3 navigations and 3 foreign keys from the CreateForeignKey
            // methods, 4 AddIndex calls and 1 key; adding or removing a member means changing the
            // matching count.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.DevicesAssetModelBoundValuesJob",
                typeof(DevicesAssetModelBoundValuesJob),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 19,
                navigationCount: 3,
                foreignKeyCount: 3,
                unnamedIndexCount: 4,
                keyCount: 1);

            // Id comes from DataEntity, and DeclaredOnly reflection only finds members declared on
            // that exact type, so the job class cannot be used here. A sentinel of 0 marks an Id
            // as unset, so the value is generated when the entity is added. Throw after save makes
            // any change to a stored Id fail.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                maxLength: null,
                sentinel: 0L);

            // Kept in a variable because it is reused as the column of the first index; its name
            // "AssetModelId" is also what CreateForeignKey1 looks up, so renaming it here breaks
            // that lookup.
            var assetModelId = runtimeEntityType.AddProperty(
                "AssetModelId",
                typeof(long?),
                propertyInfo: typeof(DevicesAssetModelBoundValuesJob).GetProperty("AssetModelId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DevicesAssetModelBoundValuesJob).GetField("<AssetModelId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // JobState fields are read and written through their auto-property backing fields;
            // with PropertyAccessMode.Field, Entity Framework sets these fields directly and skips
            // any property setter logic.
            runtimeEntityType.AddProperty(
                "Attempt",
                typeof(int?),
                propertyInfo: typeof(JobState).GetProperty("Attempt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(JobState).GetField("<Attempt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            runtimeEntityType.AddProperty(
                "CancelRequested",
                typeof(bool?),
                propertyInfo: typeof(JobState).GetProperty("CancelRequested", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(JobState).GetField("<CancelRequested>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Every DateTime? job-state column in this type (CancelRequestedAt, Completed,
            // Created, LastUpdated, Started, Submitted) goes through a new DateTimeValueConverter
            // instance between the entity and the provider.
            runtimeEntityType.AddProperty(
                "CancelRequestedAt",
                typeof(DateTime?),
                propertyInfo: typeof(JobState).GetProperty("CancelRequestedAt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(JobState).GetField("<CancelRequestedAt>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            // Captured for the index on cancel-request user ids, and matched by name in
            // CreateForeignKey2.
            var cancelRequestedById = runtimeEntityType.AddProperty(
                "CancelRequestedById",
                typeof(long?),
                propertyInfo: typeof(JobState).GetProperty("CancelRequestedById", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(JobState).GetField("<CancelRequestedById>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            runtimeEntityType.AddProperty(
                "Completed",
                typeof(DateTime?),
                propertyInfo: typeof(JobState).GetProperty("Completed", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(JobState).GetField("<Completed>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            runtimeEntityType.AddProperty(
                "Created",
                typeof(DateTime?),
                propertyInfo: typeof(JobState).GetProperty("Created", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(JobState).GetField("<Created>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            // Captured for its own index, and matched by name in CreateForeignKey3.
            var createdById = runtimeEntityType.AddProperty(
                "CreatedById",
                typeof(long?),
                propertyInfo: typeof(JobState).GetProperty("CreatedById", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(JobState).GetField("<CreatedById>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Read through the explicit _eavAttributes field rather than a compiler backing field.
            // The length limit is 10485760 characters, that is 10 × 1024 × 1024.
            runtimeEntityType.AddProperty(
                "EavAttributes",
                typeof(string),
                propertyInfo: typeof(DevicesAssetModelBoundValuesJob).GetProperty("EavAttributes", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DevicesAssetModelBoundValuesJob).GetField("_eavAttributes", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 10485760);

            runtimeEntityType.AddProperty(
                "LastUpdated",
                typeof(DateTime?),
                propertyInfo: typeof(JobState).GetProperty("LastUpdated", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(JobState).GetField("<LastUpdated>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            // No maxLength is given for Messages, unlike EavAttributes, so no length limit is set
            // in this metadata.
            runtimeEntityType.AddProperty(
                "Messages",
                typeof(string),
                propertyInfo: typeof(JobState).GetProperty("Messages", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(JobState).GetField("<Messages>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            runtimeEntityType.AddProperty(
                "ProcessedCount",
                typeof(int?),
                propertyInfo: typeof(JobState).GetProperty("ProcessedCount", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(JobState).GetField("<ProcessedCount>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            runtimeEntityType.AddProperty(
                "Started",
                typeof(DateTime?),
                propertyInfo: typeof(JobState).GetProperty("Started", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(JobState).GetField("<Started>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            // Status is a nullable ProcessingStatus enum with no converter given here, so it is
            // stored with the default enum mapping for the provider.
            runtimeEntityType.AddProperty(
                "Status",
                typeof(ProcessingStatus?),
                propertyInfo: typeof(JobState).GetProperty("Status", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(JobState).GetField("<Status>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            runtimeEntityType.AddProperty(
                "Submitted",
                typeof(DateTime?),
                propertyInfo: typeof(JobState).GetProperty("Submitted", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(JobState).GetField("<Submitted>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            runtimeEntityType.AddProperty(
                "Success",
                typeof(bool?),
                propertyInfo: typeof(JobState).GetProperty("Success", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(JobState).GetField("<Success>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // SyncId is nullable and comes from DataEntity; it is captured for the unique index
            // below.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // SyncStatus is the only non-nullable value besides Id. Setting the sentinel from
            // provider value 0 means a stored 0 is treated as the unset value when Entity
            // Framework decides whether a value was given.
            runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field).SetSentinelFromProviderValue(0);

            // The primary key is Id alone; the CreateForeignKey methods on other types find this
            // key by looking up "Id" and calling FindKey.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // The first three indexes each cover one foreign-key column: AssetModelId,
            // CancelRequestedById and CreatedById, so joins and lookups on those columns can use
            // an index.
            var index = runtimeEntityType.AddIndex(
                new[] { assetModelId });

            var index0 = runtimeEntityType.AddIndex(
                new[] { cancelRequestedById });

            var index1 = runtimeEntityType.AddIndex(
                new[] { createdById });

            // Only this index is unique, so two jobs cannot share a non-null SyncId; how several
            // null SyncId values are treated depends on the database provider.
            var index2 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Must run after Create on both types. FindProperty("AssetModelId") on the job and
        /// FindProperty("Id") plus FindKey on the principal only succeed if those members were
        /// added earlier.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Cascade delete means removing the AssetModel also deletes its jobs. With required
            // false, a job may have a null AssetModelId and no asset model at all.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AssetModelId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: false);

            // The AssetModel navigation sits on the dependent side and is backed by the
            // _assetModel field, so loading or fixing up the relation writes that field.
            declaringEntityType.AddNavigation("AssetModel",
                runtimeForeignKey,
                onDependent: true,
                typeof(AssetModel),
                propertyInfo: typeof(DevicesAssetModelBoundValuesJob).GetProperty("AssetModel", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DevicesAssetModelBoundValuesJob).GetField("_assetModel", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links the cancel-request user id to a User principal's Id key, and like the other
        /// foreign-key methods relies on Create having run for both entity types.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // SetNull means deleting the user clears CancelRequestedById on their jobs instead of
            // deleting the jobs. No required flag is passed, unlike the asset-model key.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CancelRequestedById") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            // The navigation is declared on JobState and backed by its CancelRequestedBy backing
            // field, so every job type built on JobState shares the same member.
            declaringEntityType.AddNavigation("CancelRequestedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(User),
                propertyInfo: typeof(JobState).GetProperty("CancelRequestedBy", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(JobState).GetField("<CancelRequestedBy>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Same pattern as CreateForeignKey2, but for the user who created the job.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey3(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // SetNull delete keeps the job when its creating user is deleted and clears
            // CreatedById.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CreatedById") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            // Backed by the CreatedBy auto-property field on JobState; the navigation type must be
            // User to match the principal passed in.
            declaringEntityType.AddNavigation("CreatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(User),
                propertyInfo: typeof(JobState).GetProperty("CreatedBy", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(JobState).GetField("<CreatedBy>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Adds the relational annotations after Create. Only the table name carries a value; the
        /// other five are explicitly null.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // Function, schema, SQL query and view annotations are null, so the entity maps to a
            // plain table and not a function, query or view, and no schema is named at this level.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name equals the class name; changing it renames the table the entity reads
            // from and writes to.
            runtimeEntityType.AddAnnotation("Relational:TableName", "DevicesAssetModelBoundValuesJob");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
