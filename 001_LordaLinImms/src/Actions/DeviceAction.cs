/*
 * Shared query helpers for actions that work on one device or a set of devices. They load devices,
 * their state machines and transitions, workflow tasks and optional task templates, and they
 * compute status colours, descriptions and open case counts. Many lookups go through
 * SessionMemoryCache under keys built from the method name and the ids, and id sets are sorted
 * before joining so that the same set in any order maps to one entry. Filters on long id lists are
 * split into chunks bounded by AppConstants.SqliteInChunkSize, with one query per chunk or per
 * combination of chunks, and the results are merged by id or into sets. Queries that return
 * entities read them without change tracking.
 */
using System.Collections.Immutable;
using System.Linq.Expressions;
using LordaLin.Imms.Diagnostics;
using Microsoft.EntityFrameworkCore;
using DeviceUpdate = LordaLin.Imms.Data.Entities.DeviceUpdate;

namespace LordaLin.Imms.Actions;

public abstract partial class DeviceAction : BaseAction
{
    /// <summary>
    /// The device that GetDeviceQuery, GetDeviceWithDetailsAsync and
    /// GetPreconditionTaskWarningsAsync work on; it is also part of the cache key in
    /// GetDeviceWithDetailsAsync.
    /// </summary>
    public long DeviceId { get; init; }

    public IHasUserSession HasUserSession { get; init; }

    /// <summary>
    /// Builds the detail query for DeviceId without running it. Identity resolution without
    /// tracking makes related rows that are reached twice come back as one instance, while the
    /// context tracks nothing.
    /// </summary>
    protected IQueryable<Device> GetDeviceQuery(DbContext dc)
    {
        return dc.Set<Device>()
            .GetDetails()
            .Where(it => it.Id == DeviceId)
            .AsNoTrackingWithIdentityResolution();
    }

    /// <summary>
    /// Runs GetDeviceQuery through the session cache, keyed only by DeviceId, so calls for the same
    /// device share one cached result. The result is null when no device matches.
    /// </summary>
    protected Task<Device?> GetDeviceWithDetailsAsync(DbContext dc, CancellationToken ct)
    {
        return SessionMemoryCache.Default.GetOrCreateAsync(
            CacheKey.For<DeviceAction>(nameof(GetDeviceWithDetailsAsync), DeviceId),
            entry =>
            {
                entry.WithProlongedExpiration();
                return GetDeviceQuery(dc).FirstOrDefaultAsync(ct);
            }
        );
    }

    /// <summary>
    /// The key joins the sorted ids with ':', so {3,1} and {1,3} both become "1:3" and hit the same
    /// entry.
    /// </summary>
    protected static Task<List<long>> GetMachineIdsAsync(DbContext dc, IReadOnlyCollection<long> deviceIds, CancellationToken ct)
    {
        return SessionMemoryCache.Default.GetOrCreateAsync(
            CacheKey.For<DeviceAction>(nameof(GetMachineIdsAsync), string.Join(':', deviceIds.OrderBy(it => it))),
            entry =>
            {
                entry.WithProlongedExpiration();
                return GetMachineIdsCoreAsync(dc, deviceIds, ct);
            }
        );
    }

    /// <summary>
    /// Each chunk of device ids is joined to the device types that have a machine, and the distinct
    /// machine ids are collected. The HashSet merges machines found in more than one chunk, so
    /// every id appears once; the order of the returned list is not defined.
    /// </summary>
    private static async Task<List<long>> GetMachineIdsCoreAsync(DbContext dc, IReadOnlyCollection<long> deviceIds, CancellationToken ct)
    {
        var machineIds = new HashSet<long>();

        // The chunking keeps each IN list within AppConstants.SqliteInChunkSize parameters. An
        // empty deviceIds gives no chunks and an empty list.
        foreach (var chunk in deviceIds.Chunk(AppConstants.SqliteInChunkSize))
        {
            ct.ThrowIfCancellationRequested();
            var chunkSet = chunk.ToHashSet();

            var chunkMachineIds = await dc.Set<Device>()
                .Where(it => chunkSet.Contains(it.Id))
                .Join(dc.Set<DeviceType>().Where(it => it.MachineId.HasValue), device => device.TypeId, deviceType => deviceType.Id, (_, deviceType) => deviceType)
                .Select(it => it.MachineId!.Value)
                .Distinct()
                .ToListAsync(ct);

            machineIds.UnionWith(chunkMachineIds);
        }

        return machineIds.ToList();
    }

    /// <summary>
    /// Loads the machines with both ends of every transition and the default initial state, and
    /// caches them under the sorted id list. Machine ids with no row are simply missing from the
    /// result.
    /// </summary>
    protected static Task<List<DeviceStateMachine>> GetMachinesAsync(DbContext dc, IReadOnlyCollection<long> machineIds, CancellationToken ct)
    {
        return SessionMemoryCache.Default.GetOrCreateAsync(
            CacheKey.For<DeviceAction>(nameof(GetMachinesAsync), string.Join(':', machineIds.OrderBy(it => it))),
            entry =>
            {
                entry.WithProlongedExpiration();

                return dc.Set<DeviceStateMachine>()
                    .Include(it => it.Transitions)
                    .ThenInclude(it => it.Source)
                    .Include(it => it.Transitions)
                    .ThenInclude(it => it.Target)
                    .Include(it => it.DefaultInitialState)
                    .Where(it => machineIds.Contains(it.Id))
                    .AsNoTrackingWithIdentityResolution()
                    .ToListAsync(ct);
            }
        );
    }

    /// <summary>
    /// Loads one transition with its source and target states, including the reasons and logicals
    /// of both. The result is cached per transition id and is null when the id is unknown.
    /// </summary>
    protected static Task<DeviceMachineTransition?> GetTransitionAsync(DbContext dc, long transitionId, CancellationToken ct)
    {
        return SessionMemoryCache.Default.GetOrCreateAsync(
            CacheKey.For<DeviceAction>(nameof(GetTransitionAsync), transitionId),
            entry =>
            {
                entry.WithProlongedExpiration();

                return dc.Set<DeviceMachineTransition>()
                    .Include(it => it.Source)
                    .ThenInclude(it => it.Reasons)
                    .Include(it => it.Source.Logicals)
                    .Include(it => it.Target)
                    .ThenInclude(it => it.Reasons)
                    .Include(it => it.Target.Logicals)
                    .Where(it => it.Id == transitionId)
                    .AsNoTrackingWithIdentityResolution()
                    .FirstOrDefaultAsync(ct);
            }
        );
    }

    /// <summary>
    /// Returns an empty list when the device has no type or its type has no machine. Otherwise it
    /// passes the device's current state id, or 0 when includeAll is set, to DeviceMachineQueries.
    /// With includeAll false, device.State must be loaded.
    /// </summary>
    public static Task<List<DeviceMachineTransition>> GetTransitionsAsync(DbContext dc, Device device, bool includeAll = false, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(device);

        return device.Type?.MachineId == null
            ? Task.FromResult(new List<DeviceMachineTransition>())
            : DeviceMachineQueries.GetDeviceMachineTransitionsAsync(dc, device.Type.MachineId.Value, includeAll ? 0 : device.State.Id, ct);
    }

