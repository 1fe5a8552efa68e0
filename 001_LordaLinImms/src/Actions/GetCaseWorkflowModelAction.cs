/*
 * Builds the workflow view model for one case by loading the case, the user's record for the
 * case's contract, the case's state machine, transitions, form tasks, task-template links and
 * state updates, then grouping tasks into workflow list entries. Entries are added in this order:
 * the default initial state, completed milestones when requested, states reachable from the
 * current state, optional tasks, states not yet reached, and tasks lacking state information.
 * Leftover tasks are then placed first. When the case or its machine is missing, the method
 * returns early with an empty list.
 */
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
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SRUpdate = LordaLin.Imms.Data.Entities.SRUpdate;

namespace LordaLin.Imms.Actions;

/// <summary>
/// An action that gets the data to construct a details view page for a case.
/// </summary>
public sealed class GetCaseWorkflowModelAction(IFileManager fileManager) : CaseAction(fileManager), IDataAction<BaseWorkflowModel>
{
	private const string TypeName = nameof(GetCaseWorkflowModelAction);

	private readonly ILogger logger = Logging.GetLogger<GetCaseWorkflowModelAction>();

	/// <summary>
	/// Gets a value indicating whether to include completed milestones in the result.
	/// </summary>
	public bool IncludeCompletedMilestones { get; init; }

