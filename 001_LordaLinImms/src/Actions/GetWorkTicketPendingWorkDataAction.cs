using System.Diagnostics;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using static LordaLin.Imms.Models.WorkflowListModel;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Builds the open work for one work ticket and the current user. Returns null when the ticket, its
/// contract or the user on that contract cannot be found.
/// </summary>
public sealed class GetWorkTicketPendingWorkDataAction : WorkTicketAction, IDataAction<EntityPendingWorkModel>
{
    private const string TypeName = nameof(GetWorkTicketPendingWorkDataAction);
    private readonly ILogger logger = Logging.GetLogger<GetWorkTicketPendingWorkDataAction>();

    public async Task<EntityPendingWorkModel> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ct.ThrowIfCancellationRequested();

        var totalWatchStartTimestamp = Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        var workTicket = await GetWorkTicketAsync(dc, ct);
        // A missing ticket or a ticket without a contract yields null rather than an exception,
        // because the user lookup needs the contract id.
        if (workTicket is null) return null;
        if (workTicket.Contract is null) return null;

        var user = await UserQueries.GetUserForSyncIdContractAsync(dc, UserId, workTicket.Contract.Id, ct);
        if (user is null) return null;

        var machine = await GetWorkTicketMachineAsync(dc, workTicket, ct);

        var transitions = await GetAllowedTransitionsAsync(dc, workTicket, user, machine, ct);
        var activeTransitions = await WorkTicketTransitionUtils.GetActiveTransitionsAsync(dc, WorkTicketId, transitions.GetIds(), ct);
        var targetStates = transitions.Select(it => it.Target).ToArray();

        var formTasks = await dc.Set<WTFormTask>().GetDetails()
            .Where(it => it.Wt.Id == workTicket.Id)
            .AsNoTrackingWithIdentityResolution()
            .ToListAsync(ct);

        var taskSetTemplate = await GetFormTaskSetTemplateAsync(dc, workTicket, machine, DataEntityExtensions.ChangeTrackingType.NoTrackingWithIdentityResolution, ct);
        // Without a task set template, every form task that is not completed counts as available.
        // With a template, availability is also filtered by the allowed transitions.
        var availableFormTasks =
            taskSetTemplate is null ? formTasks.Where(it => it.Status != TaskStatus.Completed).ToArray()
            : formTasks.GetAvailableFormTasks(transitions, taskSetTemplate).ToArray();

        var tasks = availableFormTasks.Select(it => it.ToTaskModel())
            .ToList();

        // Only when no form task is available does the list fall back to the ticket's PM tasks.
        if (tasks.Count == 0) tasks = await GetPmTasksAsync(dc, user, workTicket.Id, ct);

        // Tasks reachable through disabled, non-undo transitions out of the current state are
        // offered as extra tasks. This needs both a machine and a current state; otherwise it is
        // empty.
        var allowedDisabledTransitions = machine is not null && workTicket.StateId.HasValue
            ? await dc.Set<WTMachineTransition>()
                .Include(it => it.Permission)
                .Where(it => it.MachineId == machine.Id
                    && it.SourceId == workTicket.StateId
                    && it.Disabled
                    && !it.Undo)
                .ToArrayAsync(ct) : [];


        allowedDisabledTransitions = allowedDisabledTransitions.Where(it => user.CanTransitionWorkTicket(workTicket, it)).ToArray();

        // Ids already in the list are passed in so the same task is not added twice.
        var otherTasks = await WorkTicketQueries.GetOtherTasksAsync(dc, WorkTicketId, tasks.Select(it => it.Id).ToHashSet(), ct);
        var otherFormTasks = otherTasks.GetAvailableFormTasks(allowedDisabledTransitions, taskSetTemplate).ToArray();
        if (otherFormTasks.Length != 0)
        {
            var otherTaskModels = otherFormTasks.Select(it => it.ToTaskModel()).ToArray();
            // Marks these tasks as lying outside the workflow, so callers can tell them apart from
            // the regular tasks.
            otherTaskModels.ForAll(it => it.NotInWorkflow = true);
            tasks.AddRange(otherTaskModels);
        }

        // Transitions are derived from the available workflow tasks only. Extra tasks added above
        // do not contribute transitions.
        var transitionModels = availableFormTasks.GetAvailableTransitionModels(activeTransitions, taskSetTemplate).ToArray();
        var optionalTasks = await GetOptionalTasksAsync(dc, formTasks, targetStates, taskSetTemplate, ct);

        var result = new EntityPendingWorkModel
        {
            EntitySyncId = workTicket.SyncId,
            Tasks = tasks,
            Transitions = transitionModels,
            OptionalTasks = [.. optionalTasks],
            CanCreateUpdate = user.CanUpdateWorkTicket(workTicket),
        };

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
        return result;
    }

    /// <summary>
    /// Returns the ticket's PM tasks whose status can change and which the user may update.
    /// </summary>
    private static async Task<List<TaskModel>> GetPmTasksAsync(DbContext dc, User user, long workTicketId, CancellationToken ct)
    {
#if SIGNOFF_SHIFT_COPY // other version: this data model has no WTDocumentSignoffShift (signoff shifts, parameter signoffs); the #else part takes the PM tasks linked to the ticket through TaskWT and checks them as the case's pending work does
        var shifts = await dc.Set<WTDocumentSignoffShift>()
           .AsNoTracking()
           .Where(it => it.WtId == workTicketId)
           .Select(it => new
           {
               ParameterSignoffId = it.ParameterSignoffId,
               PmTaskId = (long?)it.PmTaskId,
               DocTaskInstId = it.TaskInstance != null ? it.TaskInstance.Id : (long?)null,
           })
           .ToListAsync(ct);

        var shiftPmTaskIds = shifts.Where(it => it.PmTaskId.HasValue).Select(it => it.PmTaskId!.Value).ToHashSet();

        // One set of active contract ids, gathered across every shift on the ticket, is used for
        // every PM task. It is not scoped per shift.
        var allActiveContractIds = await dc.Set<WTDocumentSignoffShift>()
            .AsNoTracking()
            .Where(it => it.WtId == workTicketId)
            .SelectMany(it => it.ParameterSignoff.SigningPermission.Roles.SelectMany(it2 => it2.ActiveContracts.Select(it3 => it3.Id)))
            .ToHashSetAsync(ct);

        // The query runs in the database first; the permission check runs in memory afterwards,
        // because it calls user methods.
        var pmTasks = (await dc.Set<PMTask>()
            .Where(it => shiftPmTaskIds.Contains(it.Id))
            .Select(it => (object)it)
            .ToListAsync(ct))
            .Cast<PMTask>()
            .Select(it => new { Task = it, ActiveContractIds = allActiveContractIds })
            .Where(it => it.Task.CanChangeStatus && user.CanUpdatePmTask(it.Task, it.ActiveContractIds))
            .Select(it => it.Task.ToTaskModel())
            .ToList();

        return pmTasks;
#else
        var pmTasks = await dc.Set<PMTask>()
            .Include(it => it.Sr!.State!.Logicals)
            .Include(it => it.Device!.Contracts!).ThenInclude(it => it.Contract)
            .Where(it => dc.Set<TaskWT>().Any(link => link.WtId == workTicketId && link.TaskId == it.Id))
            .AsNoTrackingWithIdentityResolution()
            .ToListAsync(ct);

        // The permission check calls user methods, so it runs in memory.
        return pmTasks
            .Where(it => it.CanChangeStatus && user.CanUpdatePmTask(it, it.Device?.GetActiveContractIds() ?? []))
            .Select(it => it.ToTaskModel())
            .ToList();
#endif
    }
}