    /// <summary>
    /// The id-based variant of the method above: a null machine gives an empty list, and a null
    /// state id or includeAll both pass 0 as the state.
    /// </summary>
    protected static Task<List<DeviceMachineTransition>> GetTransitionsAsync(
        DbContext dc,
        long? deviceMachineId,
        long? deviceStateId,
        bool includeAll = false,
        CancellationToken ct = default
    )
    {
        ArgumentNullException.ThrowIfNull(dc);

        return deviceMachineId == null
            ? Task.FromResult(new List<DeviceMachineTransition>())
            : DeviceMachineQueries.GetDeviceMachineTransitionsAsync(dc, deviceMachineId.Value, includeAll ? 0 : deviceStateId ?? 0, ct);
    }

    /// <summary>
    /// Turns the links into a lookup keyed by (task set template id, task template id) and
    /// delegates to the lookup-based overload.
    /// </summary>
    protected static List<DeviceMachineTransition> GetAvailableTransitions(
        IEnumerable<DeviceTask> incompleteDeviceTasks,
        IEnumerable<DeviceMachineTransition> transitions,
        IEnumerable<TaskSetEntityStateTaskTemplateLink> taskSetTaskTemplateLinks,
        bool filterNonAssetCapabilities = true
    )
    {
        return GetAvailableTransitions(incompleteDeviceTasks, transitions, taskSetTaskTemplateLinks.ToTaskStateLookup(), filterNonAssetCapabilities);
    }

    /// <summary>
    /// A transition stays only if its target is not a state that any incomplete task is linked to,
    /// and, while filterNonAssetCapabilities is true, only if it has no asset capabilities. For
    /// example, an incomplete task linked to state S removes every transition whose target is S.
    /// The tasks are scanned again for each transition, so cost grows with tasks times transitions.
    /// </summary>
    protected static List<DeviceMachineTransition> GetAvailableTransitions(
        IEnumerable<DeviceTask> incompleteDeviceTasks,
        IEnumerable<DeviceMachineTransition> transitions,
        ILookup<(long? TaskSetTemplateId, long? TaskTemplateId), TaskSetEntityStateTaskTemplateLink> taskStateLookup,
        bool filterNonAssetCapabilities = true
    )
    {
        return transitions
            .Where(it =>
                (!filterNonAssetCapabilities || !it.HasAssetCapabilities)
                && !incompleteDeviceTasks.Any(task => DeviceTaskExtensions.GetStates(task, taskStateLookup).Contains(it.Target))
            )
            .ToList();
    }

    /// <summary>
    /// Despite its name, this returns the link entities: it turns the ids into a set and uses the
    /// cached loader GetFormTaskSetTaskTemplateLinksAsync.
    /// </summary>
    protected static Task<List<TaskSetEntityStateTaskTemplateLink>> GetTaskSetTaskTemplateLinkIdsAsync(DbContext dc, ICollection<long> taskSetTemplateIds, CancellationToken ct)
    {
        return GetFormTaskSetTaskTemplateLinksAsync(dc, taskSetTemplateIds.ToHashSet(), ct);
    }

    /// <summary>
    /// Cached per device: the contracts linked to the device that are not disabled and whose status
    /// is Active.
    /// </summary>
    protected static Task<HashSet<Contract>> GetDeviceActiveContractsAsync(DbContext dc, long deviceId, CancellationToken ct)
    {
        return SessionMemoryCache.Default.GetOrCreateAsync(
            CacheKey.For<DeviceAction>(nameof(GetDeviceActiveContractsAsync), deviceId),
            entry =>
            {
                entry.WithProlongedExpiration();
                return dc.Set<DeviceContract>()
                    .Include(it => it.Contract)
                    .AsNoTracking()
                    .Where(it => it.DeviceId == deviceId && !it.Contract.Disabled && it.Contract.Status == ContractStatus.Active)
                    .Select(it => it.Contract)
                    .ToHashSetAsync(ct);
            }
        );
    }

    /// <summary>
    /// Cached per device id. The device is loaded with its materialized path and its contracts, and
    /// a device without a materialized path comes back as null.
    /// </summary>
    public static Task<Device?> GetDeviceAsync(DbContext dc, long deviceId, CancellationToken ct)
    {
        return SessionMemoryCache.Default.GetOrCreateAsync(
            CacheKey.For<DeviceAction>(nameof(GetDeviceAsync), deviceId),
            entry =>
            {
                entry.WithProlongedExpiration();
                return dc.Set<Device>()
                    .Include(it => it.MaterializedPath)
                    .Include(it => it.Contracts)
                    .ThenInclude(it => it.Contract)
                    .Where(it => it.Id == deviceId && it.MaterializedPath != null)
                    .AsNoTrackingWithIdentityResolution()
                    .FirstOrDefaultAsync(ct);
            }
        );
    }

    /// <summary>
    /// Loads one device's tasks for the given templates, optionally limited to tasks whose task set
    /// comes from one of taskSetTemplateIds. A null taskSetTemplateIds means no task set filter,
    /// but an empty set means nothing can match, so both an empty template set and an empty task
    /// set template set return an empty list at once.
    /// </summary>
    protected static async Task<List<DeviceTask>> GetDeviceTasksAsync(
        DbContext dc,
        long deviceId,
        ISet<long> taskTemplateIds,
        ISet<long>? taskSetTemplateIds = null,
        bool includeDetails = false,
        CancellationToken ct = default
    )
    {
        // Both checks return early: an empty template set cannot match, and
        // taskSetTemplateIds?.Count is 0 only for a non-null empty set.
        if (taskTemplateIds.Count == 0 || taskSetTemplateIds?.Count == 0)
        {
            return [];
        }

        // The task set is always included, because the task set filter below reads
        // TaskSet.TaskSetTemplateId.
        IQueryable<DeviceTask> query = dc.Set<DeviceTask>().Include(it => it.TaskSet);

        // With details, the query also pulls the template's EAV includes, the form and its current
        // revision, the form data revision, the form image file and the user who completed the
        // task. Without details, it includes only the template that the final ordering needs.
        if (includeDetails)
        {
            query = query
                .Include(it => it.TaskTemplate)
                .ThenInclude(it => it.EavIncludes)
                .Include(it => it.Form)
                .ThenInclude(it => it.Current)
                .Include(it => it.FormData)
                .ThenInclude(it => it!.Revision)
                .Include(it => it.FormImage!.File)
                .Include(it => it.CompletedBy);
        }
        else
        {
            query = query.Include(it => it.TaskTemplate);
        }

        var tasksById = new Dictionary<long, DeviceTask>();
        // A single null entry stands for "no task set filter", so the loops below still run once
        // for each template chunk.
        List<HashSet<long>?> taskSetTemplateIdChunks = taskSetTemplateIds == null ? [null] : SqliteParameterChunker.Chunk(taskSetTemplateIds).ToList();

        // The largest task set chunk size goes to the template chunker as its second argument,
        // because every query combines one template chunk with one task set chunk. With no task
        // set filter the value is 0.
        var chunkSize = taskSetTemplateIdChunks.Max(it => it?.Count ?? 0);

        // One query runs for each pair of template chunk and task set chunk. For example, 2
        // template chunks and 3 task set chunks give 6 queries.
        foreach (var taskTemplateIdChunk in SqliteParameterChunker.Chunk(taskTemplateIds, chunkSize))
        {
            foreach (var taskSetTemplateIdChunk in taskSetTemplateIdChunks)
            {
                ct.ThrowIfCancellationRequested();

                var chunkQuery = query.Where(it => it.DeviceId == deviceId && it.TaskTemplateId.HasValue && taskTemplateIdChunk.Contains(it.TaskTemplateId.Value));

                if (taskSetTemplateIdChunk != null)
                {
                    chunkQuery = chunkQuery.Where(it => it.TaskSet.TaskSetTemplateId.HasValue && taskSetTemplateIdChunk.Contains(it.TaskSet.TaskSetTemplateId.Value));
                }

                foreach (var deviceTask in await chunkQuery.AsNoTrackingWithIdentityResolution().ToListAsync(ct))
                {
                    // TryAdd keeps the first copy of a task id, so a task returned by more than
                    // one query appears only once.
                    tasksById.TryAdd(deviceTask.Id, deviceTask);
                }
            }
        }

        // Tasks are ordered by their template's order number. The query filters on TaskTemplateId
        // having a value, and the template is included in both branches above.
        return tasksById.Values.OrderBy(it => it.TaskTemplate.OrderNum).ToList();
    }

