using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using DataContext = LordaLin.Imms.Data.DataContext;

namespace LordaLin.Imms.Actions;

public sealed partial class GetDeviceBulkActionModelAction : BaseAction, IDataAction<DeviceBulkActionModel>
{
    /// <summary>
    /// Collects the distinct read and update permission ids of the given type attributes and loads
    /// those permissions in chunks, keyed by id. It reads each attribute through it.Attribute, so
    /// the attribute must already be loaded, as GetTypeAttributesAsync does. Unlike the other
    /// queries in this class it is not cached. Empty input returns an empty dictionary without
    /// querying.
    /// </summary>
    private static async Task<Dictionary<long, Permission>> GetCustomFieldPermissionsAsync(DataContext dc, ICollection<DeviceTypeAttribute> typeAttributes,
                                                                                                CancellationToken ct = default)
    {
        // Both ids of every attribute feed one hash set, and null ids are dropped. For example,
        // attributes with read 7 and update 7, and with read 7 and no update, yield the single id
        // 7.
        var permissionIds = typeAttributes
                                    .SelectMany(it => new[] { it.Attribute.ReadPermissionId, it.Attribute.UpdatePermissionId })
                                    .Where(it => it.HasValue)
                                    .Select(it => it!.Value)
                                    .ToHashSet();
        Dictionary<long, Permission> permissions = [];
        // Each chunk becomes its own query, so the number of ids in one IN list stays bounded
        // however many permissions the attributes name.
        foreach (var permissionIdChunk in permissionIds.Chunk())
        {
            // Cancellation is checked before each chunk's query, so a cancelled call stops between
            // queries.
            ct.ThrowIfCancellationRequested();
            var chunkDictionary = await dc.Set<Permission>()
                                            .Where(it => permissionIdChunk.Contains(it.Id))
                                            .AsNoTracking()
                                            .ToDictionaryAsync(it => it.Id, it => it, ct);
            // The ids are distinct across chunks, so writing through the indexer only adds entries
            // and never replaces one.
            foreach (var kvp in chunkDictionary)
                permissions[kvp.Key] = kvp.Value;
        }
        return permissions;
    }


