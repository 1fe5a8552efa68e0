/*
 * Pulls drawing sets and drawings for the requested contracts from the server into the local
 * database, then removes local rows the server no longer returns. Execute chooses between two
 * fetch paths using a branch flag. The streaming path imports in chunks as items arrive, while the
 * traditional path buffers every batch and runs one import. Both paths gather the returned drawing
 * set sync ids, each set's contract sync ids and the returned drawing sync ids, and pass them to
 * ReconcileDeletedDrawingDataAsync. That step prunes contract links and drawing sets first, then
 * drawings, all in one transaction, and only after commit hands the collected drawing sync id
 * batches to the drawing manager.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Import;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;
using System.Collections.Immutable;

namespace LordaLin.Imms.Actions.Network;

/// <summary>
/// Network action that retrieves and synchronizes drawing sets and their associated drawings from the server to the
/// local data context.
/// </summary>
/// <remarks>This action is typically used to synchronize drawing sets and drawings for multiple contracts in
/// batches, reducing network load and improving performance for large data sets.</remarks>
public class GetDrawingSetDrawingsNetworkAction : AbstractNetworkAction, INetworkAction
{
    /// <summary>
    /// Passed as associatedReferenceObject on both drawing requests so each drawing arrives with
    /// its drawing set attached; the streaming path then clears that nested set's contracts before
    /// the drawing import.
    /// </summary>
    private static readonly ISet<string> AssociatedReferenceObject = ImmutableHashSet.Create(
        MetadataEntities.DrawingSet);

    /// <summary>
    /// Receives each collected batch of drawing sync ids, but only after the reconciliation
    /// transaction has committed.
    /// </summary>
    private readonly IDrawingManager drawingManager;
    /// <summary>
    /// Used to load the current user; when no user is found, both deletion passes return without
    /// removing anything.
    /// </summary>
    private readonly IHasUserSession hasUserSession;

    /// <summary>
    /// Both dependencies are required; a null argument throws ArgumentNullException here, at
    /// construction, rather than failing later inside Execute.
    /// </summary>
    public GetDrawingSetDrawingsNetworkAction(IDrawingManager drawingManager, IHasUserSession hasUserSession)
    {
        this.drawingManager = drawingManager ?? throw new ArgumentNullException(nameof(drawingManager));
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
    }

    /// <summary>
    /// Gets or sets the set of contract identifiers used to filter query results.
    /// </summary>
    /// <remarks>When this property is set, only data associated with the specified contract identifiers
    /// will be returned.</remarks>
    public ISet<long> ContractIds { get; init; }
    public ISet<long> LoadedContractSyncIds { get; init; }

    public async Task Execute(DataContext dc, ImmsClient client, CancellationToken ct = default)
    {
        try
        {
            if (Logger.IsEnabled(LogLevel.Information))
            {
                Logger.LogInformation(
                    "Executing GetDrawingSetDrawingsNetworkAction for {ContractCount} contract(s)",
                    ContractIds?.Count);
            }
            // Times only the chosen fetch-and-reconcile path; if that path throws, the completion
            // message below is never logged.
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            // A null or empty ContractIds returns before any request is made, which is why later
            // reconciliation code reads ContractIds without a null check.
            if (ContractIds is null || ContractIds.Count == 0)
            {
                if (Logger.IsEnabled(LogLevel.Information))
                {
                    Logger.LogInformation("No contract ids provided, skipping retrieval of drawing sets and drawings.");
                }
                return;
            }

            // The streaming path bounds memory by importing every chunkSize items, while the
            // traditional path keeps every batch's DTOs in lists and runs a single import at the
            // end.
            if (BranchBehaviors.IsUsingStreamingJsonImport)
            {
                await ExecuteStreamingAsync(dc, client, ct);
            }
            else
            {
                await ExecuteTraditionalAsync(dc, client, ct);
            }

            stopwatch.Stop();
            if (Logger.IsEnabled(LogLevel.Information))
            {
                Logger.LogInformation(
                    "GetDrawingSetDrawingsNetworkAction completed in {Elapsed} for {ContractCount} contract(s)",
                    stopwatch.Elapsed,
                    ContractIds?.Count);
            }
        }
        catch (Exception ex) when (Logger.IsEnabled(LogLevel.Error))
        {
            // The exception filter only decides whether the failure gets logged: with Error
            // logging off the filter is false and the exception propagates unlogged, and with it
            // on the failure is logged and the bare throw rethrows it with its stack intact.
            Logger.LogError(
                ex,
                "GetDrawingSetDrawingsNetworkAction failed for {ContractCount} contract(s): {ContractIds}",
                ContractIds?.Count,
                ContractIds is null ? "none" : string.Join(", ", ContractIds.OrderBy(id => id)));
            throw;
        }
    }

    /// <summary>
    /// For each contract batch, drawing sets are streamed and imported, the remaining set chunk is
    /// flushed, and only then are that batch's drawings streamed, so the batch's sets are in the
    /// database before its drawings are imported. Counters, builders and the returned-id
    /// collections are locals shared by the closures below.
    /// </summary>
    private async Task ExecuteStreamingAsync(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        // ResolveChunkSize picks the number of items per import from the configured
        // ImportChunkSize and 10000; with a chunk size of 10000, 25000 streamed drawings run as
        // imports of 10000, 10000 and a final 5000.
        int chunkSize = StreamingImportHelper.ResolveChunkSize(
            BranchBehaviors.ImportChunkSize,
            10000,
            nameof(GetDrawingSetDrawingsNetworkAction));

        IDataImportBuilder<IClassCode> drawingSetBuilder = DataImport.NewDataModelImport(dc);
        // Drawings use a targeted import, which FlushDrawingChunkAsync casts to
        // TargetedDataModelImport; if Build returned any other type, that cast would throw
        // InvalidCastException.
        IDataImportBuilder<IClassCode> drawingBuilder = DataImport.NewTargetedDataModelImport(dc, "drawing streaming import");
        int drawingSetChunkCount = 0;
        int drawingChunkCount = 0;
        int drawingSetChanges = 0;
        int drawingChanges = 0;
        int drawingSetCount = 0;
        int drawingCount = 0;
        // Filled while items stream in and read by reconciliation after all batches: set sync ids,
        // each set's contract sync ids, and drawing sync ids.
        HashSet<long> returnedDrawingSetSyncIds = new();
        Dictionary<long, HashSet<long>> returnedDrawingSetContractSyncIds = new();
        HashSet<long> returnedDrawingSyncIds = new();

        // Runs the pending set chunk, adds its change count, swaps in a fresh builder and resets
        // the pending count; with nothing pending it returns without building, so repeated calls
        // do nothing.
        async Task FlushDrawingSetChunkAsync()
        {
            if (drawingSetChunkCount == 0)
            {
                return;
            }

            IDataImport import = drawingSetBuilder.Build(ct);
            drawingSetChanges += await import.RunImport(dc, ct);
            drawingSetBuilder = DataImport.NewDataModelImport(dc);
            drawingSetChunkCount = 0;
        }

        // Same pattern as the set flush, except StreamingImportHelper first checks that the
        // targeted import is supported.
        async Task FlushDrawingChunkAsync()
        {
            if (drawingChunkCount == 0)
            {
                return;
            }

            TargetedDataModelImport import = (TargetedDataModelImport)drawingBuilder.Build(ct);
            StreamingImportHelper.EnsureTargetedImportSupported(import);
            drawingChanges += await import.RunImport(dc, ct);
            drawingBuilder = DataImport.NewTargetedDataModelImport(dc, "drawing streaming import");
            drawingChunkCount = 0;
        }

        // ContractIds is split into batches of at most MaxGetRequestParameterCount ids, and each
        // batch makes one set request and one drawing request.
        await CollectionMemoryHelper.ProcessInBatchesAsync(
            ContractIds,
            AppConstants.MaxGetRequestParameterCount,
            async batch =>
            {
                HashSet<long> contractIds = batch.ToHashSet();
                // The builder is passed as a lambda because it captures the variable: each call
                // reads drawingSetBuilder anew, so once a flush replaces it the helper gets the
                // new builder.
                int newDrawingSetCount = await StreamingImportHelper.FetchAndImportStreamingAsync<DrawingSet_DTO>(
                    client,
                    () => client.DrawingSet.NewAllEntitiesRequest(contractIds),
                    () => drawingSetBuilder,
                    returnedDrawingSetSyncIds,
                    async drawingSet =>
                    {
                        RecordReturnedDrawingSet(drawingSet, returnedDrawingSetSyncIds, returnedDrawingSetContractSyncIds);
                        // The chunk count triggers a flush at chunkSize and is reset by it, while
                        // the total count only feeds the final log message.
                        drawingSetChunkCount++;
                        drawingSetCount++;
                        if (drawingSetChunkCount >= chunkSize)
                        {
                            await FlushDrawingSetChunkAsync();
                        }
                    },
                    ct).ConfigureAwait(false);
                if (newDrawingSetCount == 0)
                {
                    Logger.LogDebug("No drawing sets returned for contract batch.");
                }
                // Flushes the set chunk even when it is below chunkSize, so this batch's sets are
                // imported before any of its drawings are requested.
                await FlushDrawingSetChunkAsync();

                // The last argument routes each drawing through
                // RemoveDrawingSetContractsImportedByDrawingSetPass, so the set nested in a
                // drawing carries no contract links into the drawing import; the set pass above is
                // the one that records them.
                int newDrawingCount = await StreamingImportHelper.FetchAndImportStreamingAsync<Drawing_MDTO>(
                    client,
                    () => client.Drawing.NewAllEntitiesRequest(
                        contractIds,
                        associatedReferenceObject: AssociatedReferenceObject),
                    () => drawingBuilder,
                    null,
                    async drawing =>
                    {
                        // Drawing sync ids are recorded here for reconciliation; where the set
                        // pass gave the helper returnedDrawingSetSyncIds, this pass gives it null.
                        returnedDrawingSyncIds.Add(drawing.Id);
                        drawingChunkCount++;
                        drawingCount++;
                        if (drawingChunkCount >= chunkSize)
                        {
                            await FlushDrawingChunkAsync();
                        }
                    },
                    ct,
                    null,
                    RemoveDrawingSetContractsImportedByDrawingSetPass).ConfigureAwait(false);
                if (newDrawingCount == 0)
                {
                    Logger.LogDebug("No drawings returned for contract batch.");
                }
            });

        // The per-batch flushes leave no pending sets, so the first call normally does nothing;
        // the drawing flush imports the remainder below chunkSize, which can hold drawings from
        // several batches.
        await FlushDrawingSetChunkAsync();
        await FlushDrawingChunkAsync();
        // Runs only after all imports, so reconciliation sees every id returned across all
        // batches.
        await ReconcileDeletedDrawingDataAsync(
            dc,
            returnedDrawingSyncIds,
            returnedDrawingSetSyncIds,
            returnedDrawingSetContractSyncIds,
            ct);

        Logger.LogInformation(
            "Streamed {DrawingSetCount} drawing set(s). Import changes: {Changes}",
            drawingSetCount,
            drawingSetChanges);
        Logger.LogInformation(
            "Streamed {DrawingCount} drawing(s). Import changes: {Changes}",
            drawingCount,
            drawingChanges);
    }

    /// <summary>
    /// Setting Contracts to null means the nested set brings no contract links into the drawing
    /// import; a drawing without a drawing set is left unchanged.
    /// </summary>
    private static void RemoveDrawingSetContractsImportedByDrawingSetPass(Drawing_MDTO drawing)
    {
        if (drawing.DrawingSet is not null)
        {
            drawing.DrawingSet.Contracts = null;
        }
    }

    /// <summary>
    /// Buffers every batch and imports once at the end, adding sets to the builder before drawings.
    /// Each set's contract sync ids are recorded only after the import, from the buffered DTOs.
    /// </summary>
    private async Task ExecuteTraditionalAsync(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        List<DrawingSet_DTO> drawingSets = new();
        List<Drawing_DTO> drawings = new();
        HashSet<long> returnedDrawingSetSyncIds = new();

        await CollectionMemoryHelper.ProcessInBatchesAsync(ContractIds, AppConstants.MaxGetRequestParameterCount, async batch =>
        {
            HashSet<long> contractIds = batch.ToHashSet();
            // Each HttpResult is disposed once its ids and data have been copied into the lists.
            using (HttpResult<MobileListResult<DrawingSet_DTO>> drawingSetsResult = await client.DrawingSet.AllEntities(
                contractIds,
                ct: ct))
            {
                // Ids and Data are read separately: a sync id present in Ids with no DTO in Data
                // counts as returned but gets no contract entry, so
                // ShouldDeleteDrawingSetContractLink keeps all of its local links.
                if (drawingSetsResult.Content?.Ids is not null)
                {
                    returnedDrawingSetSyncIds.UnionWith(drawingSetsResult.Content.Ids);
                }
                if (drawingSetsResult.Content?.Data is not null)
                {
                    drawingSets.AddRange(drawingSetsResult.Content.Data);
                }
            }

            using (HttpResult<MobileListResult<Drawing_MDTO>> drawingsResult =
                await client.Drawing.AllEntities(
                    contractIds,
                    associatedReferenceObject: AssociatedReferenceObject,
                    ct: ct))
            {
                if (drawingsResult.Content?.Data is not null)
                {
                    drawings.AddRange(drawingsResult.Content.Data);
                }
            }
        });

        IDataImportBuilder<IClassCode> builder = DataImport.NewDataModelImport(dc)
            .AddRange(drawingSets, ct: ct)
            .AddRange(drawings, ct: ct);

        Logger.LogInformation("Import created.");
        await builder.Build(ct).RunImport(dc, ct);

        Dictionary<long, HashSet<long>> returnedDrawingSetContractSyncIds = new();
        foreach (DrawingSet_DTO drawingSet in drawingSets)
        {
            RecordReturnedDrawingSet(drawingSet, returnedDrawingSetSyncIds, returnedDrawingSetContractSyncIds);
        }

        // drawings.GetIdsSet() supplies the returned drawing ids that the streaming path collects
        // item by item.
        await ReconcileDeletedDrawingDataAsync(
            dc,
            drawings.GetIdsSet(),
            returnedDrawingSetSyncIds,
            returnedDrawingSetContractSyncIds,
            ct);
    }

    /// <summary>
    /// Sets are handled first and drawings second, both in one transaction. If either step or the
    /// commit throws, finally disposes the uncommitted transaction, which rolls it back, and the
    /// exception propagates. The drawing manager is then never called, so it only ever receives ids
    /// from a committed deletion.
    /// </summary>
    private async Task ReconcileDeletedDrawingDataAsync(
        DataContext dc,
        ISet<long> returnedDrawingSyncIds,
        ISet<long> returnedDrawingSetSyncIds,
        IReadOnlyDictionary<long, HashSet<long>> returnedDrawingSetContractSyncIds,
        CancellationToken ct)
    {
        // Collects sync id lists from both passes; the drawing manager receives them only after
        // the commit succeeds.
        List<List<long>> drawingFileCleanupBatches = new();
        IDbContextTransaction tx = await dc.BeginTransactionAsync(ct);
        try
        {
            await RemoveDeletedDrawingSetsAsync(
                dc,
                returnedDrawingSetSyncIds,
                returnedDrawingSetContractSyncIds,
                drawingFileCleanupBatches,
                ct);
            await RemoveDeletedDrawingsAsync(
                dc,
                returnedDrawingSyncIds,
                returnedDrawingSetSyncIds,
                drawingFileCleanupBatches,
                ct);
            await tx.CommitAsync(ct);
        }
        finally
        {
            await tx.DisposeAsync();
        }

        // One Remove call per collected list, in the order the lists were added: drawings under
        // deleted sets first, then individually deleted drawings.
        foreach (List<long> batch in drawingFileCleanupBatches)
        {
            drawingManager.Remove(batch);
        }
    }

    /// <summary>
    /// Reference drawings are eligible for deletion only when the user is not on the mobile
    /// production load type, matching the filter RemoveDeletedDrawingSetsAsync applies to sets.
    /// </summary>
    private async Task RemoveDeletedDrawingsAsync(
        DataContext dc,
        ISet<long> returnedDrawingSyncIds,
        ISet<long> returnedDrawingSetSyncIds,
        ICollection<List<long>> drawingFileCleanupBatches,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        ArgumentNullException.ThrowIfNull(returnedDrawingSyncIds);

        User user = await dc.GetUserAsync(hasUserSession, ct);
        if (user is null)
        {
            return;
        }

        int totalDeleted = await RemoveDeletedDrawingsForReturnedDrawingSetsAsync(
            dc,
            returnedDrawingSyncIds,
            returnedDrawingSetSyncIds,
            !user.MobileProductionLoadType(),
            drawingFileCleanupBatches,
            ct);
        if (totalDeleted == 0)
        {
            Logger.LogInformation("No deleted drawings were required to be removed");
        }
    }

    /// <summary>
    /// Only drawings whose set sync id is among the returned sets are checked; drawings under a set
    /// the server did not return are not removed here. Example: returned set 7 locally holds
    /// drawings 100, 101 (IsReference) and 102, and the server returned only 100; with
    /// includeReferenceDrawings false only 102 is deleted, and with it true both 101 and 102 are.
    /// </summary>
    private async Task<int> RemoveDeletedDrawingsForReturnedDrawingSetsAsync(
        DataContext dc,
        ISet<long> returnedDrawingSyncIds,
        IEnumerable<long> returnedDrawingSetSyncIds,
        bool includeReferenceDrawings,
        ICollection<List<long>> drawingFileCleanupBatches,
        CancellationToken ct)
    {
        List<long> matchingDrawingSyncIds = new();
        // Ordered and chunked by SqliteInChunkSize so each Contains list translated to SQL stays
        // within that size.
        foreach (long[] drawingSetSyncIdBatch in returnedDrawingSetSyncIds
            .Order()
            .Chunk(AppConstants.SqliteInChunkSize))
        {
            ct.ThrowIfCancellationRequested();
            HashSet<long> drawingSetSyncIdSet = drawingSetSyncIdBatch.ToHashSet();

            IQueryable<Drawing> drawingQuery = dc.Set<Drawing>()
                .Where(drawing => drawing.SyncId != null
                    && drawing.DrawingSet.SyncId != null
                    && drawingSetSyncIdSet.Contains(drawing.DrawingSet.SyncId.Value));

            // Projects to two columns so full Drawing entities are not materialized; the
            // returned-id and reference filters then run in memory.
            List<DrawingCandidate> drawingCandidates = await drawingQuery
                .Select(drawing => new DrawingCandidate(
                    drawing.SyncId!.Value,
                    drawing.SyncStatus))
                .ToListAsync(ct);

            matchingDrawingSyncIds.AddRange(drawingCandidates
                .Where(drawing => !returnedDrawingSyncIds.Contains(drawing.SyncId)
                    && (includeReferenceDrawings || !drawing.SyncStatus.HasFlag(DataSyncStatus.IsReference)))
                .Select(drawing => drawing.SyncId));
        }

        return await DeleteDrawingsInBatchesAsync(dc, matchingDrawingSyncIds, drawingFileCleanupBatches, ct);
    }

    /// <summary>
    /// Candidates are every local set with a sync id, except IsReference sets when the user is on
    /// the mobile production load type, so those users keep their reference sets. The query uses
    /// AsNoTracking because only Id and SyncId are read.
    /// </summary>
    private async Task RemoveDeletedDrawingSetsAsync(
        DataContext dc,
        ISet<long> returnedDrawingSetSyncIds,
        IReadOnlyDictionary<long, HashSet<long>> returnedDrawingSetContractSyncIds,
        ICollection<List<long>> drawingFileCleanupBatches,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        ArgumentNullException.ThrowIfNull(returnedDrawingSetSyncIds);
        ArgumentNullException.ThrowIfNull(returnedDrawingSetContractSyncIds);

        User user = await dc.GetUserAsync(hasUserSession, ct);
        if (user is null)
        {
            return;
        }

        IQueryable<DrawingSet> drawingSetQuery = dc.Set<DrawingSet>()
            .AsNoTracking()
            .Where(drawingSet => drawingSet.SyncId != null);
        if (user.MobileProductionLoadType())
        {
            drawingSetQuery = drawingSetQuery
                .Where(drawingSet => !drawingSet.SyncStatus.HasFlag(DataSyncStatus.IsReference));
        }

        List<DrawingSetCandidate> candidates = await drawingSetQuery
            .Select(drawingSet => new DrawingSetCandidate(
                drawingSet.Id,
                drawingSet.SyncId!.Value))
            .ToListAsync(ct);

        int totalDeleted = await ReconcileDrawingSetContractsAndDeleteOrphansAsync(
            dc,
            candidates,
            returnedDrawingSetSyncIds,
            returnedDrawingSetContractSyncIds,
            drawingFileCleanupBatches,
            ct);
        if (totalDeleted == 0)
        {
            Logger.LogInformation("No deleted drawing sets were required to be removed");
        }
    }

    /// <summary>
    /// Contract links are pruned first, and set deletion is then decided from the links that
    /// remain: a candidate is deleted when none of its links survive, including a candidate that
    /// had no links at all. Example: ContractIds is {5, 6}, the local set with sync id 40 is linked
    /// to contracts 5 and 9, and the server did not return 40. The link to 5 is deleted, the link
    /// to 9 survives, and the set stays; had it been linked only to 5, the set would be deleted
    /// too.
    /// </summary>
    private async Task<int> ReconcileDrawingSetContractsAndDeleteOrphansAsync(
        DataContext dc,
        IReadOnlyCollection<DrawingSetCandidate> candidates,
        ISet<long> returnedDrawingSetSyncIds,
        IReadOnlyDictionary<long, HashSet<long>> returnedDrawingSetContractSyncIds,
        ICollection<List<long>> drawingFileCleanupBatches,
        CancellationToken ct)
    {
        // Loads every link in the table, not only those of candidates; the remaining links are
        // then computed in memory from this list minus the deleted ids.
        List<DrawingSetContractLink> contractLinks = await dc.Set<DrawingSetContract>()
            .AsNoTracking()
            .Select(link => new DrawingSetContractLink(
                link.Id,
                link.DrawingSetId,
                link.Contract!.SyncId))
            .ToListAsync(ct);

        Dictionary<long, long> candidateSyncIds = candidates.ToDictionary(
            candidate => candidate.Id,
            candidate => candidate.SyncId);

        bool ShouldDeleteContractLink(DrawingSetContractLink link)
        {
            return ShouldDeleteDrawingSetContractLink(
                link,
                candidateSyncIds,
                returnedDrawingSetSyncIds,
                returnedDrawingSetContractSyncIds);
        }

        HashSet<long> contractLinkIdsToDelete = contractLinks
            .Where(ShouldDeleteContractLink)
            .Select(link => link.Id)
            .ToHashSet();

        await DeleteDrawingSetContractLinksInBatchesAsync(dc, contractLinkIdsToDelete, ct);

        HashSet<long> drawingSetIdsWithRemainingLinks = contractLinks
            .Where(link => !contractLinkIdsToDelete.Contains(link.Id))
            .Select(link => link.DrawingSetId)
            .ToHashSet();

        HashSet<long> drawingSetIdsToDelete = candidates
            .Where(candidate => !drawingSetIdsWithRemainingLinks.Contains(candidate.Id))
            .Select(candidate => candidate.Id)
            .ToHashSet();

        int totalDeleted = await DeleteDrawingSetsInBatchesAsync(
            dc,
            drawingSetIdsToDelete,
            drawingFileCleanupBatches,
            ct);
        return totalDeleted;
    }

    /// <summary>
    /// Links with a null contract sync id, or whose set is not a candidate, are kept. For a set the
    /// server returned, a link is removed when the set's returned contracts lack it; a returned set
    /// recorded with null Contracts has an empty entry, so all of its links go. For a set that was
    /// not returned, only links to contracts in this request's ContractIds are removed, and links
    /// to other contracts are left alone.
    /// </summary>
    private bool ShouldDeleteDrawingSetContractLink(
        DrawingSetContractLink link,
        IReadOnlyDictionary<long, long> candidateSyncIds,
        ISet<long> returnedDrawingSetSyncIds,
        IReadOnlyDictionary<long, HashSet<long>> returnedDrawingSetContractSyncIds)
    {
        if (link.ContractSyncId is not long contractSyncId
            || !candidateSyncIds.TryGetValue(link.DrawingSetId, out long drawingSetSyncId))
        {
            return false;
        }

        return returnedDrawingSetSyncIds.Contains(drawingSetSyncId)
            ? returnedDrawingSetContractSyncIds.TryGetValue(
                drawingSetSyncId,
                out HashSet<long> returnedContractSyncIds)
                && !returnedContractSyncIds.Contains(contractSyncId)
            : ContractIds.Contains(contractSyncId);
    }

    /// <summary>
    /// Works in chunks of 500 ids; the return value counts the ids passed in, not rows reported by
    /// the delete.
    /// </summary>
    private async Task<int> DeleteDrawingsInBatchesAsync(
        DataContext dc,
        IEnumerable<long> drawingSyncIds,
        ICollection<List<long>> drawingFileCleanupBatches,
        CancellationToken ct)
    {
        int totalDeleted = 0;
        foreach (long[] batch in drawingSyncIds.Order().Chunk(500))
        {
            ct.ThrowIfCancellationRequested();
            List<long> batchList = batch.ToList();
            await DeleteDrawingBatchAsync(dc, batchList, drawingFileCleanupBatches, ct);
            totalDeleted += batchList.Count;
        }

        return totalDeleted;
    }

    private static async Task DeleteDrawingBatchAsync(
        DataContext dc,
        List<long> drawingSyncIdsToDelete,
        ICollection<List<long>> drawingFileCleanupBatches,
        CancellationToken ct)
    {
        if (drawingSyncIdsToDelete.Count == 0)
        {
            return;
        }

        // The list is added to the cleanup batches only after the delete call has returned.
        await dc.BatchDeleteObjectsBySyncIdsAsync<Drawing>(drawingSyncIdsToDelete, ct: ct);
        drawingFileCleanupBatches.Add(drawingSyncIdsToDelete);
    }

    /// <summary>
    /// Counts the set ids handed to the delete; RemoveDeletedDrawingSetsAsync uses the total only
    /// for its "none removed" log.
    /// </summary>
    private async Task<int> DeleteDrawingSetsInBatchesAsync(
        DataContext dc,
        IReadOnlyCollection<long> drawingSetIds,
        ICollection<List<long>> drawingFileCleanupBatches,
        CancellationToken ct)
    {
        int totalDeleted = 0;
        foreach (long[] batch in drawingSetIds.Order().Chunk(AppConstants.SqliteInChunkSize))
        {
            ct.ThrowIfCancellationRequested();
            HashSet<long> drawingSetIdBatch = batch.ToHashSet();
            await DeleteDrawingSetBatchAsync(dc, drawingSetIdBatch, drawingFileCleanupBatches, ct);
            totalDeleted += drawingSetIdBatch.Count;
        }

        return totalDeleted;
    }

    /// <summary>
    /// Runs before set deletion, and in-memory remaining-link computation excludes the same ids.
    /// </summary>
    private static async Task DeleteDrawingSetContractLinksInBatchesAsync(
        DataContext dc,
        IReadOnlyCollection<long> drawingSetContractIds,
        CancellationToken ct)
    {
        foreach (long[] batch in drawingSetContractIds.Order().Chunk(AppConstants.SqliteInChunkSize))
        {
            ct.ThrowIfCancellationRequested();
            await dc.BatchDeleteObjectsByIdsAsync<DrawingSetContract>(batch.ToHashSet(), ct: ct);
        }
    }

    /// <summary>
    /// An entry is created for every recorded set even when Contracts is null. Repeated calls for
    /// the same set union their contracts, so a set returned with contract 5 in one batch and 205
    /// in another ends with {5, 205}. Links whose Contract is null are skipped.
    /// </summary>
    private static void RecordReturnedDrawingSet(
        DrawingSet_DTO drawingSet,
        ISet<long> returnedDrawingSetSyncIds,
        IDictionary<long, HashSet<long>> returnedDrawingSetContractSyncIds)
    {
        returnedDrawingSetSyncIds.Add(drawingSet.Id);
        if (!returnedDrawingSetContractSyncIds.TryGetValue(drawingSet.Id, out HashSet<long> contractSyncIds))
        {
            contractSyncIds = new HashSet<long>();
            returnedDrawingSetContractSyncIds.Add(drawingSet.Id, contractSyncIds);
        }

        if (drawingSet.Contracts is not null)
        {
            contractSyncIds.UnionWith(drawingSet.Contracts
                .Where(link => link.Contract is not null)
                .Select(link => link.Contract!.Id));
        }
    }

    /// <summary>
    /// The sync ids of drawings under these sets are queried before the set delete runs and go to
    /// file cleanup; an empty result adds no list.
    /// </summary>
    private static async Task DeleteDrawingSetBatchAsync(
        DataContext dc,
        ISet<long> drawingSetIdsToDelete,
        ICollection<List<long>> drawingFileCleanupBatches,
        CancellationToken ct)
    {
        if (drawingSetIdsToDelete.Count == 0)
        {
            return;
        }

        List<long> drawingSyncIdsToDelete = await dc.Set<Drawing>()
            .Where(drawing => drawing.SyncId != null && drawing.DrawingSetId != null
                && drawingSetIdsToDelete.Contains(drawing.DrawingSetId!.Value))
            .Select(drawing => drawing.SyncId!.Value)
            .ToListAsync(ct);
        if (drawingSyncIdsToDelete.Count > 0)
        {
            drawingFileCleanupBatches.Add(drawingSyncIdsToDelete);
        }

        await dc.BatchDeleteObjectsByIdsAsync<DrawingSet>(drawingSetIdsToDelete, ct: ct);
    }

    /// <summary>
    /// A lightweight DTO for the two columns needed during reconciliation,
    /// populated via database-side projection so the full entity is never
    /// loaded into memory.
    /// </summary>
    private sealed record DrawingSetCandidate(
        long Id,
        long SyncId);

    /// <summary>
    /// Lightweight DTO for drawing reconciliation — avoids loading full
    /// <see cref="Drawing"/> entities when only two columns are needed for the diff.
    /// </summary>
    private sealed record DrawingCandidate(
        long SyncId,
        DataSyncStatus SyncStatus);

    /// <summary>
    /// ContractSyncId is nullable because the linked contract's sync id can be null;
    /// ShouldDeleteDrawingSetContractLink never deletes such a link.
    /// </summary>
    private sealed record DrawingSetContractLink(
        long Id,
        long DrawingSetId,
        long? ContractSyncId);
}