    /// <summary>
    /// The multi-device form of the method above. It returns an empty list when there are no
    /// devices, no templates, or a non-null but empty task set template set.
    /// </summary>
    protected static async Task<List<DeviceTask>> GetDeviceTasksAsync(
        DbContext dc,
        IReadOnlyCollection<long> deviceIds,
        ISet<long> taskTemplateIds,
        ISet<long>? taskSetTemplateIds = null,
        bool includeDetails = false,
        CancellationToken ct = default
    )
    {
        if (deviceIds.Count == 0 || taskTemplateIds.Count == 0 || taskSetTemplateIds?.Count == 0)
        {
            return [];
        }

        IQueryable<DeviceTask> query = dc.Set<DeviceTask>().Include(it => it.TaskSet);

        if (includeDetails)
        {
            query = query
                .Include(it => it.TaskTemplate)
                .ThenInclude(it => it.EavIncludes)
                .Include(it => it.Form)
                .ThenInclude(it => it.Current)
                .Include(it => it.FormData)
                .ThenInclude(it => it!.Revision)
                .Include(it => it.FormImage!.File)
                .Include(it => it.CompletedBy);
        }
        else
        {
            query = query.Include(it => it.TaskTemplate);
        }

        var tasksById = new Dictionary<long, DeviceTask>();
        // Device ids are chunked first. The largest device chunk size goes to the task set chunker
        // as its second argument, and the sum of both largest sizes goes to the template chunker,
        // because each query combines one chunk of each kind.
        var deviceIdChunks = SqliteParameterChunker.Chunk(deviceIds).ToList();
        var chunkSize = deviceIdChunks.Max(it => it.Count);

        // As in the single-device overload, [null] means no task set filter and gives one
        // unfiltered pass.
        List<HashSet<long>?> taskSetTemplateIdChunks = taskSetTemplateIds == null ? [null] : SqliteParameterChunker.Chunk(taskSetTemplateIds, chunkSize).ToList();
        chunkSize += taskSetTemplateIdChunks.Max(it => it?.Count ?? 0);

        // There are three nested loops, so the number of queries is the product of the three chunk
        // counts; for example, 2 × 2 × 1 gives 4.
        foreach (var taskTemplateIdChunk in SqliteParameterChunker.Chunk(taskTemplateIds, chunkSize))
        {
            foreach (var deviceIdChunk in deviceIdChunks)
            {
                foreach (var taskSetTemplateIdChunk in taskSetTemplateIdChunks)
                {
                    ct.ThrowIfCancellationRequested();

                    var chunkQuery = query.Where(it => it.DeviceId.HasValue && deviceIdChunk.Contains(it.DeviceId.Value) && it.TaskTemplateId.HasValue && taskTemplateIdChunk.Contains(it.TaskTemplateId.Value));

                    if (taskSetTemplateIdChunk != null)
                    {
                        chunkQuery = chunkQuery.Where(it => it.TaskSet.TaskSetTemplateId.HasValue && taskSetTemplateIdChunk.Contains(it.TaskSet.TaskSetTemplateId.Value));
                    }

                    foreach (var deviceTask in await chunkQuery.AsNoTrackingWithIdentityResolution().ToListAsync(ct))
                    {
                        // Duplicates across chunk combinations are dropped by task id, and the
                        // first copy read is kept.
                        tasksById.TryAdd(deviceTask.Id, deviceTask);
                    }
                }
            }
        }

        return tasksById.Values.OrderBy(it => it.TaskTemplate.OrderNum).ToList();
    }

    /// <summary>
    /// Finds the optional task templates that can still be started on the device. The task set
    /// templates are first narrowed to those that active SR task rules give to the device or its
    /// type. The optional links are then filtered by template id and by allowed target state, and
    /// each remaining link becomes a model, with its form type taken from the device type's task
    /// template setting.
    /// </summary>
    protected static async Task<IReadOnlyCollection<WorkflowListModel.OptionalTaskTemplateModel>> GetOptionalTasksAsync(
        DbContext dc,
        Device device,
        IList<DeviceTask> deviceTasks,
        IEnumerable<long> taskSetTemplateIds,
        IEnumerable<TaskSetEntityStateTaskTemplateLink> taskSetTemplateLinks,
        IEnumerable<long> taskTemplateIds,
        IList<DeviceState> allowedTargetStates,
        CancellationToken ct
    )
    {
        var deviceTaskSetTemplateIds = await GetValidTaskSetTemplateIdsAsync(dc, taskSetTemplateIds, device, ct);

        // While the device is in its initial state, its current state is added to
        // allowedTargetStates. This changes the list the caller passed in.
        if (device.State != null && device.IsInInitialState())
        {
            allowedTargetStates.Add(device.State);
        }

        var optionalDeviceTaskSetTaskTemplateLinks = GetOptionalTaskTemplateLinks(deviceTaskSetTemplateIds, taskSetTemplateLinks, taskTemplateIds, allowedTargetStates);

        // A device without a type has no per-type form settings, so every model's FormType falls
        // back to 0.
        var deviceTaskTemplateDeviceTypes = device.Type != null ? await GetDeviceTaskTemplateDeviceTypesAsync(dc, device.Type.Id, ct) : [];

        return (await GetOptionalTaskTemplatesAsync(dc, device, optionalDeviceTaskSetTaskTemplateLinks, deviceTaskTemplateDeviceTypes, deviceTasks, ct)).ToList();
    }

