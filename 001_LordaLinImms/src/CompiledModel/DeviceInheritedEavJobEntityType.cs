/*
 * Builds the runtime Entity Framework Core metadata for the DeviceInheritedEavJob entity. Create
 * registers the entity type with its 19 scalar properties, a primary key on Id and four indexes,
 * then returns it so the relationship methods can attach to it. Each CreateForeignKey method looks
 * up a property by name on that entity and the Id key on a principal entity, so Create must
 * already have run and the principal type must already have its Id key. CreateAnnotations then
 * sets the relational mapping, naming the table and leaving schema, view, function and SQL query
 * unset. Columns come from members declared on DataEntity, JobState and InheritedEavJob as well as
 * on the entity class itself.
 */
namespace LordaLin.Imms.CompiledModel {
    using System;
    using System.Reflection;
    using System.Collections.Concurrent;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Storage;
    using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
    using Microsoft.EntityFrameworkCore.ChangeTracking;
    using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
    using Microsoft.EntityFrameworkCore.Metadata;
    using Microsoft.EntityFrameworkCore.Metadata.Internal;

#pragma warning disable 219, 612, 618
#nullable enable

    /// <summary>
    /// Holds only static methods and no fields, so every call works purely on the model or entity
    /// types passed in and nothing carries over between calls.
    /// </summary>
    [EntityFrameworkInternal]
    public class DeviceInheritedEavJobEntityType
    {
        /// <summary>
        /// With the default null baseEntityType the entity is registered as a root type, and
        /// discriminatorProperty is null, so no discriminator column is mapped for it.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // The capacity counts agree with what is added below and in the other methods: 19
            // AddProperty calls, 1 key, 4 indexes, and 3 foreign keys each with one navigation.
            // The tracking strategy means the entity is expected to raise property-changing and
            // property-changed notifications, while EF still keeps original values.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.DeviceInheritedEavJob",
                typeof(global::LordaLin.Imms.Data.Entities.DeviceInheritedEavJob),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                discriminatorProperty: null,
                propertyCount: 19,
                navigationCount: 3,
                complexPropertyCount: 0,
                foreignKeyCount: 3,
                unnamedIndexCount: 4,
                keyCount: 1);

