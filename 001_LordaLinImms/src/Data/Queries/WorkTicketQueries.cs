/*
 * Query helpers read work tickets and related data through an EF Core DbContext. Every method
 * except the effective-time lookup stores its result in SessionMemoryCache with prolonged
 * expiration. The cache key is built by CacheKey.For from the method name and its arguments. ID
 * sets are sorted before being joined into a key, so the order callers pass them in does not
 * matter. The contract and state lookups split IDs with SqliteParameterChunker, query each chunk
 * in turn, and merge the rows by Id with TryAdd so a row seen in two chunks is kept once.
 */
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Utilities;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using WTUpdate = LordaLin.Imms.Data.Entities.WTUpdate;

namespace LordaLin.Imms.Data.Queries;

public static class WorkTicketQueries
{
    /// <summary>
    /// Uncached: returns the newest update time for the ticket, using SyncId to break ties between
    /// updates with equal times. A ticket with no updates yields null.
    /// </summary>
    public static Task<DateTime?> GetLastWorkTicketUpdateEffectiveTimeAsync(this DbContext dc, long id, CancellationToken ct = default)
        => dc.Set<WTUpdate>().Where(it => it.WtId == id).OrderByDescending(it => it.EffectiveTime).ThenByDescending(it => it.SyncId).Select(it => it.EffectiveTime).FirstOrDefaultAsync(ct);

    public static Task<WT?> GetWorkTicketAsync(this DbContext dc, long id, CancellationToken ct = default) {
        // The ticket is loaded with its form tasks, templates and task links, without change
        // tracking. The cached object is then filled in further below, so later callers get the
        // same instance with machines already attached. An unknown id gives null.
        return SessionMemoryCache.Default.GetOrCreateAsync(GetWorkTicketCacheKey(id), async entry => {
            entry.WithProlongedExpiration();
            var workTicket = await dc.Set<WT>().GetDetails()
                                      .Include(it => it.FormTasks).ThenInclude(it => it.TaskSet!.TaskSetTemplate)
                                      .Include(it => it.FormTasks).ThenInclude(it => it.TaskTemplate)
                                      .Include(it => it.Tasks).ThenInclude(it => it.Task)
                                      .AsNoTrackingWithIdentityResolution().FirstOrDefaultAsync(it => it.Id == id, ct);
            if (workTicket is null) {
                return null;
            }
            // Machine links are only looked up when both category and contract are present.
            // Without them, WtMachines is still set to an empty set so code reading the category
            // never meets null.
            if (workTicket.Category is null || workTicket.Contract is null) {
                if (workTicket.Category is not null && workTicket.Category.WtMachines is null) {
                    workTicket.Category.WtMachines = [];
                }
                return workTicket;
            }
            var category = workTicket.Category;
            // Only links matching this ticket's category and its contract are loaded, with each
            // machine's default initial state. For example, category 5 under contract 9 gets only
            // the links stored for the pair (5, 9).
            category.WtMachines = await dc.Set<WTStateMachineLink>()
                                          .Include(it => it.Machine!.DefaultInitialState)
                                          .Where(it => it.CategoryId == workTicket.Category.Id
                                                    && it.ContractId == workTicket.Contract.Id)
                                          .AsNoTrackingWithIdentityResolution()
                                          .ToObservableHashSetAsync(ct);
            return workTicket;
        });
    }

    private static string GetWorkTicketCacheKey(long id) => CacheKey.For(typeof(WorkTicketQueries), nameof(GetWorkTicketAsync), id);