    /// <summary>
    /// A non-repeating link qualifies only when no task exists yet for its template. A repeating
    /// link qualifies when all existing tasks for its template are completed, and All is true on an
    /// empty set, so it also qualifies when there are none. Qualifying links are taken in template
    /// order number order.
    /// </summary>
    private static async Task<IEnumerable<WorkflowListModel.OptionalTaskTemplateModel>> GetOptionalTaskTemplatesAsync(
        DbContext dc,
        Device device,
        IEnumerable<TaskSetEntityStateTaskTemplateLink> optionalTaskSetTaskTemplateLinks,
        IList<DeviceTaskTemplateDeviceType> deviceTaskTemplateDeviceTypes,
        IList<DeviceTask> deviceTasks,
        CancellationToken ct
    )
    {
        var optionalTaskTemplateModels = new List<WorkflowListModel.OptionalTaskTemplateModel>();
        var taskTemplateStates = optionalTaskSetTaskTemplateLinks.Where(it => (it is { Repeating: false } && !GetTasksForTaskTemplate(deviceTasks, it.TaskTemplate).Any())
            || (it is { Repeating: true } && GetTasksForTaskTemplate(deviceTasks, it.TaskTemplate).All(t => t.IsCompleted))).OrderBy(it => it.TaskTemplate.OrderNum);

        foreach (var taskTemplateState in taskTemplateStates)
        {
            // A template whose contract subject is not available for this device and its type is
            // skipped before any model is built.
            if (!await CreateDeviceTaskLocalAction.IsSubjectAvailableAsync(dc, taskTemplateState.TaskTemplate.ContractId, device.TypeId, device.Id, ct))
            {
                continue;
            }

            // Only one model is kept per template id: the one from the task set template with the
            // highest id. For example, template 7 reached through set 3 and then set 5 ends up
            // with the model for set 5; the other order keeps set 5 and skips set 3.
            var taskTemplateModel = optionalTaskTemplateModels.FirstOrDefault(it => it.Id == taskTemplateState.TaskTemplate.Id);

            if (taskTemplateModel != null)
            {
                if (taskTemplateModel.SetTemplateId >= taskTemplateState.TaskSetEntityState.TaskSetTemplate.Id)
                {
                    continue;
                }

                // A replaced model is removed and the new one is appended, so a replacement moves
                // to the end of the list and the result is not strictly in order-number order.
                optionalTaskTemplateModels.Remove(taskTemplateModel);
            }

            optionalTaskTemplateModels.Add(new WorkflowListModel.OptionalTaskTemplateModel
            {
                Id = taskTemplateState.TaskTemplate.Id,
                Name = taskTemplateState.TaskTemplate.Name,
                Description = taskTemplateState.TaskTemplate.Description ?? string.Empty,
                Properties = taskTemplateState.Properties,
                FormType = deviceTaskTemplateDeviceTypes.FirstOrDefault(it => it.DeviceTaskTemplateId == taskTemplateState.TaskTemplate.Id)?.Form?.Current?.FormType() ?? 0,
                SetTemplateId = taskTemplateState.TaskSetEntityState.TaskSetTemplate.Id
            });
        }

        return optionalTaskTemplateModels;
    }

    /// <summary>
    /// A link is kept only when it is marked optional, its template is among taskTemplateIds, its
    /// scope state is among the allowed states, and its task set template is among the valid ones.
    /// The result is lazy and is evaluated when it is enumerated.
    /// </summary>
    private static IEnumerable<TaskSetEntityStateTaskTemplateLink> GetOptionalTaskTemplateLinks(
        IEnumerable<long> deviceTaskSetTemplateIds,
        IEnumerable<TaskSetEntityStateTaskTemplateLink> taskSetTemplateLinks,
        IEnumerable<long> taskTemplateIds,
        IEnumerable<EntityState> states
    )
    {
        return taskSetTemplateLinks.Where(it =>
            it.Optional
            && taskTemplateIds.Contains(it.TaskTemplate.Id)
            && states.Contains(it.TaskSetEntityState.ScopeState)
            && deviceTaskSetTemplateIds.Contains(it.TaskSetEntityState.TaskSetTemplate.Id)
        );
    }

    /// <summary>
    /// Fills the list model's detail text. showType shows the type name and nothing else; otherwise
    /// the text is the name of the last completed task, or the state name when there is none.
    /// </summary>
    protected static void GenerateDetails(DeviceListModel model, Device device, IDictionary<long, DateTime?>? lastTransitionUpdateDates, bool showType = false)
    {
        if (showType)
        {
            model.Details = device.Type.Name ?? AppResources.NSlashA;
            return;
        }

        // Without transition dates no task is looked up. With them, the device's entry (or default
        // when it is absent) is passed to LastCompletedTask.
        var task = lastTransitionUpdateDates != null ? device.LastCompletedTask(lastTransitionUpdateDates.GetOrDefault(device.Id)) : null;

        if (task == null)
        {
            model.Details = device.State.Name;
            return;
        }

        // The task's own name is preferred over its template's name, with N/A as the last
        // fallback. The status colour is changed only when the template defines one.
        model.Details = task.Name ?? task.TaskTemplate.Name ?? AppResources.NSlashA;

        if (task.TaskTemplate.Color != null)
        {
            model.StatusColor = task.TaskTemplate.Color.Value;
        }
    }

    /// <summary>
    /// Chooses the status in priority order: the last completed task first, then the last status
    /// update, then the device state. Each source has its own fallback colour and falls back to N/A
    /// for the text, so a null state still gives a result.
    /// </summary>
    protected static (int color, string description) ResolveDeviceStatus(LastCompletedWorkflowTaskModel? task, DeviceLastStatusUpdateModel? lastStatusUpdate, DeviceState? state)
    {
        if (task != null)
        {
            return (task.TemplateColor ?? 255, task.Name ?? task.TemplateName ?? AppResources.NSlashA);
        }

        if (lastStatusUpdate != null)
        {
            return (lastStatusUpdate.StatusColor ?? 8388863, lastStatusUpdate.StatusName ?? AppResources.NSlashA);
        }

        return (state?.Color ?? 8388863, state?.Name ?? AppResources.NSlashA);
    }

