/*
 * Builds a workflow view of one work ticket for a user: groups of states, each with its tasks and
 * the transitions the user may take. Execute loads the ticket, the user's record for the ticket's
 * contract, and the ticket's state machine. It then gathers transitions, form tasks and non-undone
 * state updates, and splits the machine's states into initial, completed, reachable and future
 * groups. Optional tasks and unplaced tasks are added as extra groups. A missing ticket, contract
 * or machine ends early with an empty list.
 */
using System.Diagnostics;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Models;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Data.Queries;
using WTUpdate = LordaLin.Imms.Data.Entities.WTUpdate;

namespace LordaLin.Imms.Actions;

public sealed class GetWorkTicketWorkflowModelAction : WorkTicketAction, IDataAction<BaseWorkflowModel>
{
    private const string TypeName = nameof(GetWorkTicketWorkflowModelAction);

    private readonly ILogger logger = Logging.GetLogger<GetWorkTicketWorkflowModelAction>();

    /// <summary>
    /// Init-only switch; when true, reached states that are not also current transition targets are
    /// added as completed groups.
    /// </summary>
    public bool IncludeCompletedMilestones { get; init; }

    public async Task<BaseWorkflowModel> Execute(DataContext dc, CancellationToken ct = default(CancellationToken))
    {
        ArgumentNullException.ThrowIfNull(dc, nameof(dc));
        ct.ThrowIfCancellationRequested();

        // Start time for the elapsed-time value logged once all groups are built.
        var logStartTime = Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);
        var workTicket = await GetWorkTicketAsync(dc, ct);
        // A missing ticket or contract yields an empty view with no update permission instead of an error.
        if (workTicket?.Contract == null)
        {
            logger.LogWorkflowDiagnostics([], false, "WT", WorkTicketId, UserId, "MissingWorkTicket");
            return new BaseWorkflowModel
            {
                WorkflowListModels = []
            };
        }

        // The user lookup is scoped to the ticket's contract, and a missing user throws instead of
        // returning an empty view.
        var user = await UserQueries.GetUserForSyncIdContractAsync(dc, UserId, workTicket.Contract.Id, ct)
            ?? throw new InvalidOperationException("user");

        // Without a machine, no states can be grouped, so only the update permission is returned.
        var machine = await GetWorkTicketMachineAsync(dc, workTicket, ct);
        if (machine == null)
        {
            logger.LogWorkflowDiagnostics([], user.CanUpdateWorkTicket(workTicket), "WT", workTicket.Id, UserId, "MissingMachine");
            return new BaseWorkflowModel
            {
                CanUpdateWorkflowObject = user.CanUpdateWorkTicket(workTicket),
                WorkflowListModels = []
            };
        }
        List<WTMachineTransition> transitions = await GetTransitionsAsync(dc, workTicket, machine, ct, true);
        // Only transitions whose source is the ticket's current state can be taken now; their
        // targets become the reachable groups.
        List<WTMachineTransition> availableTransitions = transitions.Where((WTMachineTransition it) => it.SourceId == workTicket.StateId).ToList();
        List<WTState> targetStates = availableTransitions.Select((WTMachineTransition it) => it.Target).ToList();
        // Transitions the user may perform; all available targets are still listed, but only these
        // are passed on as included.
        List<WTMachineTransition> includedTransitions = availableTransitions.Where((WTMachineTransition it) => user.CanTransitionWorkTicket(workTicket, it)).ToList();
        List<WTMachineTransition> activeTransitions = await WorkTicketTransitionUtils.GetActiveTransitionsAsync(dc, WorkTicketId, availableTransitions.GetIds(), ct);
        List<TaskSetEntityStateTaskTemplateLink> links = await GetFormTaskSetTaskTemplateLinksAsync(dc, workTicket, machine, ct);
        List<WTFormTask> tasks = await (from it in dc.Set<WTFormTask>().GetDetails()
                                        where it.WtId == workTicket.Id
                                        select it).AsNoTrackingWithIdentityResolution().ToListAsync(ct);
        // Loads updates whose state change has a target and no undo record, oldest first, with the
        // target and the creating user included.
        List<WTUpdate> updates = await (from it in dc.Set<WTUpdate>().Include((WTUpdate it) => it.StateUpdate).ThenInclude((WTStateUpdateRecord it) => it.Transition).ThenInclude((WTMachineTransition it) => it.Target)
                                                                     .Include((WTUpdate it) => it.CreatedBy)
                                        where it.Wt.Id == WorkTicketId && it.StateUpdate != null && it.StateUpdate.Transition != null && it.StateUpdate.Transition.Target != null && it.StateUpdate.UndoneRecord == null
                                        orderby it.Created
                                        select it).AsNoTrackingWithIdentityResolution().ToListAsync(ct);
        // Distinct states reached by those updates, sorted by the state's Order, form the
        // completed set.
        List<WTState> completedStates = updates.Where((WTUpdate it) => it is { StateUpdate.Transition.Target: not null, StateUpdate.Undone: false }).Select((WTUpdate it) => it.StateUpdate!.Transition.Target).Distinct()
            .OrderBy((WTState it) => it.Order).ToList();
        List<WorkflowListModel> workflowListModels = [];
        // The default initial state gets its own group only while no update has reached it and it
        // has at least one task model.
        if ((!completedStates.Contains(machine.DefaultInitialState)) && machine.DefaultInitialState.GetTasksModels(tasks, links).Any())
        {
            workflowListModels.AddRange(new List<WTState> { machine.DefaultInitialState }.GetWorkflowModels(updates, tasks, links, includedTransitions, activeTransitions, null, areCompletedStates: false, areFutureStates: false));
        }

