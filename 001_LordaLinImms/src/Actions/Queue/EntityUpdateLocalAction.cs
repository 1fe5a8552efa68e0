/*
 * Collects the entities that a queued local update adds, updates or removes, then saves them
 * together and records each row's stored values from before and after the save. Subclasses
 * implement Execute and use the protected helpers to build files, custom-field values, form data,
 * activities and resource usages. Every entity they build is registered through TrackChanges in
 * UpdateRecords, which is keyed by object identity. SaveUpdateRecordsAsync is meant to run after
 * those helpers. Inside one transaction it first merges records so that each primary key has a
 * single instance, preferring one the context already tracks. It then attaches the entity graphs
 * with states taken from the records, reads the old rows, saves and commits, and finally reads the
 * new rows. The reflection helpers walk entity navigations to swap duplicate instances for their
 * canonical twins before anything is attached.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Models.Extensions;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;
using System.Diagnostics.CodeAnalysis;
using System.Collections;
using System.Reflection;
using DynamicData;
using System.Linq.Expressions;
using DataRow = LordaLin.Imms.Data.DataRow;

namespace LordaLin.Imms.Actions.Queue;

using EntityState = Microsoft.EntityFrameworkCore.EntityState;

/// <summary>
/// Subclasses produce the snapshot in Execute. Records added to UpdateRecords after
/// SaveUpdateRecordsAsync has run are not saved by that call, so the helpers must fill the records
/// first.
/// </summary>
public abstract class EntityUpdateLocalAction<TSnapshot> : IDataAction<TSnapshot> where TSnapshot : IServerUpdateSnapshot, IEntityUpdateSnapshot
{
    protected readonly IHasUserSession HasUserSession;
    public abstract Task<TSnapshot> Execute(DataContext dc, CancellationToken ct = default);
    /// <summary>
    /// Used to check whether a file's bytes exist in local storage under its digest before a queued
    /// file is accepted.
    /// </summary>
    protected IFileManager FileManager { get; }
    /// <summary>
    /// LoadUserAsync compares this with User.SyncId, not with the local Id.
    /// </summary>
    public long UserId { get; set; }
    public long EntityId { get; set; }
    public EntityCustomFieldsModel? CustomFields { get; set; }
    /// <summary>
    /// Keyed by reference, so two instances with the same primary key get separate records until
    /// CanonicalizeUpdateRecords merges them. The record objects are changed later in place:
    /// EntityId is refreshed after commit, and OldValue and NewValue are filled in around the save.
    /// </summary>
    protected IDictionary<DataEntity, EntityUpdateRecord> UpdateRecords { get; } = new Dictionary<DataEntity, EntityUpdateRecord>(ReferenceEqualityComparer<DataEntity>.Default);

    protected EntityUpdateLocalAction(IHasUserSession hasUserSession, IFileManager fileManager)
    {
        ArgumentNullException.ThrowIfNull(hasUserSession);
        ArgumentNullException.ThrowIfNull(fileManager);

        HasUserSession = hasUserSession;
        FileManager = fileManager;
    }

    /// <summary>
    /// Returns null when no local user has that SyncId. Virtual so that subclasses can load the
    /// user differently.
    /// </summary>
    protected virtual Task<User?> LoadUserAsync(DataContext dc, CancellationToken ct)
    {
        return dc.Set<User>().FirstOrDefaultAsync(it => it.SyncId == UserId, ct);
    }

    /// <summary>
    /// Returns the given record only when it has a positive Id and a row with that Id exists in its
    /// set; otherwise it returns null. For example, a record with Id 0 returns null without any
    /// query. AsNoTracking keeps the existence check from attaching anything to the context.
    /// </summary>
    protected static async Task<TStateUpdateRecord> ResolveExistingStateUpdateRecordAsync<TStateUpdateRecord>(DataContext dc, TStateUpdateRecord stateUpdateRecord, CancellationToken ct) where TStateUpdateRecord : StateUpdateRecord
    {
        if (stateUpdateRecord is not null && stateUpdateRecord.Id > 0 && await dc.Set<TStateUpdateRecord>().AsNoTracking().AnyAsync(it => it.Id == stateUpdateRecord.Id, ct))
            return stateUpdateRecord;

        // TStateUpdateRecord derives from StateUpdateRecord, a reference type, so default here is
        // null.
        return default!;
    }

    /// <summary>
    /// Registers an entity once; the first registration wins. Calling TrackChanges(Add, x) and then
    /// TrackChanges(Update, x) leaves x recorded as Add. EntityId is captured now, so a new entity
    /// records 0 until the post-commit step copies in the database Id. The same instance is
    /// returned, which lets callers register inside Select chains.
    /// </summary>
    [UnconditionalSuppressMessage("Trimming", "IL2072", Justification = "TEntity has DynamicallyAccessedMembers.All annotation, ensuring entity.GetType() preserves all required members")]
    protected virtual TEntity TrackChanges<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)] TEntity>(EntityUpdateType updateType, TEntity entity)
         where TEntity : DataEntity
    {
        if (UpdateRecords.ContainsKey(entity))
            return entity;

        UpdateRecords.Add(entity, new EntityUpdateRecord
        {
            EntityType = entity.GetType(),
            EntityId = entity.Id,
            UpdateType = updateType
        });

        return entity;
    }

    /// <summary>
    /// Maps each (CLR type, primary-key values) pair to the instance the context is already
    /// tracking. Detached entries, non-DataEntity entries and entries whose key is not set are
    /// skipped. If two entries produce the same key, TryAdd keeps the first one.
    /// </summary>
    private static Dictionary<TrackedEntityKey, DataEntity> BuildTrackedEntityLookup(DbContext dc)
    {
        var trackedEntityLookup = new Dictionary<TrackedEntityKey, DataEntity>();

        foreach (var entry in dc.ChangeTracker.Entries())
        {
            if (entry.State == EntityState.Detached
                || entry.Entity is not DataEntity trackedEntity
                || !TryCreateTrackedEntityKey(entry, out var key))
                continue;

            trackedEntityLookup.TryAdd(key, trackedEntity);
        }

        return trackedEntityLookup;
    }

    /// <summary>
    /// Builds a key from the entry's current primary-key values, read by property name. It returns
    /// false when the key is unset, when the type has no primary key, or when reading a value
    /// throws. Because it reads current values, a key changed in memory yields the changed value.
    /// </summary>
    private static bool TryCreateTrackedEntityKey(
        EntityEntry entry,
        [MaybeNullWhen(false)] out TrackedEntityKey key)
    {
        key = null;

        if (!entry.IsKeySet)
            return false;

        var primaryKey = entry.Metadata.FindPrimaryKey();

        if (primaryKey == null || !primaryKey.Properties.Any())
            return false;

        try
        {
            key = new TrackedEntityKey(
                entry.Metadata,
                primaryKey.Properties
                    .Select(p => entry.Property(p.Name).CurrentValue!)
                    .ToArray());
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// True only when a different instance already holds the same key. The same instance returns
    /// false, so its state can still be set. The TrackGraph callbacks use this to skip a node
    /// instead of attaching a second instance with a duplicate key, which EF Core refuses to track.
    /// </summary>
    private static bool IsEntityAlreadyTracked(
        IDictionary<TrackedEntityKey, DataEntity> trackedEntityLookup,
        EntityEntry entry)
    {
        if (!TryCreateTrackedEntityKey(entry, out var key))
            return false;

        return trackedEntityLookup.TryGetValue(key, out var existing)
            && !ReferenceEquals(existing, entry.Entity);
    }

    /// <summary>
    /// Called after a node's state has been set, so later nodes with the same key are recognised as
    /// duplicates during the same attach pass.
    /// </summary>
    private static void TrackEntityKey(
        IDictionary<TrackedEntityKey, DataEntity> trackedEntityLookup,
        EntityEntry entry)
    {
        if (entry.State == EntityState.Detached || entry.Entity is not DataEntity trackedEntity)
            return;

        if (!TryCreateTrackedEntityKey(entry, out var key))
            return;

        trackedEntityLookup.TryAdd(key, trackedEntity);
    }

    /// <summary>
    /// The inverse identity test of IsEntityAlreadyTracked: true only when this exact instance is
    /// the one stored under its key.
    /// </summary>
    private static bool IsSameEntityAlreadyTracked(
        IReadOnlyDictionary<TrackedEntityKey, DataEntity> trackedEntityLookup,
        EntityEntry entry)
    {
        if (!TryCreateTrackedEntityKey(entry, out var key))
            return false;

        return trackedEntityLookup.TryGetValue(key, out var existing)
            && ReferenceEquals(existing, entry.Entity);
    }

    /// <summary>
    /// Picks the instance that stands for this key in the following order: the one the context
    /// tracks, then the first untracked instance met with that key during this pass, then this
    /// entity, which is stored as pending. For example, two detached Contract objects with Id 5 and
    /// no tracked twin: the first becomes pending and the second resolves to the first. A keyless
    /// entity resolves to itself.
    /// </summary>
    private static DataEntity GetCanonicalEntity(
        IReadOnlyDictionary<TrackedEntityKey, DataEntity> trackedEntityLookup,
        IDictionary<TrackedEntityKey, DataEntity> pendingEntityLookup,
        EntityEntry entry,
        DataEntity entity)
    {
        if (!TryCreateTrackedEntityKey(entry, out var key))
            return entity;

        if (trackedEntityLookup.TryGetValue(key, out var trackedEntity))
            return trackedEntity;

        if (pendingEntityLookup.TryGetValue(key, out var pendingEntity))
            return pendingEntity;

        pendingEntityLookup.Add(key, entity);
        return entity;
    }

    /// <summary>
    /// Recursively walks the entity's navigations and returns the canonical instance for each
    /// entity it reaches. normalizedEntities memoises results by reference, which ends cycles.
    /// Reference navigations on the canonical entity are repointed to canonical children, and
    /// collection navigations are handled by NormalizeCollectionNavigation. When mergeTrackedValues
    /// is set, values from Update-registered duplicates are copied onto their canonical twins.
    /// </summary>
    [RequiresUnreferencedCode("Uses reflection to normalize entity graph collection navigations")]
    private static DataEntity? NormalizeTrackedEntityGraph(
        DbContext dc,
        IReadOnlyDictionary<TrackedEntityKey, DataEntity> trackedEntityLookup,
        IDictionary<TrackedEntityKey, DataEntity> pendingEntityLookup,
        DataEntity? entity,
        bool mergeTrackedValues,
        IDictionary<DataEntity, DataEntity> normalizedEntities,
        ISet<DataEntity> mergeTrackedValueEntities,
        ISet<DataEntity> mergedTrackedValueEntities)
    {
        if (entity is null)
            return null;

        // A revisit still attempts the merge, because the same entity may be reached again from a
        // record that has merging enabled.
        if (normalizedEntities.TryGetValue(entity, out var normalizedEntity))
        {
            MergeTrackedValuesIfNeeded(dc, normalizedEntity, entity, mergeTrackedValues, mergeTrackedValueEntities, mergedTrackedValueEntities);
            return normalizedEntity;
        }

        var entry = dc.Entry(entity);
        var canonicalEntity = GetCanonicalEntity(trackedEntityLookup, pendingEntityLookup, entry, entity);
        MergeTrackedValuesIfNeeded(dc, canonicalEntity, entity, mergeTrackedValues, mergeTrackedValueEntities, mergedTrackedValueEntities);
        // Memoised before the navigations are walked, so a child's back-reference to this entity
        // hits the memo instead of recursing without end.
        normalizedEntities[entity] = canonicalEntity;

        // Navigations are read from the source entity, because the source is the instance that
        // carries the incoming values.
        foreach (var navigation in entry.Metadata.GetNavigations())
        {
            var propertyInfo = navigation.PropertyInfo;

            if (propertyInfo is null || !propertyInfo.CanRead)
                continue;

            if (navigation.IsCollection)
            {
                NormalizeCollectionNavigation(
                    dc,
                    trackedEntityLookup,
                    pendingEntityLookup,
                    canonicalEntity,
                    entity,
                    propertyInfo,
                    mergeTrackedValues,
                    normalizedEntities,
                    mergeTrackedValueEntities,
                    mergedTrackedValueEntities);
                continue;
            }

            // Only reference navigations typed as DataEntity are followed here.
            if (!typeof(DataEntity).IsAssignableFrom(propertyInfo.PropertyType))
                continue;

            if (propertyInfo.GetValue(entity) is not DataEntity childEntity)
                continue;

            var normalizedChild = NormalizeTrackedEntityGraph(
                dc,
                trackedEntityLookup,
                pendingEntityLookup,
                childEntity,
                mergeTrackedValues,
                normalizedEntities,
                mergeTrackedValueEntities,
                mergedTrackedValueEntities);

            // The property is written only when it is writable and would actually change. When the
            // canonical entity is the source itself, this swaps a duplicate child for its
            // canonical twin.
            if (normalizedChild is not null && propertyInfo.CanWrite && !ReferenceEquals(propertyInfo.GetValue(canonicalEntity), normalizedChild))
                propertyInfo.SetValue(canonicalEntity, normalizedChild);
        }

        return canonicalEntity;
    }

    /// <summary>
    /// Normalizes every DataEntity item in a collection. When the owner is its own canonical
    /// instance, duplicate items are swapped in place. Otherwise the items stay in the source's
    /// collection, and every reference to the source inside each item's graph is rewritten to point
    /// at the canonical owner.
    /// </summary>
    [RequiresUnreferencedCode("Uses reflection to normalize entity graph collection navigations")]
    private static void NormalizeCollectionNavigation(
        DbContext dc,
        IReadOnlyDictionary<TrackedEntityKey, DataEntity> trackedEntityLookup,
        IDictionary<TrackedEntityKey, DataEntity> pendingEntityLookup,
        DataEntity canonicalEntity,
        DataEntity sourceEntity,
        PropertyInfo propertyInfo,
        bool mergeTrackedValues,
        IDictionary<DataEntity, DataEntity> normalizedEntities,
        ISet<DataEntity> mergeTrackedValueEntities,
        ISet<DataEntity> mergedTrackedValueEntities)
    {
        // The items are copied to an array first, because ReplaceCollectionEntity changes the
        // collection during the loop.
        if (!TrySnapshotCollectionNavigationEntities(sourceEntity, propertyInfo, out var collection, out var childEntities))
            return;

        foreach (var childEntity in childEntities)
        {
            var normalizedChild = NormalizeTrackedEntityGraph(
                dc,
                trackedEntityLookup,
                pendingEntityLookup,
                childEntity,
                mergeTrackedValues,
                normalizedEntities,
                mergeTrackedValueEntities,
                mergedTrackedValueEntities);

            if (ReferenceEquals(canonicalEntity, sourceEntity))
            {
                if (!ReferenceEquals(childEntity, normalizedChild))
                    ReplaceCollectionEntity(collection, childEntity, normalizedChild!);

                continue;
            }

            ReplaceEntityReferencesInGraph(
                dc,
                normalizedChild!,
                sourceEntity,
                canonicalEntity,
                new HashSet<DataEntity>(ReferenceEqualityComparer<DataEntity>.Default));
        }
    }

    /// <summary>
    /// Depth-first rewrite of every reference to oldEntity into newEntity, covering both reference
    /// and collection navigations. The visited set compares by reference and stops cycles. After a
    /// swap inside a collection, the walk continues into newEntity.
    /// </summary>
    [RequiresUnreferencedCode("Uses reflection to rewrite collection navigation items")]
    private static void ReplaceEntityReferencesInGraph(
        DbContext dc,
        DataEntity entity,
        DataEntity oldEntity,
        DataEntity newEntity,
        ISet<DataEntity> visited)
    {
        if (entity is null || !visited.Add(entity))
            return;

        foreach (var navigation in dc.Entry(entity).Metadata.GetNavigations())
        {
            var propertyInfo = navigation.PropertyInfo;

            if (propertyInfo is null || !propertyInfo.CanRead)
                continue;

            if (navigation.IsCollection)
            {
                if (!TrySnapshotCollectionNavigationEntities(entity, propertyInfo, out var collection, out var childEntities))
                    continue;

                foreach (var collectionChild in childEntities)
                {
                    if (ReferenceEquals(collectionChild, oldEntity))
                    {
                        ReplaceCollectionEntity(collection, collectionChild, newEntity);
                        ReplaceEntityReferencesInGraph(dc, newEntity, oldEntity, newEntity, visited);
                        continue;
                    }

                    ReplaceEntityReferencesInGraph(dc, collectionChild, oldEntity, newEntity, visited);
                }

                continue;
            }

            if (!typeof(DataEntity).IsAssignableFrom(propertyInfo.PropertyType))
                continue;

            if (propertyInfo.GetValue(entity) is not DataEntity childEntity)
                continue;

            // A read-only reference property keeps oldEntity, but the walk still descends into it.
            if (ReferenceEquals(childEntity, oldEntity) && propertyInfo.CanWrite)
            {
                propertyInfo.SetValue(entity, newEntity);
                childEntity = newEntity;
            }

            ReplaceEntityReferencesInGraph(dc, childEntity, oldEntity, newEntity, visited);
        }
    }

    /// <summary>
    /// Removes oldEntity and adds newEntity unless newEntity is already present, so a list does not
    /// end up holding newEntity twice. Nothing happens when both are the same instance or when no
    /// suitable ICollection&lt;T&gt; is found.
    /// </summary>
    [RequiresUnreferencedCode("Uses reflection to rewrite collection navigation items")]
    private static void ReplaceCollectionEntity(object collection, DataEntity oldEntity, DataEntity newEntity)
    {
        if (ReferenceEquals(oldEntity, newEntity) || !TryGetCollectionMethods(
            collection,
            oldEntity,
            newEntity,
            out _,
            out var containsMethod,
            out var removeMethod,
            out var addMethod)) return;

        removeMethod!.Invoke(collection, [oldEntity]);

        if (containsMethod?.Invoke(collection, [newEntity]) is not true)
            addMethod!.Invoke(collection, [newEntity]);
    }

    /// <summary>
    /// Finds the ICollection&lt;T&gt;, among the collection's interfaces or its own type, whose T
    /// accepts both entity runtime types. For example, a HashSet&lt;Activity&gt; holding two
    /// Activity instances matches ICollection&lt;Activity&gt;. It returns false when there is no
    /// such interface, or when Add or Remove cannot be found.
    /// </summary>
    [RequiresUnreferencedCode("Uses reflection to rewrite collection navigation items")]
    private static bool TryGetCollectionMethods(
        object collection,
        DataEntity oldEntity,
        DataEntity newEntity,
        out Type collectionInterface,
        out MethodInfo? containsMethod,
        out MethodInfo? removeMethod,
        out MethodInfo? addMethod)
    {
        var collectionType = collection.GetType();

        collectionInterface = collectionType
            .GetInterfaces()
            .Append(collectionType)
            .FirstOrDefault(it =>
                it.IsGenericType
                && it.GetGenericTypeDefinition() == typeof(ICollection<>)
                && it.GenericTypeArguments[0].IsAssignableFrom(oldEntity.GetType())
                && it.GenericTypeArguments[0].IsAssignableFrom(newEntity.GetType()))!;

        if (collectionInterface is not null)
        {
            containsMethod = collectionInterface.GetMethod(nameof(ICollection<>.Contains));
            removeMethod = collectionInterface.GetMethod(nameof(ICollection<>.Remove));
            addMethod = collectionInterface.GetMethod(nameof(ICollection<>.Add));
        }
        else
        {
            containsMethod = null!;
            removeMethod = null!;
            addMethod = null!;
        }

        return addMethod is not null && (removeMethod is not null || ReferenceEquals(oldEntity, newEntity));
    }

    /// <summary>
    /// Copies a duplicate's scalar values onto the canonical entity. This happens only when merging
    /// is on, the two are different instances, the duplicate was registered as Update, and it has
    /// not been merged before; the Add on the set fails on a repeat. SetValues changes the current
    /// values of the canonical entry, so EF Core marks the differing properties as modified. Owned
    /// references are merged afterwards.
    /// </summary>
    private static void MergeTrackedValuesIfNeeded(
        DbContext dc,
        DataEntity canonicalEntity,
        DataEntity sourceEntity,
        bool mergeTrackedValues,
        ISet<DataEntity> mergeTrackedValueEntities,
        ISet<DataEntity> mergedTrackedValueEntities)
    {
        if (!mergeTrackedValues || ReferenceEquals(canonicalEntity, sourceEntity) || !mergeTrackedValueEntities.Contains(sourceEntity) || !mergedTrackedValueEntities.Add(sourceEntity))
            return;

        var canonicalEntry = dc.Entry(canonicalEntity);
        canonicalEntry.CurrentValues.SetValues(sourceEntity);
        MergeOwnedNavigationValues(dc, dc.Entry(canonicalEntity), sourceEntity, canonicalEntry.Metadata);
    }

    /// <summary>
    /// For each single owned navigation: a null source value clears the canonical reference.
    /// Otherwise a canonical owned instance is created when missing, which needs a parameterless
    /// constructor, its scalar values are copied, and nested owned types are handled recursively.
    /// </summary>
    private static void MergeOwnedNavigationValues(
        DbContext dc,
        EntityEntry canonicalEntry,
        object sourceEntity,
        IEntityType sourceEntityType)
    {
        var ownedNavigations = sourceEntityType.GetNavigations().Where(it => it.TargetEntityType.IsOwned() && !it.IsCollection);

        foreach (var navigation in ownedNavigations)
        {
            var propertyInfo = navigation.PropertyInfo;

            if (propertyInfo is null || !propertyInfo.CanRead)
                continue;

            var sourceValue = propertyInfo.GetValue(sourceEntity);
            var canonicalReference = canonicalEntry.Reference(navigation.Name);

            if (sourceValue is null)
            {
                canonicalReference.CurrentValue = null;
                continue;
            }

            var canonicalValue = canonicalReference.CurrentValue;

            if (canonicalValue is null)
            {
                canonicalValue = Activator.CreateInstance(navigation.TargetEntityType.ClrType)
                    ?? throw new InvalidOperationException($"Could not create owned entity {navigation.TargetEntityType.ClrType}.");

                canonicalReference.CurrentValue = canonicalValue;
            }

            var canonicalOwnedEntry = dc.Entry(canonicalValue);
            canonicalOwnedEntry.CurrentValues.SetValues(sourceValue);
            MergeOwnedNavigationValues(dc, canonicalOwnedEntry, sourceValue, navigation.TargetEntityType);
        }
    }

    /// <summary>
    /// Runs only for updated entities that were not already tracked as the same instance. For each
    /// one, owned references whose value is null are handled by the overload below.
    /// </summary>
    private static async Task ClearNullOwnedReferenceValuesAsync(DbContext dc, IEnumerable<DataEntity> updatedEntities, CancellationToken ct)
    {
        foreach (var entity in updatedEntities)
        {
            await ClearNullOwnedReferenceValuesAsync(dc, dc.Entry(entity), entity, dc.Entry(entity).Metadata, ct);
        }
    }

    /// <summary>
    /// For an owned reference whose source value is null, a placeholder owned instance is attached
    /// when none is present, so the reference has a target entry. That entry is marked Deleted and
    /// the reference is then cleared. Owned references that are present are descended into, so
    /// nested owned values are treated the same way.
    /// </summary>
    private static async Task ClearNullOwnedReferenceValuesAsync(
        DbContext dc,
        EntityEntry canonicalEntry,
        object sourceEntity,
        IEntityType sourceEntityType,
        CancellationToken ct)
    {
        var ownedNavigations = sourceEntityType.GetNavigations().Where(it => it.TargetEntityType.IsOwned() && !it.IsCollection);

        foreach (var navigation in ownedNavigations)
        {
            var propertyInfo = navigation.PropertyInfo;

            if (propertyInfo is null || !propertyInfo.CanRead)
                continue;

            var canonicalReference = canonicalEntry.Reference(navigation.Name);
            var sourceValue = propertyInfo.GetValue(sourceEntity);

            if (sourceValue is not null)
            {
                if (canonicalReference.CurrentValue is not null)
                    await ClearNullOwnedReferenceValuesAsync(dc, dc.Entry(canonicalReference.CurrentValue), sourceValue, navigation.TargetEntityType, ct);

                continue;
            }

            if (canonicalReference.CurrentValue is null)
            {
                canonicalReference.CurrentValue = Activator.CreateInstance(navigation.TargetEntityType.ClrType)
                    ?? throw new InvalidOperationException($"Could not create owned entity {navigation.TargetEntityType.ClrType}.");
            }

            if (canonicalReference.TargetEntry is not null)
                canonicalReference.TargetEntry.State = EntityState.Deleted;

            canonicalReference.CurrentValue = null;
        }
    }

    /// <summary>
    /// Rebuilds UpdateRecords so that each key is the canonical instance for its primary key.
    /// Records that resolve to the same instance are merged, and the higher-priority update type is
    /// kept. For example, an Update record on a detached Task with Id 7, while the context tracks
    /// another Task 7, has its values copied onto the tracked Task and is re-keyed to it. It
    /// iterates over a copy because the dictionary is replaced at the end.
    /// </summary>
    [RequiresUnreferencedCode("Uses reflection to normalize entity graph collection navigations")]
    private void CanonicalizeUpdateRecords(DataContext dc)
    {
        var trackedEntityLookup = BuildTrackedEntityLookup(dc);
        var pendingEntityLookup = new Dictionary<TrackedEntityKey, DataEntity>();
        var normalizedEntities = new Dictionary<DataEntity, DataEntity>(ReferenceEqualityComparer<DataEntity>.Default);
        var updatedCollectionEntities = new Dictionary<DataEntity, EntityUpdateRecord>(ReferenceEqualityComparer<DataEntity>.Default);
        // Only instances registered as Update give their values to a canonical twin, so Add or
        // Remove duplicates never overwrite tracked values.
        var mergeTrackedValueEntities = UpdateRecords
            .Where(it => it.Value.UpdateType == EntityUpdateType.Update)
            .Select(it => it.Key)
            .ToHashSet(ReferenceEqualityComparer<DataEntity>.Default);
        var mergedTrackedValueEntities = new HashSet<DataEntity>(ReferenceEqualityComparer<DataEntity>.Default);

        foreach (var (entity, updateRecord) in UpdateRecords.ToArray())
        {
            var canonicalEntity = NormalizeTrackedEntityGraph(
                dc,
                trackedEntityLookup,
                pendingEntityLookup,
                entity,
                updateRecord.UpdateType == EntityUpdateType.Update,
                normalizedEntities,
                mergeTrackedValueEntities,
                mergedTrackedValueEntities);

            if (canonicalEntity is null)
                continue;

            AddOrMergeCanonicalRecord(updatedCollectionEntities, canonicalEntity, updateRecord);

            // When an Update's instance was replaced, its collection children hang off the
            // discarded instance. They are moved over to the canonical owner and may get records
            // of their own.
            if (!ReferenceEquals(canonicalEntity, entity) && updateRecord.UpdateType == EntityUpdateType.Update)
            {
                PromoteCollectionChildrenToCanonicalRecords(
                    dc,
                    trackedEntityLookup,
                    pendingEntityLookup,
                    entity,
                    canonicalEntity,
                    normalizedEntities,
                    mergeTrackedValueEntities,
                    mergedTrackedValueEntities,
                    updatedCollectionEntities);
            }
        }

        // Records whose instance was normalized away are dropped here, and their data survives
        // under the canonical key.
        UpdateRecords.Clear();
        updatedCollectionEntities.ForAll(it => UpdateRecords.Add(it.Key, it.Value));
    }

    /// <summary>
    /// Normalizes each child in the source's collections with merging turned on, and repoints the
    /// child's references from the source to the canonical owner. A child gets a record only when
    /// TryGetPromotedCollectionChildUpdateType accepts it. That record is merged with any record
    /// already held for the same instance.
    /// </summary>
    [RequiresUnreferencedCode("Uses reflection to normalize entity graph collection navigations")]
    private void PromoteCollectionChildrenToCanonicalRecords(
        DataContext dc,
        IReadOnlyDictionary<TrackedEntityKey, DataEntity> trackedEntityLookup,
        IDictionary<TrackedEntityKey, DataEntity> pendingEntityLookup,
        DataEntity sourceEntity,
        DataEntity canonicalEntity,
        IDictionary<DataEntity, DataEntity> normalizedEntities,
        ISet<DataEntity> mergeTrackedValueEntities,
        ISet<DataEntity> mergedTrackedValueEntities,
        IDictionary<DataEntity, EntityUpdateRecord> canonicalRecords)
    {
        foreach (var navigation in dc.Entry(sourceEntity).Metadata.GetNavigations())
        {
            if (!navigation.IsCollection)
                continue;

            var propertyInfo = navigation.PropertyInfo;

            if (propertyInfo is null || !propertyInfo.CanRead)
                continue;

            if (!TrySnapshotCollectionNavigationEntities(sourceEntity, propertyInfo, out var collection, out var childEntities))
                continue;

            foreach (var childEntity in childEntities)
            {
                var normalizedChild = NormalizeTrackedEntityGraph(
                    dc,
                    trackedEntityLookup,
                    pendingEntityLookup,
                    childEntity,
                    true,
                    normalizedEntities,
                    mergeTrackedValueEntities,
                    mergedTrackedValueEntities);

                if (normalizedChild is null)
                    continue;

                ReplaceEntityReferencesInGraph(
                    dc,
                    normalizedChild,
                    sourceEntity,
                    canonicalEntity,
                    new HashSet<DataEntity>(ReferenceEqualityComparer<DataEntity>.Default));

                if (!TryGetPromotedCollectionChildUpdateType(dc, childEntity, normalizedChild, out var childUpdateType))
                    continue;

                AddOrMergeCanonicalRecord(
                    canonicalRecords,
                    normalizedChild,
                    new EntityUpdateRecord
                    {
                        EntityType = normalizedChild.GetType(),
                        EntityId = normalizedChild.Id,
                        UpdateType = childUpdateType
                    });
            }
        }
    }

    /// <summary>
    /// Reads a collection navigation and copies its DataEntity items to an array; items of other
    /// types are ignored. A null value, or one that is not enumerable, returns false. Any exception
    /// is passed to ExceptionHandler.OnIgnoredException as an InvalidDataException naming the type,
    /// the SyncId or else the Id, and the property, and the method then returns false.
    /// </summary>
    [RequiresUnreferencedCode("Uses reflection to snapshot collection navigation items")]
    private static bool TrySnapshotCollectionNavigationEntities(
        DataEntity ownerEntity,
        PropertyInfo propertyInfo,
        out object collection,
        out DataEntity[] entities)
    {
        ArgumentNullException.ThrowIfNull(ownerEntity);
        ArgumentNullException.ThrowIfNull(propertyInfo);

        try
        {
            if (propertyInfo.GetValue(ownerEntity) is not IEnumerable enumerable)
            {
                collection = null!;
                entities = [];
                return false;
            }

            var resolvedEntities = new List<DataEntity>();

            foreach (var value in enumerable)
            {
                if (value is DataEntity dataEntity)
                    resolvedEntities.Add(dataEntity);
            }

            collection = enumerable;
            entities = resolvedEntities.ToArray();
            return true;
        }
        catch (Exception ex)
        {
            ExceptionHandler.OnIgnoredException(new InvalidDataException(
                $"{ownerEntity.GetType()}[{ownerEntity.SyncId ?? ownerEntity.Id}].{propertyInfo.Name}", ex));
            collection = null!;
            entities = [];
            return false;
        }
    }

    /// <summary>
    /// A child whose original instance has Id 0 is treated as new (Add). A child whose canonical
    /// entry is already Modified is treated as Update. Any other child gets no record; the Add
    /// written to updateType is then ignored by the caller.
    /// </summary>
    private static bool TryGetPromotedCollectionChildUpdateType(DbContext dc, DataEntity childEntity, DataEntity canonicalChild, out EntityUpdateType updateType)
    {
        if (childEntity.Id == 0)
        {
            updateType = EntityUpdateType.Add;
            return true;
        }

        if (dc.Entry(canonicalChild).State == EntityState.Modified)
        {
            updateType = EntityUpdateType.Update;
            return true;
        }

        updateType = EntityUpdateType.Add;
        return false;
    }

    /// <summary>
    /// The merged record keeps the existing EntityType, the first non-zero EntityId, the
    /// higher-priority update type, and the first non-null OldValue and NewValue. For example, an
    /// existing Add with EntityId 0 merged with an incoming Update with EntityId 12 gives Update
    /// with EntityId 12. A new record object replaces the old one.
    /// </summary>
    private static void AddOrMergeCanonicalRecord(
        IDictionary<DataEntity, EntityUpdateRecord> canonicalRecords,
        DataEntity canonicalEntity,
        EntityUpdateRecord record)
    {
        if (canonicalRecords.TryGetValue(canonicalEntity, out var existingRecord))
        {
            canonicalRecords[canonicalEntity] = new EntityUpdateRecord
            {
                EntityType = existingRecord.EntityType,
                EntityId = existingRecord.EntityId != 0 ? existingRecord.EntityId : record.EntityId,
                UpdateType = ResolveCanonicalUpdateType(existingRecord.UpdateType, record.UpdateType),
                OldValue = existingRecord.OldValue ?? record.OldValue,
                NewValue = existingRecord.NewValue ?? record.NewValue,
            };
        }
        else
        {
            canonicalRecords[canonicalEntity] = record;
        }
    }

    private static EntityUpdateType ResolveCanonicalUpdateType(EntityUpdateType existingType, EntityUpdateType incomingType)
    {
        return GetUpdateTypePriority(incomingType) > GetUpdateTypePriority(existingType)
            ? incomingType
            : existingType;
    }

    /// <summary>
    /// The order is Add &lt; Update &lt; Remove, so a Remove outranks anything merged with it. Any
    /// other enum value throws.
    /// </summary>
    private static int GetUpdateTypePriority(EntityUpdateType updateType)
    {
        return updateType switch
        {
            EntityUpdateType.Add => 0,
            EntityUpdateType.Update => 1,
            EntityUpdateType.Remove => 2,
            _ => throw new ArgumentOutOfRangeException(nameof(updateType), updateType, null)
        };
    }

    /// <summary>
    /// Only a boxed long stored under "SyncId" in a DataRow counts; any other value type or a
    /// missing column gives null.
    /// </summary>
    private static long? GetSyncId(object? value)
    {
        return value is DataRow record && record.TryGetValue("SyncId", out var syncIdValue) && syncIdValue is long syncId
            ? syncId
            : null;
    }

    /// <summary>
    /// Attaches each updated entity's graph. EF Core's TrackGraph does not walk below a node whose
    /// state the callback leaves unset. So returning early for a duplicate-key node both keeps the
    /// duplicate out and skips everything beneath it.
    /// </summary>
    private void TrackUpdatedEntityGraph(
        DataContext dc,
        IReadOnlyCollection<DataEntity> updatedEntities,
        IDictionary<TrackedEntityKey, DataEntity> trackedEntityLookup)
    {
        updatedEntities.ForAll(entity =>
        {
            dc.ChangeTracker.TrackGraph(entity, node =>
            {
                // Owned nodes follow the state of the entry they were reached from, so owned
                // values are written together with their owner. Any other source state maps to
                // Unchanged.
                if (node.Entry.Metadata.IsOwned())
                {
                    node.Entry.State = node.SourceEntry?.State switch
                    {
                        EntityState.Added => EntityState.Added,
                        EntityState.Deleted => EntityState.Deleted,
                        EntityState.Modified => EntityState.Modified,
                        _ => EntityState.Unchanged
                    };
                    return;
                }

                if (node.Entry.Entity is not DataEntity dataEntity || IsEntityAlreadyTracked(trackedEntityLookup, node.Entry))
                    return;

                if (UpdateRecords.TryGetValue(dataEntity, out var record))
                {
                    node.Entry.State = record.UpdateType switch
                    {
                        EntityUpdateType.Add => node.Entry.IsKeySet && !node.Entry.Metadata.IsOwned() ? EntityState.Unchanged : EntityState.Added,
                        EntityUpdateType.Update => EntityState.Modified,
                        EntityUpdateType.Remove => EntityState.Deleted,
                        _ => throw new ArgumentOutOfRangeException(record.UpdateType.ToString())
                    };
                    TrackEntityKey(trackedEntityLookup, node.Entry);
                    return;
                }

                // Nodes that were reached but have no record attach as Unchanged when their key is
                // set, and as Added otherwise.
                node.Entry.State = node.Entry.IsKeySet && !node.Entry.Metadata.IsOwned() ? EntityState.Unchanged : EntityState.Added;
                TrackEntityKey(trackedEntityLookup, node.Entry);
            });
        });
    }

    /// <summary>
    /// Does nothing when no records exist. The order matters: canonicalize, attach the Add graphs,
    /// attach the Update graphs, clear null owned values, mark removals, register changes that
    /// nothing recorded, read old rows, save, commit, then refresh Ids and read new rows. The old
    /// rows must be read before the save overwrites them.
    /// </summary>
    protected virtual async Task SaveUpdateRecordsAsync(DataContext dc, CancellationToken ct)
    {
        if (UpdateRecords.Count > 0)
        {
            await using var trx = await dc.BeginTransactionAsync(ct);

            // Must run before anything is attached, so that only canonical instances reach the
            // change tracker.
            CanonicalizeUpdateRecords(dc);

            // Built again from the context as it stands now. It then grows through TrackEntityKey
            // as each graph is attached.
            var trackedEntityLookup = BuildTrackedEntityLookup(dc);
            var addedEntities = UpdateRecords.Where(it => it.Value.UpdateType == EntityUpdateType.Add).Select(it => it.Key).ToArray();

            addedEntities.ForAll(entity =>
            {
                dc.ChangeTracker.TrackGraph(entity, node =>
                {
                    if (node.Entry.Entity is DataEntity && IsEntityAlreadyTracked(trackedEntityLookup, node.Entry))
                        return;
                    node.Entry.State = node.Entry.IsKeySet && !node.Entry.Metadata.IsOwned() ? EntityState.Unchanged : EntityState.Added;
                    TrackEntityKey(trackedEntityLookup, node.Entry);
                });
            });

            var updatedEntities = UpdateRecords.Where(it => it.Value.UpdateType == EntityUpdateType.Update).Select(it => it.Key).ToArray();
            // Computed before TrackUpdatedEntityGraph changes any states. Entities already tracked
            // as the same instance are left out of the owned-value clearing.
            var untrackedUpdatedEntities = updatedEntities.Where(it => !IsSameEntityAlreadyTracked(trackedEntityLookup, dc.Entry(it))).ToArray();

            TrackUpdatedEntityGraph(dc, updatedEntities, trackedEntityLookup);
            await ClearNullOwnedReferenceValuesAsync(dc, untrackedUpdatedEntities, ct);

            var removedEntities = UpdateRecords.Where(it => it.Value.UpdateType == EntityUpdateType.Remove).Select(it => it.Key).ToArray();
            // EF Core's RemoveRange attaches untracked entities and marks each of them Deleted.
            dc.RemoveRange(removedEntities);

            var entries = dc.ChangeTracker.Entries()
                .Where(it => it.State is EntityState.Added or EntityState.Modified or EntityState.Deleted)
                .Where(it => it.Entity is DataEntity)
                .ToList();

            var changedEntries = new List<(EntityEntry Entry, DataEntity Entity, EntityUpdateRecord UpdateRecord)>();

            foreach (var entry in entries)
            {
                var entity = (DataEntity)entry.Entity;

                // Covers changes that no helper registered, such as nodes reached while attaching
                // graphs. They get a record derived from their state, plus a warning, so their row
                // values are captured like the rest.
                if (!UpdateRecords.TryGetValue(entity, out var record))
                {
                    Logging.GetLogger(GetType()).LogWarning("Untracked changes detected: {Entry}", entry.DebugView.ShortView);
                    var updateType = entry.State switch
                    {
                        EntityState.Added => EntityUpdateType.Add,
                        EntityState.Modified => EntityUpdateType.Update,
                        EntityState.Deleted => EntityUpdateType.Remove,
                        var it => throw new ArgumentOutOfRangeException(it.ToString())
                    };
                    TrackChanges(updateType, entity);
                    record = UpdateRecords[entity];
                }

                // Only Modified and Deleted rows have a stored version to read; Added rows have
                // none yet.
                if (entry.State is EntityState.Modified or EntityState.Deleted)
                    changedEntries.Add((entry, entity, record));
            }

            {
                // Grouped by entity type so that each type needs one ReadRowsAsync call. An
                // EntityId missing from the returned map leaves OldValue null.
                var entities = changedEntries.GroupBy(it => it.UpdateRecord.EntityType);

                foreach (var group in entities)
                {
                    var type = group.First().UpdateRecord.EntityType;
                    var oldValueMap = await dc.ReadRowsAsync(type, group.Select(it => it.UpdateRecord.EntityId), ct);

                    foreach (var (entry, entity, record) in group)
                    {
                        record.OldValue = oldValueMap.GetValueOrDefault(record.EntityId);

                        var oldSyncId = GetSyncId(record.OldValue);

                        // A Modified entity with no SyncId inherits the stored row's SyncId, so
                        // the save keeps it. For example, a stored SyncId of 42 and an entity
                        // SyncId of null gives 42.
                        if (entry.State == EntityState.Modified && entity.SyncId is null && oldSyncId is not null)
                            entity.SyncId = oldSyncId.Value;
                    }
                }
            }

            await dc.SaveChangesWithCycleBreakerAsync(ct);

            // The new-value reads below happen only after a successful save and commit.
            await trx.CommitAsync(ct);

            {
                // Ids generated on save are now on the entities. They are copied into the records
                // so the reads use real Ids: an Add record with EntityId 0 whose entity became Id
                // 118 reads row 118. Remove records get no NewValue.
                var newEntities = UpdateRecords
                    .Where(it => it.Value.UpdateType is EntityUpdateType.Add or EntityUpdateType.Update)
                    .Select(it => (it.Key, it.Value))
                    .ToArray();

                foreach (var (entity, record) in newEntities)
                {
                    record.EntityId = entity.Id;
                }

                var groups = newEntities.GroupBy(it => it.Value.EntityType);

                foreach (var group in groups)
                {
                    var type = group.First().Value.EntityType;
                    var newValueMap = await dc.ReadRowsAsync(type, group.Select(it => it.Value.EntityId), ct);

                    foreach (var (_, record) in group)
                        record.NewValue = newValueMap.GetValueOrDefault(record.EntityId);
                }
            }
        }
    }

    /// <summary>
    /// Files are deduplicated by digest content, and a later file with the same digest replaces an
    /// earlier one. Each digest reuses a stored FileMetaData first, then one already registered in
    /// UpdateRecords, and otherwise registers the incoming one as Add. Each file then gets a new
    /// UpdateFile with a fresh Uuid, registered as Add. Null or empty input leaves update.Files
    /// unchanged.
    /// </summary>
    protected async Task AddUpdateFilesAsync(DbContext dc, IMapper mapper, EntityUpdate update, EntityUpdate_DTO updateDto, IReadOnlyCollection<FileMetaData>? files, CancellationToken ct)
    {
        if (files is null || files.Count == 0)
        {
            return;
        }

        var map = new Dictionary<byte[], FileMetaData>(StructuralEqualityComparer<byte[]>.Default);

        files.ForAll(it => map[it.Digest] = it);

        var preexisting = (await dc.FindFileMetaDataByDigestsAsync(map.Keys, ct)).ToDictionary(it => it.Digest, StructuralEqualityComparer<byte[]>.Default);

        // Registered metadata fills in only the digests that have no stored row, so stored rows
        // take precedence.
        UpdateRecords.Keys.OfType<FileMetaData>().Where(it => map.ContainsKey(it.Digest) && !preexisting.ContainsKey(it.Digest))
            .ForAll(it => preexisting[it.Digest] = it);

        update.Files = map.Values
            .Select(it => preexisting.TryGetValue(it.Digest, out var entity) ? (Entity: entity, it.OriginalName) : (Entity: TrackChanges(EntityUpdateType.Add, it), it.OriginalName))
            .Select(it => new UpdateFile { Uuid = Guid.NewGuid().ToString(), Update = update, MetaData = it.Entity, FileName = it.OriginalName })
            .Select(it => TrackChanges(EntityUpdateType.Add, it))
            .ToObservableHashSet();

        mapper.Reset();
        updateDto.Files = update.Files.Map<UpdateFile_DTO>(mapper).ToHashSet();
        // The DTO files drop their back-reference to the update.
        updateDto.Files.ForAll(it => it.Update = null);
    }

    /// <summary>
    /// Makes every file value that shares a digest point at one FileMetaData instance. The filter's
    /// &amp;&amp; binds tighter than ||, so a value qualifies when it is a new file, or when it is
    /// any file and isWorkForm is set. Values with a null or empty digest are left as they are.
    /// </summary>
    protected async Task PreProcessCustomFieldFileDigestsAsync(DbContext dc, IReadOnlyCollection<CustomField> customFields, bool isWorkForm = false, CancellationToken ct = default)
    {
        if (!customFields.Any())
        {
            return;
        }

        var newFileCustomFieldValues = customFields
            .SelectMany(it => it.Values)
            .Where(it => !it.IsDeleted && it.FileData is not null && (it.IsNewFile || isWorkForm && it.IsFile))
            .ToArray();

        if (!newFileCustomFieldValues.Any())
        {
            return;
        }

        // Later assignments win, giving this precedence: the value's own metadata is replaced by
        // metadata registered in UpdateRecords, which is replaced in turn by metadata stored in
        // the database.
        var map = new Dictionary<byte[], FileMetaData>(StructuralEqualityComparer<byte[]>.Default);

        newFileCustomFieldValues
            .Where(it => { byte[]? bytes = it.FileData.Digest; return bytes is not null && bytes.Length > 0; })
            .ForAll(it => map[it.FileData.Digest] = it.FileData);

        if (map.Count == 0)
        {
            return;
        }

        UpdateRecords.Keys.OfType<FileMetaData>().Where(it => map.ContainsKey(it.Digest))
            .ForAll(it => map[it.Digest] = it);

        var fileMetaData = await dc.FindFileMetaDataByDigestsAsync(map.Keys, ct);

        fileMetaData.ForAll(it => map[it.Digest] = it);

        foreach (var customFieldValue in newFileCustomFieldValues)
        {
            byte[]? digest = customFieldValue.FileData.Digest;
            if (digest is not null && digest.Length > 0)
            {
                var existingFileMetaData = map[customFieldValue.FileData.Digest];

                if (!ReferenceEquals(existingFileMetaData, customFieldValue.FileData))
                {
                    customFieldValue.FileData = null!;
                    customFieldValue.FileData = existingFileMetaData;
                }
            }
        }
    }

    /// <summary>
    /// Drops the DTOs whose Uuid belongs to an existing, non-new file value. For example, incoming
    /// Uuids {a, b} with existing file Uuid a give [b]. A null input, or an empty result, returns
    /// null.
    /// </summary>
    protected IList<TFileDto>? GetNewFileValues<TFileDto>(IEnumerable<TFileDto>? fileValues, IEnumerable<CustomField> customFields) where TFileDto : EavFile_DTO
    {
        if (fileValues is null)
            return null;

        var uuidSet = customFields
            .SelectMany(it => it.Values)
            .Where(it => it.IsFile && !it.IsNewFile)
            .Select(it => it.Uuid)
            .ToHashSet();

        var values = fileValues.Where(it => !uuidSet.Contains(it.Uuid)).ToList();

        return values.Count > 0 ? values : null;
    }

    /// <summary>
    /// Turns edited custom-field values into EAV changes. Deleted values remove the existing entity
    /// with the same Uuid. New dirty values are rebuilt against loaded Attribute and Choice
    /// instances, given a fresh Uuid and added. Dirty existing values update the matching entity in
    /// eavValues. Values not found in eavValues are skipped in the delete and update branches.
    /// </summary>
    protected async Task UpdateCustomFieldsAsync(DbContext dc, IDictionary<string, IEavValue> eavValues, IEnumerable<CustomField> customFields, Func<CustomFieldValue, IEavValue> mapValue, CancellationToken ct)
    {
        var mapper = new DataMapper();

        foreach (var customFieldValue in customFields.SelectMany(it => it.Values))
        {
            mapper.Reset();

            // A value that had an OldValue and is now null counts as a deletion.
            if (customFieldValue.OldValue is not null && customFieldValue.Value is null)
                customFieldValue.IsDeleted = true;

            if (customFieldValue.IsDeleted)
            {
                if (eavValues.TryGetValue(customFieldValue.Uuid, out var existingValue))
                    TrackChanges(EntityUpdateType.Remove, (DataEntity)existingValue);
            }
            else if (customFieldValue.IsNew && customFieldValue.IsDirty())
            {
                // A value whose queued file cannot be used gets no EAV row at all.
                if (!TryPrepareOptionalQueuedFileForTracking(customFieldValue))
                    continue;

                if (customFieldValue.Attribute.Datatype == EavDatatype.Choice && customFieldValue.Value is AttributeChoice attributeChoice)
                {
                    customFieldValue.Value = null!;
                    // FindAsync returns the instance the context tracks, or loads it, so the value
                    // refers to a context instance rather than the incoming copy.
                    customFieldValue.Value = (await dc.FindAsync<AttributeChoice>([attributeChoice.Id], ct))!;
                }
                else if (customFieldValue.FileData is { Id: 0 })
                    TrackChanges(EntityUpdateType.Add, customFieldValue.FileData);

                customFieldValue.Attribute = (await dc.FindAsync<EavAttribute>([customFieldValue.Attribute.Id], ct))!;
                customFieldValue.Uuid = Guid.NewGuid().ToString();
                TrackChanges(EntityUpdateType.Add, (DataEntity)mapValue(customFieldValue));
            }
            else if (customFieldValue.IsDirty() && eavValues.TryGetValue(customFieldValue.Uuid, out var existingValue))
            {
                TrackChanges(EntityUpdateType.Update, (DataEntity)existingValue);

                if (customFieldValue.Attribute.Datatype == EavDatatype.Choice && customFieldValue.Value is AttributeChoice attributeChoice)
                {
                    existingValue.Value = null!;
                    existingValue.Value = (await dc.FindAsync<AttributeChoice>([attributeChoice.Id], ct))!;
                    continue;
                }

                existingValue.Value = customFieldValue.Value!;
            }
        }
    }

    /// <summary>
    /// Decides whether a value's file can be queued. No file returns true. An empty digest drops
    /// the file and returns false. A file present in local storage returns true. When the file is
    /// missing locally, the flag is set and SyncId is positive, the value is marked to be submitted
    /// as a reference only and true is returned; otherwise the file is dropped and false is
    /// returned. For example, SyncId 15, missing locally, flag set: true with reference-only.
    /// </summary>
    private bool TryPrepareOptionalQueuedFileForTracking(CustomFieldValue customFieldValue, bool preserveServerBackedFileReferences = false)
    {
        // Reset on every call, so a value reused across calls does not keep an earlier
        // reference-only decision.
        customFieldValue.SubmitFileAsReferenceOnly = false;

        if (customFieldValue.FileData is null)
            return true;

        var fileData = customFieldValue.FileData;

        if (fileData.Digest is null || fileData.Digest.Length == 0)
        {
            Logging.GetLogger(GetType()).LogWarning(
                "Queued file value has an invalid digest and will be skipped [Attribute: {Attribute}, FileName: {FileName}, LocalId: {LocalId}]",
                customFieldValue.Attribute?.Name,
                customFieldValue.FileName ?? fileData.OriginalName,
                fileData.Id);

            customFieldValue.FileData = null!;

            return false;
        }

        if (FileManager.Exists(FileManagerType.File, fileData.Digest))
            return true;

        if (preserveServerBackedFileReferences && fileData.SyncId is > 0)
        {
            customFieldValue.SubmitFileAsReferenceOnly = true;

            Logging.GetLogger(GetType()).LogInformation(
                "Queued file value is missing in local storage and will be submitted as a server-backed reference [Attribute: {Attribute}, FileName: {FileName}, Digest: {Digest}, SyncId: {SyncId}, LocalId: {LocalId}]",
                customFieldValue.Attribute?.Name,
                customFieldValue.FileName ?? fileData.OriginalName,
                Convert.ToHexString(fileData.Digest),
                fileData.SyncId.Value,
                fileData.Id);

            return true;
        }

        Logging.GetLogger(GetType()).LogWarning(
            "Queued file value is missing in local storage and will be skipped [Attribute: {Attribute}, FileName: {FileName}, Digest: {Digest}, LocalId: {LocalId}]",
            customFieldValue.Attribute?.Name,
            customFieldValue.FileName ?? fileData.OriginalName,
            Convert.ToHexString(fileData.Digest),
            fileData.Id);

        customFieldValue.FileData = null!;

        return false;
    }

    /// <summary>
    /// The revision must have a SyncId, because the DTO refers to the revision only by that server
    /// Id. The data gets a fresh Uuid, creation metadata and the revision before it is mapped. The
    /// task is assigned after mapping, and the entity is registered as Add.
    /// </summary>
    protected WorkFormData_DTO ProcessFormData(WorkFormData workFormData, WorkFormRevision revision, Data.Entities.Task task, User user, IMapper mapper, DateTime date)
    {
        if (!revision.SyncId.HasValue)
        {
            throw new InvalidOperationException("revision.SyncId");
        }

        workFormData.Uuid = Guid.NewGuid().ToString();
        workFormData.Created = date;
        workFormData.CreatedBy = user;
        workFormData.Revision = revision;

        mapper.Reset();

        var dto = workFormData is WorkFormNativeData
            ? mapper.Map<WorkFormNativeData_MDTO>(workFormData)
            : (WorkFormData_DTO)mapper.Map<WorkFormPDFData_DTO>(workFormData);
        dto.Revision = new WorkFormRevision_DTO { Id = revision.SyncId!.Value };
        workFormData.Task = task;

        TrackChanges(EntityUpdateType.Add, workFormData);

        return dto;
    }

    /// <summary>
    /// Every value that has content, is not deleted and is not a default file becomes a new EAV
    /// row, whether or not it was already new. File, choice and attribute Ids are collected first
    /// so that each kind needs a single query. An attribute or choice Id missing from the store
    /// throws KeyNotFoundException at the dictionary lookup.
    /// </summary>
    protected async Task UpdateFormFieldsAsync(DbContext dc, IEnumerable<CustomField> customFields, Func<CustomFieldValue, IEavValue> mapValue, CancellationToken ct)
    {
        var validCustomFields = customFields
            .SelectMany(it => it.Values)
            .Where(it => it.HasValue() && !it.IsDeleted && !it.IsDefaultFile)
            .ToArray();

        var fileIds = new HashSet<long>();
        var attributeChoiceIds = new HashSet<long>();
        var attributeIds = new HashSet<long>();

        foreach (var customFieldValue in validCustomFields)
        {
            // Each value counts towards at most one of the file and choice sets; every value
            // counts towards the attribute set.
            if (customFieldValue.Attribute.Datatype == EavDatatype.File && customFieldValue.FileData is not null && customFieldValue.FileData.Id > 0)
                fileIds.Add(customFieldValue.FileData.Id);
            else if (customFieldValue.Attribute.Datatype == EavDatatype.Choice && customFieldValue.Value is AttributeChoice attributeChoice)
                attributeChoiceIds.Add(attributeChoice.Id);

            attributeIds.Add(customFieldValue.Attribute.Id);
        }

        var existingFileIds = await dc.Set<FileMetaData>().Where(it => fileIds.Contains(it.Id)).Select(it => it.Id).ToListAsync(ct);

        var attributeChoiceValues = await dc.Set<AttributeChoice>()
            .Where(it => attributeChoiceIds.Contains(it.Id))
            .ToDictionaryAsync(it => it.Id, attributeChoice => attributeChoice, ct);

        var attributeValues = await dc.Set<EavAttribute>()
            .Where(it => attributeIds.Contains(it.Id))
            .ToDictionaryAsync(it => it.Id, eavAttribute => eavAttribute, ct);

        foreach (var customFieldValue in validCustomFields)
        {
            if (!TryPrepareOptionalQueuedFileForTracking(customFieldValue, preserveServerBackedFileReferences: true))
                continue;

            // A file that points at a positive Id with no stored row loses its metadata, and the
            // value is skipped.
            if (customFieldValue.Attribute.Datatype == EavDatatype.File && customFieldValue.FileData.Id > 0 && !existingFileIds.Contains(customFieldValue.FileData.Id))
            {
                customFieldValue.FileData = null!;
                continue;
            }

            if (customFieldValue.Attribute.Datatype == EavDatatype.Choice && customFieldValue.Value is AttributeChoice attributeChoice)
            {
                customFieldValue.Value = null!;
                customFieldValue.Value = attributeChoiceValues[attributeChoice.Id];
            }

            customFieldValue.Attribute = attributeValues[customFieldValue.Attribute.Id];
            customFieldValue.Uuid = Guid.NewGuid().ToString();
            TrackChanges(EntityUpdateType.Add, (DataEntity)mapValue(customFieldValue));
        }
    }

    /// <summary>
    /// The exported XFDF metadata must exist, have a non-empty digest and have its file in local
    /// storage; otherwise the method throws. The lowest-Id stored metadata with the same digest is
    /// reused; if there is none, the model's metadata is registered as Add. The result is also
    /// mapped onto the DTO.
    /// </summary>
    protected async Task ProcessFormFileAsync(DataContext dc, EntityPdfFormModel model, WorkFormPDFData pdfData, WorkFormPDFData_DTO entityPdfFormData, IMapper mapper, CancellationToken ct)
    {
        var fileMetaData = model.ExportedXfdfFileMetaData ?? throw new InvalidOperationException("fileMetaData");

        if (fileMetaData.Digest is null || fileMetaData.Digest.Length == 0)
            throw new InvalidOperationException("fileMetaData.Digest");

        if (!FileManager.Exists(FileManagerType.File, fileMetaData.Digest))
            throw new InvalidOperationException("WorkFormPDFData requires a local file to be queued");

        pdfData.File = await dc.FindFileMetaDataByDigest(fileMetaData.Digest).OrderBy(it => it.Id).FirstOrDefaultAsync(ct) ?? TrackChanges(EntityUpdateType.Add, fileMetaData);
        mapper.Reset();
        entityPdfFormData.File = mapper.Map<FileMetaData_DTO>(pdfData.File);
    }

    /// <summary>
    /// Builds one Activity per model that has a contract, at least one assignee and a category. The
    /// first assignee is used. The related case, work ticket and task come from the first model in
    /// the list and apply to every activity, and they are null when the list is empty. Billable
    /// labor is added afterwards for billable models, matched by Uuid.
    /// </summary>
    protected async Task UpdateActivitiesAsync(
        DbContext dc,
        IMapper mapper,
        ImmsEntityUpdate update,
        ImmsEntityUpdate_DTO updateDto,
        IEnumerable<ActivityUpdateModel> activityUpdateModels,
        CancellationToken ct)
    {
        var activityUpdateModelList = activityUpdateModels.ToList();
        var relatedObjects = activityUpdateModelList.FirstOrDefault() switch
        {
            { } model => await model.GetRelatedObjectsAsync(dc, ct),
            _ => null
        };

        mapper.Reset();

        var models = activityUpdateModelList
            .Where(model => model.Contract is not null && model.Assignees?.Count > 0 && model.Category is not null)
            .ToArray();

        // The referenced entities are loaded in batches. FindLoadedEntityAsync falls back to a
        // single lookup for any Id a batch missed.
        var contractsById = await LoadEntitiesByIdAsync<Contract>(dc, models.Select(it => it.Contract.Id).ToHashSet(), ct);
        var assigneesById = await LoadEntitiesByIdAsync<User>(dc, models.Select(it => it.Assignees.Items.First().Id).ToHashSet(), ct);
        var categoriesById = await LoadEntitiesByIdAsync<ActivityCategory>(dc, models.Select(it => it.Category.Id).ToHashSet(), ct);
        var activities = new List<Activity>(models.Length);

        foreach (var model in models)
        {
            var activity = new Activity
            {
                Contract = await FindLoadedEntityAsync(dc, contractsById, model.Contract.Id, ct),
                Assignee = await FindLoadedEntityAsync(dc, assigneesById, model.Assignees.Items.First().Id, ct),
                Category = await FindLoadedEntityAsync(dc, categoriesById, model.Category.Id, ct),
                Sr = relatedObjects?.Case,
                Wt = relatedObjects?.WorkTicket,
                Task = relatedObjects?.Task,
                Uuid = model.Uuid,
                Disabled = false,
                Description = model.Description,
                Duration = model.Duration.HasValue ? (int?)model.Duration.Value.TotalMinutes : 0,
                StartDate = model.StartDate,
                EndDate = model.EndDate,
                Mileage = model.Mileage,
                Update = update,
            };

            activities.Add(activity);

        }

        update.Activities = activities.Select(it => TrackChanges(EntityUpdateType.Add, it)).ToObservableHashSet();
        updateDto.Activities = update.Activities.Map<Activity_DTO>(mapper).ToArray();

        // Lookups tolerate duplicate Uuids; the first model or activity with a Uuid is the one
        // used.
        var modelMap = activityUpdateModelList.ToLookup(it => it.Uuid);
        var entityMap = update.Activities.ToLookup(it => it.Uuid);

        foreach (var activityDto in updateDto.Activities)
        {
            var model = modelMap[activityDto.Uuid].FirstOrDefault();
            var activity = entityMap[activityDto.Uuid].FirstOrDefault();

            // Only the first billable labor model of each activity's model is considered.
            var billableLaborModel = model?.UserBillableLaborModels.Snapshot()[0].Model;

            if (activity is null ||
                model is null ||
                !model.IsBillable ||
                billableLaborModel is null ||
                billableLaborModel.Disabled ||
                billableLaborModel.Category is null)
            {
                continue;
            }

            var billableLabor = new BillableLabor
            {
                Category = (await dc.FindAsync<LaborCategory>([billableLaborModel.Category.Id], ct))!,
                Uuid = billableLaborModel.Uuid,
                Description = model.Description,
                Disabled = billableLaborModel.Disabled,
                Rate = billableLaborModel.Rate,
                HourlyRate = billableLaborModel.HourlyRate is null ? new Price() : new Price
                {
                    Amount = billableLaborModel.HourlyRate.Amount,
                    Currency = billableLaborModel.HourlyRate.Currency
                },
                Update = update,
                Duration = billableLaborModel.Duration.HasValue ? (int?)billableLaborModel.Duration.Value.TotalMinutes : 0
            };

            billableLabor = TrackChanges(EntityUpdateType.Add, billableLabor);
            activityDto.BillableLabor = mapper.Map<BillableLabor_DTO>(billableLabor);
            // The link is set in both directions, so the activity and its labor reference each
            // other.
            activity.BillableLabor = billableLabor;
            billableLabor.Activity = activity;
        }
    }

    /// <summary>
    /// A null list leaves the update and the DTO untouched. Material usages may reference an
    /// AssetModel, which is batch-loaded. Miscellaneous usages have no model. Each usage gets a
    /// Price from its amount and currency, is registered as Add, and is mapped onto the DTO.
    /// </summary>
    protected async Task UpdateResourceUsageAsync(
        DbContext dc,
        IMapper mapper,
        ImmsEntityUpdate update,
        ImmsEntityUpdate_DTO updateDto,
        ICollection<ResourceUsageUpdateModel>? resourceUsageUpdateModels,
        CancellationToken ct)
    {
        if (resourceUsageUpdateModels is null)
        {
            return;
        }

        mapper.Reset();

        var materialUsageUpdateModels = resourceUsageUpdateModels
            .Where(it => it.Type == ResourceUsageModelType.MaterialUsage)
            .ToArray();

        // Load and cache AssetModel if any of the MaterialUsages reference it, so we don't have to load it inside the loop
        var assetModelsById = await LoadEntitiesByIdAsync<AssetModel>(
            dc,
            materialUsageUpdateModels
                .Where(it => it.AssetModel is not null)
                .Select(it => it.AssetModel!.Id)
                .ToHashSet(),
            ct
        );

        var materialUsages = new List<MaterialUsage>(materialUsageUpdateModels.Length);

        foreach (var it in materialUsageUpdateModels)
        {
            materialUsages.Add(new MaterialUsage
            {
                Uuid = it.Uuid,
                Update = update,
                Name = it.Name,
                Cost = new Price
                {
                    Amount = it.CostAmount,
                    Currency = it.CostCurrency,
                },
                ResourceAmount = it.ResourceAmount,
                Uom = it.Uom,
                Disabled = false,
                Description = it.Description,
                Model = it.AssetModel is not null
                    ? await FindLoadedEntityAsync(dc, assetModelsById, it.AssetModel.Id, ct)
                    : null,
            });
        }

        update.MaterialUsages = materialUsages.Select(it => TrackChanges(EntityUpdateType.Add, it)).ToObservableHashSet();

        updateDto.MaterialUsages = update.MaterialUsages.Map<MaterialUsage_DTO>(mapper).ToArray();

        mapper.Reset();

        update.MiscellaneousUsages = resourceUsageUpdateModels
            .Where(it => it.Type == ResourceUsageModelType.MiscellaneousUsage)
            .Select(it => new MiscellaneousUsage
            {
                Uuid = it.Uuid,
                Update = update,
                Name = it.Name,
                Cost = new Price
                {
                    Amount = it.CostAmount,
                    Currency = it.CostCurrency,
                },
                ResourceAmount = it.ResourceAmount,
                Uom = it.Uom,
                Disabled = false,
                Description = it.Description
            })
            .Select(it => TrackChanges(EntityUpdateType.Add, it))
            .ToObservableHashSet();

        updateDto.MiscellaneousUsages = update.MiscellaneousUsages.Map<MiscellaneousUsage_DTO>(mapper).ToArray();
    }

    /// <summary>
    /// Queries at most 500 Ids at a time, which keeps each IN list bounded. For example, 1200 Ids
    /// take three queries of 500, 500 and 200. An empty set returns an empty map without querying.
    /// </summary>
    private static async Task<Dictionary<long, TEntity>> LoadEntitiesByIdAsync<TEntity>(
        DbContext dc,
        ICollection<long> ids,
        CancellationToken ct) where TEntity : EntityWithId
    {
        var entitiesById = new Dictionary<long, TEntity>();

        var uniqueIds = ids.ToArray();

        if (uniqueIds.Length == 0)
            return entitiesById;

        foreach (var idList in uniqueIds.Chunk(500))
        {
            foreach (var entity in await dc.Set<TEntity>().Where(it => idList.Contains(it.Id)).ToArrayAsync(ct))
                entitiesById[entity.Id] = entity;
        }

        return entitiesById;
    }

    /// <summary>
    /// The preloaded map is checked first, then FindAsync, which returns a tracked instance or
    /// queries the store. The result is null when neither finds the Id.
    /// </summary>
    private static async Task<TEntity?> FindLoadedEntityAsync<TEntity>(
        DbContext dc,
        IReadOnlyDictionary<long, TEntity> entitiesById,
        long id,
        CancellationToken ct) where TEntity : class
    {
        return entitiesById.GetValueOrDefault(id) ?? await dc.FindAsync<TEntity>([id], ct);
    }

    /// <summary>
    /// Nothing happens when the device does not exist locally. The device-bound attribute model is
    /// loaded with its entities tracked. When no custom fields are given, the asset's current
    /// values are used, deduplicated by Uuid: blank Uuids are skipped and the first value wins. The
    /// values are then saved as device attribute values through UpdateCustomFieldsAsync.
    /// </summary>
    protected async Task SaveBoundDeviceAttributesAsync(DataContext dc, Asset asset, long deviceId, IList<CustomField>? customFields, CancellationToken ct)
    {
        var device = await dc.Set<Device>().FirstOrDefaultAsync(it => it.Id == deviceId, ct);

        if (device is null)
        {
            return;
        }

        var model = await new GetDeviceBoundAttributesModelAction
        {
            DeviceId = deviceId,
            AssetId = asset.Id,
            IncludeDeviceData = true,
            TrackEntities = true
        }.Execute(dc, ct);

        IList<CustomField> deviceCustomFields;

        if (customFields is not null)
        {
            deviceCustomFields = model.GetDeviceCustomFields(customFields);
        }
        else
        {
            var currentEntries = asset.GetCustomFieldValues()
                .Where(it => !string.IsNullOrWhiteSpace(it.Uuid))
                .GroupBy(it => it.Uuid)
                .Where(it => it.Any())
                .ToDictionary(it => it.Key, it => it.First())
                .Values
                .ToList();

            deviceCustomFields = model.GetDeviceCustomFields(currentEntries);
        }

        if (deviceCustomFields.Count == 0)
        {
            return;
        }

        var deviceEavValues = model.GetDeviceEavValueMap();

        await UpdateCustomFieldsAsync(dc, deviceEavValues, deviceCustomFields, it => it.ToDeviceAttributeValue(device), ct);
    }

    /// <summary>
    /// Key for the tracked-entity lookups: the entity's CLR type plus its primary-key values in
    /// order. A base-type and a derived-type instance with the same Id produce different keys.
    /// Values are compared with default equality, so a boxed long 5 equals another boxed long 5.
    /// The hash combines the same parts, which keeps it consistent with Equals.
    /// </summary>
    private sealed class TrackedEntityKey : IEquatable<TrackedEntityKey>
    {
        private readonly Type clrType;
        private readonly object[] values;

        public TrackedEntityKey(IEntityType entityType, object[] values)
        {
            clrType = entityType.ClrType;
            this.values = values;
        }

        public bool Equals(TrackedEntityKey? other)
        {
            return other is not null
                && clrType == other.clrType
                && ((ReadOnlySpan<object>)values).SequenceEqual(other.values, EqualityComparer<object>.Default);
        }

        public override bool Equals(object? obj)
        {
            return ReferenceEquals(this, obj) || obj is TrackedEntityKey other && Equals(other);
        }

        public override int GetHashCode()
        {
            var hashCode = new HashCode();
            hashCode.Add(clrType);

            foreach (var value in values)
                hashCode.Add(value);

            return hashCode.ToHashCode();
        }
    }
}
