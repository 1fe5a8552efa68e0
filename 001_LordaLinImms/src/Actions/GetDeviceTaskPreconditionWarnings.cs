/*
 * Builds the warnings shown before a device task is completed: which other incomplete tasks it
 * depends on, directly or through a chain, and whether the device state the task is scoped to is
 * out of step with the device. Execute loads the device, the current device task and its task-set
 * link, then the device's state history and the incomplete tasks allowed for the device type and
 * active contracts. GetTaskSetTaskTemplateLinks groups the precondition links of those tasks by
 * task template id. GetIncompletePreconditionsChain walks them recursively through
 * GetIncompletePreconditions, and GetDeviceStateWarningsModel compares the task's scope state with
 * the device's current state and past transitions. A missing device type, device task or task link
 * makes Execute return null.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using DeviceUpdate = LordaLin.Imms.Data.Entities.DeviceUpdate;

namespace LordaLin.Imms.Actions;
using Task = LordaLin.Imms.Data.Entities.Task;

/// <summary>
/// Works on the device and device task chosen through the base DeviceTaskAction queries, which
/// Execute reads before anything else.
/// </summary>
public sealed class GetDeviceTaskPreconditionWarnings : DeviceTaskAction, IDataAction<DeviceTaskPreconditionsModel>
{
    private readonly IFileManager fileManager;
    private readonly IHasUserSession hasUserSession;
    private readonly ILogger logger = Logging.GetLogger<GetDeviceTaskPreconditionWarnings>();
    private const string TypeName = nameof(GetDeviceTaskPreconditionWarnings);

    public GetDeviceTaskPreconditionWarnings(IHasUserSession hasUserSession, IFileManager fileManager)
    {
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.fileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
    }

    /// <summary>
    /// Returns null when the device has no type, no device task is found, or the task has no
    /// task-set link; otherwise the returned model lists precondition tasks ordered by template
    /// order number, then by name.
    /// </summary>
    public async Task<DeviceTaskPreconditionsModel> Execute(DataContext dc, CancellationToken ct = default)
    {
        if (dc == null) throw new ArgumentNullException(nameof(dc));

        // The timestamp is only used by the completion log at the end, so the early null returns
        // log no elapsed time.
        var stopwatchStart = System.Diagnostics.Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);
        var device = await this.GetDeviceQuery(dc).AsNoTrackingWithIdentityResolution().FirstOrDefaultAsync(ct);
        // The type id is required because both template id lookups below are keyed by device type.
        if (device?.TypeId is null)
        {
            return null;
        }

        var deviceTask = await this.GetDeviceTaskAsync(dc, ct: ct);
        if (deviceTask == null)
        {
            return null;
        }

        // Only the first link is used; its scope state alone decides the milestone warning.
        var taskLink = await dc.Set<TaskSetEntityStateTaskTemplateLink>().GetTaskSetTaskTemplateLinks(deviceTask)
            .AsNoTrackingWithIdentityResolution().FirstOrDefaultAsync(ct);
        if (taskLink is null)
        {
            return null;
        }

        var taskScopeState = taskLink.TaskSetEntityState.ScopeState;

        var deviceUpdates = await GetDeviceUpdatesAsync(dc, device, ct);

        var activeContractIds = device.GetActiveContractIds();

        // These template ids, and the task-set template ids on the next call, are limited to the
        // device type and its active contracts and are used to filter the incomplete tasks.
        var taskTemplateIds = await dc.GetDeviceTaskTemplateIdsAsync(device.TypeId.Value, activeContractIds, ct);

        var taskSetTemplateIds = await dc.GetDeviceTaskSetTemplateIdsAsync(device.TypeId.Value, activeContractIds, ct);

        var deviceTaskQuery = dc.Set<DeviceTask>()
            .Include(it => it.Form.Current)
            .Include(it => it.FormData.Revision)
            .Include(it => it.FormImage.File)
            .Include(it => it.TaskTemplate.Permission)
            .Include(it => it.TaskTemplate.EavIncludes)
            .GetIncompleteDeviceTasks(device)
            .AsNoTrackingWithIdentityResolution();

        var tasks = await deviceTaskQuery.ToListAsync(ct)!;

        // Dropping tasks without a task template or task-set template keeps the later lookups,
        // which read TaskTemplate.Id and TaskSet.TaskSetTemplate.Id without null checks, from
        // failing.
        tasks = tasks
            .Where(it => it.TaskTemplate != null && taskTemplateIds.Contains(it.TaskTemplate.Id)
                && it.TaskSet?.TaskSetTemplate != null && taskSetTemplateIds.Contains(it.TaskSet.TaskSetTemplate.Id))
            .ToList();

        var taskSetTaskTemplateLinks = await GetTaskSetTaskTemplateLinks(dc, tasks, ct);

        // The chain starts at the current device task, so it is marked as checked before any of
        // its preconditions are visited.
        var incompleteDeviceTasks = GetIncompletePreconditionsChain(deviceTask, tasks, taskSetTaskTemplateLinks);

        var model = new DeviceTaskPreconditionsModel(incompleteDeviceTasks.OrderBy(it => it.TaskTemplate.OrderNum)
            .ThenBy(it => it.Name)
            .Select(it => it.ToTaskModel(true, false)))
        {
            ActionType = DeviceTaskPreconditionsModel.EntityActionType.TaskCompletion,
            ActionEntityName = deviceTask.ResolveName,
            MilestoneWarning = await GetDeviceStateWarningsModel(dc, device, deviceUpdates, taskScopeState, ct)
        };

        // Task warnings are built from the same unordered set that fed the model's task list.
        model.TaskWarnings = await GetPreconditionTaskWarningsAsync(hasUserSession, fileManager, dc, incompleteDeviceTasks, ct);

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(stopwatchStart));
        return model;
    }

    /// <summary>
    /// Determines if a milestone warning is required for a task scoped to the given state.
    /// Step 1: No warning if the device is still in its initial state and that state is the task's scope state.
    /// Step 2: No warning if the device can transition directly from its current state to the task's scope state.
    /// Step 3: Otherwise, reports whether the scope state was already reached before or is not yet open.
    /// </summary>
    /// <param name="dc">Database context.</param>
    /// <param name="device">Device the task belongs to.</param>
    /// <param name="deviceStateUpdates">Device updates containing the details about the execution of each existing transition.</param>
    /// <param name="taskScopeState">State to which the given task is scoped.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Warning message or null if no warning is required.</returns>
    private static async Task<string?> GetDeviceStateWarningsModel(DbContext dc,
        Device? device,
        IEnumerable<DeviceUpdate> deviceStateUpdates,
        EntityState? taskScopeState,
        CancellationToken ct)
    {
        // The null-forgiving access relies on Execute returning early when no device was found.
        if (device!.IsInInitialState() && device.State == taskScopeState)
        {
            return null;
        }

        var allTransitions = await DeviceAction.GetTransitionsAsync(dc, device, true, ct);

        if (allTransitions.Where(it => it.Source == device.State && it.Target == taskScopeState).Any())
        {
            return null;
        }

        // Undone transitions are left out, so a state that was reached and then undone counts as
        // not yet open. Example: with updates A to B and B to C, current state C, scope state B
        // and no C to B transition, B is in this set and the "already completed" text is returned;
        // a scope state D never reached gives the "not yet open" text.
        var previouslyEncounteredStates = deviceStateUpdates
            .Where(it => it.StateUpdate?.Transition?.Target != null && !it.StateUpdate.Undone)
            .Select(it => it.StateUpdate!.Transition.Target).Distinct()
            .ToHashSet();

        return previouslyEncounteredStates.Contains(taskScopeState!) ?
                $"{AppResources.TheFollowingMilestoneIsAlreadyCompletedColon} \"{taskScopeState!.Name}\".{"\n"}" :
                $"{AppResources.TheFollowingMilestoneIsNotYetOpenColon} \"{taskScopeState!.Name}\".{"\n"}";
    }

    /// <summary>
    /// Returns only updates that have an effective time and a transition with a target that has not
    /// been undone, with source, target and creator loaded.
    /// </summary>
    private static async Task<List<DeviceUpdate>> GetDeviceUpdatesAsync(DbContext dc, DataEntity device, CancellationToken ct = default)
    {
        var query = dc.Set<DeviceUpdate>()
            .Include(it => it.StateUpdate)
                .ThenInclude(it => it.Transition)
                    .ThenInclude(it => it.Target)
            .Include(it => it.StateUpdate.Transition.Source)
            .Include(it => it.CreatedBy)
            .Where(it => it.Device.Id == device.Id && it.StateUpdate != null
                && it.StateUpdate.Transition != null && it.StateUpdate.Transition.Target != null
                && it.StateUpdate.UndoneRecord == null && it.EffectiveTime != null);

        return await query.AsNoTrackingWithIdentityResolution().ToListAsync(ct);
    }

    /// <summary>
    /// A template can be linked in several task sets, so each key holds a list. Template ids and
    /// task-set template ids are matched separately, so any link whose template and task-set
    /// template each belong to some given task is included.
    /// </summary>
    private static async Task<Dictionary<long, List<TaskSetEntityStateTaskTemplateLink>>> GetTaskSetTaskTemplateLinks(
        DbContext dc,
        IList<DeviceTask> tasks,
        CancellationToken ct)
    {
        var taskTemplateIds = tasks.Select(it => it.TaskTemplate.Id).ToHashSet();

        var taskSetTemplateIds = tasks.Select(it => it.TaskSet.TaskSetTemplate.Id).ToHashSet();

        var query = dc.Set<TaskSetEntityStateTaskTemplateLink>()
            .Include(it => it.TaskTemplate)
            .Include(it => it.TaskSetEntityState.ScopeState)
            .Include(it => it.Preconditions)
                .ThenInclude(it => it.PrecedingTaskTemplate)
            .Where(it => it.TaskTemplateId != null && taskTemplateIds.Contains(it.TaskTemplateId.Value)
                    && it.TaskSetEntityState.TaskSetTemplateId != null
                        && taskSetTemplateIds.Contains(it.TaskSetEntityState.TaskSetTemplateId!.Value))
            .AsNoTrackingWithIdentityResolution();

        var linksByTaskTemplateId = (await query.ToListAsync(ct))
            .GroupToLists(it => it.TaskTemplate!.Id, it => it);

        return linksByTaskTemplateId;
    }

    /// <summary>
    /// The checked set is shared by all recursive calls, so each task is expanded once and cycles
    /// end. Example: if A needs B and B needs A, starting at A marks A, finds B, then B's only
    /// precondition A is already checked, so the result is {B}.
    /// </summary>
    private static HashSet<DeviceTask> GetIncompletePreconditionsChain(DeviceTask task, IReadOnlyList<DeviceTask> incompleteTasks,
        IReadOnlyDictionary<long, List<TaskSetEntityStateTaskTemplateLink>> taskSetTaskTemplateLinks, HashSet<DeviceTask>? checkedTasks = null)
    {
        if (checkedTasks == null)
        {
            checkedTasks = new();
        }

        checkedTasks.Add(task);

        var directPreconditions = GetIncompletePreconditions(task, incompleteTasks, taskSetTaskTemplateLinks)
            .Where(it => !checkedTasks.Contains(it)).ToHashSet();

        // The recursive calls run while ToHashSet enumerates, so a task reached first through one
        // branch is skipped by later branches because it is already in the checked set.
        return directPreconditions.Union(directPreconditions.SelectMany(it => GetIncompletePreconditionsChain(it, incompleteTasks, taskSetTaskTemplateLinks, checkedTasks)))
            .ToHashSet();
    }

    private static IEnumerable<DeviceTask> GetIncompletePreconditions(Task task, IEnumerable<DeviceTask> incompleteTasks,
        IReadOnlyDictionary<long, List<TaskSetEntityStateTaskTemplateLink>> taskSetTaskTemplateLinks)
    {
        // A task whose template has no link has no preconditions.
        if (!taskSetTaskTemplateLinks.TryGetValue(task.TaskTemplate.Id, out var taskLinks))
        {
            return Array.Empty<DeviceTask>();
        }

        // Preceding templates from all links of this template are merged into one id set.
        var preconditionTaskTemplateIds = taskLinks.SelectMany(it => it.Preconditions?.Select(x => x.PrecedingTaskTemplate)!)
            .OrderBy(it => it.OrderNum)
            .Select(it => it.Id)
            .ToHashSet();

        if (!preconditionTaskTemplateIds.Any())
        {
            return Array.Empty<DeviceTask>();
        }

        // Every incomplete task sharing a preceding template is returned, and the task itself is
        // excluded by id.
        return incompleteTasks.Where(deviceTask => preconditionTaskTemplateIds.Contains(deviceTask.TaskTemplate.Id) && deviceTask.Id != task.Id);
    }
}
