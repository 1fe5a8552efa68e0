/*
 * Looks up what a work ticket needs for its workflow: the state machine linked to its contract and
 * category, the transitions out of its current state, and the form task set template with its task
 * template links. Public and protected helpers check arguments and choose which lookup applies.
 * Private helpers run the EF Core queries, and most of them wrap the query in
 * SessionMemoryCache.Default with prolonged expiration, keyed by this type, the method name and
 * the ids involved. A generic snapshot type for edits of work ticket form tasks is also declared
 * here, with no members of its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using static LordaLin.Imms.Data.Extensions.DataEntityExtensions;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Base for actions that work on a single work ticket, identified by WorkTicketId.
/// </summary>
public abstract class WorkTicketAction : FormTaskEntityAction
{
    /// <summary>
    /// Id handed to WorkTicketQueries.GetWorkTicketAsync, so set it before calling
    /// GetWorkTicketAsync.
    /// </summary>
    public long WorkTicketId { get; set; }

    #region Methods - Public

    /// <summary>
    /// The result is nullable, so callers must handle a ticket that was not loaded.
    /// </summary>
    protected Task<WT?> GetWorkTicketAsync(DbContext dc, CancellationToken ct)
    {
        return WorkTicketQueries.GetWorkTicketAsync(dc, WorkTicketId, ct);
    }

    public static async Task<WTStateMachine?> GetWorkTicketMachineAsync(DbContext dc, WT workTicket,
        CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(workTicket);

        // Returns null without querying when either navigation is null, because both ids are
        // needed to find the link.
        if (workTicket.Contract == null || workTicket.Category == null)
        {
            return null;
        }

        // Cached per contract and category pair; when no link is found, the result is null rather
        // than an exception.
        return (await GetStateMachineLinkAsync(dc, workTicket.Contract.Id, workTicket.Category.Id, ct))?.Machine;
    }

    protected static Task<List<WTMachineTransition>> GetTransitionsAsync(DbContext dc, WT workTicket,
        WTStateMachine? machine, CancellationToken ct, bool includeAll = false)
    {
        // A missing state id and a missing machine both become 0. For example, a ticket with no
        // StateId and no machine queries and caches under (0, 0, false).
        return GetTransitionsAsync(dc, workTicket.StateId.GetValueOrDefault(), machine?.Id ?? 0, includeAll, ct);
    }

    protected static async Task<List<WTMachineTransition>> GetAllowedTransitionsAsync(DbContext dc, WT workTicket,
       User user, WTStateMachine? machine, CancellationToken ct)
    {
        // The cached list does not depend on the user, since the cache key holds no user. The
        // permission filter runs on each call, so every user shares one cached transition list.
        return (await GetTransitionsAsync(dc, workTicket, machine, ct))
                        .Where(it => user.CanTransitionWorkTicket(workTicket, it)).ToList();
    }

    public static async Task<List<TaskSetEntityStateTaskTemplateLink>> GetFormTaskSetTaskTemplateLinksAsync(DbContext dc, WT workTicket, WTStateMachine? machine, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(workTicket);

        // The default tracking mode applies here. That mode is not default, so the template comes
        // through the cache.
        WTFormTaskSetTemplate? taskSetTemplate = await GetFormTaskSetTemplateAsync(dc, workTicket, machine, ct: ct);

        if (taskSetTemplate == null)
        {
            return [];
        }

        // The single template id goes into a one-element set for the cached link query.
        return await GetFormTaskSetTaskTemplateLinksAsync(dc, [taskSetTemplate.Id], ct);
    }

    public static async Task<WTFormTaskSetTemplate?> GetFormTaskSetTemplateAsync(DbContext dc, WT workTicket, WTStateMachine? machine, ChangeTrackingType changeTrackingType = ChangeTrackingType.NoTrackingWithIdentityResolution, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(workTicket);

        // Prefers the template of a task set already attached to this ticket's form tasks.
        // FirstOrDefaultAsync on a nullable long yields null when the ticket has no form task.
        long? taskSetTemplateId = await dc.Set<WTFormTask>()
            .Where(it => it.WtId == workTicket.Id)
            .Join(dc.Set<TaskSet>(), wtFormTask => wtFormTask.TaskSetId, taskSet => taskSet.Id,
                (wtFormTask, taskSet) => new
                {
                    WtFormTask = wtFormTask,
                    TaskSet = taskSet,
                })
            .Select(it => it.TaskSet.TaskSetTemplateId)
            .FirstOrDefaultAsync(ct);

        if (taskSetTemplateId.HasValue)
        {
            return await GetFormTaskSetTemplateAsync(dc, taskSetTemplateId.Value, changeTrackingType, ct);
        }

        // The fallback lookup by contract and machine cannot run without a machine.
        if (machine == null)
        {
            return null;
        }

        // Contract is dereferenced without a check. A machine obtained from
        // GetWorkTicketMachineAsync only exists when Contract was not null.
        return await GetFormTaskSetTemplateAsync(dc, workTicket.Contract!.Id, machine.Id, changeTrackingType, ct);
    }

    #region Methods - Private - Lazy

    private static Task<WTStateMachineLink?> GetStateMachineLinkAsync(DbContext dc,
        long contractId, long categoryId, CancellationToken ct)
    {
        return SessionMemoryCache.Default.GetOrCreateAsync(
            CacheKey.For(typeof(WorkTicketAction), nameof(GetStateMachineLinkAsync), contractId, categoryId),
            entry =>
            {
                entry.WithProlongedExpiration();

                return dc.Set<WTStateMachineLink>()
                    .Include(it => it.Machine)
                    .AsNoTrackingWithIdentityResolution()
                    .FirstOrDefaultAsync(it => it.CategoryId == categoryId && it.ContractId == contractId, ct);
            });
    }

    private static Task<List<WTMachineTransition>> GetTransitionsAsync(DbContext dc,
        long stateId, long machineId, bool includeAll, CancellationToken ct)
    {
        return SessionMemoryCache.Default.GetOrCreateAsync(
            CacheKey.For(typeof(WorkTicketAction), nameof(GetTransitionsAsync), stateId, machineId, includeAll),
            entry =>
            {
                entry.WithProlongedExpiration();

                return dc.Set<WTMachineTransition>()
                    .GetTransitions(stateId, machineId, includeAll)
                    .AsNoTrackingWithIdentityResolution()
                    .ToListAsync(ct);
            });
    }

    private static Task<List<TaskSetEntityStateTaskTemplateLink>> GetFormTaskSetTaskTemplateLinksAsync(DbContext dc,
        HashSet<long> taskSetTemplateIds, CancellationToken ct)
    {
        return SessionMemoryCache.Default.GetOrCreateAsync(
            CacheKey.For(typeof(WorkTicketAction), nameof(GetFormTaskSetTaskTemplateLinksAsync),
                string.Join(':', taskSetTemplateIds.OrderBy(it => it))),
            entry =>
            {
                entry.WithProlongedExpiration();

                return dc.Set<TaskSetEntityStateTaskTemplateLink>()
                .GetTaskSetTaskTemplateLinks(taskSetTemplateIds)
                .AsNoTrackingWithIdentityResolution()
                .ToListAsync(ct);
            });
    }

    private static Task<WTFormTaskSetTemplate?> GetFormTaskSetTemplateAsync(DbContext dc,
        long taskSetTemplateId, ChangeTrackingType changeTrackingType, CancellationToken ct)
    {
        // With the default tracking value the cache is bypassed and the query runs on every call.
        // Any other value is cached under the template id alone.
        if (changeTrackingType == default)
        {
            return DoGetFormTaskSetTemplateAsync(dc, taskSetTemplateId, changeTrackingType, ct);
        }

        return SessionMemoryCache.Default.GetOrCreateAsync(
            CacheKey.For(typeof(WorkTicketAction),
                nameof(GetFormTaskSetTemplateAsync),
                taskSetTemplateId),
            entry =>
            {
                entry.WithProlongedExpiration();
                return DoGetFormTaskSetTemplateAsync(dc, taskSetTemplateId, changeTrackingType, ct);
            });
    }

    private static Task<WTFormTaskSetTemplate?> DoGetFormTaskSetTemplateAsync(DbContext dc,
        long taskSetTemplateId, ChangeTrackingType changeTrackingType, CancellationToken ct)
    {
        // Loads the template with its GetDetails includes, applies the requested tracking mode,
        // and returns null when no template has that id.
        return dc.Set<WTFormTaskSetTemplate>()
            .GetDetails()
            .WithChangeTrackingEnabled(changeTrackingType)
            .FirstOrDefaultAsync(it => it.Id == taskSetTemplateId, ct);
    }

    private static Task<WTFormTaskSetTemplate?> GetFormTaskSetTemplateAsync(DbContext dc,
        long contractId, long machineId, ChangeTrackingType changeTrackingType, CancellationToken ct)
    {
        // Same cache bypass rule as the overload that takes a template id. Here the cache key is
        // the contract and machine pair.
        if (changeTrackingType == default)
        {
            return DoGetFormTaskSetTemplateAsync(dc, contractId, machineId, changeTrackingType, ct);
        }

        return SessionMemoryCache.Default.GetOrCreateAsync(
            CacheKey.For(typeof(WorkTicketAction), nameof(GetFormTaskSetTemplateAsync),
                contractId, machineId),
            entry =>
            {
                entry.WithProlongedExpiration();
                return DoGetFormTaskSetTemplateAsync(dc, contractId, machineId, changeTrackingType, ct);
            });
    }

    private static Task<WTFormTaskSetTemplate?> DoGetFormTaskSetTemplateAsync(DbContext dc,
        long contractId, long machineId, ChangeTrackingType changeTrackingType, CancellationToken ct)
    {
        // A template with Disabled set to true is skipped, while a null Disabled counts as
        // enabled. If several templates match, the first one the database returns is used.
        return dc.Set<WTFormTaskSetTemplate>()
            .GetDetails()
            .WithChangeTrackingEnabled(changeTrackingType)
            .FirstOrDefaultAsync(it => it.StateMachine.Id == machineId && it.Contract.Id == contractId && it.Disabled != true, ct);
    }

    #endregion
    #endregion
}

/// <summary>
/// Adds nothing to its base class; it only restricts the server action to edits of WTFormTask_DTO.
/// </summary>
public abstract class WorkTicketFormTaskUpdateSnapshot<TServerAction> : EntityUpdateSnapshot<TServerAction> where TServerAction : EntityEditAction<WTFormTask_DTO>
{
}