            // Id is read and written through the private field id on DataEntity.
            // ValueGenerated.OnAdd with sentinel 0L means an entity added with Id 0 gets its key
            // from the store, while a nonzero Id is sent as given. Throw after save makes
            // SaveChanges fail if a saved row's Id is changed.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // PropertyAccessMode.Field makes EF read and write the auto-property's backing field
            // directly, so any getter or setter logic on JobState.Attempt is skipped. The same
            // access mode is used for every property and navigation in this type.
            var attempt = runtimeEntityType.AddProperty(
                "Attempt",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.JobState).GetProperty("Attempt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.JobState).GetField("<Attempt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Declared as bool?, so the column is nullable and null stays distinct from false.
            var cancelRequested = runtimeEntityType.AddProperty(
                "CancelRequested",
                typeof(bool?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.JobState).GetProperty("CancelRequested", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.JobState).GetField("<CancelRequested>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Each DateTime? column gets its own DateTimeValueConverter instance. The conversion
            // it applies is defined in that class, and the same setup repeats for Completed,
            // Created, LastUpdated, Started and Submitted.
            var cancelRequestedAt = runtimeEntityType.AddProperty(
                "CancelRequestedAt",
                typeof(DateTime?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.JobState).GetProperty("CancelRequestedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.JobState).GetField("<CancelRequestedAt>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());

            // Nullable foreign key column used by CreateForeignKey1. Its nullability matches that
            // key's required: false, and it is indexed below.
            var cancelRequestedById = runtimeEntityType.AddProperty(
                "CancelRequestedById",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.JobState).GetProperty("CancelRequestedById", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.JobState).GetField("<CancelRequestedById>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Uses the same DateTimeValueConverter mapping as the other timestamp columns.
            var completed = runtimeEntityType.AddProperty(
                "Completed",
                typeof(DateTime?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.JobState).GetProperty("Completed", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.JobState).GetField("<Completed>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());

            // Uses the same DateTimeValueConverter mapping as the other timestamp columns.
            var created = runtimeEntityType.AddProperty(
                "Created",
                typeof(DateTime?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.JobState).GetProperty("Created", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.JobState).GetField("<Created>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());

            // Nullable foreign key column used by CreateForeignKey2 and indexed below. A null
            // value means no creating user is linked.
            var createdById = runtimeEntityType.AddProperty(
                "CreatedById",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.JobState).GetProperty("CreatedById", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.JobState).GetField("<CreatedById>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // The only scalar property declared on DeviceInheritedEavJob itself. It is the
            // nullable foreign key used by CreateForeignKey3 and is indexed below.
            var deviceId = runtimeEntityType.AddProperty(
                "DeviceId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceInheritedEavJob).GetProperty("DeviceId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceInheritedEavJob).GetField("<DeviceId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Flags is a non-nullable int stored through the field flags on InheritedEavJob. With
            // no value generation, sentinel 0 is just the int default, so an unset Flags is saved
            // as 0.
            var flags = runtimeEntityType.AddProperty(
                "Flags",
                typeof(int),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.InheritedEavJob).GetProperty("Flags", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.InheritedEavJob).GetField("flags", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0);

            // Uses the same DateTimeValueConverter mapping as the other timestamp columns.
            var lastUpdated = runtimeEntityType.AddProperty(
                "LastUpdated",
                typeof(DateTime?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.JobState).GetProperty("LastUpdated", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.JobState).GetField("<LastUpdated>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());

            // Nullable string. No maximum length or converter is passed here.
            var messages = runtimeEntityType.AddProperty(
                "Messages",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.JobState).GetProperty("Messages", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.JobState).GetField("<Messages>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Nullable int, so a count that was never recorded (null) stays distinct from a count
            // of 0.
            var processedCount = runtimeEntityType.AddProperty(
                "ProcessedCount",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.JobState).GetProperty("ProcessedCount", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.JobState).GetField("<ProcessedCount>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Uses the same DateTimeValueConverter mapping as the other timestamp columns.
            var started = runtimeEntityType.AddProperty(
                "Started",
                typeof(DateTime?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.JobState).GetProperty("Started", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.JobState).GetField("<Started>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());

            // Nullable ProcessingStatus enum. Unlike the timestamps, no converter is passed here.
            var status = runtimeEntityType.AddProperty(
                "Status",
                typeof(global::LordaLin.Imms.Client.ProcessingStatus?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.JobState).GetProperty("Status", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.JobState).GetField("<Status>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Uses the same DateTimeValueConverter mapping as the other timestamp columns.
            var submitted = runtimeEntityType.AddProperty(
                "Submitted",
                typeof(DateTime?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.JobState).GetProperty("Submitted", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.JobState).GetField("<Submitted>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());

            // Nullable bool, so null stays distinct from false.
            var success = runtimeEntityType.AddProperty(
                "Success",
                typeof(bool?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.JobState).GetProperty("Success", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.JobState).GetField("<Success>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // SyncId is nullable and is read through the field syncId on DataEntity. The unique
            // index added below keeps non-null values distinct across rows.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Non-nullable DataSyncStatus enum stored through the field syncStatus on DataEntity.
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            // The sentinel is set from the provider value 0 rather than from an enum member, so
            // the stored value 0 converted back to DataSyncStatus counts as the unset value for
            // this property.
            syncStatus.SetSentinelFromProviderValue(0);
            // The key uses only Id, the same property the CreateForeignKey methods look up on
            // their principal types.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            // The key must be added before it can be made primary. Without this call, FindKey on
            // Id in another entity's relationship to this type would find no primary key.
            runtimeEntityType.SetPrimaryKey(key);
            // Non-unique index on the CancelRequestedById foreign key column.
            var index = runtimeEntityType.AddIndex(
                new[] { cancelRequestedById });

            // Non-unique index on the CreatedById foreign key column.
            var index0 = runtimeEntityType.AddIndex(
                new[] { createdById });

            // Non-unique index on the DeviceId foreign key column.
            var index1 = runtimeEntityType.AddIndex(
                new[] { deviceId });

            // Unique index on SyncId. For example, a second row carrying SyncId 42 is rejected by
            // the store when another row already has 42.
            var uniqueIndex = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // The returned type has no foreign keys, navigations or annotations yet. Those are
            // added by the methods below, which take this instance back as declaringEntityType.
            return runtimeEntityType;
        }

        /// <summary>
        /// Links CancelRequestedById to the principal's Id key. SetNull means that deleting a
        /// principal clears CancelRequestedById on its dependents instead of deleting them.
        /// required: false agrees with the property's long? type.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CancelRequestedById")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                required: false);

            // Adds a navigation only on the dependent side, declared on JobState and typed as
            // User. No inverse navigation is added here.
            var cancelRequestedBy = declaringEntityType.AddNavigation("CancelRequestedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.User),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.JobState).GetProperty("CancelRequestedBy", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.JobState).GetField("<CancelRequestedBy>k__BackingField", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            // The key is returned so the caller can keep wiring the model. The navigation is
            // already attached to it.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Same shape as CreateForeignKey1, but for CreatedById. Deleting the principal sets
        /// CreatedById to null on its dependents.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CreatedById")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                required: false);

            // Dependent-side navigation to User, read and written through JobState's auto-property
            // backing field.
            var createdBy = declaringEntityType.AddNavigation("CreatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.User),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.JobState).GetProperty("CreatedBy", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.JobState).GetField("<CreatedBy>k__BackingField", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            // The key is returned with its CreatedBy navigation already attached.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Cascade applies even though the key is optional. For example, deleting a device with Id
        /// 7 deletes the jobs whose DeviceId is 7, while jobs with a null DeviceId are untouched.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey3(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("DeviceId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: false);

            // Unlike the other two navigations, this one uses a named field device on
            // DeviceInheritedEavJob. Field access bypasses whatever logic the Device property has.
            var device = declaringEntityType.AddNavigation("Device",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.Device),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceInheritedEavJob).GetProperty("Device", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.DeviceInheritedEavJob).GetField("device", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            // The key is returned with its Device navigation already attached.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Adds relational annotations, which take effect only when the model is used with a
        /// relational provider.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // A null value explicitly records that the entity is mapped to no function. The
            // following null entries do the same for schema and SQL query.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Sets the table name to match the entity's class name. With the schema annotation
            // null, no schema is named here.
            runtimeEntityType.AddAnnotation("Relational:TableName", "DeviceInheritedEavJob");
            // With both view annotations null, the entity maps only to its table and not to a
            // view.
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }

    }
}
