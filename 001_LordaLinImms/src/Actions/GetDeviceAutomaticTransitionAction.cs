/*
 * Decides whether finishing a device task should fire one automatic state transition, and returns
 * that transition or null. It loads the user, the task and the device, then collects task and
 * task-set template ids for the device type and its active contracts. From those it maps each task
 * to the states it belongs to. The device's transitions are narrowed by user permission, task
 * states, asset requirement and the task set's auto-transition flags. Each remaining candidate
 * must have no empty required or restricted custom fields and no noncompliant components. Exactly
 * one candidate must survive, and no other incomplete task may still belong to its target state.
 * Every null exit after the device check logs its reason.
 */
using System.Collections.Immutable;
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
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;

public class GetDeviceAutomaticTransitionAction : DeviceTaskAction, IDataAction<DeviceMachineTransition>
{
    private readonly ILogger logger;
    private readonly IFileManager fileManager;
    private readonly IHasUserSession hasUserSession;
    private const string TypeName = nameof(GetDeviceAutomaticTransitionAction);

    public GetDeviceAutomaticTransitionAction(IFileManager fileManager, IHasUserSession hasUserSession)
    {
        logger = Logging.GetLogger<GetDeviceAutomaticTransitionAction>();
        this.fileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
    }

    /// <summary>
    /// When true, only transitions whose target requires an asset are kept. When false, those are
    /// kept only if the device already has an asset.
    /// </summary>
    public bool RequiresAsset { get; init; }
    /// <summary>
    /// When supplied, this task is used instead of loading one. It also stands in for its stored
    /// copy in the incomplete-task check, so its in-memory completion state counts.
    /// </summary>
    public DeviceTask? DeviceTask { get; init; }

    public async Task<DeviceMachineTransition?> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        var totalWatchStartTimestamp = Stopwatch.GetTimestamp();

        LogActionStart(logger);

        var user = await GetUserAsync(dc, ct) ??
                   throw new InvalidOperationException("user");

        var deviceTask = DeviceTask ?? await GetDeviceTaskAsync(dc, ct);

        // ReSharper disable once VariableHidesOuterVariable
        var device = await GetDeviceWithDetailsAsync(dc, ct);

        // A missing device or a device without a type returns null before any logging of the
        // outcome.
        if (device == null || device.TypeId == null)
        {
            return null;
        }

        /*
         * Primitives of the relevant hashes and lookups are taken for further optimization in the scope of the function.
         */
        var activeContractIds = device.GetActiveContractIds();

        var allDeviceTaskTemplateIds = await DeviceTypeQueries.GetDeviceTaskTemplateIdsAsync(
            dc,
            device.TypeId.Value,
            activeContractIds,
            ct);

        var allDeviceTaskSetTemplateIds = await DeviceTypeQueries.GetDeviceTaskSetTemplateIdsAsync(
            dc,
            device.TypeId.Value,
            activeContractIds,
            ct);

        var allFormTaskSetTaskTemplateLinks = await GetFormTaskSetTaskTemplateLinksAsync(dc, allDeviceTaskSetTemplateIds, ct);

        // ReSharper disable once IdentifierTypo
        var taskStateLookup = allFormTaskSetTaskTemplateLinks.ToTaskStateLookup();

        var taskStates = taskStateLookup.GetStatesForTask(deviceTask);
        // A task that belongs to no state cannot lead to any target, so no transition is searched.
        if (taskStates.Count == 0)
        {
            logger.LogInformation(
                "{TypeName} Task {Task} Device {Device} has no available states",
                TypeName,
                deviceTask.Name,
                device.Name);
            LogActionCompletion(logger, totalWatchStartTimestamp);
            return null;
        }

        // A transition stays only if the user may perform it under the device's active contracts
        // and its target is one of the task's states.
        var userPermittedTransitions = (await GetTransitionsAsync(dc, device, ct: ct))
            .Where(it => user.CanTransitDevice(it, activeContractIds) && taskStates.Any(taskState => taskState.Id == it.TargetId))
            .ToArray();

        var filteredUserPermittedTransitions = RequiresAsset switch
        {
            true => userPermittedTransitions.Where(it => it.TargetRequiresAssetFor(device)),
            _ => userPermittedTransitions.Where(it => it.TargetRequiresAssetFor(device) == false || device.AssetId != null)
        };