    /// <summary>
    /// Loads the links between task set states and task templates where both the task template id
    /// and the state's task set template id are in the given sets. The links are cached under a key
    /// built from both id sets, and the factory runs only on a cache miss.
    /// </summary>
    private static Task<List<TaskSetEntityStateTaskTemplateLink>> GetTaskSetTaskTemplateLinksAsync(DbContext dc, ICollection<long> taskTemplateIds,
                                                                                                    ICollection<long> taskSetTemplateIds,
                                                                                                    CancellationToken ct = default)
    {
        // Each id set is sorted and joined with ':' in the key, so {5, 2} and {2, 5} both give
        // "2:5" and hit the same cache entry.
        return LordaLin.Imms.Utilities.SessionMemoryCache.Default
                .GetOrCreateAsync(LordaLin.Imms.Utilities.CacheKey.For(typeof(GetDeviceBulkActionModelAction),
                                                        nameof(GetTaskSetTaskTemplateLinksAsync),
                                                        string.Join(':', taskTemplateIds.OrderBy(it => it)),
                                                        string.Join(':', taskSetTemplateIds.OrderBy(it => it))),
                                                async entry =>
                                                {
                                                    // The prolonged expiration is set before the load,
                                                    // so it applies to whatever list the factory
                                                    // returns.
                                                    entry.WithProlongedExpiration();
                                                    List<TaskSetEntityStateTaskTemplateLink> taskSetTemplateLinks = [];
                                                    // The task set ids are chunked once up front only to
                                                    // find the size of the largest chunk.
                                                    var taskSetChunks = taskSetTemplateIds.Chunk().ToList();
                                                    // With no task set ids the maximum is 0, and
                                                    // Math.Max on the next line raises it to 1, so Chunk
                                                    // is never asked for size 0.
                                                    var maxTaskSetChunkSize = taskSetChunks.Count == 0 ? 0 : taskSetChunks.Max(it => it.Count);
                                                    // Task template ids are chunked to the largest task
                                                    // set chunk size. If the task set ids form chunks of
                                                    // 3 and 2, the task template ids go in chunks of 3.
                                                    // For each of these, the task set ids are chunked
                                                    // again with that chunk's length, and each pairing
                                                    // gets one query. Its results are appended.
                                                    foreach (var taskTemplateIdChunk in taskTemplateIds.Chunk(Math.Max(1, maxTaskSetChunkSize)))
                                                    foreach (var taskSetTemplateIdChunk in SqliteParameterChunker.Chunk(taskSetTemplateIds, taskTemplateIdChunk.Length))
                                                    {
                                                        ct.ThrowIfCancellationRequested();
                                                        // Both sides of the filter need a value, so links
                                                        // with no task template or no task set template are
                                                        // never returned. Identity resolution makes a
                                                        // template shared by several links within one query
                                                        // a single instance.
                                                        taskSetTemplateLinks.AddRange(await dc.Set<TaskSetEntityStateTaskTemplateLink>()
                                                                                                .Where(it => it.TaskTemplateId.HasValue && taskTemplateIdChunk.Contains(it.TaskTemplateId.Value) &&
                                                                                                                it.TaskSetEntityState.TaskSetTemplateId.HasValue &&
                                                                                                                taskSetTemplateIdChunk.Contains(it.TaskSetEntityState.TaskSetTemplateId.Value))
                                                                                                .Include(it => it.TaskTemplate.EavIncludes)
                                                                                                .Include(it => it.TaskSetEntityState.ScopeState)
                                                                                                .Include(it => it.TaskSetEntityState.TaskSetTemplate)
                                                                                                .Include(it => it.Preconditions)
                                                                                                    .ThenInclude(it => it.PrecedingTaskTemplate)
                                                                                                .AsNoTrackingWithIdentityResolution()
                                                                                                .ToListAsync(ct));
                                                    }
                                                    // The links of all chunk pairings come back as one
                                                    // list, in query order.
                                                    return taskSetTemplateLinks;
                                                });
    }

    /// <summary>
    /// Loads the open tasks on the chosen devices whose form has a category named after one of
    /// the given transition names. The result is cached per pair of device ids and transition names.
    /// </summary>
    private Task<List<Data.Entities.PMTask>> GetIncompletePmTasksAsync(DbContext dc, ICollection<string?> transitionNames, CancellationToken ct) =>
        LordaLin.Imms.Utilities.SessionMemoryCache.Default
                .GetOrCreateAsync(LordaLin.Imms.Utilities.CacheKey.For(typeof(GetDeviceBulkActionModelAction), nameof(GetIncompletePmTasksAsync), string.Join(':', DeviceIds.OrderBy(it => it)), string.Join(':', transitionNames.OrderBy(it => it))), async entry =>
                {
                    // Same prolonged expiration as the other cached loaders in this class.
                    entry.WithProlongedExpiration();
                    List<Data.Entities.PMTask> pmTasks = [];
                    // Chunks the instance's DeviceIds, which also form part of the cache key, so a
                    // change to DeviceIds selects another cache entry.
                    foreach (var deviceIdChunk in DeviceIds.Chunk())
                    {
                        ct.ThrowIfCancellationRequested();
                        // The tasks are loaded untracked along with their form categories, which
                        // are needed by the category-name filter.
                        pmTasks.AddRange(await dc.Set<Data.Entities.PMTask>()
                                                    .Include(it => it.Form.Categories).ThenInclude(it => it.Category)
                                                    .Where(it => it.DeviceId.HasValue &&
                                                                    deviceIdChunk.Contains(it.DeviceId.Value) &&
                                                                    it.Form.Categories.Any(categoryLink => transitionNames.Contains(categoryLink.Category.Name)))
                                                    .GetOpenTasks()
                                                    .AsNoTracking()
                                                    .ToListAsync(ct));
                    }
                    return pmTasks;
                });

