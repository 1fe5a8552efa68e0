/*
 * Decides whether a work ticket may move to a given state, and explains why not. Each public
 * method loads the work ticket, its state machine and the target state, with states coming from a
 * session cache. It then applies two checks in order: task rules for cancel and close states, and
 * form-task rules that look up which states each form task is linked to.
 * TransitionErrorMessageAsync returns the combined messages, IsTransitionAllowedAsync returns a
 * yes or no, and GetActiveTransitionsAsync keeps only the transitions whose target state passes
 * both checks.
 */
using LordaLin.Imms.Actions;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Queries;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Utilities;

public static class WorkTicketTransitionUtils
{
    public static async Task<string?> TransitionErrorMessageAsync(
        DbContext dc,
        long entityId, long stateId,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ct.ThrowIfCancellationRequested();

        // A missing work ticket, machine or state returns a fixed message in place of the
        // validation text below.
        var workTicket = await WorkTicketQueries.GetWorkTicketAsync(dc, entityId, ct);
        if (workTicket == null)
        {
            return "Work Ticket not found";
        }

        var machine = await GetWorkTicketMachineAsync(dc, workTicket, ct);
        if (machine == null)
        {
            return "Work Ticket machine not found";
        }

        var state = await GetStateAsync(dc, stateId, ct);
        if (state == null)
        {
            return "Work Ticket state not found";
        }

        // Both checks run and both messages are kept. When neither check fails, the result is an
        // empty string, not null.
        var sb = new StringBuilder();

        var error = TasksValidationError(workTicket, state);
        if (error != null)
        {
            sb.AppendSpacedSentence(error);
        }

        error = await FormTasksValidationErrorAsync(dc, workTicket, machine, state, ct);
        if (error != null)
        {
            sb.AppendSpacedSentence(error);
        }

        return sb.ToString();
    }

    public static async Task<bool> IsTransitionAllowedAsync(
        DbContext dc,
        long entityId,
        long stateId,
        CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ct.ThrowIfCancellationRequested();

        var workTicket = await WorkTicketQueries.GetWorkTicketAsync(dc, entityId, ct);
        if (workTicket == null)
        {
            return false;
        }

        var machine = await GetWorkTicketMachineAsync(dc, workTicket, ct);
        if (machine == null)
        {
            return false;
        }

        var state = await GetStateAsync(dc, stateId, ct);
        if (state == null)
        {
            return false;
        }

        // The in-memory task check runs first, so the form-task lookup is skipped when it already
        // fails.
        if (!AreTasksValid(workTicket, state))
        {
            return false;
        }

        return await AreFormTasksValidAsync(dc, workTicket, machine, state, ct);
    }

    public static async Task<List<WTMachineTransition>> GetActiveTransitionsAsync(
        DbContext dc,
        long entityId, IEnumerable<long> transitionIds,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(transitionIds);
        ct.ThrowIfCancellationRequested();

        var workTicket = await WorkTicketQueries.GetWorkTicketAsync(dc, entityId, ct);
        if (workTicket == null)
        {
            return [];
        }

        var machine = await GetWorkTicketMachineAsync(dc, workTicket, ct);
        if (machine == null)
        {
            return [];
        }

        // Ids with no matching transition are left out. Each transition's Target and its Logicals
        // are loaded, because the target state is what both checks run against.
        var transitions = await dc.Set<WTMachineTransition>()
            .Include(it => it.Target).ThenInclude(it => it.Logicals)
            .Where(it => transitionIds.Contains(it.Id))
            .AsNoTracking()
            .ToListAsync(ct);

        var allowedTransitions = new List<WTMachineTransition>();

        foreach (var transition in transitions)
        {
            // This follows the same order as IsTransitionAllowedAsync. The form-task check calls
            // GetFormTaskSetTaskTemplateLinksAsync once for each transition, and runs only if the
            // task check passes.
            var allowedToTransition = AreTasksValid(workTicket, transition.Target);
            if (allowedToTransition)
            {
                allowedToTransition = await AreFormTasksValidAsync(dc, workTicket,
                    machine, transition.Target, ct);
            }
            if (allowedToTransition)
            {
                allowedTransitions.Add(transition);
            }
        }

        return allowedTransitions;
    }

