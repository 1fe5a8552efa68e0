/*
 * Builds the workflow view for one device by loading the device, its machine's transitions, task
 * templates, tasks and its state updates that have no undo record, then assembling ordered
 * workflow groups. The groups are the untouched initial state, optional completed milestones,
 * states reachable from the current state, optional tasks, future states, and an "other tasks"
 * group placed first. User permission checks decide whether the device can be updated and which
 * transitions each group offers. A missing device, type or machine returns an empty list after
 * logging the reason. Other tasks are read through a session memory cache.
 */
#nullable enable

using System.Diagnostics;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using static LordaLin.Imms.AppResources;
using DeviceUpdate = LordaLin.Imms.Data.Entities.DeviceUpdate;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Produces a BaseWorkflowModel for the device and user identified by DeviceId and UserId, using
/// the supplied DataContext for every query.
/// </summary>
public sealed class GetDeviceWorkflowModelAction : DeviceAction, IDataAction<BaseWorkflowModel>
{
    private readonly ILogger logger = Logging.GetLogger<GetDeviceWorkflowModelAction>();

    private const string TypeName = nameof(GetDeviceWorkflowModelAction);

    /// <summary>
    /// When true, states already reached but not reachable from the current state are added as
    /// completed groups; otherwise they are left out.
    /// </summary>
    public bool IncludeCompletedMilestones { get; init; }

