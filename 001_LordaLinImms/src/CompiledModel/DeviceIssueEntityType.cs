/*
 * Builds Entity Framework Core runtime metadata for the DeviceIssue entity. Create registers the
 * type with its fourteen properties, its single-column primary key and nine indexes. Each
 * CreateForeignKey method then links one foreign-key column to the Id key of a principal type the
 * caller passes in, and attaches the matching navigation properties. CreateAnnotations maps the
 * type to the DeviceIssue table. The foreign-key methods look up properties by name on the type
 * Create returned, so Create must run first and each principal type must already have a key on Id.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Encodings.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.Json;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.ValueGeneration;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// Holds only static methods that keep no state between calls; everything they need arrives as
    /// arguments, and each returns the metadata object it built.
    /// </summary>
    [EntityFrameworkInternal]
    public class DeviceIssueEntityType
    {
        /// <summary>
        /// Returns the new entity type so the caller can later pass it as declaringEntityType to
        /// the foreign-key methods and to CreateAnnotations. baseEntityType goes straight to
        /// AddEntityType, yet members inherited from DataEntity and DeviceIssueBase are still
        /// mapped here directly, each against the class that declares it.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // This change-tracking strategy requires DeviceIssue instances to raise
            // property-changing and property-changed notifications, and EF still keeps original
            // values for comparison. The property and index counts match what is added below: 14
            // properties, 9 indexes and 1 key.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.DeviceIssue",
                typeof(DeviceIssue),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 14,
                navigationCount: 10,
                foreignKeyCount: 7,
                unnamedIndexCount: 9,
                keyCount: 1);

            // Id is declared on DataEntity with a field named id. With the sentinel of 0, an
            // entity whose Id is still 0 is treated as unset, so a value is generated on insert.
            // Because afterSaveBehavior is Throw, changing Id after the row is saved fails on the
            // next save.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Every GetProperty and GetField call uses DeclaredOnly, so the class named must be
            // the one that declares the member. If AssetId moved from DeviceIssueBase to another
            // class, or its auto-property backing field became a named field, these lookups would
            // return null.
            var assetId = runtimeEntityType.AddProperty(
                "AssetId",
                typeof(long?),
                propertyInfo: typeof(DeviceIssueBase).GetProperty("AssetId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DeviceIssueBase).GetField("<AssetId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never);

            // CauseId, Disabled and ResolutionId are looked up on DeviceIssue itself, unlike the
            // base-class columns around them. Moving any of them into DeviceIssueBase means
            // changing these typeof expressions as well.
            var causeId = runtimeEntityType.AddProperty(
                "CauseId",
                typeof(long?),
                propertyInfo: typeof(DeviceIssue).GetProperty("CauseId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DeviceIssue).GetField("<CauseId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never);

            // DeviceId is a non-nullable long, which makes its relationship required. A sentinel
            // of 0 means a DeviceId that was never assigned is not mistaken for a real reference.
            var deviceId = runtimeEntityType.AddProperty(
                "DeviceId",
                typeof(long),
                propertyInfo: typeof(DeviceIssueBase).GetProperty("DeviceId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DeviceIssueBase).GetField("<DeviceId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.Never,
                sentinel: 0L);

            // With PropertyAccessMode.Field, EF reads and writes _disabled directly. Any logic in
            // the Disabled setter therefore does not run when rows are loaded. The false sentinel
            // marks the unset state.
            var disabled = runtimeEntityType.AddProperty(
                "Disabled",
                typeof(bool),
                propertyInfo: typeof(DeviceIssue).GetProperty("Disabled", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DeviceIssue).GetField("_disabled", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.Never,
                sentinel: false);

            // LocationId is nullable, so an issue can exist without a location. Its foreign key is
            // still configured with cascade delete in CreateForeignKey4.
            var locationId = runtimeEntityType.AddProperty(
                "LocationId",
                typeof(long?),
                propertyInfo: typeof(DeviceIssueBase).GetProperty("LocationId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DeviceIssueBase).GetField("<LocationId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never);

            var resolutionId = runtimeEntityType.AddProperty(
                "ResolutionId",
                typeof(long?),
                propertyInfo: typeof(DeviceIssue).GetProperty("ResolutionId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DeviceIssue).GetField("<ResolutionId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never);

            // ResolveBeforeId points at a DeviceState row, through the navigation set up in
            // CreateForeignKey6. Being nullable lets that relationship be cleared when the state
            // is deleted.
            var resolveBeforeId = runtimeEntityType.AddProperty(
                "ResolveBeforeId",
                typeof(long?),
                propertyInfo: typeof(DeviceIssueBase).GetProperty("ResolveBeforeId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DeviceIssueBase).GetField("<ResolveBeforeId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never);

            // SrId is required, like DeviceId, and forms the first column of the composite unique
            // index below. Its sentinel of 0 works the same way as DeviceId's.
            var srId = runtimeEntityType.AddProperty(
                "SrId",
                typeof(long),
                propertyInfo: typeof(DeviceIssueBase).GetProperty("SrId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DeviceIssueBase).GetField("<SrId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.Never,
                sentinel: 0L);

            // SyncId comes from DataEntity through the field syncId. It carries a unique index, so
            // two DeviceIssue rows cannot share the same non-null SyncId.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never);

            // SyncStatus is a DataSyncStatus enum stored through the field syncStatus.
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncStatus", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.Never);
            // The sentinel is given as the stored provider value 0 rather than as an enum member.
            // EF converts it back through the property's mapping, so the enum value stored as 0
            // counts as unset.
            syncStatus.SetSentinelFromProviderValue(0);

            // Both time properties pass through DateTimeValueConverter on every read and write, so
            // the stored form is whatever that converter produces. The backing fields are
            // _timeOccurred and _timeRestored.
            var timeOccurred = runtimeEntityType.AddProperty(
                "TimeOccurred",
                typeof(DateTime?),
                propertyInfo: typeof(DeviceIssueBase).GetProperty("TimeOccurred", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DeviceIssueBase).GetField("_timeOccurred", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            var timeRestored = runtimeEntityType.AddProperty(
                "TimeRestored",
                typeof(DateTime?),
                propertyInfo: typeof(DeviceIssueBase).GetProperty("TimeRestored", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DeviceIssueBase).GetField("_timeRestored", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            // Uuid is a nullable string of at most 36 characters, mapped through _uuid. Together
            // with its unique index, that makes it a second lookup identity alongside Id.
            var uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(DeviceIssueBase).GetProperty("Uuid", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DeviceIssueBase).GetField("_uuid", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 36);

            // The primary key is Id alone. The foreign-key methods in other entity types find this
            // key with FindKey on Id, so it must exist before they run.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Each optional or required foreign-key column gets its own single-column index, so
            // lookups by asset, cause, device, location, resolution or state can use an index. The
            // composite index further down leads with SrId and cannot serve device-only lookups.
            var index = runtimeEntityType.AddIndex(
                new[] { assetId });

            var index0 = runtimeEntityType.AddIndex(
                new[] { causeId });

            var index1 = runtimeEntityType.AddIndex(
                new[] { deviceId });

            var index2 = runtimeEntityType.AddIndex(
                new[] { locationId });

            var index3 = runtimeEntityType.AddIndex(
                new[] { resolutionId });

            var index4 = runtimeEntityType.AddIndex(
                new[] { resolveBeforeId });

            // Unique on SyncId, so a second entity with the same SyncId fails when saved.
            var index5 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // Unique on Uuid, so duplicate Uuid strings are rejected by the database.
            var index6 = runtimeEntityType.AddIndex(
                new[] { uuid },
                unique: true);

            // The pair (SrId, DeviceId) must be unique, so a device appears at most once per SR.
            // For example, inserting two rows with SrId 5 and DeviceId 9 makes the second insert
            // fail, while SrId 5 with DeviceId 10 is accepted.
            var index7 = runtimeEntityType.AddIndex(
                new[] { srId, deviceId },
                unique: true);

            // The returned entity type is the one the foreign-key methods expect as
            // declaringEntityType.
            return runtimeEntityType;
        }

        /// <summary>
        /// Links AssetId to the Id key of the principal type passed in. FindProperty and FindKey
        /// work by name, so Create must already have added AssetId and the principal must have its
        /// Id key. With SetNull, deleting the principal sets AssetId to null on tracked dependents
        /// rather than deleting the issue.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AssetId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            // Only the dependent side gets a navigation here. No collection of issues is added to
            // the principal for this relationship, so Asset is reachable from an issue but not the
            // other way round through this key.
            var asset = declaringEntityType.AddNavigation("Asset",
                runtimeForeignKey,
                onDependent: true,
                typeof(Asset),
                propertyInfo: typeof(DeviceIssueBase).GetProperty("Asset", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DeviceIssueBase).GetField("_asset", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            return runtimeForeignKey;
        }

        /// <summary>
        /// CauseId references the principal's Id with SetNull. Removing a ProblemCause therefore
        /// leaves its issues in place with CauseId cleared.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CauseId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            var cause = declaringEntityType.AddNavigation("Cause",
                runtimeForeignKey,
                onDependent: true,
                typeof(ProblemCause),
                propertyInfo: typeof(DeviceIssue).GetProperty("Cause", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DeviceIssue).GetField("_cause", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            // Adds the inverse collection on ProblemCause, backed by the field deviceIssues. Both
            // this collection and the Cause reference are fixed up from the same foreign key.
            var deviceIssues = principalEntityType.AddNavigation("DeviceIssues",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<DeviceIssue>),
                propertyInfo: typeof(ProblemCause).GetProperty("DeviceIssues", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(ProblemCause).GetField("deviceIssues", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey3(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // DeviceId is a required foreign key with cascade delete, so deleting a Device also
            // deletes every DeviceIssue that references it.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("DeviceId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true);

            var device = declaringEntityType.AddNavigation("Device",
                runtimeForeignKey,
                onDependent: true,
                typeof(Device),
                propertyInfo: typeof(DeviceIssueBase).GetProperty("Device", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DeviceIssueBase).GetField("_device", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey4(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Although LocationId is nullable, this relationship cascades. Deleting a Location
            // removes its issues instead of clearing LocationId, unlike the SetNull relationships
            // in this file.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("LocationId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            var location = declaringEntityType.AddNavigation("Location",
                runtimeForeignKey,
                onDependent: true,
                typeof(Location),
                propertyInfo: typeof(DeviceIssueBase).GetProperty("Location", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DeviceIssueBase).GetField("_location", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey5(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // ResolutionId references the principal's Id with SetNull. An issue outlives its
            // Resolution, with ResolutionId set to null.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ResolutionId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            var resolution = declaringEntityType.AddNavigation("Resolution",
                runtimeForeignKey,
                onDependent: true,
                typeof(Resolution),
                propertyInfo: typeof(DeviceIssue).GetProperty("Resolution", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DeviceIssue).GetField("_resolution", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            // The inverse collection on Resolution uses the field _deviceIssues, spelled
            // differently from the deviceIssues field on ProblemCause. Each name must match its
            // own class.
            var deviceIssues = principalEntityType.AddNavigation("DeviceIssues",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<DeviceIssue>),
                propertyInfo: typeof(Resolution).GetProperty("DeviceIssues", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(Resolution).GetField("_deviceIssues", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey6(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // ResolveBeforeId links to a DeviceState principal, as the navigation type shows. With
            // SetNull, deleting that state clears the reference and keeps the issue.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ResolveBeforeId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            var resolveBefore = declaringEntityType.AddNavigation("ResolveBefore",
                runtimeForeignKey,
                onDependent: true,
                typeof(DeviceState),
                propertyInfo: typeof(DeviceIssueBase).GetProperty("ResolveBefore", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DeviceIssueBase).GetField("_resolveBefore", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey7(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // SrId is required and cascades, so deleting an SR deletes all of its DeviceIssue
            // rows. Each of those rows is unique per device through the composite index in Create.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SrId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true);

            var sr = declaringEntityType.AddNavigation("Sr",
                runtimeForeignKey,
                onDependent: true,
                typeof(SR),
                propertyInfo: typeof(DeviceIssueBase).GetProperty("Sr", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DeviceIssueBase).GetField("_sr", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            // The SR side exposes these issues as its Devices collection, backed by the field
            // devices. It holds DeviceIssue entities, not Device entities, as the ICollection type
            // argument shows.
            var devices = principalEntityType.AddNavigation("Devices",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<DeviceIssue>),
                propertyInfo: typeof(SR).GetProperty("Devices", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SR).GetField("devices", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            // Returning the foreign key lets the caller keep building relationships; the
            // navigation objects created above stay attached to the entity types and need not be
            // returned.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Call this after Create on the same entity type. It sets only relational mapping
        /// annotations and touches no properties, keys or relationships.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // A null function name, SQL query, view name and view schema mean the type is not
            // mapped to a function, a raw query or a view, only to the table named below.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the table in the database's default schema rather than a named
            // one.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Rows are read from and written to the table named DeviceIssue, which matches the
            // entity's class name.
            runtimeEntityType.AddAnnotation("Relational:TableName", "DeviceIssue");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
