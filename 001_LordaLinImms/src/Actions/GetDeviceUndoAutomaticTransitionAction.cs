using System.Diagnostics;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using DeviceUpdate = LordaLin.Imms.Data.Entities.DeviceUpdate;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Returns the transition that reverses the device's latest state change, or null whenever any
/// condition for an automatic undo is not met.
/// </summary>
public class GetDeviceUndoAutomaticTransitionAction: DeviceTaskAction, IDataAction<MachineTransition> {

	public async Task<MachineTransition> Execute(DataContext dc, CancellationToken ct = default) {
		ArgumentNullException.ThrowIfNull(dc);

		// ─────────────────────────────────────────────────────
		// A. Start logging
		// ─────────────────────────────────────────────────────
		var startTs = Stopwatch.GetTimestamp();

		LogActionStart(logger);

		// ─────────────────────────────────────────────────────
		// B. Load user + task
		// ─────────────────────────────────────────────────────
		var user = await GetUserAsync(dc, ct) ?? throw new InvalidOperationException("user");
		var task = await GetDeviceTaskAsync(dc, ct);

		if (task?.TaskSet?.TaskSetTemplate is null) {
			return null;
		}

		// ─────────────────────────────────────────────────────
		// C. Load device + required device-type info
		// ─────────────────────────────────────────────────────
		var device = await GetDeviceQuery(dc).FirstOrDefaultAsync(ct);

		if (device == null || device.TypeId is null) {
			return null;
		}

		// Only allow undo for active/in-progress tasks
		if (task.Status != TaskStatus.InProgress) {
			LogActionCompletion(logger, startTs);
			return null;
		}

		// The same active contract ids limit both the allowed templates and, in CanUndoUpdate, the
		// user's permission on the undo transition.
		var contractIds = device.GetActiveContractIds();

		// ─────────────────────────────────────────────────────
		// D. Determine which task/task-set templates the device is allowed to perform
		// ─────────────────────────────────────────────────────
		var taskTemplateIds = await DeviceTypeQueries.GetDeviceTaskTemplateIdsAsync(dc, device.TypeId.Value, contractIds, ct);
		// The task must match both an allowed task template and an allowed task-set template;
		// matching only one is not enough.
		var taskSetTemplateIds = await DeviceTypeQueries.GetDeviceTaskSetTemplateIdsAsync(dc, device.TypeId.Value, contractIds, ct);

		// If the device does not perform this task/task-set pattern, undo is invalid
		if (!taskTemplateIds.Contains(task.TaskTemplate.Id) || !taskSetTemplateIds.Contains(task.TaskSet.TaskSetTemplate.Id)) {
			LogActionCompletion(logger, startTs);
			return null;
		}

		// ─────────────────────────────────────────────────────
		// E. Get entity-state → task mapping
		// ─────────────────────────────────────────────────────
		var taskStateLinks = await GetFormTaskSetTaskTemplateLinksAsync(dc, taskSetTemplateIds, ct);

		if (!taskStateLinks.Any()) {
			LogActionCompletion(logger, startTs);
			return null;
		}

		// The lookup is kept because it is used again below to find other tasks waiting on the
		// same target state.
		var taskStateLookup = taskStateLinks.ToTaskStateLookup();
		// An empty result means no entity state leads to this task, so no transition can have
		// created it.
		var taskStates = taskStateLookup.GetStatesForTask(task);

		if (taskStates.Count == 0) {
			LogActionCompletion(logger, startTs);
			return null;
		}

		// ─────────────────────────────────────────────────────
		// F. Load latest DeviceUpdate (query with AsNoTracking)
		// ─────────────────────────────────────────────────────
		var lastTransitionUpdate = await dc.Set<DeviceUpdate>()
			.Include(it => it.StateUpdate)
			.ThenInclude(it => it.Transition.Target)
			.Include(it => it.StateUpdate)
			.ThenInclude(it => it.Transition.UndoTransition)
			.ThenInclude(it => it.Machine)
			.Where(it => it.Device == device
						 && it.StateUpdate != null
						 && it.StateUpdate.Transition != null
						 && it.StateUpdate.Transition.Target != null
						 && it.StateUpdate.UndoneRecord == null
						 && !dc.Set<DeviceUpdate>().Any(other => other.StateUpdate != null && other.StateUpdate.UndoneRecord == it.StateUpdate)
						 && it.EffectiveTime != null)
			.OrderByDescending(it => it.EffectiveTime)
			.AsNoTrackingWithIdentityResolution()
			.FirstOrDefaultAsync(ct);

		if (lastTransitionUpdate == null) {
			LogActionCompletion(logger, startTs);
			return null;
		}

		// Check permission and if transition can be undone
		if (!CanUndoUpdate(lastTransitionUpdate, user, device)) {
			LogActionCompletion(logger, startTs);
			return null;
		}

		// ─────────────────────────────────────────────────────
		// G. Ensure target state is one of the states that need a task
		// ─────────────────────────────────────────────────────
		var targetState = lastTransitionUpdate.StateUpdate?.Transition?.Target;

		// Target is non-null here because the query above keeps only updates whose transition has
		// a target. The undo applies only if that target is one of the states tied to this task.
		if (!taskStates.Contains(targetState!)) {
			LogActionCompletion(logger, startTs);
			return null;
		}

		// ─────────────────────────────────────────────────────
		// H. Determine if the transition caused this task to be created
		// ─────────────────────────────────────────────────────
		var allDeviceTasks = await GetDeviceTasksAsync(dc, device.Id, taskTemplateIds, taskSetTemplateIds, false, ct);

		// Filter tasks that are incomplete and require a specific state
		var tasksRequiringState = allDeviceTasks
			.Where(it => it.IsIncomplete && taskStateLookup.GetStatesForTask(it).Contains(targetState!))
			.ToList();

		// Only set undo transition if exactly one task is triggered by this transition
		// Check if this is the only task that should trigger from the last transition
		var triggeredTransition = tasksRequiringState.Count == 1 && tasksRequiringState.First() == task
			? lastTransitionUpdate.StateUpdate?.Transition?.UndoTransition as DeviceMachineTransition
			: null;

		// Undo is offered only when the component check also passes; otherwise the caller gets
		// null even though the transition itself qualified.
		if (triggeredTransition is not null) {
			// ─────────────────────────────────────────────────────
			// H. Validate component status dependencies for undo
			// ─────────────────────────────────────────────────────
			var incompatibleComponentNames = await DeviceTransitionComponentsValidator.GetNoncompliantComponentNamesAsync(
				dc,
				device.Id,
				triggeredTransition.Id,
				ct);

			if (incompatibleComponentNames.Count > 0) {
				logger.LogInformation(
					"Device {Device} undo transition {Transition} has components that do not satisfy status dependencies: {Components}",
					device.Name,
					triggeredTransition.Name,
					string.Join(", ", incompatibleComponentNames));
				// Components that fail their status dependencies block the undo, so the result
				// becomes null after the reason is logged.
				triggeredTransition = null;
			}
		}

		// ─────────────────────────────────────────────────────
		// I. Done
		// ─────────────────────────────────────────────────────
		// Logging
		LogActionCompletion(logger, startTs);

		// Null means the UI should not offer an automatic undo for this task.
		return triggeredTransition;
	}
	readonly ILogger logger = Logging.GetLogger<GetDeviceUndoAutomaticTransitionAction>();
	/// <summary>
	/// Requires an undo transition that the user may use, that is not disabled and that belongs to
	/// the same machine as the device's type. This is only reached after the device is known to
	/// have a TypeId.
	/// </summary>
	static bool CanUndoUpdate(DeviceUpdate? lastTransitionUpdate, User user, Device device) {
		var transition = lastTransitionUpdate?.StateUpdate?.Transition;
		var undoTransition = transition?.UndoTransition as DeviceMachineTransition;

		// Nothing to undo without a transition and its undo transition
		if (transition is null || undoTransition is null)
			return false;

		// Check permission
		return user.CanTransitDevice(undoTransition, device.GetActiveContractIds())
			   && !undoTransition.Disabled
			   && undoTransition.Machine == device.Type!.Machine;
	}
}
