/*
 * Decides whether a case (SR) may move to a target state, and explains why it may not. Three
 * public entry points load the case and its state machine, build summaries of the case's work
 * ticket states, task statuses and PM task flags, and then run the same six rules. Each rule is a
 * ...ValidationError method that returns a message or null, paired with a wrapper that tests for
 * null. TransitionErrorMessageAsync joins every failing message, IsTransitionAllowedAsync stops at
 * the first failure, and GetActiveTransitionsAsync filters transitions by their target states.
 * Cases and states are loaded through per-id cache entries.
 */
using System.Text;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Utilities;

public static class CaseTransitionUtils
{
	/// <summary>
	/// Returns an empty string when every rule passes, because messages are appended only on
	/// failure. A missing case, machine or state returns a fixed English sentence instead of rule
	/// messages. Messages appear in this order: work tickets, tasks, started PM tasks, follow-up
	/// cases, form tasks, budget.
	/// </summary>
	public static async Task<string> TransitionErrorMessageAsync(
		DbContext dc,
		long entityId,
		long stateId,
		CancellationToken ct = default)
	{
		ArgumentNullException.ThrowIfNull(dc);

		ct.ThrowIfCancellationRequested();

		var @case = await GetCaseAsync(dc, entityId, ct);

		if (@case == null)
		{
			return "Case not found";
		}

		var machine = await GetCaseMachineAsync(dc, @case, ct);

		if (machine == null)
		{
			return "Case machine not found";
		}

		var state = await GetStateAsync(dc, stateId, ct);

		if (state == null)
		{
			return "Case state not found";
		}

		// The full WTState table is loaded only when the target needs work ticket states and the
		// case has tickets. The empty fallback is never read, because
		// WorkTicketStatesValidationError returns early in exactly those cases.
		var workTicketStates = state.RequiresWorkTicketStatus && @case.WorkTickets.Count != 0
			? await
				dc.Set<WTState>()
					.AsNoTracking()
					.ToListAsync(ct)
			: [];

		// Holds the distinct states currently on the case's tickets, not to be confused with
		// workTicketStates above, which is the whole state table. Tickets with no StateId are
		// skipped.
		var workTicketsStates = @case.WorkTickets
			.Where(it => it.StateId != null)
			.Select(it => it.State)
			.Distinct()
			.ToList();

		// Template links are fetched only when there are form tasks, since
		// FormTasksValidationError returns null for an empty collection without touching the
		// lookup.
		var caseTaskTemplates = @case.FormTasks.Count != 0
			? await CaseAction.GetFormTaskSetTaskTemplateLinksAsync(dc, @case, machine, ct)
			: [];

		var taskStateLookup = caseTaskTemplates.ToTaskStateLookup();

		var caseTaskStates = @case.Tasks
			.Where(it => it.Status != null)
			.Select(it => it.Status!.Value)
			.Distinct()
			.ToList();

		var hasStartedPmTask = @case.Tasks.OfType<PMTask>().Any(it => it.IsStarted);
		// True when a PM task has completed with a Fail result and no follow-up case id is
		// recorded. Only closing transitions check this.
		var hasFailedPmTasksWithNoFollowup = @case.Tasks.OfType<PMTask>().Any(it => it.IsCompleted && it.FormResult == WorkFormResult.Fail && it.FollowupSrId == null);

		var errorMessage = new StringBuilder();

		var entityErrorMessage = WorkTicketStatesValidationError(workTicketsStates, state, workTicketStates);

		if (entityErrorMessage != null)
		{
			errorMessage.AppendSpacedSentence(entityErrorMessage);
		}

		entityErrorMessage = TaskStatesValidationError(caseTaskStates, state);

		if (entityErrorMessage != null)
		{
			errorMessage.AppendSpacedSentence(entityErrorMessage);
		}

		entityErrorMessage = PmTasksValidationError(hasStartedPmTask, state);

		if (entityErrorMessage != null)
		{
			errorMessage.AppendSpacedSentence(entityErrorMessage);
		}

		entityErrorMessage = PmTasksFollowupSrValidationError(hasFailedPmTasksWithNoFollowup, state);

		if (entityErrorMessage != null)
		{
			errorMessage.AppendSpacedSentence(entityErrorMessage);
		}

		entityErrorMessage = FormTasksValidationError(@case.FormTasks, state, taskStateLookup);

		if (entityErrorMessage != null)
		{
			errorMessage.AppendSpacedSentence(entityErrorMessage);
		}

		entityErrorMessage = ServiceBudgetValidationError(@case, state);

		if (entityErrorMessage != null)
		{
			errorMessage.AppendSpacedSentence(entityErrorMessage);
		}

		return errorMessage.ToString();
	}