    /// <summary>
    /// The last completed task of each device, latest completion first: only tasks of a workflow (a task set)
    /// unless <paramref name="forceLastCompletedTask"/> takes any completed task. Devices without one are absent.
    /// </summary>
    protected static async Task<Dictionary<long, LastCompletedWorkflowTaskModel>> GetLastCompletedWorkflowDeviceTasksAsync(
        DbContext dc, ICollection<long> deviceIds, bool forceLastCompletedTask, CancellationToken ct)
    {
        var tasks = await dc.Set<DeviceTask>()
            .Where(it => it.DeviceId != null && deviceIds.Contains(it.DeviceId.Value) && it.Completed != null)
            .Where(it => forceLastCompletedTask || it.TaskSetId != null)
            .Select(it => new LastCompletedWorkflowTaskModel
            {
                Id = it.Id,
                DeviceId = it.DeviceId!.Value,
                Name = it.Name,
                TemplateId = it.TaskTemplateId,
                SetTemplateId = it.TaskSet.TaskSetTemplateId,
                TemplateName = it.TaskTemplate.Name,
                TemplateColor = it.TaskTemplate.Color,
                Completed = it.Completed,
                OrderNum = it.OrderNum,
            })
            .AsNoTracking()
            .ToListAsync(ct);
        // Grouping happens in memory after the query. Within each device the task with the latest
        // Completed value is kept, so of two completions on one device the later one wins.
        return tasks.GroupBy(it => it.DeviceId)
            .ToDictionary(it => it.Key, it => it.OrderByDescending(task => task.Completed).First());
    }

    /// <summary>
    /// Builds a colour and description for every device in devices, keyed by device id. The last
    /// completed task is read for all devices, but status updates are queried only for devices
    /// without such a task, so the slower lookup covers only what is needed.
    /// </summary>
    protected async Task<IDictionary<long, (int color, string description)>> GetColorsAndDescriptionsAsync(
        DbContext dc,
        ICollection<Device> devices,
        bool forceLastCompletedTask = false,
        bool includeStatusUpdates = true,
        CancellationToken ct = default
    )
    {
        ct.ThrowIfCancellationRequested();
        var colorDescriptionMap = new Dictionary<long, (int colorArgb, string description)>();

        var lastCompletedWorkflowDeviceTasks = await GetLastCompletedWorkflowDeviceTasksAsync(dc, devices.GetIds().ToHashSet(), forceLastCompletedTask, ct);
        var deviceIdsForStatus = new HashSet<long>();

        foreach (var device in devices)
        {
            if (!lastCompletedWorkflowDeviceTasks.ContainsKey(device.Id))
            {
                deviceIdsForStatus.Add(device.Id);
            }
        }

        // When includeStatusUpdates is false, or every device already has a task, no status query
        // runs, and devices without a task fall back to their state.
        var lastStatusUpdates = includeStatusUpdates && deviceIdsForStatus.Count != 0
            ? await DeviceQueries.GetDeviceLastStatusUpdatesAsync(dc, deviceIdsForStatus, ct)
            : new Dictionary<long, DeviceLastStatusUpdateModel>();

        foreach (var device in devices)
        {
            lastCompletedWorkflowDeviceTasks.TryGetValue(device.Id, out var lastTask);
            lastStatusUpdates.TryGetValue(device.Id, out var lastStatusUpdate);
            // Every device gets an entry. A device listed twice simply overwrites its own entry
            // with the same value.
            colorDescriptionMap[device.Id] = ResolveDeviceStatus(lastTask, lastStatusUpdate, device.State);
        }

        return colorDescriptionMap;
    }

    /// <summary>
    /// For each device, the latest effective time of an update that is tied to a state update
    /// record that was not undone, and to a transition with a non-blank name. Devices without such
    /// an update are absent from the result.
    /// </summary>
    protected static async Task<Dictionary<long, DateTime?>> ResolveLastTransitionUpdateDatesAsync(DbContext dc, IEnumerable<long> deviceIds, CancellationToken ct)
    {
        var latestUpdates = await dc.Set<DeviceUpdate>()
            .Where(it => deviceIds.Contains(it.DeviceId!.Value) && it.EffectiveTime != null)
            .Join(
                dc.Set<DeviceStateUpdateRecord>().Where(it => !it.UndoneRecordId.HasValue),
                update => update.StateUpdateId,
                stateUpdateRecord => stateUpdateRecord.Id,
                (update, stateUpdateRecord) => new
                {
                    DeviceId = update.DeviceId!.Value,
                    update.EffectiveTime,
                    stateUpdateRecord.TransitionId
                }
            )
            .Join(
                dc.Set<DeviceMachineTransition>().Where(it => !string.IsNullOrWhiteSpace(it.Name)),
                data => data.TransitionId,
                transition => transition.Id,
                (data, _) => new
                {
                    data.DeviceId,
                    data.EffectiveTime
                }
            )
            .Select(it => new
            {
                it.DeviceId,
                it.EffectiveTime
            })
            .ToListAsync(ct);

        // Max over the nullable EffectiveTime gives the latest time in each group. The query
        // already removed nulls, so the value is never null for devices that are present.
        return latestUpdates
            .GroupBy(it => it.DeviceId)
            .ToDictionary(it => it.Key, it => it.Max(update => update.EffectiveTime));
    }

    /// <summary>
    /// Counts the open cases on each device, optionally only for the given maintenance category
    /// types. A null type set means any type, and manuallyCreatedOnly limits the count to manually
    /// created categories. Devices with no open case are absent from the result.
    /// </summary>
    protected static async Task<Dictionary<long, int>> ResolveOpenCasesCountAsync(
        DbContext dc,
        IEnumerable<long> deviceIds,
        HashSet<MaintenanceCategoryType>? maintenanceCategoryTypes = null,
        bool manuallyCreatedOnly = true,
        CancellationToken ct = default
    )
    {
        ct.ThrowIfCancellationRequested();
        // The ids are materialized once so that they can be counted and chunked without
        // enumerating the source again.
        var deviceIdList = deviceIds as IReadOnlyCollection<long> ?? deviceIds.ToList();

        // Short lists take a single query; longer lists are split so that each IN list stays
        // within AppConstants.SqliteInChunkSize.
        if (deviceIdList.Count <= AppConstants.SqliteInChunkSize)
        {
            return await ResolveOpenCasesCountCoreAsync(dc, deviceIdList, maintenanceCategoryTypes, manuallyCreatedOnly, ct);
        }

        var accumulated = new Dictionary<long, int>(deviceIdList.Count);

        foreach (var chunk in deviceIdList.Chunk(AppConstants.SqliteInChunkSize))
        {
            ct.ThrowIfCancellationRequested();
            var chunkCounts = await ResolveOpenCasesCountCoreAsync(dc, chunk, maintenanceCategoryTypes, manuallyCreatedOnly, ct);

            foreach (var kvp in chunkCounts)
            {
                // Plain assignment merges the chunks, because with distinct ids each device falls
                // in exactly one chunk and so gets exactly one count.
                accumulated[kvp.Key] = kvp.Value;
            }
        }

        return accumulated;
    }

