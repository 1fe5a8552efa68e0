/*
 * Builds the Entity Framework Core runtime metadata for the AssetContractHistory entity: its ten
 * mapped properties, primary key, five indexes, four foreign keys with their navigations, and its
 * relational table annotations. Create has to run first and its result is passed to the
 * CreateForeignKey methods, which look up properties such as "AssetId" by name on that type. Those
 * methods also need each principal type already built with a key on "Id". CreateAnnotations then
 * supplies the table mapping. Every property and navigation is read and written through a named
 * backing field, so each field name here has to match the entity classes exactly.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
using Microsoft.EntityFrameworkCore.Update;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// Holds only static builder methods and no state; each call adds metadata to the RuntimeModel
    /// or RuntimeEntityType it is given.
    /// </summary>
    [EntityFrameworkInternal]
    public class AssetContractHistoryEntityType
    {
        /// <summary>
        /// The property, navigation, foreign key, index and key counts match the members added in
        /// this file: ten AddProperty calls, four dependent-side navigations, four foreign keys,
        /// five AddIndex calls and one key. Adding or removing a member means updating the matching
        /// count. The inverse ContractHistories navigation is added to Asset, not here, so it is
        /// not counted. The change tracking strategy relies on the entity raising property changing
        /// and changed notifications, while original values are still kept for detecting changes.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.AssetContractHistory",
                typeof(global::LordaLin.Imms.Data.Entities.AssetContractHistory),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 10,
                navigationCount: 4,
                foreignKeyCount: 4,
                unnamedIndexCount: 5,
                keyCount: 1);

            // Id and its field "id" live on the DataEntity base class. DeclaredOnly makes
            // reflection search only the named type, so the lookup must target DataEntity rather
            // than AssetContractHistory. The sentinel 0L marks an unset key: a new row with Id 0
            // gets a store-generated value on insert, while a row with Id 42 is inserted with 42.
            // Because afterSaveBehavior is Throw, changing Id on a saved entity fails at
            // SaveChanges.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: false,
                sentinel: 0L,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                beforeSaveBehavior: PropertySaveBehavior.Save);

            // Uses the compiler-named backing field of an auto-property. Renaming the property or
            // giving it an explicit field changes that name, and this lookup no longer finds it.
            // Nullable, so a history row can exist without an asset; this column is the key used
            // by CreateForeignKey1.
            var assetId = runtimeEntityType.AddProperty(
                "AssetId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetContractHistory).GetProperty("AssetId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetContractHistory).GetField("<AssetId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save);

            // Same auto-property field pattern as AssetId; CreateForeignKey2 ties this nullable
            // column to Contract's Id.
            var contractId = runtimeEntityType.AddProperty(
                "ContractId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetContractHistory).GetProperty("ContractId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetContractHistory).GetField("<ContractId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save);

            // Values pass through DateTimeValueConverter between the entity's DateTime? and the
            // stored form. The conversion rules live in that class, and Start uses the same one,
            // so both columns are stored alike.
            var end = runtimeEntityType.AddProperty(
                "End",
                typeof(DateTime?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetContractHistory).GetProperty("End", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetContractHistory).GetField("end", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());

            // Nullable link to the AssetUpdate row tied to End; CreateForeignKey3 joins it to
            // AssetUpdate.Id.
            var endUpdateId = runtimeEntityType.AddProperty(
                "EndUpdateId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetContractHistory).GetProperty("EndUpdateId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetContractHistory).GetField("<EndUpdateId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save);

            // The only non-nullable property besides Id and SyncStatus. The sentinel false is the
            // CLR default, so an unassigned bool counts as not set.
            var ended = runtimeEntityType.AddProperty(
                "Ended",
                typeof(bool),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetContractHistory).GetProperty("Ended", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetContractHistory).GetField("ended", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: false,
                sentinel: false,
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save);

            // Shares DateTimeValueConverter with End; both are nullable, so a row may hold either
            // date, both, or neither.
            var start = runtimeEntityType.AddProperty(
                "Start",
                typeof(DateTime?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetContractHistory).GetProperty("Start", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetContractHistory).GetField("start", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());

            // Nullable link to the AssetUpdate row tied to Start, used by CreateForeignKey4.
            var startUpdateId = runtimeEntityType.AddProperty(
                "StartUpdateId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetContractHistory).GetProperty("StartUpdateId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetContractHistory).GetField("<StartUpdateId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save);

            // Inherited from DataEntity like Id, so the field lookup targets the base class; the
            // unique index below covers this column.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save);

            // Enum property inherited from DataEntity. No converter is set here, so the default
            // enum mapping applies.
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: false,
                valueGenerated: ValueGenerated.Never,
                afterSaveBehavior: PropertySaveBehavior.Save,
                beforeSaveBehavior: PropertySaveBehavior.Save);
            // The sentinel is given as the provider value 0 and converted back to a
            // DataSyncStatus, instead of being written as an enum literal.
            syncStatus.SetSentinelFromProviderValue(0);

            // Single-column key on Id; CreateForeignKey methods of other types that point at this
            // entity find this key through FindKey on "Id".
            var key = runtimeEntityType.AddKey(
                new[] { id });
            // Marks the key just built as primary, which makes Id the entity's identity for
            // tracking and for dependents.
            runtimeEntityType.SetPrimaryKey(key);

            // Non-unique index on each foreign key column, starting with AssetId, so several
            // history rows may share the same asset.
            runtimeEntityType.AddIndex(
                new[] { assetId });

            // Non-unique index for ContractId lookups; several rows may name the same contract.
            runtimeEntityType.AddIndex(
                new[] { contractId });

            // Index for EndUpdateId; rows are not limited to one per AssetUpdate.
            runtimeEntityType.AddIndex(
                new[] { endUpdateId });

            // Index for StartUpdateId, matching the one on EndUpdateId.
            runtimeEntityType.AddIndex(
                new[] { startUpdateId });

            // The only unique index, so two rows cannot hold the same non-null SyncId.
            runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // The returned type is the one later passed to the CreateForeignKey methods and
            // CreateAnnotations.
            return runtimeEntityType;
        }

        /// <summary>
        /// Links AssetId to the Asset key on "Id"; the null-forgiving lookups assume both
        /// properties and the principal key already exist. With Cascade, deleting an Asset deletes
        /// its history rows.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AssetId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            // Dependent-side reference from the history row to its Asset, read and written through
            // the "asset" field and not eager loaded.
            var asset = declaringEntityType.AddNavigation("Asset",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.Asset),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetContractHistory).GetProperty("Asset", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetContractHistory).GetField("asset", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                eagerLoaded: false);

            // Inverse collection on Asset, backed by its "_contractHistories" field. Of the four
            // foreign keys in this file, this is the only one given a principal-side navigation.
            var contractHistories = principalEntityType.AddNavigation("ContractHistories",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.AssetContractHistory>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Asset).GetProperty("ContractHistories", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Asset).GetField("_contractHistories", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                eagerLoaded: false);

            // Returned so the caller can keep the foreign key with the rest of the model.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Links ContractId to the Contract key on "Id" with Cascade delete. Only the
        /// dependent-side Contract navigation is added, so Contract gets no collection of history
        /// rows here.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ContractId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            // Reference to the owning Contract via the "contract" field, loaded only on request.
            var contract = declaringEntityType.AddNavigation("Contract",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.Contract),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetContractHistory).GetProperty("Contract", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetContractHistory).GetField("contract", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                eagerLoaded: false);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links EndUpdateId to AssetUpdate's "Id". AssetUpdate is also the principal in
        /// CreateForeignKey4, so the two relationships differ only by their column and navigation
        /// name.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey3(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("EndUpdateId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            // Reference to the AssetUpdate tied to End; with Cascade, deleting that update also
            // deletes this row.
            var endUpdate = declaringEntityType.AddNavigation("EndUpdate",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.AssetUpdate),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetContractHistory).GetProperty("EndUpdate", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetContractHistory).GetField("endUpdate", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                eagerLoaded: false);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links StartUpdateId to AssetUpdate's "Id" with Cascade delete, in parallel with
        /// CreateForeignKey3.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey4(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("StartUpdateId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            // Reference to the AssetUpdate tied to Start, read and written through the
            // "startUpdate" field.
            var startUpdate = declaringEntityType.AddNavigation("StartUpdate",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.AssetUpdate),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetContractHistory).GetProperty("StartUpdate", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AssetContractHistory).GetField("startUpdate", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                eagerLoaded: false);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Maps the entity to the "AssetContractHistory" table. A null schema leaves the default
        /// schema in effect, and the null function, SQL query and view entries keep it from being
        /// mapped to any of those. Renaming the table here changes the SQL that queries and saves
        /// use.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "AssetContractHistory");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
