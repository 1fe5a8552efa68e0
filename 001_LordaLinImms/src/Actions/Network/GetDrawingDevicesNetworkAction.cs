using System.Collections.Immutable;
using System.Diagnostics;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions.Network;

/// <summary>
/// Fetches the drawing and device links from the server first. The second step replaces the
/// matching local rows and their child rows.
/// </summary>
public class GetDrawingDevicesNetworkAction : AbstractTwoStepNetworkAction
{
    readonly ISet<long> contractSyncIds;
    readonly ISet<long> drawingSyncIds;
    HttpResult<MobileListResult<DrawingAssembly_MDTO>>? result;

    public ISet<long> DeviceSyncIds { get; init; }


    public ISet<long> DrawingSyncIds { get; } = new HashSet<long>();

    public GetDrawingDevicesNetworkAction(ISet<long> contractSyncIds, ISet<long> drawingSyncIds)
    {
        this.contractSyncIds = contractSyncIds;
        this.drawingSyncIds = drawingSyncIds;
        // At least one filter is needed. Otherwise the delete would match no filter and the
        // request would have no scope.
        if (contractSyncIds is not { Count: > 0 } && drawingSyncIds is not { Count: > 0 })
        {
            throw new InvalidOperationException("At least one contract sync id or drawing sync id is required.");
        }
    }

    public override async Task FetchData(ImmsClient client, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(client);
        ct.ThrowIfCancellationRequested();
        var stepWatch = Stopwatch.StartNew();
        Logger.LogInformation("Loading devices for drawings ...");
        result = await client.Drawing.DevicesForDrawingsMapList(new DevicesForDrawingsData
        {
            ContractIds = contractSyncIds,
            DrawingIds = drawingSyncIds,
            SkipDependencies = true,
        }, ct);
        Logger.LogInformation("Finished loading devices for drawings. Elapsed: {Elapsed}", stepWatch.Elapsed);
    }

    public override async Task ProcessData(Data.DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        if (result == null)
        {
            throw new InvalidOperationException(nameof(result));
        }
        ct.ThrowIfCancellationRequested();
        var totalWatch = Stopwatch.StartNew();
        try
        {
            // When the server returns nothing, the matching local rows are still removed, so an
            // empty answer clears the chosen contracts or drawings.
            if (result?.Content?.Data == null || result.Content.Data.Any() == false)
            {
                await using var tx = await dc.BeginTransactionAsync(ct);
                await DoRemoveDrawingAssembliesForProvidedContractsAsync(dc, ct);
                await tx.CommitAsync(ct);
                Logger.LogInformation("No devices for drawings data received.");
                return;
            }

            // A drawing and device pair the server sends more than once is kept only once. The
            // first occurrence wins.
            var drawingAssemblies = result.Content.Data.DistinctBy(it => new
            {
                DrawingId = it.Drawing.Id,
                DeviceId = it.Device.Id,
            }).ToList();

            // DeviceSyncIds is optional. When it is null or empty, all devices are kept.
            if (DeviceSyncIds is { Count: > 0 })
            {
                drawingAssemblies = drawingAssemblies
                    .Where(it => DeviceSyncIds.Contains(it.Device.Id))
                    .ToList();
            }

            // Releases the response once the rows have been taken from it. A second ProcessData
            // call then throws.
            result = null;
            // New rows are numbered after the current highest local Id. For example, with a
            // maximum of 40 and three rows, the rows get 41, 42 and 43. An empty table gives null,
            // so numbering starts at 1.
            var key = await dc.Set<Data.Entities.DrawingAssembly>().Select(it => (long?)it.Id).MaxAsync(ct) ?? 0L;
            foreach (var ca in drawingAssemblies)
            {
                ca.Id = ++key;
            }

            // Only drawings that still have rows after the device filter are recorded.
            DrawingSyncIds.UnionWith(drawingAssemblies.Select(drawingAssembly => drawingAssembly.Drawing.Id));
            // The delete runs as the importer's before-import step, so the old rows are removed
            // just before the new ones are added.
            var import = Data.Import.DataImport.NewDataModelImport(dc)
                .RunBeforeImport(DoRemoveDrawingAssembliesForProvidedContractsAsync)
                .AddRange(drawingAssemblies, ct)
                .Build(ct);
            Logger.LogInformation("Start Drawing Assembly import ...");
            await import.RunImport(dc, ct);
        }
        finally
        {
            Logger.LogInformation("Finish Drawing Assembly import... Elapsed: {Elapsed}", totalWatch.Elapsed);
            // Runs in finally, so the row count is logged even when the import fails or is
            // cancelled.
            var count = await dc.Set<Data.Entities.DrawingAssembly>().CountAsync(ct);
            Logger.LogInformation("Current Drawing Assembly Count: {Count}", count);
        }
    }

