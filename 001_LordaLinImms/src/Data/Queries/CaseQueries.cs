/*
 * Read-side queries over cases (SR) and the tasks, work tickets, updates, contracts, categories,
 * priorities and states tied to them, written mostly as C# extension members on DbContext and
 * DataContext, plus two static helpers. Many methods hand their database query to
 * SessionMemoryCache.Default.GetOrCreateAsync as the factory, under a key built by a private
 * helper at the bottom of the class. The last-update time, refresh context, deletion marker,
 * work-ticket, priority, category-picker and PM task methods query directly each time. Queries
 * filtered by possibly long id lists split those lists with SqliteParameterChunker, run one query
 * per chunk, merge the results in memory and sort them last. Entity results are loaded without
 * change tracking.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using SRUpdate = LordaLin.Imms.Data.Entities.SRUpdate;

namespace LordaLin.Imms.Data.Queries;

/// <summary>
/// Query operations for Case entities.
/// </summary>
public static class CaseQueries
{
    /// <summary>
    /// Extension members usable on any DbContext; dc is the receiver that every member in this
    /// block queries.
    /// </summary>
    extension(DbContext dc)
    {
        public Task<DateTime?> GetLastCaseUpdateEffectiveTimeAsync(long id, CancellationToken ct = default)
        {
            // Newest effective time among the case's updates, with ties on EffectiveTime broken by
            // the higher SyncId; with no updates for the case, FirstOrDefaultAsync yields null.
            return dc.Set<SRUpdate>()
                .Where(it => it.SrId == id)
                .OrderByDescending(it => it.EffectiveTime)
                .ThenByDescending((it) => it.SyncId)
                .Select(it => it.EffectiveTime)
                .FirstOrDefaultAsync(ct);
        }

        public Task<SR?> GetCaseAsync(long id, CancellationToken ct = default)
        {
            // Cached per case id. AsSplitQuery loads the related data from GetDetails in separate
            // SQL statements instead of one wide join. AsNoTrackingWithIdentityResolution keeps
            // entities detached while a row reached twice in the graph still maps to a single
            // object.
            return SessionMemoryCache.Default.GetOrCreateAsync(GetCaseCacheKey(id), async entry =>
            {
                entry.WithProlongedExpiration();
                return await dc.Set<SR>()
                    .GetDetails()
                    .AsSplitQuery()
                    .AsNoTrackingWithIdentityResolution()
                    .FirstOrDefaultAsync(it => it.Id == id, ct);
            });
        }

        public Task<SR?> GetCaseWithContractAsync(long id, CancellationToken ct = default)
        {
            // Cached under its own key, separate from GetCaseAsync, because it loads a different
            // shape: only Contract and Assigned are included, in a single query.
            return SessionMemoryCache.Default.GetOrCreateAsync(GetCaseWithContractCacheKey(id), async entry =>
            {
                entry.WithProlongedExpiration();
                return await dc.Set<SR>()
                    .Include(it => it.Contract)
                    .Include(it => it.Assigned)
                    .AsNoTrackingWithIdentityResolution()
                    .FirstOrDefaultAsync(it => it.Id == id, ct);
            });
        }

        public Task<SR?> GetCaseWithCustomFieldsAsync(long id, CancellationToken ct = default)
        {
            // Same shape as GetCaseAsync plus the custom field values, cached under a third key so
            // the two shapes never overwrite each other.
            return SessionMemoryCache.Default.GetOrCreateAsync(GetCaseWithCustomFieldsCacheKey(id), async entry =>
            {
                entry.WithProlongedExpiration();
                return await dc.Set<SR>()
                    .GetDetails()
                    .GetCustomFieldValues(true)
                    .AsSplitQuery()
                    .AsNoTrackingWithIdentityResolution()
                    .FirstOrDefaultAsync(it => it.Id == id, ct);
            });
        }

        public Task<CaseRefreshContext?> GetCaseRefreshContextAsync(long id, CancellationToken ct = default)
        {
            // Not cached, and it projects only three columns, so each call reads the current Id,
            // SyncId and Number; null when no case has this id.
            return dc.Set<SR>()
                .Where(it => it.Id == id)
                .Select(it => new CaseRefreshContext(it.Id, it.SyncId, it.Number))
                .FirstOrDefaultAsync(ct);
        }

        public Task<CaseDeletionMarkerContext?> GetCaseDeletionMarkerContextAsync(long syncId, CancellationToken ct = default)
        {
            // Looks the case up by SyncId rather than by Id, returning its number and contract id,
            // or null when no case carries that sync id.
            return dc.Set<SR>()
                .Where(it => it.SyncId == syncId)
                .Select(it => new CaseDeletionMarkerContext(it.Number, it.ContractId))
                .AsNoTracking()
                .FirstOrDefaultAsync(ct);
        }

        public Task<SR?> GetCaseWithWorkTicketsAsync(long id, CancellationToken ct = default)
        {
            // Not cached; the work tickets come back as a detached collection on the case.
            return dc.Set<SR>()
                .Include(it => it.WorkTickets)
                .AsNoTrackingWithIdentityResolution()
                .FirstOrDefaultAsync(it => it.Id == id, ct);
        }

        public Task<int> GetCaseTaskCountAsync(long id, CancellationToken ct = default)
        {
            // Counts the case's tasks after the NonRefOnly filter and caches the number per case
            // id.
            return SessionMemoryCache.Default.GetOrCreateAsync(GetCaseTaskCountCacheKey(id), async entry =>
            {
                entry.WithProlongedExpiration();
                return await dc.Set<ImmsTask>()
                    .NonRefOnly()
                    .CountAsync(it => it.SrId == id, ct);
            });
        }

        public Task<int> GetCaseWorkTicketCountAsync(long id, CancellationToken ct = default)
        {
            return SessionMemoryCache.Default.GetOrCreateAsync(GetCaseWorkTicketCountCacheKey(id), async entry =>
            {
                entry.WithProlongedExpiration();
                // Same pattern as the task count, applied to work tickets.
                return await dc.Set<WT>()
                    .NonRefOnly()
                    .CountAsync(it => it.SrId == id, ct);
            });
        }

        public Task<int> GetCaseUpdateAttachmentsCountAsync(long id, CancellationToken ct = default)
        {
            return SessionMemoryCache.Default.GetOrCreateAsync(GetCaseUpdateAttachmentsCountCacheKey(id), async entry =>
            {
                entry.WithProlongedExpiration();
                // Sums the file counts of the updates picked by GetUpdatesWithAttachmentsWhere;
                // with no matching updates the sum is 0.
                return await dc.Set<SRUpdate>()
                    .GetUpdatesWithAttachmentsWhere(id)
                    .SumAsync(it => it.Files.Count, ct);
            });
        }

        public Task<List<Contract>> GetContractsForCaseListAsync(CancellationToken ct = default)
        {
            return SessionMemoryCache.Default.GetOrCreateAsync<List<Contract>>(GetContractsForCaseListCacheKey(), async entry =>
            {
                entry.WithProlongedExpiration();
                // First pass: the distinct contract ids used by any case, gathered into a set so
                // each id is queried only once.
                var caseContractIds = await dc.Set<SR>()
                    .Where(sr => sr.ContractId.HasValue)
                    .Select(sr => sr.ContractId!.Value)
                    .ToHashSetAsync(ct);
                // No case has a contract, so the chunked contract lookup is skipped and an empty
                // list is cached.
                if (caseContractIds.Count == 0)
                {
                    return [];
                }

                var contracts = new List<Contract>();
                // One contract query per chunk of ids keeps each IN list bounded. Each chunk is
                // also narrowed by NonRefOnly and GetVisibleContracts, so ids of contracts that
                // fail those filters drop out.
                foreach (var contractIdChunk in SqliteParameterChunker.Chunk(caseContractIds))
                {
                    ct.ThrowIfCancellationRequested();
                    contracts.AddRange(await dc.Set<Contract>()
                        .NonRefOnly()
                        .AsNoTracking()
                        .GetVisibleContracts()
                        .Where(contract => contractIdChunk.Contains(contract.Id))
                        .ToListAsync(ct));
                }

                // Sorting happens after all chunks are merged, because per-chunk ordering would
                // not give one overall order by name.
                return [.. contracts.OrderBy(contract => contract.Name)];
            });
        }

        public Task<List<ContractIdName>> GetWorkPackageContractsAsync(CancellationToken ct = default)
        {
            return SessionMemoryCache.Default.GetOrCreateAsync<List<ContractIdName>>(GetWorkPackageContractsCacheKey(), async entry =>
            {
                entry.WithProlongedExpiration();
                // Joins cases to their categories and keeps only cases whose category type is Task
                // and that have a contract. The resulting set of contract ids is what the chunked
                // lookup below resolves.
                var visibleWorkPackagesContractIds = await dc.Set<SR>()
                    .Join(
                        dc.Set<SRCategory>(),
                        workPackage => workPackage.CategoryId,
                        category => category.Id,
                        (workPackage, category) => new { workPackage, category })
                    .Where(joined => joined.category.Type 
                        == MaintenanceCategoryType.Task 
                        && joined.workPackage.ContractId.HasValue)
                    .Select(joined => joined.workPackage.ContractId!.Value)
                    .ToHashSetAsync(ct);
                if (visibleWorkPackagesContractIds.Count == 0)
                {
                    return [];
                }

                var contracts = new List<ContractIdName>();
                foreach (var contractIdChunk in SqliteParameterChunker.Chunk(visibleWorkPackagesContractIds))
                {
                    ct.ThrowIfCancellationRequested();
                    // Projects straight to id and name, so no full Contract entities are built;
                    // Name is taken as non-null here.
                    contracts.AddRange(await dc.Set<Contract>()
                        .AsNoTracking()
                        .NonRefOnly()
                        .GetVisibleContracts()
                        .Where(contract => contractIdChunk.Contains(contract.Id))
                        .Select(contract => new ContractIdName(contract.Id, contract.Name!))
                        .ToListAsync(ct));
                }

                // Merged across chunks, then ordered by contract name.
                return [.. contracts.OrderBy(contract => contract.Name)];
            });
        }

        /// <summary>
        /// Picker items for the categories of the cases in the given contracts (all contracts when
        /// none are given), narrowed by category type and the included and excluded category ids,
        /// in category order.
        /// </summary>
        public async Task<List<ViewModels.ItemPickerListViewModel.PickerItem>> GetSrCategoriesForCaseListAsync(
            ICollection<long> contractIds,
            ICollection<MaintenanceCategoryType> categoryTypes,
            ICollection<long> includedSrCategoryIds,
            ICollection<long> excludedSrCategoryIds,
            CancellationToken ct = default)
        {
            // The category filters compose into one SQL query, and the Any becomes an existence
            // subquery per category. A null or empty contractIds drops the contract condition.
            // When contract ids are given, cases without a contract never match, so a category
            // used only by such cases is left out.
            var categories = await dc.GetCaseListCategories(categoryTypes, includedSrCategoryIds, excludedSrCategoryIds)
                .Where(category => dc.Set<SR>().Any(sr => sr.CategoryId == category.Id &&
                    (contractIds == null || contractIds.Count == 0 || sr.ContractId.HasValue && contractIds.Contains(sr.ContractId.Value))))
                .OrderBy(category => category.Order)
                .Select(category => new { category.Id, category.Name })
                .AsNoTracking()
                .ToListAsync(ct);
            // Id and Name are read by the query, and the picker items are built in memory with no
            // third value.
            return [.. categories.Select(category => new ViewModels.ItemPickerListViewModel.PickerItem(category.Id, category.Name, null))];
        }

        /// <summary>
        /// The priorities of the cases in the given contracts (all contracts when none are given)
        /// whose category passes the type and included and excluded id filters, by priority number.
        /// </summary>
        public Task<List<Priority>> GetPrioritiesForCaseListAsync(
            ICollection<long> contractIds,
            ICollection<MaintenanceCategoryType> categoryTypes,
            ICollection<long> includedSrCategoryIds,
            ICollection<long> excludedSrCategoryIds,
            CancellationToken ct = default)
        {
            // categoryIds stays an unexecuted IQueryable, so it is embedded as a subquery in the
            // priority query below rather than loaded first. Cases with no category never count
            // toward a priority.
            var categoryIds = dc.GetCaseListCategories(categoryTypes, includedSrCategoryIds, excludedSrCategoryIds).Select(category => category.Id);
            return dc.Set<Priority>()
                .Where(priority => dc.Set<SR>().Any(sr => sr.PriorityId == priority.Id &&
                    sr.CategoryId.HasValue && categoryIds.Contains(sr.CategoryId.Value) &&
                    (contractIds == null || contractIds.Count == 0 || sr.ContractId.HasValue && contractIds.Contains(sr.ContractId.Value))))
                .OrderBy(priority => priority.PriorityNum)
                .AsNoTracking()
                .ToListAsync(ct);
        }

        // Each filter applies only when its collection is non-null and non-empty. For example,
        // types {Task}, included empty and excluded {5} gives every Task-type category except id
        // 5. A category with no Type is dropped whenever a type list is given.
        private IQueryable<SRCategory> GetCaseListCategories(
            ICollection<MaintenanceCategoryType> categoryTypes,
            ICollection<long> includedSrCategoryIds,
            ICollection<long> excludedSrCategoryIds)
        {
            return dc.Set<SRCategory>()
                .Where(category => categoryTypes == null || categoryTypes.Count == 0 || category.Type.HasValue && categoryTypes.Contains(category.Type.Value))
                .Where(category => includedSrCategoryIds == null || includedSrCategoryIds.Count == 0 || includedSrCategoryIds.Contains(category.Id))
                .Where(category => excludedSrCategoryIds == null || excludedSrCategoryIds.Count == 0 || !excludedSrCategoryIds.Contains(category.Id));
        }
    }

    /// <summary>
    /// Extension members on DataContext; the two GetSrStatesAsync overloads differ by filtering on
    /// category types (ICollection) or on category ids (ISet).
    /// </summary>
    extension(DataContext dc)
    {
        public async Task<IList<SRState>> GetSrStatesAsync(
            ICollection<long> contractIds,
            ICollection<MaintenanceCategoryType> categoryTypes,
            CancellationToken ct = default)
        {
            // The cache key sorts both inputs, so {3,1} and {1,3} share one entry.
            return await SessionMemoryCache.Default.GetOrCreateAsync<List<SRState>>(
                GetSrStatesCategoryTypeCacheKey(contractIds, categoryTypes),
                async entry =>
                {
                    entry.WithProlongedExpiration();
                    var statesById = new Dictionary<long, SRState>();
                    // With no category types, a single empty chunk stands in. The query treats an
                    // empty chunk as no type filter, so the loop still runs exactly once.
                    var categoryTypeChunks = categoryTypes.Count > 0
                        ? SqliteParameterChunker.Chunk(categoryTypes)
                        : [[]];

                    foreach (var categoryTypeChunk in categoryTypeChunks)
                    {
                        // Every type chunk is paired with every contract chunk, one query per
                        // pair; for example 2 type chunks and 3 contract chunks run 6 queries. An
                        // empty contract list again becomes one empty chunk meaning no contract
                        // filter.
                        var contractIdChunks = contractIds.Count > 0
                            ? SqliteParameterChunker.Chunk(contractIds, categoryTypeChunk.Count)
                            : [[]];

                        foreach (var contractIdChunk in contractIdChunks)
                        {
                            ct.ThrowIfCancellationRequested();
                            // Categories of the chunk's types are joined to the chunk's cases to
                            // get their state ids. Cases with no state are dropped, and the
                            // remaining ids are joined to the states with their Logicals loaded.
                            // Distinct removes repeats within this one query.
                            var states = await dc.Set<SRCategory>()
                                .Where(srCategory => categoryTypeChunk.Count == 0
                                    || (srCategory.Type != null
                                        && categoryTypeChunk.Contains(srCategory.Type.Value)))
                                .Join(
                                    dc.Set<SR>().Where(sr => contractIdChunk.Count == 0
                                        || (sr.ContractId != null
                                            && contractIdChunk.Contains(sr.ContractId.Value))),
                                    srCategory => srCategory.Id,
                                    sr => sr.CategoryId,
                                    (_, sr) => sr.StateId)
                                .Where(it => it.HasValue)
                                .Join(
                                    dc.Set<SRState>().Include(it => it.Logicals),
                                    stateId => stateId,
                                    state => state.Id,
                                    (_, state) => state)
                                .Distinct()
                                .AsNoTracking()
                                .ToListAsync(ct);

                            foreach (var state in states)
                            {
                                // The same state can come back from several chunk pairs, so TryAdd
                                // keeps the first copy per id and ignores the rest.
                                statesById.TryAdd(state.Id, state);
                            }
                        }
                    }
                    // Ordering by Order is done once after every chunk pair has been merged.
                    return [.. statesById.Values.OrderBy(state => state.Order)];
                });
        }

        // Same chunked pairing and merge as the category-type overload, but the categories are
        // chosen by id. An empty set means every category, including those with no Type.
        public async Task<IList<SRState>> GetSrStatesAsync(
            ICollection<long> contractIds,
            ISet<long> categoryIds,
            CancellationToken ct = default)
        {
            return await SessionMemoryCache.Default.GetOrCreateAsync<List<SRState>>(
                GetSrStatesCategoryCacheKey(contractIds, categoryIds),
                async entry =>
                {
                    entry.WithProlongedExpiration();
                    var statesById = new Dictionary<long, SRState>();
                    var categoryIdChunks = categoryIds.Count > 0
                        ? SqliteParameterChunker.Chunk(categoryIds)
                        : [[]];

                    foreach (var categoryIdChunk in categoryIdChunks)
                    {
                        var contractIdChunks = contractIds.Count > 0
                            ? SqliteParameterChunker.Chunk(contractIds, categoryIdChunk.Count)
                            : [[]];

                        foreach (var contractIdChunk in contractIdChunks)
                        {
                            ct.ThrowIfCancellationRequested();
                            var states = await dc.Set<SRCategory>()
                                .Where(srCategory => categoryIdChunk.Count == 0
                                    || categoryIdChunk.Contains(srCategory.Id))
                                .Join(
                                    dc.Set<SR>().Where(sr => contractIdChunk.Count == 0
                                        || (sr.ContractId != null
                                            && contractIdChunk.Contains(sr.ContractId.Value))),
                                    srCategory => srCategory.Id,
                                    sr => sr.CategoryId,
                                    (_, sr) => sr.StateId)
                                .Where(it => it.HasValue)
                                .Join(
                                    dc.Set<SRState>().Include(it => it.Logicals),
                                    stateId => stateId,
                                    state => state.Id,
                                    (_, state) => state)
                                .Distinct()
                                .AsNoTracking()
                                .ToListAsync(ct);

                            foreach (var state in states)
                            {
                                statesById.TryAdd(state.Id, state);
                            }
                        }
                    }
                    return [.. statesById.Values.OrderBy(state => state.Order)];
                });
        }

    }

    /// <summary>
    /// Plain static method rather than an extension. It loads the case's form tasks with their set,
    /// template, form, data, image and completer, leaving out the ids in taskIds. The result is
    /// cached per case and per sorted taskIds set.
    /// </summary>
    public static Task<List<SRFormTask>> GetOtherTasksAsync(DbContext dc, long caseId, HashSet<long> taskIds, CancellationToken ct)
    {
        return SessionMemoryCache.Default.GetOrCreateAsync(GetOtherTasksCacheKey(caseId, taskIds), async entry =>
        {
            entry.WithProlongedExpiration();

            var q = dc.Set<SRFormTask>()
                .Include(it => it.TaskSet)
                .Include(it => it.TaskTemplate!.EavIncludes)
                .Include(it => it.Form!.Current)
                .Include(it => it.FormData!.Revision)
                .Include(it => it.FormImage!.File)
                .Include(it => it.CompletedBy)
                .Where(it => it.SrId == caseId);

            // With an empty taskIds no exclusion is added, so every form task of the case is
            // returned.
            if (taskIds.Count > 0)
            {
                q = q.Where(it => !taskIds.Contains(it.Id));
            }

            // Ordered by the template's OrderNum.
            return await q
                .OrderBy(it => it.TaskTemplate!.OrderNum)
                .AsNoTrackingWithIdentityResolution()
                .ToListAsync(ct);
        });
    }

    /// <summary>
    /// The case's open PM tasks, each with its device's active contract ids (empty without a
    /// device), which the PM task permission checks fall back to when the case has no contract.
    /// </summary>
    public static async Task<List<(PMTask Task, ISet<long> ActiveContractIds)>> GetActivePmTasksWithSelectedContractIdsAsync(
        DbContext dc,
        long caseId,
        CancellationToken ct)
    {
        // Not cached; it loads every PM task of the case along with the case state's Logicals and
        // the device's contract links. Filtering to open tasks happens afterwards.
        var pmTasks = await dc.Set<PMTask>()
            .Include(it => it.Sr!.State!.Logicals)
            .Include(it => it.Device!.Contracts!).ThenInclude(it => it.Contract)
            .Include(it => it.CompletedBy)
            .Where(it => it.SrId == caseId)
            .AsNoTrackingWithIdentityResolution()
            .ToListAsync(ct);

        // Status is stored as text, so open tasks are picked in memory.
        return pmTasks
            .Where(it => it.Status.IsOpen())
            .Select(it => (it, (ISet<long>)(it.Device?.GetActiveContractIds() ?? [])))
            .ToList();
    }

    // --- Cache key helpers ---

    private static string GetCaseCacheKey(long id) =>
        CacheKey.For(typeof(CaseQueries), nameof(GetCaseAsync), id);

    /// <summary>
    /// Each key combines this class, the method's name and its arguments, so the different case
    /// shapes and counts for one id never collide.
    /// </summary>
    private static string GetCaseWithContractCacheKey(long id) =>
        CacheKey.For(typeof(CaseQueries), nameof(GetCaseWithContractAsync), id);

    private static string GetCaseWithCustomFieldsCacheKey(long id) =>
        CacheKey.For(typeof(CaseQueries), nameof(GetCaseWithCustomFieldsAsync), id);

    private static string GetCaseTaskCountCacheKey(long id) =>
        CacheKey.For(typeof(CaseQueries), nameof(GetCaseTaskCountAsync), id);

    private static string GetCaseWorkTicketCountCacheKey(long id) =>
        CacheKey.For(typeof(CaseQueries), nameof(GetCaseWorkTicketCountAsync), id);

    private static string GetCaseUpdateAttachmentsCountCacheKey(long id) =>
        CacheKey.For(typeof(CaseQueries), nameof(GetCaseUpdateAttachmentsCountAsync), id);

    private static string GetContractsForCaseListCacheKey() =>
        CacheKey.For(typeof(CaseQueries), nameof(GetContractsForCaseListAsync), string.Empty);

    /// <summary>
    /// A fixed literal rather than a CacheKey.For result, so only code using this exact string
    /// reads or replaces the same entry.
    /// </summary>
    private static string GetWorkPackageContractsCacheKey() =>
        "LordaLin.Imms.ViewModels.WorkPackageListViewModel:GetWorkPackageContractsAsync:";

    /// <summary>
    /// Ids are sorted before joining with ':', so the key depends on the set and not on its order;
    /// a null contractIds gives the same key as an empty one.
    /// </summary>
    private static string GetSrStatesCategoryTypeCacheKey(
        ICollection<long>? contractIds,
        ICollection<MaintenanceCategoryType> categoryTypes) =>
        CacheKey.For(typeof(CaseQueries), nameof(GetSrStatesAsync),
            string.Join(':', contractIds?.OrderBy(it => it) ?? Enumerable.Empty<long>()),
            string.Join(':', categoryTypes.OrderBy(it => it)));

    /// <summary>
    /// Both overloads pass the same method name. With no category filter they hand CacheKey.For
    /// identical arguments, and in that case both queries also select the same states.
    /// </summary>
    private static string GetSrStatesCategoryCacheKey(
        ICollection<long>? contractIds,
        ISet<long>? categoryIds) =>
        CacheKey.For(typeof(CaseQueries), nameof(GetSrStatesAsync),
            string.Join(':', contractIds?.OrderBy(it => it) ?? Enumerable.Empty<long>()),
            string.Join(':', categoryIds?.OrderBy(it => it) ?? Enumerable.Empty<long>()));

    /// <summary>
    /// The excluded task ids are sorted into the key, so one case with two different exclusion sets
    /// gets two separate entries.
    /// </summary>
    private static string GetOtherTasksCacheKey(long caseId, ICollection<long>? taskIds) =>
        CacheKey.For(typeof(CaseQueries), nameof(GetOtherTasksAsync), caseId,
            string.Join(':', taskIds?.OrderBy(it => it) ?? Enumerable.Empty<long>()));
}
