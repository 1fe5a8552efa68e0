/*
 * Decides whether a case can move on its own to a next state because of a task, and returns that
 * one transition or null. Execute gets the task (from the Task property or the subclass's
 * GetTaskAsync), then the user, case and state machine, and then per-case data sets. It narrows
 * the machine's active transitions by release-date, work-ticket, form-task and task-status rules,
 * then drops those with unfilled required or restricted custom fields. Most per-case lookups go
 * through SessionMemoryCache under keys built from the runtime type, a method name and CaseId.
 * Execute returns null for any missing piece and unless exactly one candidate remains, and it
 * throws when the user or case is missing.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using System.Diagnostics;


namespace LordaLin.Imms.Actions;

/// <summary>
/// Subclasses decide how the task is found by implementing GetTaskAsync, which runs only when the
/// Task property is null.
/// </summary>
public abstract class GetCaseAutomaticTransitionAction : CaseAction, IDataAction<SRMachineTransition>
{
    private readonly ILogger logger;
    private const string TypeName = nameof(GetCaseAutomaticTransitionAction);

    protected GetCaseAutomaticTransitionAction(IFileManager fileManager, ILogger logger) : base(fileManager)
    {
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// When set before Execute, this task is used as is and GetTaskAsync is never called.
    /// </summary>
    public ImmsTask? Task { get; set; }
    public long TaskId { get; init; }

    public async Task<SRMachineTransition?> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // This start time spans the whole run and is passed to LogActionCompletion on every early
        // return as well as the final one.
        long totalWatchStartTimestamp = Stopwatch.GetTimestamp();

        LogActionStart(logger);

        // ImmsTask

        long watchStartTimestamp = Stopwatch.GetTimestamp();

        // A null task ends the run below with a null result and no exception.
        var task = Task ?? await GetTaskAsync(dc, ct);

        logger.LogInformation("{TypeName} task. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(watchStartTimestamp));

        // The timer is restarted here, so the next elapsed log covers the user, case and machine
        // loads together.
        watchStartTimestamp = Stopwatch.GetTimestamp();

        if (task == null)
        {
            logger.LogInformation("{TypeName} Task was not found", TypeName);

            LogActionCompletion(logger, totalWatchStartTimestamp);

            return null;
        }

        // User

        var user = await GetUserAsync(dc, ct) ?? throw new InvalidOperationException("user");

        // Case

        var @case = await GetCaseForAutoTransitionAsync(dc, ct) ?? throw new InvalidOperationException("case");

        // Machine

        var machine = await GetCaseMachineAsync(dc, @case, ct);

        logger.LogInformation("{TypeName} machine. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(watchStartTimestamp));

        watchStartTimestamp = Stopwatch.GetTimestamp();

        if (machine == null)
        {
            logger.LogInformation("{TypeName} Task {Task} Case {Case} State Machine was not found", TypeName, task.Name, @case.Number);

            LogActionCompletion(logger, totalWatchStartTimestamp);

            return null;
        }

        // Misc data sets

        var formTasks = await GetFormTasksAsync(dc, ct);
        // Work-ticket states feed both the active-transition lookup and the work-ticket rule in
        // the filter below.
        var workTicketStates = await GetWorkTicketStatesAsync(dc, ct);
        // The user is passed in so the allowed set can depend on who is acting.
        var transitions = await GetAllowedTransitionsAsync(dc, @case, user, machine, ct);
        var taskStatus = await GetTaskStatusAsync(dc, ct);

        // Both flags are computed once per case and handed to GetActiveTransitionsAsync along with
        // the data sets above.
        bool hasStartedPmTasks = await HasStartedPmTasksAsync(dc, ct);
        bool hasFailedPmTasksWithNoFollowup = await HasFailedPmTasksWithNoFollowupAsync(dc, ct);

        // Active Transitions

        var activeTransitions = await CaseTransitionUtils.GetActiveTransitionsAsync(dc, @case, machine, transitions, formTasks,
                                                                                             workTicketStates, taskStatus,
                                                                                             hasStartedPmTasks,
                                                                                             hasFailedPmTasksWithNoFollowup, ct);
        // Without any active transition there is nothing to filter, so the run stops before the
        // task-set template is loaded.
        if (activeTransitions.Count == 0)
        {
            logger.LogInformation("{TypeName} Task {Task} Case {Case} has no transition available", TypeName, task.Name, @case.Number);

            LogActionCompletion(logger, totalWatchStartTimestamp);

            return null;
        }

        // Task-set template

        var taskSetTemplate = await GetFormTaskSetTemplateAsync(dc, @case, machine,
                                                                        DataEntityExtensions.ChangeTrackingType.NoTrackingWithIdentityResolution, ct);

        // This elapsed time covers the data sets, the active transitions and the task-set
        // template.
        logger.LogInformation("{TypeName} taskSetTemplate. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(watchStartTimestamp));

        watchStartTimestamp = Stopwatch.GetTimestamp();

        // True only when the current state demands task status and lists this task's status. For
        // example, with RequiredPmTaskStates "A;B" and a task whose status attribute value is "B",
        // the split gives ["A", "B"] and the flag is true.
        bool stateRequiresTaskStatus = @case.State.RequiresTaskStatus && !string.IsNullOrEmpty(@case.State.RequiredPmTaskStates) &&
                                       @case.State.RequiredPmTaskStates.Split(';').Contains(task.Status.GetEnumMemberAttributeValue());

        // Rules run in order and the first decisive one wins: release date, work-ticket states,
        // available form tasks, task progress, then task status.
        var autoTransitions = activeTransitions.Where(it =>
            {
                if (it.Target.RequiresReleaseDate)
                {   // No release-date selection is possible in automation
                    return false;
                }

                if (it.Target.RequiresWorkTicketStatus)
                {
                    // An empty list of required work-ticket state ids puts no limit on the
                    // transition.
                    var workTicketStateSyncIds = it.Target.RequiredWorkTicketStateIds.ToList();

                    // A transition is rejected if any case work-ticket state with a SyncId falls
                    // outside the list; states without a SyncId are ignored. For example, required
                    // {1, 2} and states with SyncIds {1, 3} reject it, because 3 is missing.
                    if (workTicketStateSyncIds.Count != 0 && workTicketStates.Any(state => state.SyncId.HasValue &&
                                                                                           !workTicketStateSyncIds.Contains(state.SyncId.Value)))
                    {
                        return false;
                    }
                }

                // The target is checked alone, as a one-element list, against this case's form
                // tasks and the task-set template.
                if (formTasks.GetAvailableFormTasks([it], taskSetTemplate).Any())
                {   // If there are available tasks for the target then the transition is not automatic
                    return false;
                }

                // This rule returns true before the task-status rule is reached, so a started task
                // alone can make the transition automatic.
                if (!@case.State.ShouldTransitionWhenTaskProgresses && it.Target.ShouldTransitionWhenTaskProgresses && task.IsStarted)
                {   // Non-waiting state that has just been started
                    return true;
                }

                // Every distinct task status on the case must appear in the target's list. If the
                // case has no task with a status, All returns true. The rule is skipped when the
                // current state already requires this task's status.
                return !stateRequiresTaskStatus && it.Target.RequiresTaskStatus && !string.IsNullOrEmpty(it.Target.RequiredPmTaskStates) &&
                       taskStatus.All(status => it.Target.RequiredPmTaskStates.Split(';').Contains(status.GetEnumMemberAttributeValue()));
            }).ToList();

        // One entity is built for the case and reused by both custom-field checks.
        var entity = new CaseCustomFieldsEntity(CaseId);

        // Exclude transitions with unsubmitted required or restricted custom fields.
        // Such transitions are never automatic — manual intervention required.
        var filteredAutoTransitions = new List<SRMachineTransition>();

        // Each check is awaited in turn, because a DbContext does not support running queries in
        // parallel.
        foreach (var transition in autoTransitions)
        {
            if (await HasEntityEmptyRequiredOrRestrictedFieldsAsync(dc, entity, transition, FileManager, ct))
            {
                logger.LogInformation("{TypeName} Task {Task} Case {Case} Transition {Transition} has empty required custom fields", TypeName, task.Name, @case.Number, transition.Name);
                continue;
            }

            filteredAutoTransitions.Add(transition);
        }

        autoTransitions = filteredAutoTransitions;

        // Zero or several candidates both give null, since automation can only take a transition
        // it can pick without a choice.
        if (autoTransitions.Count != 1)
        {
            if (autoTransitions.Count == 0)
            {
                logger.LogInformation("{TypeName} Task {Task} Case {Case} has no auto-transition available", TypeName, task.Name, @case.Number);
            }
            else
            {
                logger.LogInformation("{TypeName} Task {Task} Case {Case} has more than one auto-transition available: {Transitions}", TypeName, task.Name, @case.Number, string.Join(", ", autoTransitions.Select(it => it.Name)));
            }

            LogActionCompletion(logger, totalWatchStartTimestamp);

            return null;
        }

        // The single remaining transition still has to pass the missing-custom-fields check before
        // it is returned.
        var autoTransition = autoTransitions.First();

        // If any required custom fields are missing, we cannot auto-transition and must leave it to manual processing.

        if (await HasMissingCustomFieldsAsync(dc, entity, autoTransition, ct))
        {
            logger.LogInformation("{TypeName} Task {Task} Case {Case} has missing required custom fields", TypeName, task.Name, @case.Number);
            LogActionCompletion(logger, totalWatchStartTimestamp);
            return null;
        }

        logger.LogInformation("{TypeName} Task {Task} Case {Case} AutoTransition {Transition} was found", TypeName, task.Name, @case.Number, autoTransition.Name);

        LogActionCompletion(logger, totalWatchStartTimestamp);

        return autoTransition;
    }

    /// <summary>
    /// Implementations return the task for this run, or null, which Execute treats as "nothing to
    /// do".
    /// </summary>
    protected abstract Task<ImmsTask?> GetTaskAsync(DbContext dc, CancellationToken ct);

    private Task<List<WTState>> GetWorkTicketStatesAsync(DbContext dc, CancellationToken ct)
    {
        return SessionMemoryCache.Default.GetOrCreateAsync(CacheKey.For(GetType(), "GetWorkTicketStatesAsync", CaseId), async entry =>
        {
            entry.WithProlongedExpiration();

            // This returns each distinct state of the case's work tickets that have a state, read
            // without tracking.
            return await dc.Set<WT>().Where(it => it.SrId == CaseId && it.StateId.HasValue).Select(it => it.State).Distinct().AsNoTracking().ToListAsync(ct);
        });
    }

    private Task<List<TaskStatus>> GetTaskStatusAsync(DbContext dc, CancellationToken ct)
    {
        return SessionMemoryCache.Default.GetOrCreateAsync(CacheKey.For(GetType(), "GetTaskStatusAsync", CaseId), async entry =>
        {
            entry.WithProlongedExpiration();

            // Status is nullable, so Distinct can keep a null, and the next line drops it.
            var statuses = await dc.Set<ImmsTask>().Where(it => it.SrId == CaseId).Select(it => it.Status).Distinct().ToListAsync(ct);

            return statuses.Where(it => it.HasValue).Select(it => it!.Value).ToList();
        })!;
    }

    private Task<bool> HasStartedPmTasksAsync(DbContext dc, CancellationToken ct)
    {
        return SessionMemoryCache.Default.GetOrCreateAsync(CacheKey.For(GetType(), "HasStartedPmTasksAsync", CaseId), async entry =>
        {
            entry.WithProlongedExpiration();

            // True if any PM task of the case has a status other than Open; tasks whose status is
            // null do not count.
            return await dc.Set<PMTask>().AnyAsync(it => it.SrId == CaseId && it.Status.HasValue && it.Status.Value != TaskStatus.Open, ct);
        });
    }

    /// <summary>
    /// Only these three columns are projected into the snapshot, so whole PM task entities are
    /// never loaded.
    /// </summary>
    private sealed record PmTaskAutoTransitionSnapshot(TaskStatus? Status, WorkFormResult? FormResult, long? FollowupSrId);

    private Task<bool> HasFailedPmTasksWithNoFollowupAsync(DbContext dc, CancellationToken ct)
    {
        return SessionMemoryCache.Default.GetOrCreateAsync(CacheKey.For(GetType(), "HasFailedPmTasksWithNoFollowupAsync", CaseId), async entry =>
        {
            entry.WithProlongedExpiration();

            // Load only the projected fields the failed-with-no-followup predicate needs.
            var tasks = await dc.Set<PMTask>()
                .Where(it => it.SrId == CaseId)
                .Select(it => new PmTaskAutoTransitionSnapshot(it.Status, it.FormResult, it.FollowupSrId))
                .ToListAsync(ct);

            // A task counts as failed with no followup when IsCompleted holds for its status, its
            // form result is Fail, and FollowupSrId is null.
            return tasks.Any(it => it.Status.IsCompleted() &&
                                   it.FormResult == WorkFormResult.Fail &&
                                   !it.FollowupSrId.HasValue);
        });
    }

    private Task<List<SRFormTask>> GetFormTasksAsync(DbContext dc, CancellationToken ct)
    {
        return SessionMemoryCache.Default.GetOrCreateAsync(CacheKey.For(GetType(), "GetFormTasksAsync", CaseId), async entry =>
        {
            entry.WithProlongedExpiration();

            // Form tasks come with their task-set template and task template navigations, read
            // without tracking.
            return await dc.Set<SRFormTask>().Include(it => it.TaskSet.TaskSetTemplate)
                           .Include(it => it.TaskTemplate).Where(it => it.SrId == CaseId).AsNoTracking().ToListAsync(ct);
        });
    }

    private Task<SR?> GetCaseForAutoTransitionAsync(DbContext dc, CancellationToken ct)
    {
        return SessionMemoryCache.Default.GetOrCreateAsync(CacheKey.For(GetType(), "GetCaseForAutoTransitionAsync", CaseId), async entry =>
        {
            entry.WithProlongedExpiration();

            // The case comes with its assignee, contract, category, and its state with that
            // state's logicals. Execute reads several flags from the state. Identity resolution
            // makes rows with the same key share one instance even though they are not tracked.
            return await dc.Set<SR>().Include(it => it.Assigned).Include(it => it.Contract).Include(it => it.Category).Include(it => it.State).ThenInclude(it => it.Logicals)
                           .Where(it => it.Id == CaseId).AsNoTrackingWithIdentityResolution().FirstOrDefaultAsync(ct);
        });
    }
}