	/// <inheritdoc />
	public async Task<BaseWorkflowModel> Execute(DataContext dc, CancellationToken ct = default)
	{
		ArgumentNullException.ThrowIfNull(dc);
		// Cancellation is checked before any query or timing starts.
		ct.ThrowIfCancellationRequested();

		long startTimestamp = Stopwatch.GetTimestamp();
		logger.LogInformation("Executing {TypeName} ...", TypeName);

		SR? @case = await GetCaseAsync(dc, ct);
		if (@case is null)
		{
			// A missing case yields a model with no entries, and CanUpdateWorkflowObject is left
			// at its default.
			logger.LogWorkflowDiagnostics([], false, nameof(SR), CaseId, UserId, "MissingCase");
			return new() { WorkflowListModels = [] };
		}

		// Failing to find the user for the case's contract is treated as an error rather than an
		// empty result.
		User user = await UserQueries.GetUserForSyncIdContractAsync(dc, UserId, @case.Contract.Id, ct)
			?? throw new InvalidOperationException(nameof(user));

		SRStateMachine? machine = await GetCaseMachineAsync(dc, @case, ct);
		if (machine is null)
		{
			logger.LogWorkflowDiagnostics([], user.CanUpdateCase(@case), nameof(SR), @case.Id, UserId, "MissingMachine");
			return new() { CanUpdateWorkflowObject = user.CanUpdateCase(@case), WorkflowListModels = [] };
		}

		List<SRMachineTransition> allTransitions = await GetTransitionsAsync(dc, @case, machine, ct);
		// Only transitions leaving the case's current state are available, and their targets form
		// the reachable group.
		List<SRMachineTransition> availableTransitions = allTransitions.Where(it => it.SourceId == @case.StateId).ToList();
		List<SRState> targetStates = availableTransitions.Select(it => it.Target).ToList();
		// Narrows the available transitions to those this user may start, and this list is passed
		// to every GetWorkflowModels call.
		List<SRMachineTransition> createTransitions = availableTransitions.Where(it => user.CanCreateUserInitiatedCaseTransition(@case, it)).ToList();

		// The result is passed to each GetWorkflowModels call as the disabled set, so those
		// transitions can be shown but not started.
		List<SRMachineTransition> disabledTransitions = await CaseTransitionUtils.GetActiveTransitionsAsync(dc, CaseId, availableTransitions.GetIds(), ct);

		List<TaskSetEntityStateTaskTemplateLink> links = await GetFormTaskSetTaskTemplateLinksAsync(dc, @case, machine, ct);

		List<SRFormTask> formTasks = await dc.Set<SRFormTask>().GetDetails()
			.Where(it => it.SrId == @case.Id)
			.AsNoTrackingWithIdentityResolution()
			.ToListAsync(ct);

		// Keeps only state updates for this case that have a transition with a target and no undo
		// record, ordered by creation time.
		List<SRUpdate> updates = await dc.Set<SRUpdate>()
			.Include(it => it.StateUpdate)
				.ThenInclude(it => it!.Transition)
				.ThenInclude(it => it.Target)
			.Include(it => it.CreatedBy)
			.Where(it => it.Sr.Id == CaseId && it.StateUpdate != null && it.StateUpdate.Transition != null && it.StateUpdate.Transition.Target != null && it.StateUpdate.UndoneRecord == null)
			.OrderBy(it => it.Created)
			.AsNoTrackingWithIdentityResolution()
			.ToListAsync(ct);

		// Drops updates flagged as undone and reduces the rest to distinct target states sorted by
		// Order. For example, targets with Order 3, 1, 3 become 1, 3.
		List<SRState> completedStates = updates
			.Where(it => !it.StateUpdate!.Undone)
			.Select(it => it.StateUpdate!.Transition!.Target!)
			.Distinct()
			.OrderBy(it => it.Order)
			.ToList();

		List<WorkflowListModel> workflowModels = [];

		// Include the default initial state if it has complete information to create a task.
		if (!completedStates.Contains(machine.DefaultInitialState) && machine.DefaultInitialState.GetTasksModels(formTasks, links).Any())
		{
			workflowModels.AddRange(new List<SRState> { machine.DefaultInitialState }.GetWorkflowModels(updates, formTasks, links, createTransitions, disabledTransitions));
		}

		if (IncludeCompletedMilestones)
		{
			// Completed states that are also reachable are skipped here so they appear once, in
			// the reachable group added next.
			List<SRState> completed = completedStates.Where(it => !targetStates.Contains(it)).ToList();
			workflowModels.AddRange(completed.GetWorkflowModels(updates, formTasks, links, createTransitions, disabledTransitions));
		}

		// Reachable states are added whether or not completed milestones were included.
		workflowModels.AddRange(targetStates.GetWorkflowModels(updates, formTasks, links, createTransitions, disabledTransitions));

		SRFormTaskSetTemplate? templateSet = await GetFormTaskSetTemplateAsync(dc, @case, machine, DataEntityExtensions.ChangeTrackingType.NoTrackingWithIdentityResolution, ct);

		// The template set may be null, and it is passed on as-is with the form tasks and
		// reachable states.
		List<WorkflowListModel.OptionalTaskTemplateModel> optionalTasks = [.. await GetOptionalTasksAsync(dc, formTasks, targetStates, templateSet, ct)];

		if (optionalTasks.Count != 0)
		{
			// An optional-tasks entry is added only when at least one optional task exists.
			workflowModels.Add(new() { OptionalTasks = optionalTasks, Activity = AppResources.OptionalTasks });
		}

		// Include milestones that are neither completed nor reachable from the current state.
		List<SRState> orphanedStates = allTransitions.Where(it => it.Target != machine.DefaultInitialState && !completedStates.Contains(it.Target) && !targetStates.Contains(it.Target))
			.Select(it => it.Target)
			.Distinct()
			.OrderBy(it => it.Order)
			.ToList();
		// States outside the initial, completed and reachable sets are marked as future states.
		workflowModels.AddRange(orphanedStates.GetWorkflowModels(updates, formTasks, links, createTransitions, disabledTransitions, areFutureStates: true));

		// Handle states with missing information
		if (links.Count == 0 && formTasks.Count != 0)
		{
			workflowModels.Add(new() { Tasks = [.. formTasks.Select(it => it.ToTaskModel())], Activity = AppResources.TasksWithMissingStateInfo });
		}

		// Collects the IDs of tasks already placed in any entry so the query below returns only
		// the remaining ones.
		HashSet<long> handledTasks = [.. workflowModels.SelectMany(it => it.Tasks).Select(it => it.Id)];

		List<SRFormTask> otherTasks = await CaseQueries.GetOtherTasksAsync(dc, @case.Id, handledTasks, ct);

		if (otherTasks.Count > 0)
		{
			// Inserting at index 0 places the remaining tasks ahead of every other entry.
			workflowModels.Insert(0, new() { Activity = AppResources.OtherTasks, Tasks = otherTasks.Select(formTask => formTask.ToTaskModel()).ToImmutableList() });
		}

		logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(startTimestamp));

		// Diagnostics are logged for the final entry list, after the elapsed time.
		logger.LogWorkflowDiagnostics(workflowModels, user.CanUpdateCase(@case), nameof(SR), @case.Id, UserId);

		return new()
		{
			EntityName = @case.Number,
			CanUpdateWorkflowObject = user.CanUpdateCase(@case),
			WorkflowListModels = workflowModels,
		};
	}

	/// <summary>
	/// Gets a value indicating whether to allow unlimited repeating for a task template.
	/// </summary>
	/// <param name="taskTemplate">The task template to check.</param>
	protected override bool ShouldAllowUnlimitedRepeating(ImmsTaskTemplate taskTemplate) => taskTemplate.AllowsUnlimitedRepeating();
}