	/// <summary>
	/// Loads the same inputs as TransitionErrorMessageAsync but returns false at the first failing
	/// rule. Budget is checked before form tasks here, which does not change the result because
	/// every rule must pass.
	/// </summary>
	public static async Task<bool> IsTransitionAllowedAsync(
		DbContext dc,
		long entityId,
		long stateId,
		CancellationToken ct = default)
	{
		ArgumentNullException.ThrowIfNull(dc);

		ct.ThrowIfCancellationRequested();

		var @case = await GetCaseAsync(dc, entityId, ct);

		if (@case == null)
		{
			return false;
		}

		var machine = await GetCaseMachineAsync(dc, @case, ct);

		if (machine == null)
		{
			return false;
		}

		var state = await GetStateAsync(dc, stateId, ct);

		if (state == null)
		{
			return false;
		}

		var workTicketStates = state.RequiresWorkTicketStatus && @case.WorkTickets.Count != 0
			? await
				dc.Set<WTState>()
					.AsNoTracking()
					.ToListAsync(ct)
			: [];

		var workTicketsStates = @case.WorkTickets
			.Where(it => it.StateId != null)
			.Select(it => it.State)
			.Distinct()
			.ToList();

		var caseTaskTemplates = @case.FormTasks.Count != 0
			? await CaseAction.GetFormTaskSetTaskTemplateLinksAsync(dc, @case, machine, ct)
			: [];

		var taskStateLookup = caseTaskTemplates.ToTaskStateLookup();

		var caseTaskStates = @case.Tasks
			.Where(it => it.Status != null)
			.Select(it => it.Status!.Value)
			.Distinct()
			.ToList();

		var hasStartedPmTask = @case.Tasks.OfType<PMTask>().Any(it => it.IsStarted);
		var hasFailedPmTasksWithNoFollowup = @case.Tasks.OfType<PMTask>().Any(it => it.IsCompleted && it.FormResult == WorkFormResult.Fail && it.FollowupSrId == null);

		if (!AreWorkTicketStatesValid(workTicketsStates, state, workTicketStates))
		{
			return false;
		}

		if (!AreTaskStatesValid(caseTaskStates, state))
		{
			return false;
		}

		if (!ArePmTasksValid(hasStartedPmTask, state))
		{
			return false;
		}

		if (!ArePmTasksFollowupSrValid(hasFailedPmTasksWithNoFollowup, state))
		{
			return false;
		}

		if (!IsServiceBudgetValid(@case, state))
		{
			return false;
		}

		return AreFormTasksValid(@case.FormTasks, state, taskStateLookup);
	}

	/// <summary>
	/// Ids that match no transition simply drop out of the query. A missing case or machine yields
	/// an empty list rather than an exception.
	/// </summary>
	public static async Task<List<SRMachineTransition>> GetActiveTransitionsAsync(
		DbContext dc,
		long entityId,
		IEnumerable<long> transitionIds,
		CancellationToken ct = default)
	{
		ArgumentNullException.ThrowIfNull(dc);

		ArgumentNullException.ThrowIfNull(transitionIds);

		ct.ThrowIfCancellationRequested();

		var @case = await GetCaseAsync(dc, entityId, ct);

		if (@case == null)
		{
			return [];
		}

		var machine = await GetCaseMachineAsync(dc, @case, ct);

		if (machine == null)
		{
			return [];
		}

		// Target and its Logicals are included because the rules read flags of the target state,
		// such as IsCanceled, IsClosed and IsCommitted.
		var transitions = await dc.Set<SRMachineTransition>()
			.Include(it => it.Target)
				.ThenInclude(it => it.Logicals)
			.Where(it => transitionIds.Contains(it.Id))
			.AsNoTracking()
			.ToListAsync(ct);

		var workTicketsStates = @case.WorkTickets
			.Where(it => it.StateId != null)
			.Select(it => it.State)
			.Distinct()
			.ToList();

		var caseTaskStates = @case.Tasks
			.Where(it => it.Status != null)
			.Select(it => it.Status!.Value)
			.Distinct()
			.ToList();

		var hasStartedPmTask = @case.Tasks.OfType<PMTask>().Any(it => it.IsStarted);
		var hasFailedPmTasksWithNoFollowup = @case.Tasks.OfType<PMTask>().Any(it => it.IsCompleted && it.FormResult == WorkFormResult.Fail && it.FollowupSrId == null);

		return await GetActiveTransitionsAsync(
			dc,
			@case,
			machine,
			transitions,
			@case.FormTasks,
			workTicketsStates,
			caseTaskStates,
			hasStartedPmTask,
			hasFailedPmTasksWithNoFollowup,
			ct
		);
	}

