using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;

namespace LordaLin.Imms.Data.Queries;

/// <summary>
/// Query helpers for contract visibility and contract-related master data.
/// </summary>
public static class ContractQueries
{
    /// <summary>
    /// Returns contracts that are visible to the current user.
    /// </summary>
    public static Task<List<Contract>> GetVisibleContractsAsync(this DbContext dc, CancellationToken ct = default)
        => SessionMemoryCache.Default.GetOrCreateAsync(GetVisibleContractsCacheKey(), _ => dc.Set<Contract>()
            .GetVisibleContracts()
            .AsNoTracking()
            .ToListAsync(ct));

    /// <summary>
    /// Returns contracts visible to the current user without using or updating the session cache.
    /// Use this for sync/change detection, where a newer server copy must be loaded from the database.
    /// </summary>
    public static Task<List<Contract>> GetVisibleContractsWithoutCacheAsync(this DbContext dc, CancellationToken ct = default)
        => dc.Set<Contract>()
            .GetVisibleContracts()
            .AsNoTracking()
            .ToListAsync(ct);

    /// <summary>
    /// Returns ids of contracts that are visible to the current user.
    /// </summary>
    public static Task<HashSet<long>> GetVisibleContractIdsAsync(this DbContext dc, CancellationToken ct = default)
        => SessionMemoryCache.Default.GetOrCreateAsync(
            GetVisibleContractIdsCacheKey(),
            _ => dc.Set<Contract>()
                .GetVisibleContracts()
                .Select(it => it.Id)
                .ToHashSetAsync(ct));

    /// <summary>
    /// Returns visible contracts with their default categories, as needed to edit cases.
    /// </summary>
    public static Task<List<Contract>> GetVisibleContractsForCaseEditAsync(this DbContext dc, CancellationToken ct = default)
        => SessionMemoryCache.Default.GetOrCreateAsync(GetVisibleContractsForCaseEditCacheKey(), async entry =>
        {
            // Session-cached with prolonged expiration, so contract and category changes made
            // after the first load show up only once the entry expires or is removed.
            entry.WithProlongedExpiration();

            return await dc.Set<Contract>()
                .Include(it => it.DefaultCategory)
                .GetVisibleContracts()
                .AsNoTrackingWithIdentityResolution()
                .ToListAsync(ct);
        });

    /// <summary>
    /// Returns detailed contract data used while editing cases.
    /// </summary>
    public static Task<Contract?> GetContractForCaseEditAsync(this DbContext dc, long id, CancellationToken ct = default)
        => SessionMemoryCache.Default.GetOrCreateAsync(GetContractForCaseEditCacheKey(id), async entry =>
        {
            entry.WithProlongedExpiration();

            // Identity resolution makes a category or user shared by several navigations load as
            // one instance, with no change tracking.
            return await dc.Set<Contract>()
                .Include(it => it.Calendar)
                .Include(it => it.DefaultCategory)
                .Include(it => it.ContractServiceTerms.EstimatedCost)
                .Include(it => it.DefaultAssignees)
                    .ThenInclude(it => it.User)
                .AsNoTrackingWithIdentityResolution()
                .FirstOrDefaultAsync(it => it.Id == id, ct);
        });

    /// <summary>
    /// Returns the work calendar attached to a contract.
    /// </summary>
    public static Task<WorkCalendar> GetContractCalendarAsync(this DbContext dc, long contractId, CancellationToken ct = default)
        => SessionMemoryCache.Default.GetOrCreateAsync(GetContractCalendarCacheKey(contractId), async entry =>
        {
            entry.WithProlongedExpiration();

            // The cached value is null when the contract id does not exist, and that null is then
            // reused for later calls with the same id.
            return await dc.Set<Contract>()
                .Include(it => it.Calendar)
                .Where(it => it.Id == contractId)
                .Select(it => it.Calendar)
                .AsNoTrackingWithIdentityResolution()
                .FirstOrDefaultAsync(ct);
        });

    /// <summary>
    /// Returns visible contracts that are not reference templates.
    /// </summary>
    public static Task<List<Contract>> GetVisibleNonReferenceContractsAsync(this DbContext dc, CancellationToken ct = default)
        => dc.Set<Contract>()
            .NonRefOnly()
            .GetVisibleContracts()
            .OrderBy(contract => contract.Name)
            .AsNoTracking()
            .ToListAsync(ct);

    /// <summary>
    /// Returns visible contracts with their customer navigation loaded in one query.
    /// </summary>
    public static Task<List<Contract>> GetVisibleContractsWithCustomerAsync(this DbContext dc, CancellationToken ct = default)
        => dc.Set<Contract>()
            .Include(it => it.Customer)
            .GetVisibleContracts()
            .AsNoTracking()
            .ToListAsync(ct);

