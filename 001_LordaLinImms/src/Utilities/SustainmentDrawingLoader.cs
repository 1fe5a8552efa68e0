/*
 * Brings the device's sustainment drawings into line with the contracts the current user can see
 * and read. LoadDrawingsAsync runs DoLoadDrawingsAsync inside the data action executor. That
 * method builds a download scope of visible contracts, user permissions and contract sync IDs to
 * fetch. It then deletes local drawing data for contracts downloaded earlier but now outside the
 * scope, downloads drawings for the scope, and finally records the new set in the user session.
 * That session record is shared state: it is read at the start of a run and replaced at its end,
 * so each run's deletions depend on what the previous run recorded. Each database helper queries
 * with LINQ when its ID collection fits within AppConstants.SqliteInChunkSize, and through a temp
 * table scope when it does not.
 */
using System.Diagnostics;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Network;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Loads sustainment drawings from the API for the contracts visible to the current user,
/// and removes drawings from the device for contracts that are no longer downloaded.
/// </summary>
public sealed class SustainmentDrawingLoader
{
    /// <summary>
    /// Used only as the type label in log messages.
    /// </summary>
    private const string TypeName = nameof(SustainmentDrawingLoader);
    
    private readonly ILogger logger = Logging.GetLogger<SustainmentDrawingLoader>();

    private readonly IDataActionExecutor dataActionExecutor;
    private readonly INetworkActionExecutor networkActionExecutor;
    private readonly IHasUserSession hasUserSession;
    private readonly IDrawingManager drawingManager;
    private readonly IDownloadManager downloadManager;

    public SustainmentDrawingLoader(
        IDataActionExecutor dataActionExecutor,
        INetworkActionExecutor networkActionExecutor,
        IHasUserSession hasUserSession,
        IDrawingManager drawingManager,
        IDownloadManager downloadManager)
    {
        // Every dependency is required, so a missing one fails here at construction rather than
        // later during a load.
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.networkActionExecutor = networkActionExecutor ?? throw new ArgumentNullException(nameof(networkActionExecutor));
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.drawingManager = drawingManager ?? throw new ArgumentNullException(nameof(drawingManager));
        this.downloadManager = downloadManager ?? throw new ArgumentNullException(nameof(downloadManager));
    }