    public static Task<int> GetWorkTicketsTaskCountAsync(this DbContext dc, ISet<long> workTicketIds, CancellationToken ct = default) {
        return SessionMemoryCache.Default.GetOrCreateAsync(GetWorkTicketsTaskCountCacheKey(workTicketIds), entry => {
            entry.WithProlongedExpiration();
            // An empty ID set returns 0 without a database round trip.
            if (workTicketIds.Count == 0) {
                return Task.FromResult(0);
            }
            // Counts TaskWT rows that belong to the given tickets, counting only those whose
            // TaskId matches a task that passes NonRefOnly. The NonRefOnly filter is applied to
            // both sides of the join. Links with a null WtId are excluded before the Contains
            // test.
            return dc.Set<TaskWT>().NonRefOnly()
                     .Where(taskWt => taskWt.WtId.HasValue && workTicketIds.Contains(taskWt.WtId.Value))
                     .Join(dc.Set<ImmsTask>().NonRefOnly(),
                           taskWt => taskWt.TaskId,
                           immsTask => immsTask.Id,
                           (taskWt, immsTask) => taskWt.Id)
                     .CountAsync(ct);
        });
    }

    /// <summary>
    /// Sorting makes {3, 1} and {1, 3} produce the same key suffix, "1:3".
    /// </summary>
    private static string GetWorkTicketsTaskCountCacheKey(ISet<long> workTicketIds) => CacheKey.For(typeof(WorkTicketQueries), nameof(GetWorkTicketsTaskCountAsync), string.Join(":", workTicketIds.OrderBy(it => it)));

    public static Task<int> GetWorkTicketUpdateAttachmentsCountAsync(this DbContext dc, ISet<long> workTicketIds, CancellationToken ct = default) {
        return SessionMemoryCache.Default.GetOrCreateAsync(GetWorkTicketUpdateAttachmentsCountCacheKey(workTicketIds), entry => {
            entry.WithProlongedExpiration();
            // Adds up the file counts of every update on the given tickets that has attachments.
            // For example, updates with 2 and 3 files give 5.
            return dc.Set<WTUpdate>().GetUpdatesWithAttachmentsWhere(workTicketIds).SumAsync(it => it.Files.Count, ct);
        });
    }

    private static string GetWorkTicketUpdateAttachmentsCountCacheKey(ISet<long> workTicketIds) => CacheKey.For(typeof(WorkTicketQueries), nameof(GetWorkTicketUpdateAttachmentsCountAsync), string.Join(":", workTicketIds.OrderBy(it => it)));

    public static Task<List<Contract>> GetContractsForWorkTicketListAsync(this DbContext dc, CancellationToken ct = default) {
        return SessionMemoryCache.Default.GetOrCreateAsync(GetContractsForWorkTicketListCacheKey(), async entry => {
            entry.WithProlongedExpiration();
            var contractsById = new Dictionary<long, Contract>();
            // Every contract id is loaded first and chunked. Each chunk is then joined to work
            // tickets, so only contracts with at least one ticket come back. Distinct removes the
            // repeats the join creates when a contract has many tickets.
            foreach (var contractIdChunk in SqliteParameterChunker.Chunk(await dc.Set<Contract>().Select(it => it.Id).ToHashSetAsync(ct))) {
                ct.ThrowIfCancellationRequested();
                foreach (var contract in await dc.Set<Contract>()
                                                 .Where(it => contractIdChunk.Count == 0 || contractIdChunk.Contains(it.Id))
                                                 .Join(dc.Set<WT>(),
                                                       contract => contract.Id,
                                                       it => it.ContractId,
                                                       (contract, wt) => contract)
                                                 .Distinct()
                                                 .ToListAsync(ct)) {
                    contractsById.TryAdd(contract.Id, contract);
                }
            }
            // Contracts come back sorted by name, whatever order the chunks returned them in.
            return contractsById.Values.OrderBy(it => it.Name).ToList();
        });
    }

    private static string GetContractsForWorkTicketListCacheKey() => CacheKey.For(typeof(WorkTicketQueries), nameof(GetContractsForWorkTicketListAsync), string.Empty);