    /// <summary>
    /// Loads the type attributes of the given device types, with each attribute's contracts and its
    /// read and update permissions.
    /// </summary>
    private Task<List<DeviceTypeAttribute>> GetTypeAttributesAsync(DbContext dc, ICollection<long> typeIds, CancellationToken ct) =>
        LordaLin.Imms.Utilities.SessionMemoryCache.Default
                .GetOrCreateAsync(LordaLin.Imms.Utilities.CacheKey.For(typeof(GetDeviceBulkActionModelAction), nameof(GetTypeAttributesAsync), string.Join(':', typeIds.OrderBy(it => it))), async entry =>
                {
                    // The cache key covers only the sorted type ids, so callers with the same set
                    // of types share one cached list.
                    entry.WithProlongedExpiration();
                    List<DeviceTypeAttribute> typeAttributes = [];
                    // One query per chunk of type ids, each checking cancellation first, so a
                    // large selection of device types never goes into a single IN list.
                    foreach (var typeIdChunk in typeIds.Chunk())
                    {
                        ct.ThrowIfCancellationRequested();
                        typeAttributes.AddRange(await dc.Set<DeviceTypeAttribute>()
                                                            .Where(it => it.DeviceTypeId.HasValue && typeIdChunk.Contains(it.DeviceTypeId.Value))
                                                            .Include(it => it.Attribute.Contracts).ThenInclude(it => it.Contract)
                                                            .Include(it => it.Attribute.ReadPermission)
                                                            .Include(it => it.Attribute.UpdatePermission)
                                                            .AsNoTrackingWithIdentityResolution()
                                                            .ToListAsync(ct));
                    }
                    return typeAttributes;
                });

    /// <summary>
    /// Loads the state behaviors attached to the given type attribute ids, with their association
    /// and state, chunked and cached under the sorted ids.
    /// </summary>
    private Task<List<EavStateBehavior>> GetTypeStateBehaviorsAsync(DbContext dc, ICollection<long> typeAttributeIds, CancellationToken ct) =>
        LordaLin.Imms.Utilities.SessionMemoryCache.Default
                .GetOrCreateAsync(LordaLin.Imms.Utilities.CacheKey.For(typeof(GetDeviceBulkActionModelAction), nameof(GetTypeStateBehaviorsAsync), string.Join(':', typeAttributeIds.OrderBy(it => it))),
                                async entry =>
                                {
                                    // The entry gets the same prolonged expiration as the other
                                    // loaders here.
                                    entry.WithProlongedExpiration();
                                    List<EavStateBehavior> typeStateBehaviors = [];
                                    foreach (var typeAttributeIdChunk in typeAttributeIds.Chunk())
                                    {
                                        ct.ThrowIfCancellationRequested();
                                        // The query runs against the
                                        // DeviceTypeAttributeStateBehavior set and filters on
                                        // AssociationId. OfType then yields the rows as
                                        // EavStateBehavior to match the returned list. Rows with
                                        // no association id are excluded.
                                        typeStateBehaviors.AddRange(await dc.Set<DeviceTypeAttributeStateBehavior>()
                                                                .Include(it => it.Association)
                                                                .Include(it => it.State)
                                                                .Where(it => it.AssociationId.HasValue && typeAttributeIdChunk.Contains(it.AssociationId.Value))
                                                                .OfType<EavStateBehavior>()
                                                                .AsNoTrackingWithIdentityResolution()
                                                                .ToListAsync(ct));
                                    }
                                    // The result combines the behaviors of all chunks. If no type
                                    // attribute ids are given, no query runs and the list is
                                    // empty.
                                    return typeStateBehaviors;
                                });
}