    public async Task<BaseWorkflowModel> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc, nameof(dc));
        ct.ThrowIfCancellationRequested();
        var start = Stopwatch.GetTimestamp();

        logger.LogInformation("Executing {TypeName} ...", TypeName);

        // A missing user is raised as an error, unlike a missing device, which yields an empty
        // result.
        var user = await GetUserAsync(dc, ct) ?? throw new InvalidOperationException("user");
        var device = await DeviceQueries.GetDeviceAsync(dc, DeviceId, ct);

        // Checking TypeId here is what makes the later device.TypeId.Value reads succeed.
        if (device == null || device.TypeId == null)
        {
            logger.LogWorkflowDiagnostics([], false, nameof(Device), DeviceId, UserId, device == null ? "MissingDevice" : "MissingDeviceType");
            return new()
            {
                WorkflowListModels = []
            };
        }

        // The same active contract ids drive the update check, each transition check and the task
        // template lookups.
        var activeContractIds = device.GetActiveContractIds();
        var canUpdateDevice = user.CanUpdateDevice(activeContractIds);
        var machine = device.Type.Machine;

        if (machine == null)
        {
            logger.LogWorkflowDiagnostics([], canUpdateDevice, nameof(Device), DeviceId, UserId, "MissingMachine");
            return new()
            {
                CanUpdateWorkflowObject = canUpdateDevice,
                WorkflowListModels = []
            };
        }

        var transitions = await DeviceMachineQueries.GetDeviceMachineTransitionsAsync(dc, device.Type.Machine.Id, ct: ct);

        var targetStates = new List<DeviceState>();
        var userAllowedTransitions = new List<DeviceMachineTransition>();

        // Every target of a transition leaving the current state becomes a target state, but only
        // the transitions the user may perform are offered as actions.
        foreach (var transition in transitions.Where(transition => transition.SourceId == device.StateId))
        {
            targetStates.Add(transition.Target);

            if (user.CanTransitDevice(transition, activeContractIds))
            {
                userAllowedTransitions.Add(transition);
            }
        }

        var taskTemplateIds = await DeviceTypeQueries.GetDeviceTaskTemplateIdsAsync(dc, device.TypeId.Value, activeContractIds, ct);
        var taskSetTemplateIds =
            await DeviceTypeQueries.GetDeviceTaskSetTemplateIdsAsync(dc, device.TypeId.Value, activeContractIds, ct);
        var formTaskSetTaskTemplateLinks =
            await GetFormTaskSetTaskTemplateLinksAsync(dc, taskSetTemplateIds, ct);
        var tasks = await GetDeviceTasksAsync(dc, device.Id, taskTemplateIds,
            taskSetTemplateIds, true, ct);

        // State updates are read oldest first, with the transition target and author loaded, and
        // those with an undo record are excluded.
        var updates = await dc.Set<DeviceUpdate>()
            .Include(it => it.StateUpdate!)
            .ThenInclude(it => it.Transition!.Target)
            .Include(it => it.CreatedBy)
            .AsNoTrackingWithIdentityResolution()
            .Where(it => it.DeviceId == DeviceId
                         && it.StateUpdate != null
                         && it.StateUpdate.Transition != null
                         && it.StateUpdate.Transition.Target != null
                         && it.StateUpdate.UndoneRecord == null)
            .OrderBy(it => it.Created)
            .ToListAsync(ct);

        // Reached states are the distinct targets of updates not flagged Undone, sorted by state
        // Order; updates reaching states of Order 3, 1 and 3 give the list [1, 3].
        var completedStates = updates.Where(it => it.StateUpdate?.Transition?.Target != null && it.StateUpdate.Undone == false)
            .Select(it => it.StateUpdate!.Transition!.Target!)
            .Distinct()
            .OrderBy(it => it.Order)
            .ToList();

        var workflowModels = new List<WorkflowListModel>();

        // The initial state gets its own group only while it has not been reached and it still has
        // at least one task model.
        if (!completedStates.Contains(machine.DefaultInitialState) && machine.DefaultInitialState.GetTasksModels(tasks,
                formTaskSetTaskTemplateLinks).Count != 0)
        {
            workflowModels.AddRange([
                .. EntityStateExtensions.GetWorkflowModels(new List<DeviceState> { machine.DefaultInitialState }, updates, tasks,
                    formTaskSetTaskTemplateLinks, userAllowedTransitions, userAllowedTransitions,
                    areCompletedStates: false, areFutureStates: false)
                ]);

        }

        // Completed states that are also current targets are skipped, so each such state appears
        // once, in the target group.
        if (IncludeCompletedMilestones)
        {
            var models = completedStates
                .Where(it => !targetStates.Contains(it))
                .ToList();

            workflowModels.AddRange([
                .. models.GetWorkflowModels(updates, tasks,
                formTaskSetTaskTemplateLinks, userAllowedTransitions, userAllowedTransitions,
                areCompletedStates: true, areFutureStates: false)
            ]);
        }

        workflowModels.AddRange([
            .. targetStates.GetWorkflowModels(updates, tasks,
            formTaskSetTaskTemplateLinks, userAllowedTransitions, userAllowedTransitions,
            areCompletedStates: false, areFutureStates: false)
            ]);

        // Optional tasks are gathered against the same templates, tasks and target states and, if
        // any exist, shown as one extra group.
        var optionalTasks = await GetOptionalTasksAsync(dc, device, tasks, taskSetTemplateIds,
            formTaskSetTaskTemplateLinks, taskTemplateIds, targetStates, ct);

        if (optionalTasks.Count != 0)
        {
            workflowModels.Add(new()
            {
                OptionalTasks = optionalTasks,
                Activity = OptionalTasks
            });
        }

        // Special states are every target anywhere in the machine that is not the initial state,
        // not completed and not reachable from the current state. They are shown as future states.
        var specialStates = transitions.Where(transition => transition.Target != machine.DefaultInitialState
                                                       && !completedStates.Contains(transition.Target)
                                                       && !targetStates.Contains(transition.Target)
        ).Select(it => it.Target).Distinct().OrderBy(it => it.Order).ToList();
        workflowModels.AddRange([
            .. specialStates.GetWorkflowModels(updates, tasks,
                formTaskSetTaskTemplateLinks, userAllowedTransitions, userAllowedTransitions,
                areCompletedStates: false, areFutureStates: true)
            ]);

        // Collects the Id of every task model already placed in a group, so the following query
        // returns only the device's remaining tasks.
        var otherTaskTemplateIds = workflowModels.SelectMany(it => it.Tasks).Select(it => it.Id).ToHashSet();

        var otherDeviceTasks = await GetOtherDeviceTasksAsync(dc, device.Id, otherTaskTemplateIds, ct);

        if (otherDeviceTasks.Count > 0)
        {
            // Inserting at index zero puts the remaining tasks ahead of all state groups.
            workflowModels.Insert(0, new()
            {
                Activity = OtherTasks,
                Tasks = [.. otherDeviceTasks.Select(deviceTask => deviceTask.ToTaskModel())]
            });
        }

        // Elapsed time is measured from the timestamp taken on entry, so it covers every query
        // above, including the cached one.
        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, start.GetElapsedTime());
        logger.LogWorkflowDiagnostics(workflowModels, canUpdateDevice, nameof(Device), DeviceId, UserId);

        return new()
        {
            CanUpdateWorkflowObject = canUpdateDevice,
            WorkflowListModels = workflowModels
        };
    }

    /// <summary>
    /// Returns the device's tasks whose ids are not in taskIds, ordered by template OrderNum, with
    /// task set, template, form, form data, image file and completing user loaded. The cache key
    /// joins the sorted ids with ':', so {7, 3} and {3, 7} both give "3:7" and share one entry per
    /// device.
    /// </summary>
    private static Task<List<DeviceTask>> GetOtherDeviceTasksAsync(DbContext dc, long deviceId, HashSet<long> taskIds, CancellationToken ct)
        => SessionMemoryCache.Default.GetOrCreateAsync(
            CacheKey.For(typeof(GetDeviceWorkflowModelAction), nameof(GetOtherDeviceTasksAsync), deviceId, string.Join(':', taskIds.OrderBy(it => it))),
            entry =>
            {
                entry.WithProlongedExpiration();
                return dc.Set<DeviceTask>()
                    .Include(it => it.TaskSet)
                    .Include(it => it.TaskTemplate!)
                    .ThenInclude(it => it.EavIncludes)
                    .Include(it => it.Form!)
                    .ThenInclude(it => it.Current)
                    .Include(it => it.FormData!)
                    .ThenInclude(it => it.Revision)
                    .Include(it => it.FormImage!.File)
                    .Include(it => it.CompletedBy)
                    .AsNoTrackingWithIdentityResolution()
                    .Where(it => it.DeviceId == deviceId && taskIds.Contains(it.Id) == false)
                    .OrderBy(it => it.TaskTemplate!.OrderNum)
                    .ToListAsync(ct);
            });
}