    async Task DoRemoveDrawingAssembliesForProvidedContractsAsync(Data.DataContext dc, CancellationToken ct)
    {
        var filterByContractId = contractSyncIds is { Count: > 0 };
        var filterByDrawingId = drawingSyncIds is { Count: > 0 };
        var deletedCount = 0;
        // With both filters, every pair of contract chunk and drawing chunk is queried, so a row
        // is deleted only when both its contract and its drawing were requested.
        if (filterByContractId && filterByDrawingId)
        {
            foreach (var contractSyncIdChunk in SqliteParameterChunker.Chunk(contractSyncIds))
            {
                foreach (var drawingSyncIdChunk in SqliteParameterChunker.Chunk(drawingSyncIds))
                {
                    ct.ThrowIfCancellationRequested();
                    deletedCount += await RemoveDrawingAssembliesForChunkAsync(dc, contractSyncIdChunk, drawingSyncIdChunk, ct);
                }
            }
        }
        else if (filterByContractId)
        {
            foreach (var contractSyncIdChunk in SqliteParameterChunker.Chunk(contractSyncIds))
            {
                ct.ThrowIfCancellationRequested();
                deletedCount += await RemoveDrawingAssembliesForChunkAsync(dc, contractSyncIdChunk, null, ct);
            }
        }
        else if (filterByDrawingId)
        {
            foreach (var drawingSyncIdChunk in SqliteParameterChunker.Chunk(drawingSyncIds))
            {
                ct.ThrowIfCancellationRequested();
                deletedCount += await RemoveDrawingAssembliesForChunkAsync(dc, null, drawingSyncIdChunk, ct);
            }
        }

        Logger.LogInformation("Deleted {Count} Drawing Assemblies", deletedCount);
    }

    static async Task<int> RemoveDrawingAssembliesForChunkAsync(Data.DataContext dc,
        ISet<long>? contractSyncIdChunk, ISet<long>? drawingSyncIdChunk, CancellationToken ct)
    {
#if DRAWING_ASSEMBLY_TREE_COPY // other version: its DrawingAssembly rows carry ContractSyncId, DrawingSyncId and ParentSyncId; here a row is a device placed on a drawing
        // Each chunk's base rows are selected by contract and/or drawing, then the recursion pulls
        // in every row whose ParentSyncId points at an already selected Id, so children are
        // deleted with their parents. A filter flag of 0 makes its IN clause always true, so it is
        // ignored.
        const string recursiveSql = """
            with recursive affected(Id) as (
                select Id
                from "DrawingAssembly"
                where (@filterByContractId = 0 or ContractSyncId in @contractSyncIds)
                  and (@filterByDrawingId = 0 or DrawingSyncId in @drawingSyncIds)

                union all

                select ch.Id
                from "DrawingAssembly" ch
                join affected a on ch.ParentSyncId = a.Id
            )
            select distinct Id
            from affected;
            """;
        var ids = await SqliteQueryHelper.ToResultsWithIntegerParameters<long>(
            dc.Database.GetDbConnection(),
            recursiveSql,
            [
                ("@filterByContractId", contractSyncIdChunk is { Count: > 0 } ? 1 : 0),
                ("@filterByDrawingId", drawingSyncIdChunk is { Count: > 0 } ? 1 : 0),
            ],
            cmd =>
            {
                cmd.Parameters.Add(SqliteQueryHelper.CreateInParameter(
                    cmd,
                    "@contractSyncIds",
                    contractSyncIdChunk is { Count: > 0 } ? contractSyncIdChunk : ImmutableArray<long>.Empty));
                cmd.Parameters.Add(SqliteQueryHelper.CreateInParameter(
                    cmd,
                    "@drawingSyncIds",
                    drawingSyncIdChunk is { Count: > 0 } ? drawingSyncIdChunk : ImmutableArray<long>.Empty));
            });
#else
        // A row belongs to a contract through its device's contracts and to a drawing through its
        // drawing; an empty or missing chunk is no filter.
        var contractIds = contractSyncIdChunk is { Count: > 0 } ? contractSyncIdChunk.ToList() : null;
        var drawingIds = drawingSyncIdChunk is { Count: > 0 } ? drawingSyncIdChunk.ToList() : null;
        var ids = await dc.Set<Data.Entities.DrawingAssembly>()
            .Where(it => contractIds == null || it.Device.Contracts.Any(c => contractIds.Contains(c.Contract.SyncId ?? 0)))
            .Where(it => drawingIds == null || drawingIds.Contains(it.Drawing.SyncId ?? 0))
            .Select(it => it.Id)
            .ToListAsync(ct);
#endif

        // No matching rows means there is nothing to delete.
        if (ids.Count == 0)
        {
            return 0;
        }
        return await SqliteQueryHelper.ExecuteNonQueryWithRetryAsync(dc, async scopedDc =>
        {
            // The delete runs through the scoped context that the retry helper passes in, not
            // through dc.
            var idsToDelete = scopedDc.Set<Data.Entities.DrawingAssembly>().Where(x => ids.Contains(x.Id));
            return await scopedDc.Set<Data.Entities.DrawingAssembly>().Where(x => idsToDelete.Contains(x)).ExecuteDeleteAsync(ct);
        }, ct: ct);
    }

    protected override void Dispose(bool disposing)
    {
        if (!disposing)
        {
            return;
        }
        result?.Dispose();
    }
}