    /// <summary>
    /// Returns contracts with customer navigation for the supplied contract sync ids.
    /// Chunks large sync-id sets so SQLite parameter limits are not exceeded.
    /// </summary>
    public static async Task<List<Contract>> GetContractsBySyncIdsWithCustomerAsync(this DbContext dc, ISet<long> contractSyncIds, CancellationToken ct = default)
    {
        // An empty set returns at once, without running a query or calling the chunker.
        if (contractSyncIds.Count == 0)
        {
            return [];
        }

        var contracts = new List<Contract>();
        // Each chunk becomes its own query, so the parameters in one statement stay within the
        // SQLite limit however large the sync-id set is.
        foreach (var contractSyncIdChunk in SqliteParameterChunker.Chunk(contractSyncIds))
        {
            // Cancellation is checked between chunks, so a long run stops before it starts the
            // next query.
            ct.ThrowIfCancellationRequested();
            contracts.AddRange(await dc.Set<Contract>()
                .Include(it => it.Customer)
                .Where(it => it.SyncId.HasValue && contractSyncIdChunk.Contains(it.SyncId.Value))
                .AsNoTracking()
                .ToListAsync(ct));
        }

        return contracts;
    }

    /// <summary>
    /// Returns contract ids for the supplied contract sync ids.
    /// Chunks large sync-id sets so SQLite parameter limits are not exceeded.
    /// </summary>
    public static async Task<HashSet<long>> GetContractIdsBySyncIdsAsync(this DbContext dc, ISet<long> contractSyncIds, CancellationToken ct = default)
    {
        // An empty set returns at once, without running a query or calling the chunker.
        if (contractSyncIds.Count == 0)
        {
            return [];
        }

        var contractIds = new HashSet<long>();
        foreach (var contractSyncIdChunk in SqliteParameterChunker.Chunk(contractSyncIds))
        {
            ct.ThrowIfCancellationRequested();
            // A union is used because the result is a set of ids. A sync id with no matching
            // contract simply adds nothing.
            contractIds.UnionWith(await dc.Set<Contract>()
                .Where(it => it.SyncId.HasValue && contractSyncIdChunk.Contains(it.SyncId.Value))
                .Select(it => it.Id)
                .ToListAsync(ct));
        }

        return contractIds;
    }

    /// <summary>
    /// Returns the local id for one contract sync id, or the database default when missing.
    /// </summary>
    public static Task<long> GetContractIdBySyncIdAsync(this DbContext dc, long contractSyncId, CancellationToken ct = default)
        => dc.Set<Contract>()
            .Where(it => it.SyncId == contractSyncId)
            .Select(it => it.Id)
            .FirstOrDefaultAsync(ct);

    /// <summary>
    /// Loads contracts for the given local ids in chunks. Ids that do not exist are skipped, so the
    /// result can hold fewer items than the input.
    /// </summary>
    public static async Task<List<Contract>> GetContractsByIdsAsync(this DbContext dc, ICollection<long> contractIds, CancellationToken ct = default)
    {
        // An empty collection returns at once, without running a query.
        if (contractIds.Count == 0)
        {
            return [];
        }

        // Duplicates are dropped before chunking so that no id uses up a parameter slot twice. The
        // first-seen order is kept, but the result follows database order, not input order.
        var orderedIds = new List<long>(contractIds.Count);
        var seenIds = new HashSet<long>();
        foreach (var contractId in contractIds)
        {
            if (seenIds.Add(contractId))
            {
                orderedIds.Add(contractId);
            }
        }

        var contracts = new List<Contract>();
        foreach (var contractIdChunk in SqliteParameterChunker.Chunk(orderedIds))
        {
            ct.ThrowIfCancellationRequested();
            // Because each id sits in exactly one chunk, a contract can match only one chunk and
            // is never added twice.
            contracts.AddRange(await dc.Set<Contract>()
                .Where(contract => contractIdChunk.Contains(contract.Id))
                .AsNoTracking()
                .ToListAsync(ct));
        }

        return contracts;
    }

    /// <summary>
    /// The parameterless lists share one key each, so all callers in the session get the same list
    /// instance. Callers that change it change the cached copy.
    /// </summary>
    private static string GetVisibleContractsCacheKey()
        => CacheKey.For(typeof(ContractQueries), nameof(GetVisibleContractsAsync), string.Empty);

    private static string GetVisibleContractIdsCacheKey()
        => CacheKey.For(typeof(ContractQueries), nameof(GetVisibleContractIdsAsync), string.Empty);

    private static string GetVisibleContractsForCaseEditCacheKey()
        => CacheKey.For(typeof(ContractQueries), nameof(GetVisibleContractsForCaseEditAsync), string.Empty);

    /// <summary>
    /// A separate key for each contract id keeps the cached detail rows for different contracts
    /// apart.
    /// </summary>
    private static string GetContractForCaseEditCacheKey(long id)
        => CacheKey.For(typeof(ContractQueries), nameof(GetContractForCaseEditAsync), id);

    /// <summary>
    /// A separate key for each contract id keeps the cached calendars for different contracts
    /// apart.
    /// </summary>
    private static string GetContractCalendarCacheKey(long contractId)
        => CacheKey.For(typeof(ContractQueries), nameof(GetContractCalendarAsync), contractId);
}
