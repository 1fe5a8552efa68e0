/*
 * Builds the pending-work view for one device: it loads the current user and the device, then
 * narrows the device's state machine transitions to those the user may take under the device's
 * active contracts. Incomplete tasks whose states include one of those allowed target states are
 * the relevant tasks. They decide which transitions are offered, since a transition is withheld
 * while such a task leads to its target. They also decide which tasks are listed as pending,
 * subject to precondition ordering. Execute runs every step in sequence; the helpers are static
 * and share no state.
 */
using System.Collections;
using LordaLin.Imms;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using static LordaLin.Imms.Models.WorkflowListModel;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using DeviceUpdate = LordaLin.Imms.Data.Entities.DeviceUpdate;

namespace LordaLin.Imms.Actions;

/// <summary>
///     Gets the pending work for a device.
/// </summary>
public sealed class GetDevicePendingWorkDataAction : DeviceAction, IDataAction<EntityPendingWorkModel>
{
    /// <summary>
    /// Used as the placeholder value in both log messages, so the start and completion entries name
    /// the same action.
    /// </summary>
    private const string TypeName = nameof(GetDevicePendingWorkDataAction);

    /// <summary>
    ///     The logger for this class.
    /// </summary>
    private readonly ILogger logger = Logging.GetLogger<GetDevicePendingWorkDataAction>();

    /// <inheritdoc />
    public async Task<EntityPendingWorkModel?> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ct.ThrowIfCancellationRequested();

        // Taken before any database work so the logged elapsed time covers the whole run; the
        // early null returns below skip the completion log.
        var totalWatchStartTimestamp = System.Diagnostics.Stopwatch.GetTimestamp();

        logger.LogInformation("Executing {TypeName} ...", TypeName);

        // The null-forgiving operator only silences the compiler; the check below still turns a
        // missing user into a null result.
        var user = (await GetUserAsync(dc, ct))!;

        if (user is null)
        {
            return null;
        }

        // The type, its machine and the current state are loaded because GetPendingTasks compares
        // StateId with Type.Machine.DefaultInitialStateId and reads State; results are not
        // tracked, but shared related entities resolve to single instances.
        var device = await dc.Set<Device>()
                             .Include(it => it.Type)
                             .ThenInclude(it => it!.Machine)
                             .Include(it => it.State)
                             .AsNoTrackingWithIdentityResolution().FirstOrDefaultAsync(it => it.Id == DeviceId, ct);

        // A missing device, or one with no type, yields null, because TypeId.Value is required by
        // the template queries below.
        if (device?.TypeId is null)
        {
            return null;
        }

        var contracts = await GetDeviceActiveContractsAsync(dc, DeviceId, ct);
        // Contract ids as a set, shared by the permission check and both template queries.
        var activeContractIds = contracts.Select(it => it.Id).ToHashSet();

        var allTransitions = await GetTransitionsAsync(dc, device, false, ct);

        // Only transitions the user may perform under the active contracts remain; their target
        // states define which tasks count as relevant.
        var allowedTransitions = allTransitions.Where(it => user.CanTransitDevice(it, activeContractIds)).ToList();
        var allowedTargetStates = allowedTransitions.Select(it => it.Target).ToList();

        var taskTemplateIds = await DeviceTypeQueries.GetDeviceTaskTemplateIdsAsync(dc, device.TypeId.Value, activeContractIds, ct);
        var taskSetTemplateIds = await DeviceTypeQueries.GetDeviceTaskSetTemplateIdsAsync(dc, device.TypeId.Value, activeContractIds, ct);
        var taskSetTaskTemplateLinks = await GetFormTaskSetTaskTemplateLinksAsync(dc, taskSetTemplateIds, ct);
        var taskStateLookup = taskSetTaskTemplateLinks.ToTaskStateLookup();

        var deviceTasks = await GetDeviceTasksAsync(dc, device.Id, taskTemplateIds, taskSetTemplateIds, true, ct);
        var incompleteDeviceTasks = deviceTasks.Where(it => it.IsIncomplete).ToList();

        // A task is relevant when any of its states is an allowed target, e.g. task states {A, B}
        // against targets {B, C} keeps the task.
        var relevantTasks = incompleteDeviceTasks
                            .Where(it => it.GetStates(taskStateLookup).Intersect(allowedTargetStates).Any())
                            .ToList();

        // Transitions are built before GetShowAllWorkAsync because their count feeds that
        // decision.
        var transitions = GetAvailableTransitionModels(device, relevantTasks, allowedTransitions, taskStateLookup);
        var tasks = GetPendingTasks(device, relevantTasks, allowedTransitions, taskStateLookup).ToList();
        var showAllWork = await GetShowAllWorkAsync(dc, device, transitions, ct);