	/// <summary>
	/// Serves callers that already hold the case and its precomputed summaries. Unlike the
	/// single-state methods, it always loads the whole WTState table and the template links,
	/// because one set must serve every target. A null machine returns an empty list, and this
	/// check runs before cancellation is checked.
	/// </summary>
	public static async Task<List<SRMachineTransition>> GetActiveTransitionsAsync(
		DbContext dc,
		SR @case,
		SRStateMachine machine,
		IEnumerable<SRMachineTransition> transitions,
		ICollection<SRFormTask> formTasks,
		ICollection<WTState> workTicketStates,
		ICollection<Client.TaskStatus> taskStates,
		bool hasStartedPmTask,
		bool hasFailedPmTasksWithNoFollowup,
		CancellationToken ct = default)
	{
		ArgumentNullException.ThrowIfNull(dc);

		ArgumentNullException.ThrowIfNull(@case);

		ArgumentNullException.ThrowIfNull(transitions);

		ArgumentNullException.ThrowIfNull(taskStates);

		ArgumentNullException.ThrowIfNull(formTasks);

		ArgumentNullException.ThrowIfNull(workTicketStates);

		if (machine == null)
		{
			return [];
		}

		ct.ThrowIfCancellationRequested();

		var allWorkTicketStates = await
			dc.Set<WTState>()
				.AsNoTracking()
				.ToListAsync(ct);

		var caseTaskTemplates = await CaseAction.GetFormTaskSetTaskTemplateLinksAsync(dc, @case, machine, ct);

		var taskStateLookup = caseTaskTemplates.ToTaskStateLookup();

		// A transition is kept only if all six rules pass for its Target, and input order is
		// preserved. The && chain stops at the first failing rule for each transition.
		return transitions
			.Where(transition =>
				AreWorkTicketStatesValid(workTicketStates, transition.Target, allWorkTicketStates) &&
				AreTaskStatesValid(taskStates, transition.Target) &&
				ArePmTasksValid(hasStartedPmTask, transition.Target) &&
				ArePmTasksFollowupSrValid(hasFailedPmTasksWithNoFollowup, transition.Target) &&
				IsServiceBudgetValid(@case, transition.Target) &&
				AreFormTasksValid(formTasks, transition.Target, taskStateLookup))
			.ToList();
	}

	private static bool AreWorkTicketStatesValid(
		ICollection<WTState> workTicketStates,
		SRState state,
		IEnumerable<WTState> allWorkTicketStates)
		=> WorkTicketStatesValidationError(workTicketStates, state, allWorkTicketStates) == null;

	/// <summary>
	/// Applies only when the target requires work ticket status and some ticket has a state.
	/// Required states are stored as SyncIds, mapped to WTState Ids through the full table, and
	/// every ticket state must be one of them. For example, required SyncIds {5,7} might match
	/// states with Ids 12 and 14; ticket states {12,20} then fail because 20 is not in that set,
	/// and the message lists the names of states 12 and 14.
	/// </summary>
	private static string? WorkTicketStatesValidationError(
		ICollection<WTState> workTicketStates,
		SRState state,
		IEnumerable<WTState> allWorkTicketStates)
	{
		if (!state.RequiresWorkTicketStatus || workTicketStates.Count == 0)
		{
			return null;
		}

		var workTicketStateSyncIds = state.RequiredWorkTicketStateIds.ToHashSet();

		// An empty required set means the state imposes no restriction.
		if (workTicketStateSyncIds.Count == 0)
		{
			return null;
		}

		var workTicketStateValues = allWorkTicketStates
			.Where(it => it.SyncId != null && workTicketStateSyncIds.Contains(it.SyncId.Value))
			.Select(it => new { it.Id, it.Name })
			.ToList();

		var workTicketStateIds = workTicketStateValues.Select(it => it.Id).ToHashSet();

		// If no state in the table carries any of the required SyncIds, the id set is empty and
		// any ticket state fails this check.
		if (!workTicketStates.All(it => workTicketStateIds.Contains(it.Id)))
		{
			return $"{AppResources.OneOrMore} {AppResources.WorkTickets} {AppResources.AreNotInTheFollowingSetOfStatusesLowercaseColon} {string.Join(", ", workTicketStateValues.Select(it => it.Name))}";
		}

		return null;
	}

