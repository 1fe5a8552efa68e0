/*
 * Builds the Entity Framework Core runtime metadata for the InitialDeviceIssue entity: fourteen
 * scalar properties, a primary key on Id, ten indexes, eight foreign keys with their navigations,
 * and the relational annotations that map it to a table. Create must run first, because each
 * CreateForeignKeyN method finds its column with FindProperty by name and would get null if that
 * property had not been added. Each foreign key method also needs a principal entity type that
 * already has an Id property and a key on it. The properties are declared on DataEntity,
 * DeviceIssueBase or InitialDeviceIssue itself, and EF reads and writes all of them through their
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Reflection;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// The attribute marks the class as internal Entity Framework infrastructure rather than API
    /// meant for application code.
    /// </summary>
    [EntityFrameworkInternal]
    public class InitialDeviceIssueEntityType
    {
        /// <summary>
        /// Registers the entity type on the model and adds its properties, key and indexes, then
        /// returns it so the caller can pass it to the foreign key methods and CreateAnnotations.
        /// When baseEntityType is null, no EF base type is set, so the DeviceIssueBase and
        /// DataEntity members are mapped here as this type's own columns.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts describe how many members of each kind this type gets, so keep them in
            // step when one is added or removed. The change tracking strategy means EF relies on
            // the entity's property changing and changed notifications instead of snapshot
            // comparison, while still keeping original values.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.InitialDeviceIssue",
                typeof(InitialDeviceIssue),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 14,
                navigationCount: 9,
                foreignKeyCount: 8,
                unnamedIndexCount: 10,
                keyCount: 1);

            // Id lives in the DataEntity field "id". ValueGenerated.OnAdd with sentinel 0 means
            // that an entity whose Id is still 0 gets its key from the store on insert. Because
            // afterSaveBehavior is Throw, changing Id on an entity that is already saved throws
            // when SaveChanges runs.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: false,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // AssetId is a nullable column stored in the compiler backing field of an
            // auto-property on DeviceIssueBase. CreateForeignKey1 makes it an optional reference
            // to Asset that is cleared to null when that asset is deleted.
            var assetId = runtimeEntityType.AddProperty(
                "AssetId",
                typeof(long?),
                propertyInfo: typeof(DeviceIssueBase).GetProperty("AssetId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DeviceIssueBase).GetField("<AssetId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // CauseId is declared on InitialDeviceIssue itself rather than on DeviceIssueBase,
            // like DeviceIssueId and ResolutionId below.
            var causeId = runtimeEntityType.AddProperty(
                "CauseId",
                typeof(long?),
                propertyInfo: typeof(InitialDeviceIssue).GetProperty("CauseId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(InitialDeviceIssue).GetField("<CauseId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // DeviceId is non-nullable with sentinel 0, so 0 counts as not set. CreateForeignKey3
            // makes it a required reference, and it is also the second column of the unique SrId
            // and DeviceId index.
            var deviceId = runtimeEntityType.AddProperty(
                "DeviceId",
                typeof(long),
                propertyInfo: typeof(DeviceIssueBase).GetProperty("DeviceId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DeviceIssueBase).GetField("<DeviceId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: false,
                sentinel: 0L);

            // DeviceIssueId is an optional link from this initial issue to a DeviceIssue row. It
            // is wired in CreateForeignKey4 with cascade delete.
            var deviceIssueId = runtimeEntityType.AddProperty(
                "DeviceIssueId",
                typeof(long?),
                propertyInfo: typeof(InitialDeviceIssue).GetProperty("DeviceIssueId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(InitialDeviceIssue).GetField("<DeviceIssueId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // LocationId is optional. CreateForeignKey5 cascades deletes from Location onto this
            // row.
            var locationId = runtimeEntityType.AddProperty(
                "LocationId",
                typeof(long?),
                propertyInfo: typeof(DeviceIssueBase).GetProperty("LocationId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DeviceIssueBase).GetField("<LocationId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // ResolutionId is optional and, like CauseId, is declared on InitialDeviceIssue
            // itself.
            var resolutionId = runtimeEntityType.AddProperty(
                "ResolutionId",
                typeof(long?),
                propertyInfo: typeof(InitialDeviceIssue).GetProperty("ResolutionId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(InitialDeviceIssue).GetField("<ResolutionId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // ResolveBeforeId points at a DeviceState. It is the second of the two foreign keys
            // that use SetNull rather than Cascade.
            var resolveBeforeId = runtimeEntityType.AddProperty(
                "ResolveBeforeId",
                typeof(long?),
                propertyInfo: typeof(DeviceIssueBase).GetProperty("ResolveBeforeId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DeviceIssueBase).GetField("<ResolveBeforeId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // SrId is required with sentinel 0. It is the foreign key for the only relationship in
            // this file that also has a collection navigation on the principal side.
            var srId = runtimeEntityType.AddProperty(
                "SrId",
                typeof(long),
                propertyInfo: typeof(DeviceIssueBase).GetProperty("SrId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DeviceIssueBase).GetField("<SrId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: false,
                sentinel: 0L);

            // SyncId is nullable and lives in the DataEntity field "syncId". The unique index on
            // it means no two rows can share the same non-null SyncId.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // SyncStatus is a non-nullable DataSyncStatus enum stored in the DataEntity field
            // "syncStatus".
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: false);
            // The sentinel is given in its stored form, 0, and converted back to the enum, so
            // whichever DataSyncStatus member maps to 0 is the value EF treats as unset.
            syncStatus.SetSentinelFromProviderValue(0);

            // TimeOccurred and TimeRestored go through DateTimeValueConverter on every read and
            // write. Both use named fields on DeviceIssueBase instead of auto-property backing
            // fields.
            var timeOccurred = runtimeEntityType.AddProperty(
                "TimeOccurred",
                typeof(DateTime?),
                propertyInfo: typeof(DeviceIssueBase).GetProperty("TimeOccurred", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DeviceIssueBase).GetField("_timeOccurred", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new LordaLin.Imms.Data.DateTimeValueConverter());

            var timeRestored = runtimeEntityType.AddProperty(
                "TimeRestored",
                typeof(DateTime?),
                propertyInfo: typeof(DeviceIssueBase).GetProperty("TimeRestored", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DeviceIssueBase).GetField("_timeRestored", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new LordaLin.Imms.Data.DateTimeValueConverter());

            // Uuid is limited to 36 characters and has a unique index. Null is allowed here.
            var uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(DeviceIssueBase).GetProperty("Uuid", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DeviceIssueBase).GetField("_uuid", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 36);

            // The key contains only the Id column.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            // Making this key the primary key lets the Id-based foreign key lookups in other
            // entity types' methods find it with FindKey.
            runtimeEntityType.SetPrimaryKey(key);

            // All ten indexes are unnamed, which matches unnamedIndexCount. The variable names are
            // only local labels and are never read.
            var index = runtimeEntityType.AddIndex(
                new[] { assetId },
                name: null,
                unique: false);

            var iX_InitialDeviceIssue_CauseId = runtimeEntityType.AddIndex(
                new[] { causeId },
                name: null,
                unique: false);

            var iX_InitialDeviceIssue_DeviceId = runtimeEntityType.AddIndex(
                new[] { deviceId },
                name: null,
                unique: false);

            var iX_InitialDeviceIssue_DeviceIssueId = runtimeEntityType.AddIndex(
                new[] { deviceIssueId },
                name: null,
                unique: false);

            var iX_InitialDeviceIssue_LocationId = runtimeEntityType.AddIndex(
                new[] { locationId },
                name: null,
                unique: false);

            var iX_InitialDeviceIssue_ResolutionId = runtimeEntityType.AddIndex(
                new[] { resolutionId },
                name: null,
                unique: false);

            var iX_InitialDeviceIssue_ResolveBeforeId = runtimeEntityType.AddIndex(
                new[] { resolveBeforeId },
                name: null,
                unique: false);

            // Unique: a second row with the same SyncId, for example two rows with SyncId 42,
            // violates this index.
            var iX_InitialDeviceIssue_SyncId = runtimeEntityType.AddIndex(
                new[] { syncId },
                name: null,
                unique: true);

            // Unique: two rows cannot carry the same Uuid string.
            var iX_InitialDeviceIssue_Uuid = runtimeEntityType.AddIndex(
                new[] { uuid },
                name: null,
                unique: true);

            // Composite unique index: each pair of SrId and DeviceId may occur once. For example,
            // (5, 12) twice is rejected, while (5, 12) and (5, 13) may both exist. There is no
            // separate single-column SrId index.
            var iX_InitialDeviceIssue_SrId_DeviceId = runtimeEntityType.AddIndex(
                new[] { srId, deviceId },
                name: null,
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Links AssetId to the principal's Id key. Both FindProperty("Id") and FindKey must
        /// succeed on the principal, so it needs that property and key in place before this method
        /// is called. The relationship is optional, not unique and not ownership.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // DeleteBehavior.SetNull means that deleting the principal sets AssetId to null on
            // tracked dependents instead of deleting them.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AssetId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                unique: false,
                required: false,
                requiredDependent: false,
                ownership: false);

            // Only the dependent side gets a navigation, Asset, backed by the field "_asset". The
            // principal gets no inverse collection.
            declaringEntityType.AddNavigation("Asset",
                runtimeForeignKey,
                onDependent: true,
                typeof(Asset),
                propertyInfo: typeof(DeviceIssueBase).GetProperty("Asset", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DeviceIssueBase).GetField("_asset", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// An optional reference to ProblemCause. Even though CauseId may be null, deleting the
        /// cause cascades and deletes this row.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CauseId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: false,
                required: false,
                requiredDependent: false,
                ownership: false);

            // The Cause navigation uses the field "cause" on InitialDeviceIssue, not a
            // DeviceIssueBase field.
            declaringEntityType.AddNavigation("Cause",
                runtimeForeignKey,
                onDependent: true,
                typeof(ProblemCause),
                propertyInfo: typeof(InitialDeviceIssue).GetProperty("Cause", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(InitialDeviceIssue).GetField("cause", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// A required reference to Device with cascade delete, so deleting the device deletes its
        /// initial issues. Unique, requiredDependent and ownership are left at their defaults.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey3(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("DeviceId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true);

            // The Device navigation is backed by the field "_device" on DeviceIssueBase.
            declaringEntityType.AddNavigation("Device",
                runtimeForeignKey,
                onDependent: true,
                typeof(Device),
                propertyInfo: typeof(DeviceIssueBase).GetProperty("Device", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DeviceIssueBase).GetField("_device", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// An optional reference to a DeviceIssue. Deleting that DeviceIssue cascades to this row.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey4(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("DeviceIssueId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: false,
                required: false,
                requiredDependent: false,
                ownership: false);

            // The DeviceIssue navigation uses the field "deviceIssue" declared on
            // InitialDeviceIssue.
            declaringEntityType.AddNavigation("DeviceIssue",
                runtimeForeignKey,
                onDependent: true,
                typeof(DeviceIssue),
                propertyInfo: typeof(InitialDeviceIssue).GetProperty("DeviceIssue", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(InitialDeviceIssue).GetField("deviceIssue", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// An optional reference to Location with cascade delete.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey5(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("LocationId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: false,
                required: false,
                requiredDependent: false,
                ownership: false);

            // The Location navigation uses the field "_location" on DeviceIssueBase.
            declaringEntityType.AddNavigation("Location",
                runtimeForeignKey,
                onDependent: true,
                typeof(Location),
                propertyInfo: typeof(DeviceIssueBase).GetProperty("Location", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DeviceIssueBase).GetField("_location", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// An optional reference to Resolution with cascade delete.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey6(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ResolutionId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: false,
                required: false,
                requiredDependent: false,
                ownership: false);

            // The Resolution navigation is backed by the field "resolution" on InitialDeviceIssue.
            declaringEntityType.AddNavigation("Resolution",
                runtimeForeignKey,
                onDependent: true,
                typeof(Resolution),
                propertyInfo: typeof(InitialDeviceIssue).GetProperty("Resolution", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(InitialDeviceIssue).GetField("resolution", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// An optional reference to DeviceState. With SetNull, deleting the state clears
        /// ResolveBeforeId instead of removing the issue.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey7(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ResolveBeforeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                unique: false,
                required: false,
                requiredDependent: false,
                ownership: false);

            // The ResolveBefore navigation is backed by the field "_resolveBefore" on
            // DeviceIssueBase.
            declaringEntityType.AddNavigation("ResolveBefore",
                runtimeForeignKey,
                onDependent: true,
                typeof(DeviceState),
                propertyInfo: typeof(DeviceIssueBase).GetProperty("ResolveBefore", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DeviceIssueBase).GetField("_resolveBefore", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// A required reference to SR with cascade delete, so removing an SR removes its initial
        /// device issues. This is the one relationship here with navigations on both ends, so
        /// principalEntityType must be the SR entity type.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey8(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SrId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true);

            // The dependent-side navigation Sr is backed by the field "_sr" on DeviceIssueBase.
            declaringEntityType.AddNavigation("Sr",
                runtimeForeignKey,
                onDependent: true,
                typeof(SR),
                propertyInfo: typeof(DeviceIssueBase).GetProperty("Sr", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DeviceIssueBase).GetField("_sr", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            // Adds the inverse collection InitialDeviceIssues on SR, backed by the field
            // "initialDeviceIssues". Because it is reflected from typeof(SR), a different
            // principal type would leave both the property and the field null.
            principalEntityType.AddNavigation("InitialDeviceIssues",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<InitialDeviceIssue>),
                propertyInfo: typeof(SR).GetProperty("InitialDeviceIssues", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SR).GetField("initialDeviceIssues", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Takes the entity type returned by Create and attaches its relational mapping.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // The null function, schema, SQL query, view and view schema annotations mean the type
            // is mapped only to a table in the default schema.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name is set explicitly to "InitialDeviceIssue", so renaming the CLR type
            // does not change the table.
            runtimeEntityType.AddAnnotation("Relational:TableName", "InitialDeviceIssue");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
