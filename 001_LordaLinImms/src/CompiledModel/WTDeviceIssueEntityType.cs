/*
 * Builds the Entity Framework Core runtime metadata for WTDeviceIssue, an entity that links one WT
 * row to one DeviceIssue row. Create registers the entity with its six scalar properties, its
 * primary key and four indexes. CreateForeignKey1 and CreateForeignKey2 then add the two required,
 * cascading relationships and the navigations on both sides of each. CreateAnnotations maps the
 * entity to a table. The foreign-key methods find properties and keys by name, so Create must
 * already have run on this entity, and the principal types must already have their Id keys.
 */
using System.Collections.Generic;
using System.Reflection;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class WTDeviceIssueEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // These counts must match what is added to this entity afterwards: six AddProperty
            // calls below, two navigations on this entity (DeviceIssue and Wt, one from each
            // foreign-key method), two foreign keys, four AddIndex calls and one key. Adding or
            // removing a member means updating the matching number.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.WTDeviceIssue",
                typeof(WTDeviceIssue),
                baseEntityType,
                sharedClrType: false,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                indexerPropertyInfo: null,
                propertyCount: 6,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 4,
                keyCount: 1);

            // Id, SyncId and SyncStatus are declared on the base DataEntity, so their reflection
            // lookups search DataEntity. With DeclaredOnly, a search on WTDeviceIssue would not
            // find them. Id is generated by the store on insert. An Id still equal to the sentinel
            // 0 counts as not yet set, and changing Id after saving throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                valueGenerated: ValueGenerated.OnAdd,
                sentinel: 0L);

            // The field named here is the backing field of the auto-property. A value of 0 counts
            // as unset. This column is the dependent side of the relationship wired in
            // CreateForeignKey1.
            var deviceIssueId = runtimeEntityType.AddProperty(
                "DeviceIssueId",
                typeof(long),
                propertyInfo: typeof(WTDeviceIssue).GetProperty("DeviceIssueId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WTDeviceIssue).GetField("<DeviceIssueId>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0L);

            // Nullable, unlike the other long properties. index0 below makes it unique.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncId", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncStatus", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            // The sentinel is given as the provider value 0 and converted to a DataSyncStatus
            // value. A SyncStatus equal to it counts as not set.
            syncStatus.SetSentinelFromProviderValue(0);

            // Stored as a string of at most 36 characters. index1 below makes it unique.
            var uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(WTDeviceIssue).GetProperty("Uuid", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WTDeviceIssue).GetField("uuid", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                maxLength: 36);

            // The dependent column for the relationship wired in CreateForeignKey2. It is read
            // through the auto-property's backing field.
            var wtId = runtimeEntityType.AddProperty(
                "WtId",
                typeof(long),
                propertyInfo: typeof(WTDeviceIssue).GetProperty("WtId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WTDeviceIssue).GetField("<WtId>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0L);

            // The key on Id alone is what both foreign-key methods look up on their principal
            // types with FindKey, which shows the principals also use an Id key.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Single-column, non-unique index on DeviceIssueId. index2 leads with WtId, so
            // DeviceIssueId gets its own index here.
            var index = runtimeEntityType.AddIndex(
                new[] { deviceIssueId });

            var index0 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            var index1 = runtimeEntityType.AddIndex(
                new[] { uuid },
                unique: true);

            // The unique pair means a given WT can be linked to a given DeviceIssue at most once.
            // Inserting a duplicate pair is rejected by the database.
            var index2 = runtimeEntityType.AddIndex(
                new[] { wtId, deviceIssueId },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Links DeviceIssueId to DeviceIssue.Id as a required relationship. Cascade means deleting
        /// a DeviceIssue also deletes its link rows. The null-forgiving FindProperty and FindKey
        /// calls assume Create has run and that DeviceIssue has an Id key.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("DeviceIssueId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true);

            // Reference navigation from the link row to its DeviceIssue, accessed through the
            // device_issue field.
            declaringEntityType.AddNavigation("DeviceIssue",
                runtimeForeignKey,
                onDependent: true,
                typeof(DeviceIssue),
                propertyInfo: typeof(WTDeviceIssue).GetProperty("DeviceIssue", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WTDeviceIssue).GetField("device_issue", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            // The inverse collection on DeviceIssue, backed by the _wts field, holds every link
            // row for that issue.
            principalEntityType.AddNavigation("Wts",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<WTDeviceIssue>),
                propertyInfo: typeof(DeviceIssue).GetProperty("Wts", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DeviceIssue).GetField("_wts", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Same shape as CreateForeignKey1, but for WtId pointing at WT.Id. Deleting a WT cascades
        /// to its link rows.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("WtId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true);

            declaringEntityType.AddNavigation("Wt",
                runtimeForeignKey,
                onDependent: true,
                typeof(WT),
                propertyInfo: typeof(WTDeviceIssue).GetProperty("Wt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WTDeviceIssue).GetField("wt", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            // WT exposes its link rows as Devices, read through that auto-property's backing
            // field.
            principalEntityType.AddNavigation("Devices",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<WTDeviceIssue>),
                propertyInfo: typeof(WT).GetProperty("Devices", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WT).GetField("<Devices>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // The null annotations mean the entity has no function, explicit schema, SQL query or
            // view mapping, so it maps only to the table named WTDeviceIssue.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "WTDeviceIssue");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