    /// <summary>
    /// Joins enabled device issues to their case category and state and counts the issues for each
    /// device. A state counts as open when none of its logicals is in
    /// SRState.NotOpenStateLogicalSet, and since All is true on an empty set, a state without
    /// logicals also counts as open.
    /// </summary>
    private static Task<Dictionary<long, int>> ResolveOpenCasesCountCoreAsync(
        DbContext dc,
        IReadOnlyCollection<long> deviceIds,
        HashSet<MaintenanceCategoryType>? maintenanceCategoryTypes,
        bool manuallyCreatedOnly,
        CancellationToken ct
    )
    {
        var closedSrLogicalStateTypes = SRState.NotOpenStateLogicalSet;

        var srCaseData =
            from deviceIssue in dc.Set<DeviceIssue>()
            where !deviceIssue.Disabled && deviceIds.Contains(deviceIssue.DeviceId)
            join category in dc.Set<SRCategory>()
                on deviceIssue.Sr.CategoryId equals category.Id
            where (!manuallyCreatedOnly || category.CreatedManually)
                && (maintenanceCategoryTypes == null || (category.Type.HasValue && maintenanceCategoryTypes.Contains(category.Type.Value)))
            join state in dc.Set<SRState>()
                on deviceIssue.Sr.StateId equals state.Id
            where state.Logicals.All(l => !closedSrLogicalStateTypes.Contains(l.Kind))
            group new
            {
                deviceIssue.DeviceId
            } by deviceIssue.DeviceId;

        // The count is the number of matching issue rows for the device, so two open cases on one
        // device give 2.
        return srCaseData.Select(grouping => new
            {
                deviceId = grouping.Key,
                count = grouping.Select(it => it.DeviceId).Count()
            })
            .ToDictionaryAsync(it => it.deviceId, it => it.count, ct);
    }

    /// <summary>
    /// A shortcut for the count limited to Problem categories that were created manually.
    /// </summary>
    protected static Task<Dictionary<long, int>> ResolveOpenProblemCasesCountAsync(DbContext dc, IEnumerable<long> deviceIds, CancellationToken ct = default)
    {
        return ResolveOpenCasesCountAsync(dc, deviceIds, [MaintenanceCategoryType.Problem], true, ct);
    }

    /// <summary>
    /// Reads the instance settings to get the category names, then uses the name-based overload.
    /// </summary>
    protected static async Task<IReadOnlySet<long>> ResolveOpenLockOutCasesAsync(DbContext dc, IEnumerable<long> deviceIds, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        var lotoCategoryNames = LotoCategoryResolver.GetLotoCategoryNames(await InstanceSettingQueries.GetInstanceSettingAsync(dc, ct));

        return await ResolveOpenLockOutCasesAsync(dc, deviceIds, lotoCategoryNames, ct);
    }

    /// <summary>
    /// Returns the devices from deviceIds that have an open case in one of the named categories, or
    /// an empty set when either input is empty. Both lists are chunked so that each query stays
    /// within AppConstants.SqliteInChunkSize parameters, and the results are merged into one set.
    /// </summary>
    protected static async Task<IReadOnlySet<long>> ResolveOpenLockOutCasesAsync(
        DbContext dc,
        IEnumerable<long> deviceIds,
        IReadOnlyCollection<string> lotoCategoryNames,
        CancellationToken ct = default
    )
    {
        ct.ThrowIfCancellationRequested();
        var idList = deviceIds as IReadOnlyCollection<long> ?? deviceIds.ToList();
        var categories = lotoCategoryNames ?? lotoCategoryNames.ToArray();

        if (idList.Count == 0 || categories.Count == 0)
        {
            return new HashSet<long>();
        }

        // Each category name is budgeted at 9 parameters. For a chunk size of 900 this gives
        // category chunks of 100 names and device chunks of at most 450 ids.
        const int paramsPerCategoryPredicate = 1 + 8;
        var categoryChunkSize = Math.Max(1, AppConstants.SqliteInChunkSize / paramsPerCategoryPredicate);
        var maxDeviceChunkSize = Math.Max(1, AppConstants.SqliteInChunkSize / 2);

        var accumulated = new HashSet<long>();

        // One query runs per pair of category chunk and device chunk. A device found through
        // several categories is counted once in the set.
        foreach (var categoryChunk in categories.Chunk(categoryChunkSize))
        {
            // Each device-chunk also adds N parameters (one per name in this category chunk).
            var deviceChunkSize = Math.Max(1, Math.Min(maxDeviceChunkSize, AppConstants.SqliteInChunkSize - categoryChunk.Length));

            foreach (var idChunk in idList.Chunk(deviceChunkSize))
            {
                ct.ThrowIfCancellationRequested();
                accumulated.UnionWith(await ResolveOpenLockOutCasesCoreAsync(dc, idChunk, categoryChunk, ct));
            }
        }

        return accumulated;
    }

    /// <summary>
    /// The devices of deviceIds with an enabled device issue on an open case whose category is one
    /// of categoryNames, matched as LotoCategoryResolver matches them: ignoring case and
    /// surrounding spaces.
    /// </summary>
    private static async Task<HashSet<long>> ResolveOpenLockOutCasesCoreAsync(
        DbContext dc,
        IReadOnlyCollection<long> deviceIds,
        IReadOnlyCollection<string> categoryNames,
        CancellationToken ct
    )
    {
        var closedSrLogicalStateTypes = SRState.NotOpenStateLogicalSet;
        // Both sides are trimmed and upper-cased, so a setting " Lock Out " matches a category
        // named "LOCK OUT". The names are normalized in memory, and the column is normalized in
        // the query.
        var upperCategoryNames = categoryNames.Select(it => it.Trim().ToUpperInvariant()).ToList();

        var lockedDeviceIds =
            from deviceIssue in dc.Set<DeviceIssue>()
            where !deviceIssue.Disabled && deviceIds.Contains(deviceIssue.DeviceId)
            join category in dc.Set<SRCategory>()
                on deviceIssue.Sr.CategoryId equals category.Id
            where category.Name != null && upperCategoryNames.Contains(category.Name.Trim().ToUpper())
            join state in dc.Set<SRState>()
                on deviceIssue.Sr.StateId equals state.Id
            where state.Logicals.All(l => !closedSrLogicalStateTypes.Contains(l.Kind))
            select deviceIssue.DeviceId;

        return await lockedDeviceIds.ToHashSetAsync(ct);
    }