        // Unlike the steps above, optional tasks receive all device tasks, complete ones included.
        var optionalTasks = await GetOptionalTasksAsync(dc, device, deviceTasks, taskSetTemplateIds, taskSetTaskTemplateLinks, taskTemplateIds, allowedTargetStates, ct);

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));

        // CanShowUpdateButton is fixed to false for this action.
        return new EntityPendingWorkModel
               {
                   EntitySyncId = device.SyncId,
                   Tasks = tasks,
                   Transitions = transitions,
                   OptionalTasks = optionalTasks,
                   IsWorkflowVisible = showAllWork,
                   CanShowUpdateButton = false,
                   WorkflowText = AppResources.WorkflowAndUpdates,
               };
    }

    /// <summary>
    ///     Gets the available transitions based on the incomplete device tasks.
    /// </summary>
    /// <param name="device">The device.</param>
    /// <param name="incompleteDeviceTasks">The incomplete device tasks to pass through.</param>
    /// <param name="transitions">The available device machine transitions.</param>
    /// <param name="taskStateLookup">The lookup for task states.</param>
    /// <returns>The available transition models.</returns>
    private static List<TransitionModel> GetAvailableTransitionModels(
        Device device,
        IReadOnlyCollection<DeviceTask> incompleteDeviceTasks,
        IEnumerable<DeviceMachineTransition> transitions,
        ILookup<(long? DeviceTaskId, long? TaskTemplateId), TaskSetEntityStateTaskTemplateLink> taskStateLookup)
    {
        // Each task's state set is computed once and keyed by task id; ToDictionary throws if two
        // tasks share an id.
        var availableTransitions = new List<DeviceMachineTransition>();

        var taskStatesById = incompleteDeviceTasks.ToDictionary(it => it.Id, it => it.GetStates(taskStateLookup).ToHashSet());

        // Transitions for which HasAssetCapabilitiesFor returns true are skipped entirely.
        foreach (var transition in transitions.Where(it => !it.HasAssetCapabilitiesFor(device)))
        {
            var targetState = transition.Target;

            var deviceTasks = new List<DeviceTask>();

            foreach (var deviceTask in incompleteDeviceTasks)
            {
                if (taskStatesById[deviceTask.Id].Contains(targetState))
                {
                    deviceTasks.Add(deviceTask);
                }
            }
            
            // A transition is offered only when no incomplete task leads to its target state, e.g.
            // with a task pointing at state S, the transition into S is withheld while transitions
            // into other states stay.
            if (!deviceTasks.Any())
            {
                availableTransitions.Add(transition);
            }
        }

        // Every returned model is marked active.
        return availableTransitions.Select(it => new TransitionModel
                                           {
                                               Id = it.Id,
                                               Name = it.Name,
                                               TargetId = it.Target.Id,
                                               IsActive = true,
                                           })
                                   .ToList();
    }

    /// <summary>
    ///     Gets the pending tasks.
    /// </summary>
    /// <param name="device">The device.</param>
    /// <param name="incompleteDeviceTasks">The incomplete device tasks to pass through.</param>
    /// <param name="transitions">The available device machine transitions.</param>
    /// <param name="taskStateLookup">The lookup for task states.</param>
    /// <returns>The pending tasks.</returns>
    private static IEnumerable<TaskModel> GetPendingTasks(DeviceBase device,
                                                          IReadOnlyCollection<DeviceTask> incompleteDeviceTasks,
                                                          IEnumerable<DeviceMachineTransition> transitions,
                                                          ILookup<(long? DeviceTaskId, long? TaskTemplateId), TaskSetEntityStateTaskTemplateLink> taskStateLookup)
    {
        var pendingTasks = new List<TaskModel>();

        HashSet<DeviceTask> deviceTasks;

        // In the machine's default initial state, tasks for the current state are gathered first
        // so they precede tasks for the transition targets in the result.
        if (device.StateId == device.Type?.Machine?.DefaultInitialStateId)
        {
            pendingTasks.AddRange(GetPendingTasks(incompleteDeviceTasks, [device.State!], taskStateLookup));
        }

        // Tasks already listed by the first pass are removed so the second pass cannot add them
        // again.
        if (pendingTasks.Any())
        {
            var pendingTaskIds = pendingTasks.Select(it => it.Id).ToHashSet();
            deviceTasks = incompleteDeviceTasks.Where(it => !pendingTaskIds.Contains(it.Id)).ToHashSet();
        }
        else
        {
            deviceTasks = [..incompleteDeviceTasks];
        }

        // The second pass looks at the target states of the allowed transitions.
        var states = transitions.Select(it => it.Target).ToList();

        pendingTasks.AddRange(GetPendingTasks(deviceTasks, states, taskStateLookup));

        return pendingTasks;
    }

    /// <summary>
    ///     Gets the pending tasks.
    /// </summary>
    /// <param name="incompleteDeviceTasks">The incomplete device tasks to pass through.</param>
    /// <param name="targetStates">The target states.</param>
    /// <param name="taskStateLookup">The lookup for task states.</param>
    /// <returns>The pending tasks.</returns>
    private static IEnumerable<TaskModel> GetPendingTasks(IReadOnlyCollection<DeviceTask> incompleteDeviceTasks,
                                                          IReadOnlyCollection<DeviceState> targetStates,
                                                          ILookup<(long? DeviceTaskId, long? TaskTemplateId), TaskSetEntityStateTaskTemplateLink> taskStateLookup)
    {
        var pendingTasks = new List<TaskModel>();
        // Guards against adding a task once per state when its states match several target states.
        var pendingDeviceTaskIds = new HashSet<long>();

        // Built with GetStatesForTask on the lookup, and keyed by id so each lookup happens once
        // per task rather than per state.
        var taskStatesById = incompleteDeviceTasks.ToDictionary(it => it.Id, it => taskStateLookup.GetStatesForTask(it).ToHashSet());

        foreach (var state in targetStates)
        {
            // Tasks for this state are sorted by their template's OrderNum, so within a state the
            // output follows template order.
            var deviceTasks = incompleteDeviceTasks
                              .Where(it => taskStatesById[it.Id].Contains(state))
                              .OrderBy(it => it.TaskTemplate.OrderNum)
                              .ToList();

            foreach (var deviceTask in deviceTasks)
            {
                if (pendingDeviceTaskIds.Contains(deviceTask.Id))
                {
                    continue;
                }

                // Collects the preceding templates from this task's links that match its template
                // and task-set template and whose scope state is one of the target states; TaskSet
                // is assumed non-null here.
                var preconditionTaskTemplates = taskStateLookup.GetLinksForTask(deviceTask)
                                                               .Where(it => it.TaskTemplate == deviceTask.TaskTemplate &&
                                                                            it.TaskSetEntityState.TaskSetTemplate == deviceTask.TaskSet!.TaskSetTemplate &&
                                                                            targetStates.Contains(it.TaskSetEntityState.ScopeState!))
                                                               .SelectMany(it => it.Preconditions)
                                                               .Select(it => it.PrecedingTaskTemplate)
                                                               .ToHashSet();

                // The check runs against this state's incomplete tasks, e.g. if template B lists A
                // as preceding and an incomplete task for A is in the list, B is held back while A
                // is added.
                if (deviceTasks.Any(it => preconditionTaskTemplates.Contains(it.TaskTemplate)))

                {
                    // This task has another task that should be completed first,
                    // and that task is incomplete, so skip this one.
                    continue;
                }

                pendingDeviceTaskIds.Add(deviceTask.Id);
                pendingTasks.Add(deviceTask.ToTaskModel(true, true));
            }
        }

        return pendingTasks;
    }

    /// <summary>
    ///     Gets whether to show all work.
    /// </summary>
    /// <param name="dc">The database context.</param>
    /// <param name="device">The device.</param>
    /// <param name="transitions">The transitions.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>Whether to show all work.</returns>
    private static async Task<bool> GetShowAllWorkAsync(DbContext dc, Device device, ICollection transitions, CancellationToken ct)
    {
        // Shown when more than one transition is offered, otherwise when the device has any task
        // or any state update; the short-circuit means each query runs only if the checks before
        // it were false.
        var showAllWork = transitions.Count > 1 || await HasDeviceTasksAsync(dc, device.Id, ct) || await HasDeviceStateUpdatesAsync(dc, device.Id, ct);
        return showAllWork;
    }

    private static Task<bool> HasDeviceTasksAsync(DbContext dc, long deviceId, CancellationToken ct) => dc.Set<DeviceTask>().AnyAsync(it => it.DeviceId == deviceId, ct);

    private static Task<bool> HasDeviceStateUpdatesAsync(DbContext dc, long deviceId, CancellationToken ct) => dc.Set<DeviceUpdate>().GetUpdatesWhere(deviceId).AnyAsync(ct);
}