	private static bool AreTaskStatesValid(
		ICollection<Client.TaskStatus> taskStates,
		SRState state)
		=> TaskStatesValidationError(taskStates, state) == null;

	/// <summary>
	/// RequiredPmTaskStates is a semicolon-separated list matched against each TaskStatus value's
	/// EnumMember text. Names that match no member are ignored, and if none match, nothing is
	/// required. For "A;B" where only A matches a member, the required set is {A}.
	/// </summary>
	private static string? TaskStatesValidationError(
		ICollection<Client.TaskStatus> taskStates,
		SRState state)
	{
		if (!state.RequiresTaskStatus || taskStates.Count == 0)
		{
			return null;
		}

		var taskStateNames = state.RequiredPmTaskStates.Split(";");

		if (taskStateNames.Length == 0)
		{
			return null;
		}

		var requiredTaskStates = Enum
			.GetValues<Client.TaskStatus>()
			.Where(it => taskStateNames.Contains(it.GetEnumMemberAttributeValue()))
			.ToList();

		if (requiredTaskStates.Count == 0)
		{
			return null;
		}

		var requiredTaskStateIds = requiredTaskStates.ToHashSet();

		// Every distinct non-null status among the case's tasks must be in the required set. Tasks
		// with a null status were filtered out before this call.
		if (taskStates.All(it => requiredTaskStateIds.Contains(it)))
		{
			return null;
		}

		return $"{AppResources.OneOrMore} {AppResources.Tasks} {AppResources.AreNotInTheFollowingSetOfStatusesLowercaseColon} {string.Join(", ", requiredTaskStates.Select(it => it.GetEnumMemberAttributeValue()))}";
	}

	private static bool ArePmTasksValid(
		bool hasStartedPmTask,
		SRState state)
		=> PmTasksValidationError(hasStartedPmTask, state) == null;

	/// <summary>
	/// Blocks only moves into a canceled state, and only while some PM task has started.
	/// </summary>
	private static string? PmTasksValidationError(
		bool hasStartedPmTask,
		SRState state)
	{
		if (!state.IsCanceled)
		{
			return null;
		}

		if (!hasStartedPmTask)
		{
			return null;
		}

		return AppResources.CaseHasStartedTasks;
	}

	private static bool ArePmTasksFollowupSrValid(
		bool hasFailedPmTasksWithNoFollowup,
		SRState state)
		=> PmTasksFollowupSrValidationError(hasFailedPmTasksWithNoFollowup, state) == null;

	/// <summary>
	/// Blocks only moves into a closed state, and only while a failed PM task lacks a follow-up
	/// case.
	/// </summary>
	private static string? PmTasksFollowupSrValidationError(
		bool hasFailedPmTasksWithNoFollowup,
		SRState state)
	{
		if (!state.IsClosed)
		{
			return null;
		}

		if (!hasFailedPmTasksWithNoFollowup)
		{
			return null;
		}

		return AppResources.FollowUpCaseRequiredFailedTasks;
	}

	private static bool AreFormTasksValid(
		ICollection<SRFormTask> formTasks,
		SRState state,
		ILookup<(long? CaseTaskTemplateId, long? TaskTemplateId), TaskSetEntityStateTaskTemplateLink> taskStateLookup)
		=> FormTasksValidationError(formTasks, state, taskStateLookup) == null;

	/// <summary>
	/// A form task blocks the move when the lookup links its templates to the target state and the
	/// task is not Completed. The message names every blocking task, followed by the target state's
	/// name.
	/// </summary>
	private static string? FormTasksValidationError(
		ICollection<SRFormTask> formTasks,
		SRState state,
		ILookup<(long? CaseTaskTemplateId, long? TaskTemplateId), TaskSetEntityStateTaskTemplateLink> taskStateLookup)
	{
		if (formTasks.Count == 0)
		{
			return null;
		}

		var formTasksHasState = formTasks
			.Where(it => taskStateLookup
				.GetStatesForTask(it)
				.Select(taskState => taskState.Id)
				.Contains(state.Id) &&
				it.Status != Client.TaskStatus.Completed
			)
			.ToList();

		if (formTasksHasState.Count == 0)
		{
			return null;
		}

		return $"{string.Join(", ", formTasksHasState.Select(it => it.Name))} {AppResources.ShouldBeCompletedToSetStatusToLowercase} {state.Name}";
	}