    public static Task<List<WTState>> GetWtStatesAsync(this DbContext dc, ICollection<long>? contractIds, CancellationToken ct) {
        return SessionMemoryCache.Default.GetOrCreateAsync(GetWtStatesCacheKey(contractIds), async entry => {
            entry.WithProlongedExpiration();
            var statesById = new Dictionary<long, WTState>();
            // A null or empty contractIds is turned into one empty chunk. The Count == 0 test
            // below then matches every ticket, so the states of all tickets are returned. A
            // non-empty list filters to tickets whose ContractId is in the current chunk.
            foreach (var contractIdChunk in contractIds is null || contractIds.Count <= 0 ? [[]] : SqliteParameterChunker.Chunk(contractIds)) {
                ct.ThrowIfCancellationRequested();
                foreach (var state in await dc.Set<WT>()
                                              .Where(it => contractIdChunk.Count == 0
                                                           || (it.ContractId.HasValue
                                                               && contractIdChunk.Contains(it.ContractId.Value)))
                                              .Join(dc.Set<WTState>().Include(it => it.Logicals),
                                                    wt => wt.StateId,
                                                    state => state.Id,
                                                    (wt, state) => state)
                                              .Distinct()
                                              .AsNoTrackingWithIdentityResolution()
                                              .ToListAsync(ct)) {
                    statesById.TryAdd(state.Id, state);
                }
            }
            // States are returned in their Order value, after the chunks have been merged.
            return statesById.Values.OrderBy(state => state.Order).ToList();
        });
    }

    /// <summary>
    /// Null and empty contractIds both give an empty suffix and share one cache entry. That matches
    /// GetWtStatesAsync, which treats both as "no filter".
    /// </summary>
    private static string GetWtStatesCacheKey(ICollection<long>? contractIds) => CacheKey.For(typeof(WorkTicketQueries), nameof(GetWtStatesAsync), string.Join(':', contractIds?.OrderBy(it => it) ?? Enumerable.Empty<long>()));

    /// <summary>
    /// Not an extension method, so it is called as WorkTicketQueries.GetOtherTasksAsync(dc, ...).
    /// Returns the ticket's form tasks except those in taskIds, with template, form, form data,
    /// image and completer loaded, ordered by the template's OrderNum.
    /// </summary>
    public static Task<List<WTFormTask>> GetOtherTasksAsync(DbContext dc, long wtId, HashSet<long> taskIds, CancellationToken ct) {
        return SessionMemoryCache.Default.GetOrCreateAsync(GetOtherTasksCacheKey(wtId, taskIds), entry => {
            entry.WithProlongedExpiration();
            var otherTasksQuery = dc.Set<WTFormTask>()
                                    .Include(it => it.TaskSet)
                                    .Include(it => it.TaskTemplate)
                                    .ThenInclude(it => it.EavIncludes)
                                    .Include(it => it.Form)
                                    .ThenInclude(it => it.Current)
                                    .Include(it => it.FormData)
                                    .ThenInclude(it => it.Revision)
                                    .Include(it => it.FormImage.File)
                                    .Include(it => it.CompletedBy)
                                    .Where(it => it.WtId == wtId);
            // With an empty taskIds, no exclusion is added and every form task of the ticket is
            // returned.
            if (taskIds.Count != 0) {
                otherTasksQuery = otherTasksQuery.Where(it => !taskIds.Contains(it.Id));
            }
            return otherTasksQuery.OrderBy(it => it.TaskTemplate.OrderNum).AsNoTrackingWithIdentityResolution().ToListAsync(ct);
        });
    }

    /// <summary>
    /// The key combines the ticket id with the sorted task ids. A null taskIds gives the same key
    /// as an empty one.
    /// </summary>
    private static string GetOtherTasksCacheKey(long wtId, ICollection<long> taskIds) => CacheKey.For(typeof(WorkTicketQueries), nameof(GetOtherTasksAsync), wtId, string.Join(':', taskIds?.OrderBy(it => it) ?? Enumerable.Empty<long>()));
}