    private static bool AreTasksValid(
        WT workTicket,
        WTState state)
    {
        return TasksValidationError(workTicket, state) == null;
    }

    private static string? TasksValidationError(
        WT workTicket,
        WTState state)
    {
        // Only the first failing rule is reported. A cancel state blocks a Pm work ticket once any
        // of its tasks has started, and a close state blocks any work ticket with an incomplete
        // task. A state flagged as both canceled and closed gets the cancel check first.
        if (state.IsCanceled)
        {
            if (workTicket.Category.Type == MaintenanceCategoryType.Pm)
            {
                if (workTicket.Tasks.Any(it => it.Task.IsStarted))
                {
                    return AppResources.WorkTicketHasStartedTasks;
                }
            }
        }

        if (state.IsClosed)
        {
            if (workTicket.Tasks.Any(it => it.Task.IsIncomplete))
            {
                return AppResources.WorkTicketHasUncompletedTasks;
            }
        }

        return null;
    }

    private static async Task<bool> AreFormTasksValidAsync(
        DbContext dc,
        WT workTicket,
        WTStateMachine machine,
        EntityState state, CancellationToken ct)
    {
        return await FormTasksValidationErrorAsync(dc, workTicket, machine, state, ct) == null;
    }

    private static async Task<string?> FormTasksValidationErrorAsync(
        DbContext dc,
        WT workTicket,
        WTStateMachine machine,
        EntityState state, CancellationToken ct)
    {
        // With no form tasks there is nothing to check, so the link lookup is skipped.
        if (workTicket.FormTasks.Count == 0)
        {
            return null;
        }

        var formTaskSetTaskTemplateLinks = await WorkTicketAction.GetFormTaskSetTaskTemplateLinksAsync(
            dc, workTicket, machine, ct);
        var taskStateLookup = formTaskSetTaskTemplateLinks.ToTaskStateLookup();

        // A form task blocks only when it is linked to this exact state id and is not Completed.
        // For example, with state 7, a task A linked to 7 and still open, and a task B linked to 7
        // and Completed, only A is listed.
        var invalidFormTasks = workTicket.FormTasks
            .Where(it =>
                taskStateLookup.GetStatesForTask(it).Select(taskState => taskState.Id).Contains(state.Id)
                && it.Status != TaskStatus.Completed)
            .ToList();

        // The message joins the blocking task names with commas, then adds the
        // ShouldBeCompletedToSetStatusToLowercase resource text and the state's name.
        return invalidFormTasks.Count == 0
            ? null
            : $"{string.Join(", ", invalidFormTasks.Select(it => it.Name))} {AppResources.ShouldBeCompletedToSetStatusToLowercase} {state.Name}";
    }

    private static Task<WTStateMachine?> GetWorkTicketMachineAsync(DbContext dc, WT workTicket, CancellationToken ct)
    {
        return WorkTicketAction.GetWorkTicketMachineAsync(dc, workTicket, ct);
    }

    private static Task<WTState> GetStateAsync(DbContext dc, long id, CancellationToken ct)
    {
        // States are cached by id under a key built from this type and method name, so a repeat id
        // skips the database and ignores the dc passed in. Loading without tracking lets the
        // cached state outlive its context.
        return SessionMemoryCache.Default.GetOrCreateAsync(
            CacheKey.For(typeof(WorkTicketTransitionUtils), nameof(GetStateAsync), id),
            entry =>
            {
                entry.WithProlongedExpiration();
                return dc.Set<WTState>()
                    .Include(it => it.Logicals)
                    .AsNoTrackingWithIdentityResolution()
                    .FirstOrDefaultAsync(it => it.Id == id, ct);
            });
    }
}