	private static bool IsServiceBudgetValid(
		SR @case,
		SRState state)
		=> ServiceBudgetValidationError(@case, state) == null;

	/// <summary>
	/// Budget rules apply only when the category sets RequireBudget or EnforceBudgetFunding. They
	/// trigger if either the case's current state or the target is committed or closed, so a closed
	/// case moving back to an open state is still checked. With both flags set and both values
	/// missing, only the budget message is returned, because that check returns first.
	/// </summary>
	private static string? ServiceBudgetValidationError(
		SR @case,
		SRState state)
	{
		if (!@case.Category.RequireBudget && !@case.Category.EnforceBudgetFunding)
		{
			return null;
		}

		var currentStateIsCommittedOrClosed = @case.State.IsCommitted || @case.State.IsClosed;
		var nextStateIsCommittedOrClosed = state.IsCommitted || state.IsClosed;

		if (@case.Category.RequireBudget && (currentStateIsCommittedOrClosed || nextStateIsCommittedOrClosed))
		{
			if (@case.BudgetId == null)
			{
				return $"Case must have a valid Service Budget selected";
			}
		}


		if (!@case.Category.EnforceBudgetFunding)
		{
			return null;
		}

		if (currentStateIsCommittedOrClosed || nextStateIsCommittedOrClosed)
		{
			// Both a missing EstimatedCost record and one with a null Amount count as having no
			// estimate.
			if (@case.EstimatedCost == null || @case.EstimatedCost.Amount == null)
			{
				return $"Case must have an estimate on committed work";
			}
		}

		return null;
	}

	/// <summary>
	/// The case is cached under a key built from this class, the method name and the id. While the
	/// entry lives, later calls reuse that no-tracking snapshot instead of querying again. The
	/// includes cover every navigation the rules read.
	/// </summary>
	private static async Task<SR?> GetCaseAsync(DbContext dc, long id, CancellationToken ct)
		=> await SessionMemoryCache.Default.GetOrCreateAsync(
			CacheKey.For(typeof(CaseTransitionUtils), nameof(GetCaseAsync), id),
			async entry =>
			{
				entry.WithProlongedExpiration();

				var @case = await dc.Set<SR>()
					.Include(it => it.Contract)
					.Include(it => it.Category)
					.Include(it => it.State)
						.ThenInclude(it => it.Logicals)
					.Include(it => it.WorkTickets)
						.ThenInclude(it => it.State)
					.Include(it => it.Tasks)
					.Include(it => it.FormTasks)
						.ThenInclude(it => it.TaskTemplate)
					.Include(it => it.FormTasks)
						.ThenInclude(it => it.TaskSet.TaskSetTemplate)
					.Include(it => it.EstimatedCost)
					.AsNoTrackingWithIdentityResolution()
					.FirstOrDefaultAsync(it => it.Id == id, ct);

				if (@case == null)
				{
					return null;
				}

				// Replaces Category.SrMachines with only the links for this case's own category
				// and contract pair, together with each machine's default initial state. This runs
				// before the case is returned, so the cached entry already carries the filtered
				// set.
				@case.Category.SrMachines = await dc.Set<SRStateMachineLink>()
					.Include(it => it.Machine.DefaultInitialState)
					.Where(it => it.CategoryId == @case.Category.Id && it.ContractId == @case.Contract.Id)
					.AsNoTrackingWithIdentityResolution()
					.ToObservableHashSetAsync(ct);

				return @case;
			}
		);

	private static async Task<SRStateMachine?> GetCaseMachineAsync(DbContext dc, SR @case, CancellationToken ct)
		=> await CaseAction.GetCaseMachineAsync(dc, @case, ct);

	/// <summary>
	/// The target state is cached per id the same way as the case, with its Logicals included.
	/// </summary>
	private static async Task<SRState?> GetStateAsync(DbContext dc, long id, CancellationToken ct)
		=> await SessionMemoryCache.Default.GetOrCreateAsync(
			CacheKey.For(typeof(CaseTransitionUtils), nameof(GetStateAsync), id),
			async entry =>
			{
				entry.WithProlongedExpiration();

				return await dc.Set<SRState>()
					 .Include(it => it.Logicals)
					 .AsNoTrackingWithIdentityResolution()
					 .FirstOrDefaultAsync(it => it.Id == id, ct);
			}
		);
}