    /// <summary>
    /// Gives each task that cannot be completed directly one warning, keyed by task id. The first
    /// check that fails decides the warning, in this order: the user may not update the task, the
    /// task needs a form, or a required custom field has no value on the device. Without an active
    /// session or a user, the dictionary is empty.
    /// </summary>
    protected async Task<Dictionary<long, string>> GetPreconditionTaskWarningsAsync(
        IHasUserSession hasUserSession,
        IFileManager fileManager,
        DataContext dc,
        IEnumerable<DeviceTask> tasks,
        CancellationToken ct
    )
    {
        var warnings = new Dictionary<long, string>();

        if (!hasUserSession.HasActiveUserSession(Logging.GetLogger(GetType())))
        {
            return warnings;
        }

        var user = await UserQueries.GetUserAsync(dc, hasUserSession, ct);

        if (user == null)
        {
            return warnings;
        }

        // The device's custom field values are loaded once for DeviceId and checked against every
        // task's required fields.
        var customFieldValues = await new DeviceCustomFieldsEntity(hasUserSession, DeviceId).GetCustomFieldValuesAsync(dc, ct);

        foreach (var task in tasks)
        {
            if (!user.CanUpdateDeviceTask(task))
            {
                warnings[task.Id] = AppResources.ThisTaskCannotBeUpdated;
                continue;
            }

            // Any form type other than the default means the task has to be completed through its
            // form.
            if ((task.FormRevision?.FormType() ?? default(WorkFormType)) != default(WorkFormType))
            {
                warnings[task.Id] = AppResources.ThisTaskRequiresAFormToComplete;
                continue;
            }

            // Tasks without custom fields need no further check and get no warning.
            if (!task.HasCustomFields())
            {
                continue;
            }

            var customFieldGroups = await new GetEntityCustomFieldsAction<DeviceTaskCustomFieldsEntity>
            {
                Entity = new DeviceTaskCustomFieldsEntity(hasUserSession, task.Id, DeviceId),
                UserSyncId = hasUserSession.UserSession!.UserId,
                FileManager = fileManager
            }.Execute(dc, ct);

            var customFields = customFieldGroups.GroupTypeMap.SelectMany(x => x.Value).ToList();

            // A required field is missing when none of the device's values has the field's
            // attribute id.
            if (customFields.Any(customField => customField.IsRequired && customFieldValues.All(it => it.AttributeId != customField.TypeAttributeModel.Attribute.Id)))
            {
                warnings[task.Id] = AppResources.ThisTaskHasARequiredCustomField;
            }
        }

        return warnings;
    }

    /// <summary>
    /// Combines the templates of this device's tasks that sit in task sets without a task set
    /// template with the given templates that have no state link. The result is deduplicated and
    /// ordered by order number.
    /// </summary>
    protected static async Task<List<TaskTemplateRecord>> GetTaskTemplatesWithoutAnyState(
        DataContext dc,
        ISet<long> deviceIds,
        ISet<long> workPackageIds,
        List<TaskTemplateRecord> taskTemplateWithoutStateLink,
        CancellationToken ct
    )
    {
        var taskTemplatesWithoutTaskSetTemplate = await GetTaskTemplatesWithoutTaskSetTemplateAsync(dc, deviceIds, workPackageIds, ct);
        return taskTemplatesWithoutTaskSetTemplate.Union(taskTemplateWithoutStateLink).Distinct().OrderBy(it => it.OrderNum).ToList();
    }

    /// <summary>
    /// Cached per device type: the type's task template settings, each with its template and its
    /// form with the current revision.
    /// </summary>
    private static Task<List<DeviceTaskTemplateDeviceType>> GetDeviceTaskTemplateDeviceTypesAsync(DbContext dc, long typeId, CancellationToken ct)
    {
        return SessionMemoryCache.Default.GetOrCreateAsync(
            CacheKey.For<DeviceAction>(nameof(GetDeviceTaskTemplateDeviceTypesAsync), typeId),
            entry =>
            {
                entry.WithProlongedExpiration();

                return dc.Set<DeviceTaskTemplateDeviceType>()
                    .Include(it => it.DeviceTaskTemplate)
                    .Include(it => it.DeviceType)
                    .Include(it => it.Form)
                    .ThenInclude(it => it!.Current)
                    .Where(it => it.DeviceType.Id == typeId)
                    .AsNoTrackingWithIdentityResolution()
                    .ToListAsync(ct);
            }
        );
    }

    // ReSharper disable ParameterOnlyUsedForPreconditionCheck.Local
    private static Task<List<TaskTemplateRecord>> GetTaskTemplatesWithoutTaskSetTemplateAsync(DbContext dc, ISet<long> deviceIds, ISet<long> workPackageIds, CancellationToken ct)
    {
        return SessionMemoryCache.Default.GetOrCreateAsync(
            CacheKey.For<DeviceAction>(nameof(GetTaskTemplatesWithoutTaskSetTemplateAsync), string.Join(':', deviceIds.OrderBy(it => it)) + ":|" + string.Join(':', workPackageIds.OrderBy(it => it))),
            entry =>
            {
                entry.WithProlongedExpiration();
                return GetTaskTemplatesWithoutTaskSetTemplateCoreAsync(dc, deviceIds, workPackageIds, ct);
            }
        );
    }

    /// <summary>
    /// An empty workPackageIds set means no case filter. Otherwise a task must belong to one of the
    /// listed work packages through SrId. The inner join with task sets leaves out tasks that have
    /// no task set.
    /// </summary>
    private static async Task<List<TaskTemplateRecord>> GetTaskTemplatesWithoutTaskSetTemplateCoreAsync(DbContext dc, ISet<long> deviceIds, ISet<long> workPackageIds, CancellationToken ct)
    {
        var hasWorkPackageFilter = workPackageIds.Any();
        var result = new List<TaskTemplateRecord>();

        foreach (var filterChunk in GetSqliteSafeDeviceTaskFilterChunks(deviceIds, workPackageIds))
        {
            ct.ThrowIfCancellationRequested();

            var chunkResult = await (
                from task in dc.Set<DeviceTask>()
                where task.DeviceId.HasValue
                      && filterChunk.deviceIds.Contains(task.DeviceId.Value)
                      && (!hasWorkPackageFilter || (task.SrId.HasValue && filterChunk.workPackageIds.Contains(task.SrId.Value)))
                join taskSet in dc.Set<TaskSet>()
                    on task.TaskSetId equals taskSet.Id
                where !taskSet.TaskSetTemplateId.HasValue
                join taskTemplate in dc.Set<TaskTemplate>()
                    on task.TaskTemplateId equals taskTemplate.Id
                select new TaskTemplateRecord
                {
                    Id = taskTemplate.Id,
                    Name = taskTemplate.Name,
                    OrderNum = taskTemplate.OrderNum,
                    Color = taskTemplate.Color
                }
            ).Distinct().ToListAsync(ct);

            result.AddRange(chunkResult);
        }

        // Each chunk is deduplicated in the query; the final Distinct removes templates found in
        // more than one chunk.
        return result.Distinct().ToList();
    }

    /// <summary>
    /// Yields pairs of id sets for queries that filter on both lists at once. With no work
    /// packages, devices use the full chunk size and are paired with an empty set. Otherwise the
    /// budget is split in half and every work package chunk is paired with every device chunk: for
    /// a size of 900, 1000 devices and 500 packages give 2 × 3 = 6 pairs. deviceIds is enumerated
    /// once for each work package chunk.
    /// </summary>
    protected static IEnumerable<(HashSet<long> deviceIds, HashSet<long> workPackageIds)> GetSqliteSafeDeviceTaskFilterChunks(IEnumerable<long> deviceIds, ICollection<long> workPackageIds)
    {
        if (workPackageIds.Count == 0)
        {
            foreach (var deviceIdChunk in deviceIds.Chunk(AppConstants.SqliteInChunkSize))
            {
                yield return (deviceIdChunk.ToHashSet(), []);
            }

            yield break;
        }

        var workPackageChunkSize = Math.Max(1, AppConstants.SqliteInChunkSize / 2);
        // Subtracting the package share gives the rest to devices, so an odd budget such as 899
        // splits into 449 packages and 450 devices.
        var deviceChunkSize = Math.Max(1, AppConstants.SqliteInChunkSize - workPackageChunkSize);

        foreach (var workPackageChunk in workPackageIds.Chunk(workPackageChunkSize))
        {
            var workPackageChunkSet = workPackageChunk.ToHashSet();

            foreach (var deviceIdChunk in deviceIds.Chunk(deviceChunkSize))
            {
                yield return (deviceIdChunk.ToHashSet(), workPackageChunkSet);
            }
        }
    }

