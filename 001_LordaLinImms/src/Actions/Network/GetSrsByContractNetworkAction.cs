/*
 * Downloads the service requests (SRs) of one contract from the server and imports them into the
 * local data context. Execute uses the chunked streaming path when the branch setting is on and
 * the client serializes JSON, and falls back to one full request when the helper judges a
 * streaming failure recoverable. Streaming imports each chunk on its own, clearing relations that
 * are present in the payload and detaching unsupported ones, which are restored afterwards. Work
 * ticket sync ids are tracked across chunks so that each ticket is cleaned only once. On full
 * loads, local SRs of the contract that are missing from the response are deleted afterwards:
 * after streaming, or in RunBeforeImport for the single response.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Client.Extensions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Import;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Utilities.DataLoader;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions.Network;

public sealed class GetSrsByContractNetworkAction : AbstractNetworkAction
{
    /// <summary>
    /// The category filter, updatedAfter and the loader type are sent with the request, and
    /// updatedAfter and the loader type also decide whether stale SRs may be deleted.
    /// </summary>
    private ISet<long>? categoryIds;
    private long? updatedAfter;
    private DataLoaderType? dataLoaderType;
    private readonly long contractId;
    private const string TypeName = nameof(GetSrsByContractNetworkAction);
    /// <summary>
    /// Holds the non-streaming response between fetch and import so that RunBeforeImport can read
    /// it.
    /// </summary>
    private HttpResult<MobileListResult<SR_MDTO>>? result;

    public GetSrsByContractNetworkAction(long contractId, ISet<long>? categoryIds, long? updatedAfter, DataLoaderType? dataLoaderType)
    {
        this.categoryIds = categoryIds;
        this.updatedAfter = updatedAfter;
        this.dataLoaderType = dataLoaderType;

        // A zero contract id is rejected because every request and every stale-SR query filters on
        // it.
        if (contractId == default)
        {
            throw new ArgumentNullException(nameof(contractId));
        }

        this.contractId = contractId;
    }

    public async Task Execute(DataContext dc, ImmsClient client, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(client);
        ct.ThrowIfCancellationRequested();

        var totalWatch = System.Diagnostics.Stopwatch.StartNew();
        Logger.LogInformation("Executing ...");

        // Use streaming JSON import if branch setting is enabled and using JsonDtoSerializer
        if (LordaLin.Imms.Utilities.BranchBehaviors.IsUsingStreamingJsonImport && client.DtoSerializer is JsonDtoSerializer)
        {
            try
            {
                await ExecuteStreamingAsync(dc, client, ct);
                Logger.LogInformation("Completed. Elapsed: {Elapsed}", totalWatch.Elapsed);
                return;
            }
            catch (Exception ex) when (StreamingImportHelper.ShouldFallbackToNonStreaming(ex, ct))
            {
                Logger.LogWarning(ex, "Streaming fetch failed, falling back to non-streaming");
            }
        }

        // Original non-streaming approach
        result = await client.SR.AllEntities(
            new HashSet<long> { this.contractId },
            null, categoryIds, updatedAfter, null,
            includeExtendedInfo: true, ct: ct);

        await ImportDataAsync(dc, result, ct);
        // Clearing result releases the response once imported, so Dispose has nothing left to
        // dispose on this path.
        result = null;

        Logger.LogInformation("Completed. Elapsed: {Elapsed}", totalWatch.Elapsed);
    }

    /// <summary>
    /// Streaming import for large SR datasets.
    /// Processes each chunk immediately to minimize memory usage.
    /// </summary>
    private async Task ExecuteStreamingAsync(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        // 10000 is passed to the helper as the fallback chunk size.
        var chunkSize = StreamingImportHelper.ResolveChunkSize(BranchBehaviors.ImportChunkSize, 10000, TypeName);

        int totalChanges = 0;
        // These sets live across all chunk callbacks: allSrSyncIds feeds the final stale deletion,
        // and the cleaned sets remember which work tickets have already had their relations
        // cleared.
        var allSrSyncIds = new HashSet<long>();
        var cleanedReturnedWorkTicketTaskSyncIds = new HashSet<long>();
        var cleanedWorkTicketAssigneeSyncIds = new HashSet<long>();
        var cleanedWorkTicketTaskSyncIds = new HashSet<long>();
        var cleanedWorkTicketFormTaskSyncIds = new HashSet<long>();

        var count = await StreamingImportHelper.FetchDataChunksStreamingAsync<SR_MDTO>(
                client,
                () => client.SR.NewAllEntitiesRequest(
                    new HashSet<long> { contractId },
                    null, categoryIds, updatedAfter, null,
                    includeExtendedInfo: true),
                chunkSize,
                async chunk =>
                {
                    // Wrapping the chunk as a list result lets the support helpers treat it like a
                    // full response.
                    var chunkResult = new MobileListResult<SR_MDTO>
                    {
                        Data = [.. chunk],
                        Ids = chunk.Select(sr => sr.Id).ToHashSet()
                    };
                    allSrSyncIds.UnionWith(chunkResult.Ids);

                    // The cleanup plan is built from the payload before unsupported relations are
                    // detached and references are normalized.
                    var cleanupPlan = SrDetailsRefreshImportSupport.BuildEssentialSrRelationCleanupPlan(chunkResult, true);
                    var detachedRelations = SrDetailsRefreshImportSupport.DetachUnsupportedTargetedRelations(chunkResult);
                    SrDetailsRefreshPayloadSanitizer.NormalizeReferencedObjects(chunkResult);
                    var returnedWorkTicketSyncIds = GetReturnedWorkTicketSyncIds(chunkResult);
                    // Example: chunk 1 returns tickets {5,7} and chunk 2 returns {7,9}. Chunk 2
                    // cleans only {9}; cleaning 7 again would delete the task rows that chunk 1
                    // just imported for it.
                    var workTicketSyncIdsToClean = returnedWorkTicketSyncIds
                        .Except(cleanedReturnedWorkTicketTaskSyncIds)
                        .ToHashSet();
                    cleanedReturnedWorkTicketTaskSyncIds.UnionWith(workTicketSyncIdsToClean);
                    cleanupPlan = FilterWorkTicketCleanupPlan(
                        cleanupPlan,
                        cleanedWorkTicketAssigneeSyncIds,
                        cleanedWorkTicketTaskSyncIds,
                        cleanedWorkTicketFormTaskSyncIds);

                    // The flag is set before removal starts, so the finally block still restores
                    // detached relations if removal or the import throws partway.
                    var unsupportedRelationsRemoved = false;
                    try
                    {
                        unsupportedRelationsRemoved = SrDetailsRefreshImportSupport.HasDetachedRelations(detachedRelations);
                        await SrDetailsRefreshImportSupport.RemoveUnsupportedTargetedRelationsAsync(dc, detachedRelations, ct);

                        var chunkImport = DataImport
                            .NewTargetedDataModelImport(dc, "SR streaming import")
                            .RunBeforeImport(async (dc, ct) =>
                            {
                                // These deletions run inside the chunk's import, before the
                                // chunk's data is added.
                                await SrDetailsRefreshImportSupport.RemoveEssentialRelationsPresentInPayloadAsync(dc, cleanupPlan, ct);
                                await DeleteReturnedWorkTicketTaskRelationsAsync(dc, workTicketSyncIdsToClean, ct);
                            })
                            .AddRange(chunkResult.Data, ct)
                            .Build(ct);
                        totalChanges += await chunkImport.RunImport(dc, ct);
                    }
                    finally
                    {
                        if (unsupportedRelationsRemoved)
                        {
                            // CancellationToken.None lets the restore run even when ct is already
                            // cancelled.
                            await SrDetailsRefreshImportSupport.RestoreUnsupportedTargetedRelationsAsync(dc, detachedRelations, CancellationToken.None);
                        }
                    }
                },
                ct).ConfigureAwait(false);

        // When nothing was streamed, stale deletion is skipped, so an empty response never wipes
        // the contract's local SRs.
        if (count == 0)
        {
            Logger.LogWarning("{TypeName} returned no data (streaming).", TypeName);
            return;
        }

        await DeleteMissingContractSrsAsync(dc, allSrSyncIds, ct);
        Logger.LogInformation("{TypeName} streamed {Count} SRs. Import changes: {Changes}", TypeName, count, totalChanges);
    }

    private async Task DeleteMissingContractSrsAsync(
        DataContext dc,
        ISet<long> returnedSrSyncIds,
        CancellationToken ct)
    {
        // Category and incremental (updatedAfter) loads return only part of the contract, so SRs
        // absent from them are not stale.
        if (dataLoaderType == DataLoaderType.ByCategory || updatedAfter != null || returnedSrSyncIds.Count == 0)
        {
            return;
        }

        await DeleteMissingContractSrsBySyncIdsAsync(dc, returnedSrSyncIds, ct);
    }

    /// <summary>
    /// Deletes task and form-task rows under the given work tickets that carry a sync id or a
    /// non-default sync status, so purely local rows in Default status survive.
    /// </summary>
    private static async Task DeleteReturnedWorkTicketTaskRelationsAsync(
        DataContext dc,
        ISet<long> workTicketSyncIds,
        CancellationToken ct)
    {
        if (workTicketSyncIds.Count == 0)
        {
            return;
        }

        // Chunking keeps each IN list within AppConstants.SqliteInChunkSize parameters.
        foreach (var chunk in workTicketSyncIds.Chunk(AppConstants.SqliteInChunkSize))
        {
            ct.ThrowIfCancellationRequested();
            var chunkWorkTicketSyncIds = chunk.ToHashSet();

            await dc.Set<TaskWT>()
                .Where(it => it.Wt.SyncId.HasValue && chunkWorkTicketSyncIds.Contains(it.Wt.SyncId.Value))
                .Where(it => it.SyncId != null || it.SyncStatus != DataSyncStatus.Default)
                .ExecuteDeleteWithBackoffAsync(ct);

            await dc.Set<WTFormTask>()
                .Where(it => it.WtId != null && it.Wt.SyncId.HasValue && chunkWorkTicketSyncIds.Contains(it.Wt.SyncId.Value))
                .Where(it => it.SyncId != null || it.SyncStatus != DataSyncStatus.Default)
                .ExecuteDeleteWithBackoffAsync(ct);
        }
    }

    /// <summary>
    /// Collects the ids of the returned work tickets; null SRs, null tickets and non-positive ids
    /// are skipped.
    /// </summary>
    private static HashSet<long> GetReturnedWorkTicketSyncIds(MobileListResult<SR_MDTO>? result)
    {
        var workTicketSyncIds = new HashSet<long>();
        if (result?.Data == null)
        {
            return workTicketSyncIds;
        }

        foreach (var sr in result.Data)
        {
            if (sr?.WorkTickets == null)
            {
                continue;
            }

            foreach (var workTicket in sr.WorkTickets)
            {
                if (workTicket != null && workTicket.Id > 0)
                {
                    workTicketSyncIds.Add(workTicket.Id);
                }
            }
        }

        return workTicketSyncIds;
    }

    private static SrDetailsRefreshImportSupport.EssentialSrRelationCleanupPlan FilterWorkTicketCleanupPlan(
        SrDetailsRefreshImportSupport.EssentialSrRelationCleanupPlan cleanupPlan,
        ISet<long> cleanedWorkTicketAssigneeSyncIds,
        ISet<long> cleanedWorkTicketTaskSyncIds,
        ISet<long> cleanedWorkTicketFormTaskSyncIds)
    {
        // Each relation kind has its own cleaned set, so a ticket cleared for assignees can still
        // be cleared for tasks in a later chunk.
        var workTicketSyncIdsWithAssignees = GetFirstSeenWorkTicketRelationSyncIds(
            cleanupPlan.WorkTicketSyncIdsWithAssignees,
            cleanedWorkTicketAssigneeSyncIds);
        var workTicketSyncIdsWithTasks = GetFirstSeenWorkTicketRelationSyncIds(
            cleanupPlan.WorkTicketSyncIdsWithTasks,
            cleanedWorkTicketTaskSyncIds);
        var workTicketSyncIdsWithFormTasks = GetFirstSeenWorkTicketRelationSyncIds(
            cleanupPlan.WorkTicketSyncIdsWithFormTasks,
            cleanedWorkTicketFormTaskSyncIds);

        return cleanupPlan with
        {
            WorkTicketSyncIdsWithAssignees = workTicketSyncIdsWithAssignees,
            WorkTicketSyncIdsWithTasks = workTicketSyncIdsWithTasks,
            WorkTicketSyncIdsWithFormTasks = workTicketSyncIdsWithFormTasks
        };
    }

    private static long[] GetFirstSeenWorkTicketRelationSyncIds(
        IReadOnlyCollection<long> workTicketSyncIds,
        ISet<long> cleanedWorkTicketSyncIds)
    {
        if (workTicketSyncIds.Count == 0)
        {
            return [];
        }

        // Add returns true only the first time an id is added, so the filter also records it.
        // Example: cleaned {3} and input [3,4,4] give [4]. This relies on ToArray enumerating
        // exactly once.
        return workTicketSyncIds.Where(cleanedWorkTicketSyncIds.Add).ToArray();
    }

    protected override async Task RunBeforeImport(DataContext dc, CancellationToken ct)
    {
        // The null-forgiving access assumes result was set by Execute before import. Relation
        // cleanup runs on every load, before the checks for pruning.
        await result!.RemoveEssentialSrRelationsAsync(dc, ct);
        if (dataLoaderType == DataLoaderType.ByCategory || updatedAfter != null || result?.Content?.Data == null)
        {
            return;
        }

        // The ids are the server sync ids of the returned SRs, which are matched against local
        // SyncId below.
        var returnedSrSyncIds = result.Content.Data.GetIdsSet();
        if (returnedSrSyncIds.Count == 0)
        {
            return;
        }

        await DeleteMissingContractSrsBySyncIdsAsync(dc, returnedSrSyncIds, ct);
    }

    private async Task DeleteMissingContractSrsBySyncIdsAsync(
        DataContext dc,
        ISet<long> returnedSrSyncIds,
        CancellationToken ct)
    {
        // Only the contract's SRs that have a sync id are loaded, so local SRs that were never
        // synced are never treated as stale.
        var localSrs = await dc.Set<SR>()
            .AsNoTracking()
            .Where(sr => sr.SyncId.HasValue && sr.Contract.SyncId.HasValue && sr.Contract.SyncId.Value == contractId)
            .Select(sr => new LocalContractSrIdentity(sr.Id, sr.SyncId!.Value))
            .ToListAsync(ct);

        if (localSrs.Count == 0)
        {
            return;
        }

        // Example: local sync ids {10,11,12} and returned {10,12}; only the SR with sync id 11 is
        // deleted, by its local Id.
        var staleLocalSrIds = localSrs
            .Where(sr => !returnedSrSyncIds.Contains(sr.SyncId))
            .Select(sr => sr.Id)
            .ToArray();

        if (staleLocalSrIds.Length == 0)
        {
            return;
        }

        foreach (var chunk in staleLocalSrIds.Chunk(AppConstants.SqliteInChunkSize))
        {
            ct.ThrowIfCancellationRequested();
            var staleLocalSrIdsForChunk = chunk.ToHashSet();

            // The delete is filtered by local primary key, which is taken from the projection
            // above.
            await dc.Set<SR>()
                .Where(sr => staleLocalSrIdsForChunk.Contains(sr.Id))
                .ExecuteDeleteWithBackoffAsync(ct);
        }
    }

    /// <summary>
    /// Disposes a response that is still held, for example when the import threw before result was
    /// cleared.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            result?.Dispose();
        }
    }

    /// <summary>
    /// A projection holding just the local key and the server sync id, which is all the stale check
    /// needs.
    /// </summary>
    private readonly record struct LocalContractSrIdentity(long Id, long SyncId);
}