        // ReSharper disable once IdentifierTypo
        var transitions = filteredUserPermittedTransitions
                          .Where(it => deviceTask.TaskSet?.TaskSetTemplate?.EntityStates
                                           ?.Any(stateLink => stateLink.ScopeStateId == it.TargetId &&
                                                              stateLink.AutoTransition)
                                       == true)
                          .ToArray();

        // One custom-field entity for the device is reused for every candidate's required-field
        // check.
        var entity = new DeviceCustomFieldsEntity(hasUserSession, DeviceId);

        var transitionWithRequiredFields = new List<DeviceMachineTransition>();
        // Candidates are checked one after another with awaited queries on the same context. A
        // candidate failing either check is skipped, not reported as an error.
        foreach (var transition in transitions)
        {
            if (await HasEntityEmptyRequiredOrRestrictedFieldsAsync(dc, entity, transition, fileManager, ct))
            {
                logger.LogInformation(
                    "{TypeName} Task {Task} Device {Device} Transition {Transition} has empty required custom fields",
                    TypeName,
                    deviceTask.Name,
                    device.Name,
                    transition.Name);
                continue;
            }

            var noncompliantComponentNames = await DeviceTransitionComponentsValidator
                .GetNoncompliantComponentNamesAsync(dc, device.Id, transition.Id, ct);

            if (noncompliantComponentNames.Count > 0)
            {
                logger.LogInformation(
                    "{TypeName} Task {Task} Device {Device} Transition {Transition} has components that do not satisfy status dependencies: {Components}",
                    TypeName,
                    deviceTask.Name,
                    device.Name,
                    transition.Name,
                    string.Join(", ", noncompliantComponentNames));
                continue;
            }

            transitionWithRequiredFields.Add(transition);
        }

        // Ambiguity is not resolved by choice. If candidates A and B both pass, the log lists "A,
        // B" and null is returned, just as when none pass.
        if (transitionWithRequiredFields.Count != 1)
        {
            if (transitionWithRequiredFields.Count == 0)
            {
                logger.LogInformation(
                    "{TypeName} Task {Task} Device {Device} has no auto-transition available",
                    TypeName,
                    deviceTask.Name,
                    device.Name);
            }
            else
            {
                logger.LogInformation(
                    "{TypeName} Task {Task} Device {Device} has more than one auto-transition available: {Transitions}",
                    TypeName,
                    deviceTask.Name,
                    device.Name,
                    string.Join(", ", transitionWithRequiredFields.Select(it => it.Name)));
            }

            LogActionCompletion(logger, totalWatchStartTimestamp);
            return null;
        }

        var deviceTasks = await GetDeviceTasksAsync(
            dc,
            device.Id,
            allDeviceTaskTemplateIds,
            allDeviceTaskSetTemplateIds,
            false,
            ct);

        var autoTransitionTarget = transitionWithRequiredFields.First().Target;

        // A task blocks the transition when it is incomplete and the auto-transition target is
        // among its states. For example, if task X is incomplete and belongs to state S, a
        // transition into S is held back and X is named in the log.
        var notFinishedTasks = deviceTasks.Select(it => it.Id == deviceTask.Id ? deviceTask : it)
            .Where(it => it.IsIncomplete && taskStateLookup.GetStatesForTask(it).Contains(autoTransitionTarget))
            .ToList();

        if (notFinishedTasks.Count != 0)
        {
            logger.LogInformation(
                "{TypeName} Task {Task} Device {Device} has not completed tasks: {Tasks}",
                TypeName,
                deviceTask.Name,
                device.Name,
                string.Join(", ", notFinishedTasks.Select(it => it.Name)));
            LogActionCompletion(logger, totalWatchStartTimestamp);
            return null;
        }

        // This is the same single candidate whose target was checked against the unfinished tasks
        // above.
        var autoTransition = transitionWithRequiredFields.First();

        logger.LogInformation(
            "{TypeName} Task {Task} Device {Device} AutoTransition {Transition} was found",
            TypeName,
            deviceTask.Name,
            device.Name,
            autoTransition.Name);
        LogActionCompletion(logger, totalWatchStartTimestamp);

        return autoTransition;
    }
}