    /// <summary>
    /// Keeps only those of the given task set template ids that some active SR task rule assigns to
    /// the device itself or to its type. A device without a type gets none, even if it has device
    /// rules. The result is a lazy filter over the input.
    /// </summary>
    private static async Task<IEnumerable<long>> GetValidTaskSetTemplateIdsAsync(DbContext dc, IEnumerable<long> taskSetTemplateIds, Device device, CancellationToken ct)
    {
        if (!device.TypeId.HasValue)
        {
            return [];
        }

        var srTaskRuleDeviceTypeTaskSetTemplates = await GetSrTaskRuleDeviceTypeTaskSetTemplatesAsync(dc, device.TypeId.Value, ct);
        var srTaskRuleDeviceTaskSetTemplates = await GetSrTaskRuleDeviceTaskSetTemplatesAsync(dc, device.Id, ct);

        if (srTaskRuleDeviceTaskSetTemplates.Count == 0 && srTaskRuleDeviceTypeTaskSetTemplates.Count == 0)
        {
            return [];
        }

        // Rule rows without a task set template are skipped, and the device and type rule
        // templates are merged into one set for the lookup.
        var validTaskTemplateIds = srTaskRuleDeviceTaskSetTemplates.Where(it => it.TaskSetTemplateId != null)
            .Select(r => r.TaskSetTemplateId!.Value)
            .Concat(srTaskRuleDeviceTypeTaskSetTemplates.Where(it => it.TaskSetTemplateId != null).Select(r => r.TaskSetTemplateId!.Value))
            .ToHashSet();

        return taskSetTemplateIds.Where(validTaskTemplateIds.Contains);
    }

    // ReSharper restore ParameterOnlyUsedForPreconditionCheck.Local

    private static Task<List<SRTaskRuleDeviceTypeTaskSetTemplate>> GetSrTaskRuleDeviceTypeTaskSetTemplatesAsync(DbContext dc, long typeId, CancellationToken ct)
    {
        return SessionMemoryCache.Default.GetOrCreateAsync(
            CacheKey.For<DeviceAction>(nameof(GetSrTaskRuleDeviceTypeTaskSetTemplatesAsync), typeId),
            entry =>
            {
                entry.WithProlongedExpiration();

                return dc.Set<SRTaskRuleDeviceTypeTaskSetTemplate>()
                    .Include(it => it.SrTaskRuleDeviceType)
                    .ThenInclude(it => it.DeviceType)
                    .Include(it => it.SrTaskRuleDeviceType.SrTaskRule)
                    .Include(it => it.TaskSetTemplate)
                    .Where(it =>
                        it.SrTaskRuleDeviceType.DeviceTypeId != null && it.SrTaskRuleDeviceType.DeviceTypeId == typeId && it.SrTaskRuleDeviceType.SrTaskRule.Status == SRRuleStatus.Active
                    )
                    .AsNoTrackingWithIdentityResolution()
                    .ToListAsync(ct);
            }
        );
    }

    /// <summary>
    /// Cached per device: the task set templates of active SR task rules that target this device.
    /// </summary>
    private static Task<List<SRTaskRuleDeviceTaskSetTemplate>> GetSrTaskRuleDeviceTaskSetTemplatesAsync(DbContext dc, long deviceId, CancellationToken ct)
    {
        return SessionMemoryCache.Default.GetOrCreateAsync(CacheKey.For<DeviceAction>(nameof(GetSrTaskRuleDeviceTaskSetTemplatesAsync), deviceId), entry =>
        {
            entry.WithProlongedExpiration();

            return dc.Set<SRTaskRuleDeviceTaskSetTemplate>()
                .Include(it => it.SrTaskRuleDevice)
                .ThenInclude(it => it.Device)
                .Include(it => it.SrTaskRuleDevice.SrTaskRule)
                .Include(it => it.TaskSetTemplate)
                .Where(it => it.SrTaskRuleDevice.DeviceId != null && it.SrTaskRuleDevice.DeviceId == deviceId && it.SrTaskRuleDevice.SrTaskRule.Status == SRRuleStatus.Active)
                .AsNoTrackingWithIdentityResolution()
                .ToListAsync(ct);
        });
    }

    /// <summary>
    /// The tasks, from the given ones, that were created from the given template, matched by
    /// template id.
    /// </summary>
    private static IEnumerable<DeviceTask> GetTasksForTaskTemplate(IEnumerable<DeviceTask> deviceTasks, TaskTemplate taskTemplate)
    {
        return deviceTasks.Where(it => it.TaskTemplateId == taskTemplate.Id);
    }

    /// <summary>
    /// Loads the task set template links for the given ids in chunks and keeps one copy per link
    /// id. The list is ordered by link id, so it is the same whatever the chunk order, and it is
    /// cached under the sorted id list.
    /// </summary>
    protected static Task<List<TaskSetEntityStateTaskTemplateLink>> GetFormTaskSetTaskTemplateLinksAsync(
        DbContext dc,
        HashSet<long> taskSetTemplateIds,
        CancellationToken ct = default
    )
    {
        return SessionMemoryCache.Default.GetOrCreateAsync(
            CacheKey.For<DeviceAction>(nameof(GetFormTaskSetTaskTemplateLinksAsync), string.Join(':', taskSetTemplateIds.OrderBy(it => it))),
            async entry =>
            {
                entry.WithProlongedExpiration();
                var linksById = new Dictionary<long, TaskSetEntityStateTaskTemplateLink>();

                foreach (var taskSetTemplateIdChunk in SqliteParameterChunker.Chunk(taskSetTemplateIds))
                {
                    ct.ThrowIfCancellationRequested();

                    foreach (var link in await dc.Set<TaskSetEntityStateTaskTemplateLink>()
                                 .GetTaskSetTaskTemplateLinks(taskSetTemplateIdChunk)
                                 .AsNoTrackingWithIdentityResolution()
                                 .ToListAsync(ct))
                    {
                        // A link returned by more than one chunk query is kept once, and the first
                        // copy read is kept.
                        linksById.TryAdd(link.Id, link);
                    }
                }

                return linksById.Values.OrderBy(it => it.Id).ToList();
            }
        );
    }

    private sealed record DeviceCompletedStateRow(long DeviceId,
        long TargetId,
        int Order);

    private sealed record TaskSetTemplateLinkRow(long? TaskSetTemplateId,
        long? TaskTemplateId,
        long? ScopeStateId,
        int? Order);
}
