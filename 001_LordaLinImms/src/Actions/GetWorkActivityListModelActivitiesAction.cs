/*
 * Computes progress figures for each work activity in WorkActivities over a set of devices and
 * writes them back into the activity models. Execute first collects the state, template and work
 * package ids the activities need. It then loads the related data in chunks (machines with their
 * transitions, template-to-state links, state-to-set-template links, device-to-machine links,
 * device state updates and device tasks) and indexes it in memory. Two passes over the activities
 * follow: one gathers the task ids claimed by state-scoped template activities, and the other sets
 * item and unit counts for each activity type. Each query written here is split into id chunks
 * feeding IN lists, with cancellation checked before every chunk.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using static LordaLin.Imms.Models.WorkActivityListModel;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace LordaLin.Imms.Actions;

public class GetWorkActivityListModelActivitiesAction : DeviceAction, IDataAction
{
    /// <summary>
    /// Name of the type, used only as the {TypeName} value in the start and end log lines.
    /// </summary>
    private const string TypeName = $"{nameof(GetWorkActivityListModelActivitiesAction)}";
    
    private readonly ILogger logger = Logging.GetLogger<GetWorkActivityListModelActivitiesAction>();
    
    /// <summary>
    /// Devices whose state and task progress is measured; it has no usable default, so it must be
    /// set before Execute, where duplicates are collapsed into a set.
    /// </summary>
    public IReadOnlyCollection<long> DeviceIds { get; init; } = null!;
    /// <summary>
    /// Optional filter on a device task's SrId; when empty, tasks are not filtered by work package
    /// at all.
    /// </summary>
    public IReadOnlyCollection<long> WorkPackageIds { get; init; } = [];

    /// <summary>
    /// Activities to evaluate; Execute writes the computed counts and the completion flag back into
    /// these models.
    /// </summary>
    public IReadOnlyCollection<WorkActivityModel> WorkActivities { get; init; } = null!;

    /// <summary>
    /// Throws on a null context. On cancellation, or on an activity of type All, it throws before
    /// the closing log line, and activities already processed keep their new values.
    /// </summary>
    public async Task Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        
        var totalWatchStartTimestamp    = Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        var distinctDeviceIds = DeviceIds.ToHashSet();
        // States of State activities; they decide whether device-to-machine rows and state update
        // rows are loaded at all.
        var scopedStateIds = WorkActivities
            .Where(activity => activity.WorkActivity.HasValue && activity.WorkActivity.Value.GetWorkActivityType() == WorkActivity.Type.State)
            .Select(activity => activity.WorkActivity!.Value.StateId)
            .ToHashSet();
        // States of StateTaskTemplate and All activities, used to load the task set templates of
        // those states.
        var stateSetTemplateStateIds = WorkActivities
            .Where(activity =>
                activity.WorkActivity.HasValue &&
                (activity.WorkActivity.Value.GetWorkActivityType() == WorkActivity.Type.StateTaskTemplate ||
                 activity.WorkActivity.Value.GetWorkActivityType() == WorkActivity.Type.All))
            .Select(activity => activity.WorkActivity!.Value.StateId)
            .ToHashSet();
        // Template ids above zero from activities of any type, TaskTemplate included; zero or
        // negative ids never take part in a task query.
        var neededTemplateIds = WorkActivities
            .Where(activity => activity.WorkActivity.HasValue && activity.WorkActivity.Value.TaskTemplateId > 0)
            .Select(activity => activity.WorkActivity!.Value.TaskTemplateId)
            .ToHashSet();
        var workPackageIds = WorkPackageIds.ToHashSet();

        var machineIdsForDevices = await GetMachineIdsAsync(dc, distinctDeviceIds, ct);
        var machineWithState     = await GetMachinesAsync(dc, machineIdsForDevices, ct);
        // For each machine, takes the distinct DeviceState objects that are the source or target
        // of a transition that is neither disabled nor an undo. It groups them by state id with
        // the machine ids as values, so the State case can look up a state and find the machines
        // whose enabled transitions reach it. Transition ends that are not DeviceState are dropped
        // by OfType.
        var deviceStateMachineIds = CollectionMemoryHelper.GroupToLists(
            machineWithState.SelectMany(it => it.Transitions
                .Where(t => t is { Disabled: false, Undo: false })
                .Select(t => t.Source)
                .Union(it.Transitions
                    .Where(t => t is { Disabled: false, Undo: false })
                    .Select(t => t.Target))
                .OfType<DeviceState>()
                .Distinct()
                .Select(s => new
                {
                    MachineId = it.Id,
                    DeviceStateId = s.Id
                })), list=>list.DeviceStateId, list=>list.MachineId);
        
        var templateStateIds = await GetTemplateStateIdsAsync(dc, neededTemplateIds, ct);
        var stateSetTemplateIds = await GetStateSetTemplateIdsAsync(dc, stateSetTemplateStateIds, ct);
        // Each prefetch is skipped when no activity needs it: device-to-machine rows and state
        // updates serve only State activities, and task rows serve only activities with a template
        // id.
        var deviceMachineRows = scopedStateIds.Count == 0
            ? []
            : await PrefetchDeviceMachineRowsAsync(dc, distinctDeviceIds, ct);
        var stateUpdateRows = scopedStateIds.Count == 0
            ? []
            : await PrefetchStateUpdateRowsAsync(dc, scopedStateIds, distinctDeviceIds, ct);
        var taskRows = neededTemplateIds.Count == 0
            ? []
            : await PrefetchTaskRowsAsync(dc, neededTemplateIds, workPackageIds, distinctDeviceIds, ct);

        // The lookup indexer returns an empty sequence for a machine with no devices, so later
        // lookups need no key check.
        var deviceIdsByMachineId = deviceMachineRows
            .ToLookup(row => row.MachineId, row => row.DeviceId);
        var completedDeviceIdsByStateId = IndexCompletedDeviceIdsByStateId(stateUpdateRows);
        // Tasks without a template id are dropped here; a template with no tasks also yields an
        // empty sequence from the indexer.
        var taskRowsByTemplateId = taskRows
            .Where(row => row.TaskTemplateId.HasValue)
            .ToLookup(row => row.TaskTemplateId!.Value);

        // Ids of device tasks counted under some StateTaskTemplate activity; TaskTemplate
        // activities leave these out so that a task is not counted twice.
        var allStateTaskIds = new HashSet<long>();

        // This first pass fills allStateTaskIds before any TaskTemplate activity is handled, so
        // the exclusion does not depend on list order.
        foreach (var stateTaskActivity in WorkActivities)
        {
            if (stateTaskActivity.WorkActivity is not { } stateTaskValue
                || stateTaskValue.GetWorkActivityType() != WorkActivity.Type.StateTaskTemplate)
            {
                continue;
            }

            // A template counts for a state only when a link ties the template to that scope state
            // and the state has at least one task set template. Tasks then qualify only if their
            // task set uses one of those set templates. Example: template 5 is linked to {3} and
            // state 3 has set templates {10, 11}, so a template-5 task in a set of template 12, or
            // in no set, is skipped.
            if (templateStateIds.TryGetValue(stateTaskValue.TaskTemplateId, out var claimedStates)
                && claimedStates.Contains(stateTaskValue.StateId)
                && stateSetTemplateIds.TryGetValue(stateTaskValue.StateId, out var claimedSetTemplateIds))
            {
                allStateTaskIds.UnionWith(taskRowsByTemplateId[stateTaskValue.TaskTemplateId]
                    .Where(row => row.TaskSetTemplateId.HasValue && claimedSetTemplateIds.Contains(row.TaskSetTemplateId.Value))
                    .Select(row => row.Id));
            }
        }

        foreach (var workActivity in WorkActivities)
        {
            // Checked once per activity, so a cancel leaves earlier activities filled and later
            // ones untouched.
            ct.ThrowIfCancellationRequested();

            // An activity with no WorkActivity value is skipped and keeps its
            // IsDataCalculationComplete value.
            if (!workActivity.WorkActivity.HasValue)
            {
                continue;
            }

            switch (workActivity.WorkActivity!.Value.GetWorkActivityType())
            {
                case WorkActivity.Type.State:
                {
                    // The total is the distinct devices whose device type's machine has this state
                    // among its enabled transitions. Completed counts those devices with an update
                    // whose state or transition source is this state. Example: machines {4},
                    // devices of machine 4 {7, 8}, and updates for state 3 from {8, 9} give a
                    // total of 2 and 1 completed.
                    var machineStates = deviceStateMachineIds.GetOrDefault(
                        workActivity.WorkActivity.Value.StateId,
                        []);
                    
                    var validDeviceIds = ResolveValidDeviceIds(deviceIdsByMachineId, machineStates);
                    workActivity.TotalItemsCount = validDeviceIds.Count;
                    workActivity.CompletedItemsCount = CountCompletedDevices(completedDeviceIdsByStateId,
                        validDeviceIds,
                        workActivity.WorkActivity.Value.StateId);

                    break;
                }
                case WorkActivity.Type.StateTaskTemplate:
                {
                    // If the template is not linked to this state, or the state has no set
                    // templates, no figures are written, yet the activity is still marked complete
                    // below.
                    if (templateStateIds.TryGetValue(workActivity.WorkActivity.Value.TaskTemplateId, out var states))
                    {
                        if (
                            states.Contains(workActivity.WorkActivity.Value.StateId) &&
                            stateSetTemplateIds.TryGetValue(workActivity.WorkActivity.Value.StateId, out var setTemplateIds))
                        {
                            var stateTaskRows = taskRowsByTemplateId[workActivity.WorkActivity.Value.TaskTemplateId]
                                .Where(row => row.TaskSetTemplateId.HasValue && setTemplateIds.Contains(row.TaskSetTemplateId.Value))
                                .ToList();
                            allStateTaskIds.UnionWith(stateTaskRows.Select(row => row.Id));
                            ApplyTaskMetrics(workActivity, stateTaskRows);
                        }
                    }
                    break;
                }
                case WorkActivity.Type.TaskTemplate:
                {
                    // Rows claimed by any StateTaskTemplate activity in WorkActivities are
                    // excluded here, whatever its position in the list.
                    var remainingRows = taskRowsByTemplateId[workActivity.WorkActivity.Value.TaskTemplateId]
                        .Where(row => !allStateTaskIds.Contains(row.Id))
                        .ToList();
                    // No task set or state check applies to this type; every remaining task of the
                    // template counts, whatever its set.
                    ApplyTaskMetrics(workActivity, remainingRows);
                    break;
                }
                // An All activity still contributes its state to the set template query above, but
                // here it aborts the run, leaving earlier activities already updated.
                case WorkActivity.Type.All:
                    throw new InvalidOperationException(nameof(WorkActivity.Type.All));
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Set for every type that did not throw, including a StateTaskTemplate activity whose
            // link checks failed and got no figures.
            workActivity.IsDataCalculationComplete = true;
        }
        
        // Reached only when no activity threw; the elapsed time covers all queries and both
        // passes.
        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}",TypeName,  totalWatchStartTimestamp.GetElapsedTime());
    }

    /// <summary>
    /// Maps each template id to the scope states it is linked to, by joining template links to
    /// their state link rows; state links without a ScopeStateId are dropped. A template with no
    /// such link is absent, which callers read as linked to no state.
    /// </summary>
    private static async Task<Dictionary<long, HashSet<long>>> GetTemplateStateIdsAsync(
        DataContext dc,
        HashSet<long> neededTemplateIds,
        CancellationToken ct)
    {
        var result = new Dictionary<long, HashSet<long>>();

        // One query per chunk of ids; results from all chunks merge into the same dictionary.
        foreach (var templateIdChunk in neededTemplateIds.Chunk())
        {
            ct.ThrowIfCancellationRequested();

            var rows = await dc.Set<TaskSetEntityStateTaskTemplateLink>()
                .Where(link => link.TaskTemplateId.HasValue && templateIdChunk.Contains(link.TaskTemplateId.Value))
                .Join(dc.Set<TaskSetEntityStateLink>().Where(link => link.ScopeStateId.HasValue),
                    stateTemplateLink => stateTemplateLink.TaskSetEntityStateId,
                    stateLink => stateLink.Id,
                    (stateTemplateLink, stateLink) => new
                    {
                        TaskTemplateId = stateTemplateLink.TaskTemplateId!.Value,
                        ScopeStateId = stateLink.ScopeStateId!.Value
                    })
                .ToListAsync(ct);

            foreach (var row in rows)
            {
                if (!result.TryGetValue(row.TaskTemplateId, out var tasks))
                {
                    tasks = [];
                    result.Add(row.TaskTemplateId, tasks);
                }

                tasks.Add(row.ScopeStateId);
            }
        }

        return result;
    }

    /// <summary>
    /// Maps each scope state id to the task set template ids of its state links; links without a
    /// set template are skipped, so a state whose links all lack one is absent.
    /// </summary>
    private static async Task<Dictionary<long, HashSet<long>>> GetStateSetTemplateIdsAsync(
        DataContext dc,
        HashSet<long> scopedStateIds,
        CancellationToken ct)
    {
        var result = new Dictionary<long, HashSet<long>>();

        foreach(var stateIdChunk in scopedStateIds.Chunk())
        {
            ct.ThrowIfCancellationRequested();

            var rows = await dc.Set<TaskSetEntityStateLink>()
                .Where(link => link.ScopeStateId.HasValue
                               && stateIdChunk.Contains(link.ScopeStateId.Value)
                               && link.TaskSetTemplateId.HasValue)
                .Select(link => new
                {
                    ScopeStateId = link.ScopeStateId!.Value,
                    TaskSetTemplateId = link.TaskSetTemplateId!.Value
                })
                .ToListAsync(ct);

            foreach (var row in rows)
            {
                if (!result.TryGetValue(row.ScopeStateId, out var setTemplates))
                {
                    setTemplates = [];
                    result.Add(row.ScopeStateId, setTemplates);
                }

                setTemplates.Add(row.TaskSetTemplateId);
            }

        }

        return result;

    }

    /// <summary>
    /// Resolves each device to the machine of its device type; a device whose type has no machine
    /// yields no row and so never counts toward any State activity.
    /// </summary>
    private async Task<List<DeviceMachineRow>> PrefetchDeviceMachineRowsAsync(
        DataContext dc,
        HashSet<long> distinctDeviceIds,
        CancellationToken ct)
    {
        var result = new List<DeviceMachineRow>();

        foreach (var deviceChunk in distinctDeviceIds.Chunk())
        {
            ct.ThrowIfCancellationRequested();

            var rows = await dc.Set<Device>()
                .Join(dc.Set<DeviceType>(),
                    device => device.TypeId,
                    deviceType => deviceType.Id,
                    (device, deviceType) => new { device, deviceType })
                .Where(x => deviceChunk.Contains(x.device.Id) && x.deviceType.MachineId.HasValue)
                .Select(x => new DeviceMachineRow(x.device.Id, x.deviceType.MachineId!.Value))
                .ToListAsync(ct);
            
            result.AddRange(rows);
        }

        return result;
    }

    /// <summary>
    /// For every pair of a state chunk and a device chunk, loads update records whose own state or
    /// whose transition's source is in the state chunk. Each pair runs one query, so the query
    /// count is the product of the two chunk counts.
    /// </summary>
    private async Task<List<StateUpdateRow>> PrefetchStateUpdateRowsAsync(
        DataContext dc,
        HashSet<long> scopedStateIds,
        HashSet<long> distinctDeviceIds,
        CancellationToken ct)
    {
        // Rows are records with value equality, so the set merges identical device, state and
        // source triples, whether they come from one query or from different chunk pairs.
        var rows = new HashSet<StateUpdateRow>();

        foreach (var stateIdChunk in scopedStateIds.Chunk())
        {
            foreach (var deviceChunk in distinctDeviceIds.Chunk())
            {
                ct.ThrowIfCancellationRequested();

                var chunkRows = await dc.Set<DeviceStateUpdateRecord>()
                    .Where(stateUpdate => stateUpdate.DeviceId.HasValue && deviceChunk.Contains(stateUpdate.DeviceId.Value)
                                          && ((stateUpdate.StateId.HasValue
                                               && stateIdChunk.Contains(stateUpdate.StateId.Value))
                                              || (stateUpdate.Transition!.SourceId.HasValue
                                                  && stateIdChunk.Contains(stateUpdate.Transition.SourceId.Value))))
                    .Select(stateUpdate => new StateUpdateRow(
                        stateUpdate.DeviceId!.Value,
                        stateUpdate.StateId,
                        stateUpdate.Transition!.SourceId))
                    .ToListAsync(ct);

                rows.UnionWith(chunkRows);
            }
        }

        // Only the dictionary built by IndexCompletedDeviceIdsByStateId reads this list, so the
        // set's order does not matter.
        return [.. rows];
    }

    /// <summary>
    /// Loads device tasks for the chunked templates and devices, and keeps only tasks whose SrId is
    /// in WorkPackageIds when that filter is set. A left join to the task set supplies its set
    /// template id, which stays null when no set matches.
    /// </summary>
    private async Task<List<TaskRow>> PrefetchTaskRowsAsync(
        DataContext dc,
        HashSet<long> neededTemplateIds,
        HashSet<long> workPackageIds,
        HashSet<long> distinctDeviceIds,
        CancellationToken ct)
    {
        var rows = new List<TaskRow>();
        // Decided once from the full set; when it is false, the empty work package chunk is never
        // consulted in the query.
        var hasWorkPackageFilter = workPackageIds.Count > 0;

        foreach (var templateChunk in neededTemplateIds.Chunk())
        {
            // The device and work package chunk sizes depend on how many template ids this chunk
            // already puts into the same query.
            foreach (var filterChunk in GetTaskPrefetchChunks(templateChunk.Count, workPackageIds, distinctDeviceIds))
            {
                ct.ThrowIfCancellationRequested();

                var chunkRows = await dc.Set<DeviceTask>()
                    .Where(deviceTask => deviceTask.DeviceId.HasValue
                                         && filterChunk.DeviceIds.Contains(deviceTask.DeviceId!.Value)
                                         && deviceTask.TaskTemplateId.HasValue
                                         && templateChunk.Contains(deviceTask.TaskTemplateId!.Value)
                                         && (!hasWorkPackageFilter
                                             || (deviceTask.SrId.HasValue
                                                 && filterChunk.WorkPackageIds.Contains(deviceTask.SrId!.Value))))
                    .GroupJoin(dc.Set<TaskSet>(),
                        deviceTask => deviceTask.TaskSetId,
                        taskSet => (long?)taskSet.Id,
                        (deviceTask, taskSetGroup) => new
                        {
                            deviceTask,
                            taskSetGroup
                        })
                    .SelectMany(x => x.taskSetGroup.DefaultIfEmpty(),
                        (x, taskSet) => new TaskRow(
                            x.deviceTask.Id,
                            x.deviceTask.DeviceId,
                            x.deviceTask.TaskTemplateId,
                            taskSet != null ? taskSet.TaskSetTemplateId : null,
                            x.deviceTask.Status,
                            x.deviceTask.UnitsEstimate,
                            x.deviceTask.UnitOfMeasure))
                    .ToListAsync(ct);

                rows.AddRange(chunkRows);
            }
        }

        return rows;
    }

    /// <summary>
    /// Lazily splits the devices, and the work packages when given, into chunks for one task query
    /// that also holds templateIdCount template ids, pairing each work package chunk with every
    /// device chunk.
    /// </summary>
    private static IEnumerable<(HashSet<long> DeviceIds, HashSet<long> WorkPackageIds)> GetTaskPrefetchChunks(
        int templateIdCount,
        HashSet<long> workPackageIds,
        HashSet<long> distinctDeviceIds)
    {
        if (workPackageIds.Count == 0)
        {
            foreach (var deviceChunk in SqliteParameterChunker.Chunk(distinctDeviceIds, templateIdCount))
            {
                yield return (deviceChunk, []);
            }

            yield break;
        }

        // Example: if SqliteInChunkSize were 900 with 100 template ids, the budget would be 800
        // and work packages would go in chunks of 400. Each device chunking call would then get
        // 100 plus that chunk's work package count. The Max floors keep the sizes positive when
        // template ids alone use up the budget.
        var reserved = Math.Max(0, templateIdCount);
        var deviceBudget = Math.Max(1, AppConstants.SqliteInChunkSize - reserved);
        var workPackageChunkSize = Math.Max(1, deviceBudget / 2);

        foreach (var workPackageChunk in Enumerable.Chunk(workPackageIds, workPackageChunkSize))
        {
            var workPackageChunkSet = workPackageChunk.ToHashSet();
            var deviceChunkSize = reserved + workPackageChunkSet.Count;

            foreach (var deviceChunk in SqliteParameterChunker.Chunk(distinctDeviceIds, deviceChunkSize))
            {
                yield return (deviceChunk, workPackageChunkSet);
            }
        }
    }

    /// <summary>
    /// Union of the devices of all given machines; a device reached through two machines counts
    /// once, and an empty machine list gives an empty set.
    /// </summary>
    private static HashSet<long> ResolveValidDeviceIds(
        ILookup<long, long> deviceIdsByMachineId,
        IEnumerable<long> machineStates)
    {
        var result = new HashSet<long>();

        foreach (var machineState in machineStates)
        {
            result.UnionWith(deviceIdsByMachineId[machineState]);
        }

        return result;
    }

    /// <summary>
    /// Indexes each update's device under its state id and, when different, under its transition
    /// source id, so leaving a state also marks the device for that state; null ids are skipped.
    /// Example: (device 7, state 3, source 2) adds 7 under both 3 and 2, while (7, 3, 3) adds it
    /// once.
    /// </summary>
    private static Dictionary<long, HashSet<long>> IndexCompletedDeviceIdsByStateId(
        IEnumerable<StateUpdateRow> stateUpdateRows)
    {
        var result = new Dictionary<long, HashSet<long>>();

        foreach (var row in stateUpdateRows)
        {
            AddCompletedDevice(row.StateId);
            if (row.TransitionSourceId != row.StateId)
            {
                AddCompletedDevice(row.TransitionSourceId);
            }

            void AddCompletedDevice(long? stateId)
            {
                if (!stateId.HasValue)
                {
                    return;
                }

                if (!result.TryGetValue(stateId.Value, out var devices))
                {
                    devices = [];
                    result.Add(stateId.Value, devices);
                }

                devices.Add(row.DeviceId);
            }
        }

        return result;
    }

    /// <summary>
    /// Counts the devices with an update for the state that are also among the valid devices,
    /// ignoring devices outside the machine set. Returns 0 when there are no valid devices or no
    /// updates for the state.
    /// </summary>
    private static int CountCompletedDevices(
        IReadOnlyDictionary<long, HashSet<long>> completedDeviceIdsByStateId,
        HashSet<long> validDeviceIds,
        long stateId)
    {
        if (validDeviceIds.Count == 0
            || !completedDeviceIdsByStateId.TryGetValue(stateId, out var completedDevices))
        {
            return 0;
        }

        return completedDevices.Count(validDeviceIds.Contains);
    }

    /// <summary>
    /// Items are distinct devices, so a device with one finished and one open task counts as both a
    /// total and a completed item; units sum UnitsEstimate, with null as 0. Example: device 1 has a
    /// Completed task of 2 units and an open task of 3, and device 2 has an UnableToPerform task of
    /// unknown units, giving items 2 and 2 and units 5 and 2.
    /// </summary>
    private static void ApplyTaskMetrics(WorkActivityModel workActivity, List<TaskRow> rows)
    {
        var measureUnits = rows
            .Select(row => row.UnitOfMeasure)
            .Distinct()
            .ToList();

        // The unit's own name is used only when all rows share exactly one unit, with null counted
        // as a value; no rows or mixed units fall back to the generic resource text.
        workActivity.UnitsName = measureUnits.Count == 1
            ? measureUnits.First().ToString()
            : AppResources.Units;
        workActivity.TotalItemsCount = rows
            .Where(row => row.DeviceId.HasValue)
            .Select(row => row.DeviceId!.Value)
            .Distinct()
            .Count();
        workActivity.CompletedItemsCount = rows
            .Where(row => row.DeviceId.HasValue && IsCompleted(row.Status))
            .Select(row => row.DeviceId!.Value)
            .Distinct()
            .Count();
        workActivity.TotalUnitsCount = rows.Sum(row => row.UnitsEstimate ?? 0);
        workActivity.CompletedUnitsCount = rows
            .Where(row => IsCompleted(row.Status))
            .Sum(row => row.UnitsEstimate ?? 0);
    }

    /// <summary>
    /// UnableToPerform counts as done alongside Completed; a null status or any other status does
    /// not.
    /// </summary>
    private static bool IsCompleted(TaskStatus? status)
    {
        return status is TaskStatus.Completed or TaskStatus.UnableToPerform;
    }

    private sealed record DeviceMachineRow(
        long DeviceId,
        long MachineId);

    /// <summary>
    /// Value equality of this record is what lets the HashSet in PrefetchStateUpdateRowsAsync merge
    /// duplicates.
    /// </summary>
    private sealed record StateUpdateRow(
        long DeviceId,
        long? StateId,
        long? TransitionSourceId);

    /// <summary>
    /// TaskSetTemplateId comes from the joined task set and is null without one, which keeps the
    /// task out of every StateTaskTemplate activity.
    /// </summary>
    private sealed record TaskRow(
        long Id,
        long? DeviceId,
        long? TaskTemplateId,
        long? TaskSetTemplateId,
        TaskStatus? Status,
        double? UnitsEstimate,
        MeasureUnit? UnitOfMeasure);
}