        if (IncludeCompletedMilestones)
        {
            // Completed states that are also current targets are skipped here, so each appears
            // only once, in the reachable groups.
            List<WTState> completed = completedStates.Where((WTState it) => !targetStates.Contains(it)).ToList();
            workflowListModels.AddRange(completed.GetWorkflowModels(updates, tasks, links, includedTransitions, activeTransitions, null, areCompletedStates: true, areFutureStates: false));
        }

        workflowListModels.AddRange(targetStates.GetWorkflowModels(updates, tasks, links, includedTransitions, activeTransitions, null, areCompletedStates: false, areFutureStates: false));
        WTFormTaskSetTemplate formTaskSetTemplate = await GetFormTaskSetTemplateAsync(dc, workTicket, machine, DataEntityExtensions.ChangeTrackingType.NoTrackingWithIdentityResolution, ct);
        List<WorkflowListModel.OptionalTaskTemplateModel> optionalTasks = (await GetOptionalTasksAsync(dc, tasks, targetStates, formTaskSetTemplate, ct)).ToList();
        if (optionalTasks.Any())
        {
            workflowListModels.Add(new WorkflowListModel
            {
                OptionalTasks = optionalTasks,
                Activity = AppResources.OptionalTasks
            });
        }

        // Targets of any machine transition that are neither the initial state, completed, nor
        // reachable now are shown as future states. For example, with current state A and
        // transitions A→B, B→C, C→D where B was completed earlier: B is completed, C and D are
        // future.
        List<WTState> orphanedStates = transitions.Where((WTMachineTransition it) => it.Target != machine.DefaultInitialState && !completedStates.Contains(it.Target) && !targetStates.Contains(it.Target)).Select((WTMachineTransition it) => it.Target).Distinct()
            .OrderBy((WTState it) => it.Order).ToList();
        workflowListModels.AddRange(orphanedStates.GetWorkflowModels(updates, tasks, links, includedTransitions, activeTransitions, null, areCompletedStates: false, areFutureStates: true));
        // With no state-to-template links, no task can be matched to a state, so every ticket task
        // is listed in one group flagged as missing state info.
        if (links.Count == 0 && tasks.Count != 0)
        {
            workflowListModels.Add(new WorkflowListModel
            {
                Tasks = tasks.Select((WTFormTask it) => it.ToTaskModel()).ToList(),
                Activity = AppResources.TasksWithMissingStateInfo
            });
        }

        // Ids of every task already placed in some group are passed to the query for the ticket's
        // other tasks.
        HashSet<long> includedTaskIds = workflowListModels.SelectMany((WorkflowListModel it) => it.Tasks).Select((TaskModel it) => it.Id)
            .ToHashSet();
        List<WTFormTask> otherTasks = await WorkTicketQueries.GetOtherTasksAsync(dc, workTicket.Id, includedTaskIds, ct);
        if (otherTasks.Count > 0)
        {
            // Inserted at index 0, so this group comes before all state groups. The final order is
            // other tasks, initial state, completed states, reachable states, optional tasks,
            // future states, then tasks with missing state info.
            workflowListModels.Insert(0, new WorkflowListModel
            {
                Activity = AppResources.OtherTasks,
                Tasks = otherTasks.Select((WTFormTask formTask) => formTask.ToTaskModel()).ToList()
            });
        }

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, logStartTime.GetElapsedTime());
        logger.LogWorkflowDiagnostics(workflowListModels, user.CanUpdateWorkTicket(workTicket), "WT", workTicket.Id, UserId);

        return new BaseWorkflowModel
        {
            EntityName = workTicket.Number,
            CanUpdateWorkflowObject = user.CanUpdateWorkTicket(workTicket),
            WorkflowListModels = workflowListModels
        };
    }
}