    /// <summary>
    /// Times the whole run, including the deletion and download phases. The work runs inside
    /// dataActionExecutor.Run, which supplies the DataContext, and the elapsed time is logged only
    /// if that call returns without throwing.
    /// </summary>
    public async Task LoadDrawingsAsync(CancellationToken ct = default)
    {
        var totalWatch = Stopwatch.StartNew();
        logger.LogInformation("Executing {TypeName} ...", TypeName);
        await dataActionExecutor.Run(DoLoadDrawingsAsync, ct);
        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, totalWatch.Elapsed);
    }

    /// <summary>
    /// Gets the sustainment contract IDs that a user can read and download
    /// </summary>
    public async Task<ISet<long>> GetContractSyncIdsToDownloadAsync(CancellationToken ct = default)
    {
        // Uses the same scope resolution as a load but deletes and downloads nothing. A null scope
        // (no matching user row, or a failed read check) becomes an empty set, so callers cannot
        // tell "no access" apart from "nothing visible".
        var scope = await dataActionExecutor.Run(ResolveDownloadScopeAsync, ct);

        return scope?.ContractSyncIdsToDownload ?? new HashSet<long>();
    }

    private async Task DoLoadDrawingsAsync(DataContext dc, CancellationToken ct)
    {
        // A null record is treated as empty, so a run with no earlier record deletes nothing.
        ISet<long> currentlyDownloadedDrawingsContractSyncIds =
            hasUserSession.GetSustainmentContractSyncIdsForDownloadedDrawings() ?? new HashSet<long>();

        // A null scope returns before any deletion or download and leaves the session record
        // unchanged.
        var scope = await ResolveDownloadScopeAsync(dc, ct);
        if (scope == null)
        {
            return;
        }

        var (visibleContracts, user, contractSyncIdsToDownload) = scope;

        // These are the sync IDs whose drawings are removed. Example: recorded {1,2,3} and now
        // downloading {2,3,4} gives {1}.
        var remainingContractsSyncIds =
            currentlyDownloadedDrawingsContractSyncIds
                .Except(contractSyncIdsToDownload)
                .ToHashSet();

        // Local contract IDs, not sync IDs, are used here. The deletion step uses them to keep
        // drawing sets that are still linked to a readable contract.
        var currentVisibleReadableContractIds = visibleContracts
            .Where(contract => user.CanReadDrawing(contract.Id))
            .Select(contract => contract.Id)
            .ToHashSet();

        // Remove drawings from the device that the user no longer has access to.
        await DoDeleteDrawingsWithNoAccessAsync(dc,
            remainingContractsSyncIds,
            currentVisibleReadableContractIds,
            ct);

        // Download drawings from the API, only the contracts the user can see.
        await DoDownloadDrawingsAsync(contractSyncIdsToDownload, ct);

        // Recorded only after both phases complete. An exception earlier leaves the old record in
        // place, so the next run computes the same removals again.
        hasUserSession.SetSustainmentContractSyncIdsForDownloadedDrawings(contractSyncIdsToDownload);
    }

    private async Task<DrawingDownloadScope?> ResolveDownloadScopeAsync(DataContext dc, CancellationToken ct)
    {
        // The contract list is materialized once and reused for the ID set, the sync ID set and
        // the permission filter.
        var visibleContracts = await GetVisibleContractsAsync(dc, ct);
        
        var currentVisibleContractIds = visibleContracts
            .Select(it => it.Id)
            .ToHashSet();
        
        // Contracts without a SyncId are excluded because the download and the session record are
        // keyed by sync ID.
        var contractSyncIdsToDownload = visibleContracts
            .Where(it => it.SyncId.HasValue)
            .Select(it => it.SyncId!.Value)
            .ToHashSet();

        // The permission row is looked up by the session's user ID against User.SyncId and is only
        // read, so it is loaded without tracking.
        var user = await dc.Set<User>()
            .GetUserPermissions()
            .AsNoTracking()
            .FirstOrDefaultAsync(it => it.SyncId == hasUserSession.UserSession.UserId, ct);
        
        // Returns null when no local user matches or when the set-based CanReadDrawing check fails
        // for the visible contract IDs. Either way the load does nothing and
        // GetContractSyncIdsToDownloadAsync returns an empty set.
        if (user == null || !user.CanReadDrawing(currentVisibleContractIds))
        {
            return null;
        }

        // Only contracts whose drawings the user can read are kept in the download set.
        contractSyncIdsToDownload.IntersectWith(visibleContracts
            .Where(it => it.SyncId.HasValue && user.CanReadDrawing(it.Id))
            .Select(it => it.SyncId!.Value));

        // Example: visible contracts A (SyncId 10, readable), B (SyncId 20, not readable) and C
        // (no SyncId) start as {10,20}. After the intersection the set is {10}.
        return new DrawingDownloadScope(visibleContracts, user, contractSyncIdsToDownload);
    }

    /// <summary>
    /// Deletes drawing sets and their drawings/junction rows for sustainment contracts no longer synced from the API.
    /// </summary>
    private async Task DoDeleteDrawingsWithNoAccessAsync(
        DataContext dc,
        ICollection<long> contractsToDeleteSyncIds,
        ICollection<long> currentReadableContractIds,
        CancellationToken ct)
    {
        // This early return also skips opening a transaction, so no write happens.
        if (contractsToDeleteSyncIds.Count == 0)
        {
            logger.LogInformation("No contracts to delete off the device for sustainment loading");
            return;
        }

        // Sync IDs with no local contract row are dropped. If none match, even the junction rows
        // are left alone.
        var contractIdsToDelete = await GetContractIdsForSyncIdsAsync(dc, contractsToDeleteSyncIds, ct);
        if (contractIdsToDelete.Count == 0)
        {
            logger.LogInformation("No local contracts matched the deleted sustainment drawing contract sync ids");
            return;
        }

        // The two lookups pass different temp table names, which are used only when their ID
        // collection exceeds the chunk size.
        var drawingSetIdsForRemovedDrawings =
            await GetDrawingSetIdsForContractIdsAsync(dc, contractIdsToDelete, "TempSelect_SustainmentRemovedDrawingContractIds", ct);

        var drawingSetIdsForReadableContracts =
            await GetDrawingSetIdsForContractIdsAsync(dc,
                currentReadableContractIds,
                "TempSelect_SustainmentRetainedDrawingContractIds",
                ct);

        // A drawing set still linked to a readable contract survives. Example: removed contracts
        // link sets {5,6} and readable contracts link {6,7}, so only {5} is deleted.
        var drawingSetIdsToDelete = drawingSetIdsForRemovedDrawings
            .Except(drawingSetIdsForReadableContracts)
            .ToHashSet();

        // Drawing sync IDs are read before the transaction deletes the drawing rows they come
        // from. They are needed afterwards to clear the drawing manager.
        var drawingSyncIdsToRemoveFromCache = drawingSetIdsToDelete.Count == 0
            ? []
            : await GetDrawingSyncIdsForDrawingSetIdsAsync(dc, drawingSetIdsToDelete, ct);

        // Only the three deletes share this transaction; the lookups above run outside it.
        await using var transaction = await dc.BeginTransactionAsync(ct);

        // Deletes run in this order: drawings in the chosen sets, then the sets, then the contract
        // links. A zero count skips the call instead of querying.
        var deletedDrawingsCount = drawingSetIdsToDelete.Count == 0
            ? 0
            : await DeleteDrawingsForDrawingSetIdsAsync(dc, drawingSetIdsToDelete, ct);

        var deletedDrawingSetsCount = drawingSetIdsToDelete.Count == 0
            ? 0
            : await DeleteDrawingSetsAsync(dc, drawingSetIdsToDelete, ct);

        // Runs even when no sets are deleted. In the example above, set 6 keeps its link to the
        // readable contract but loses its links to the removed contracts.
        var deletedDrawingSetContractsCount = await DeleteDrawingSetContractsAsync(dc, contractIdsToDelete, ct);

        await transaction.CommitAsync(ct);

        // Cache removal happens only after a successful commit, so a failed commit leaves the
        // drawing manager untouched.
        if (drawingSyncIdsToRemoveFromCache.Count > 0)
        {
            drawingManager.Remove(drawingSyncIdsToRemoveFromCache);
        }

        // The contract count is the number of requested sync IDs, which can be larger than the
        // number of local contracts that matched.
        logger.LogInformation(
            "Deleted {DrawingCount}: drawings, {DrawingSetCount}: drawing sets, {LinkCount}: drawing set contract links, for {ContractCount} contract(s)",
            deletedDrawingsCount,
            deletedDrawingSetsCount,
            deletedDrawingSetContractsCount,
            contractsToDeleteSyncIds.Count);
    }

    /// <summary>
    /// Fetches drawing sets over the network for the given contract sync IDs. Only after that call
    /// completes does it run a data action that generates batch download data for the same IDs.
    /// </summary>
    private async Task DoDownloadDrawingsAsync(ICollection<long> contractSyncIdsToDownload, CancellationToken ct)
    {
        if (contractSyncIdsToDownload.Count == 0)
        {
            logger.LogInformation("No contracts visible to the user on the device");
            return;
        }

        // ToHashSet gives the network action its own set rather than the caller's collection.
        var batchAction = new GetDrawingSetDrawingsNetworkAction(drawingManager, hasUserSession)
        {
            ContractIds = contractSyncIdsToDownload.ToHashSet()
        };
        
        await networkActionExecutor.Run(batchAction, ct);
        
        var downloadBatchAction =
            new GenerateBatchDrawingsDownloadDataAction(drawingManager, downloadManager, contractSyncIdsToDownload);

        await dataActionExecutor.Run(downloadBatchAction.Execute, ct);
    }


    /// <summary>
    /// Which contracts count as visible is decided entirely by the GetVisibleContracts extension.
    /// </summary>
    private static Task<List<Contract>> GetVisibleContractsAsync(DbContext dc, CancellationToken ct)
    {
        return dc.Set<Contract>()
            .GetVisibleContracts()
            .ToListAsync(ct);
    }

    private static async Task<HashSet<long>> GetContractIdsForSyncIdsAsync(
        DataContext dc,
        ICollection<long> contractSyncIds,
        CancellationToken ct)
    {
        if (contractSyncIds == null || contractSyncIds.Count == 0)
        {
            return new HashSet<long>();
        }

        // At or below the chunk size, the LINQ Contains becomes an SQL IN list. Larger inputs go
        // through a temp table filled with the IDs instead, and the later helpers follow the same
        // split.
        if (contractSyncIds.Count <= AppConstants.SqliteInChunkSize)
        {
            return await dc.Set<Contract>()
                .Where(it => it.SyncId.HasValue && contractSyncIds.Contains(it.SyncId.Value))
                .Select(it => it.Id)
                .ToHashSetAsync(ct);
        }
        
        // The temp table holds the sync IDs. The query reads the Contract table's Id column and
        // matches on its SyncId column.
        await using var scope = await dc.CreateTempTableScopeAsync("TempSelect_SustainmentDeletedContractSyncIds", contractSyncIds, ct);

        var contractTableName = dc.GetTableName(typeof(Contract));

        var ids = await scope.QueryColumnAsync<long>(
            contractTableName,
            "Id",
            "SyncId",
            ct);

        // Converting to a set collapses any duplicate IDs from the join.
        return ids.ToHashSet();
    }

    /// <summary>
    /// The temp table name is a parameter because this helper is called twice in one deletion pass.
    /// </summary>
    private static async Task<HashSet<long>> GetDrawingSetIdsForContractIdsAsync(
        DataContext dc,
        ICollection<long> contractIds,
        string tempTableName,
        CancellationToken ct)
    {
        if (contractIds == null || contractIds.Count == 0)
        {
            return new HashSet<long>();
        }

        if (contractIds.Count <= AppConstants.SqliteInChunkSize)
        {
            return await dc.Set<DrawingSetContract>()
                .Where(it => contractIds.Contains(it.ContractId))
                .Select(it => it.DrawingSetId)
                .ToHashSetAsync(ct);
        }

        await using var scope = await dc.CreateTempTableScopeAsync(tempTableName, contractIds, ct);

        var drawingSetContractTable = dc.GetTableName(typeof(DrawingSetContract));

        var ids = await scope.QueryColumnAsync<long>(
            drawingSetContractTable,
            "DrawingSetId",
            "ContractId",
            ct);

        return ids.ToHashSet();
    }

    /// <summary>
    /// Removes drawing set links for the given local contract IDs and returns the affected row
    /// count; empty or null input deletes nothing and returns 0.
    /// </summary>
    private static async Task<int> DeleteDrawingSetContractsAsync(
        DataContext dc,
        ICollection<long> contractIds,
        CancellationToken ct)
    {
        if (contractIds == null || contractIds.Count == 0)
        {
            return 0;
        }

        if (contractIds.Count <= AppConstants.SqliteInChunkSize)
        {
            // A bulk delete that runs in the database without loading the entities.
            return await dc.Set<DrawingSetContract>()
                .Where(it => contractIds.Contains(it.ContractId))
                .ExecuteDeleteWithBackoffAsync(ct);
        }

        await using var scope = await dc.CreateTempTableScopeAsync(
            "TempDelete_SustainmentDrawingSetContractIds",
            contractIds,
            ct);

        return await scope.DeleteViaJoinAsync<DrawingSetContract>(dc, "ContractId", ct);
    }

    /// <summary>
    /// Drawings with a null SyncId or null DrawingSetId are never returned. The result is a list,
    /// so duplicates are not removed.
    /// </summary>
    private static async Task<List<long>> GetDrawingSyncIdsForDrawingSetIdsAsync(
        DataContext dc,
        ICollection<long> drawingSetIds,
        CancellationToken ct)
    {
        if (drawingSetIds == null || drawingSetIds.Count == 0)
        {
            return [];
        }

        if (drawingSetIds.Count <= AppConstants.SqliteInChunkSize)
        {
            return await dc.Set<Drawing>()
                .Where(it => it.SyncId.HasValue && it.DrawingSetId.HasValue && drawingSetIds.Contains(it.DrawingSetId.Value))
                .Select(it => it.SyncId!.Value)
                .ToListAsync(ct);
        }

        await using var scope = await dc.CreateTempTableScopeAsync(
            "TempSelect_SustainmentDrawingSetIds",
            drawingSetIds,
            ct);

        var drawingTable = dc.GetTableName(typeof(Drawing));

        return await scope.QueryColumnAsync<long>(
            drawingTable,
            "SyncId",
            "DrawingSetId",
            ct);
    }

    /// <summary>
    /// Drawings with a null DrawingSetId never match, so they are not deleted by this pass.
    /// </summary>
    private static async Task<int> DeleteDrawingsForDrawingSetIdsAsync(
        DataContext dc,
        ICollection<long> drawingSetIds,
        CancellationToken ct)
    {
        if (drawingSetIds == null || drawingSetIds.Count == 0)
        {
            return 0;
        }

        if (drawingSetIds.Count <= AppConstants.SqliteInChunkSize)
        {
            return await dc.Set<Drawing>()
                .Where(it => it.DrawingSetId.HasValue && drawingSetIds.Contains(it.DrawingSetId.Value))
                .ExecuteDeleteWithBackoffAsync(ct);
        }

        await using var scope = await dc.CreateTempTableScopeAsync(
            "TempDelete_SustainmentDrawingIds",
            drawingSetIds,
            ct);

        return await scope.DeleteViaJoinAsync<Drawing>(dc, "DrawingSetId", ct);
    }

    /// <summary>
    /// Deletes drawing sets by primary key and returns the affected row count.
    /// </summary>
    private static async Task<int> DeleteDrawingSetsAsync(
        DataContext dc,
        ICollection<long> drawingSetIds,
        CancellationToken ct)
    {
        if (drawingSetIds == null || drawingSetIds.Count == 0)
        {
            return 0;
        }

        if (drawingSetIds.Count <= AppConstants.SqliteInChunkSize)
        {
            return await dc.Set<DrawingSet>()
                .Where(it => drawingSetIds.Contains(it.Id))
                .ExecuteDeleteWithBackoffAsync(ct);
        }

        await using var scope = await dc.CreateTempTableScopeAsync(
            "TempDelete_SustainmentDrawingSetIds",
            drawingSetIds,
            ct);

        return await scope.DeleteViaJoinAsync<DrawingSet>(dc, "Id", ct);
    }
    
    /// <summary>
    /// Positional record carrying the resolved scope. DoLoadDrawingsAsync deconstructs it, and the
    /// public query reads only the sync ID set.
    /// </summary>
    private sealed record DrawingDownloadScope(
        List<Contract> VisibleContracts,
        User User,
        HashSet<long> ContractSyncIdsToDownload);
}
