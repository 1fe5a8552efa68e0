/*
 * Fetches ACC drawing records from the server for a set of devices or contracts, then writes each
 * drawing's model viewer URL into the local Device table. FetchData must run before ProcessData:
 * it stores the downloaded list in deviceAccModels, which ProcessData deduplicates and then
 * releases. When both id sets are given, device sync ids win in both steps. ProcessData first sets
 * AccModelViewerUrl to NULL for every device in scope, then sets it again for each returned
 * drawing, so scoped devices with no drawing end up NULL. The UPDATE statements run in batches
 * through SqliteRetryPolicy.Default.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions.Network;

public sealed class GetDeviceAccModelsNetworkAction : AbstractTwoStepNetworkAction
{
    /// <summary>
    /// A null or empty set means that scope was not given.
    /// </summary>
    private ISet<long>? contractSyncIds;
    private ISet<long>? deviceSyncIds;

    private readonly ILogger logger;

    /// <summary>
    /// Filled by FetchData and set back to null by ProcessData; stays null if FetchData returned
    /// early or never ran.
    /// </summary>
    private List<DeviceAccDrawing_MDTO>? deviceAccModels;

    public GetDeviceAccModelsNetworkAction(ISet<long>? contractSyncIds, ISet<long>? deviceSyncIds)
    {
        this.contractSyncIds = contractSyncIds;
        this.deviceSyncIds = deviceSyncIds;
        logger = Logging.GetLogger<GetDeviceAccModelsNetworkAction>();
    }

    private bool HasContractSyncIds => contractSyncIds != null && contractSyncIds.Count > 0;
    private bool HasDeviceSyncIds => deviceSyncIds != null && deviceSyncIds.Count > 0;

    public override async Task FetchData(ImmsClient client, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(client);
        ct.ThrowIfCancellationRequested();

        // With neither scope given, nothing is requested and deviceAccModels stays null;
        // ProcessData makes the same check and also returns.
        if (!HasContractSyncIds && !HasDeviceSyncIds)
        {
            logger.LogInformation("No contract or device sync ids provided.");
            return;
        }

        var stepWatch = Stopwatch.StartNew();
        logger.LogInformation("Loading ACC drawings for {Scope}...",
            HasDeviceSyncIds ? "devices" : "contracts");

        // Starts as an empty list before the request, so a missing or empty payload leaves an
        // empty list instead of null.
        deviceAccModels = [];
        if (HasDeviceSyncIds)
        {
            var result = await client.Device.DevicesForAccViewer(
                new DeviceForAccViewerGetList { DeviceIds = deviceSyncIds!.ToHashSet() },
                ct);
            var payload = result?.Content?.Data;
            // A null result, Content or Data, or an empty list, all fail this pattern and add
            // nothing.
            if (payload is { Count: > 0 })
            {
                deviceAccModels.AddRange(result!.Content!.Data);
            }
        }
        else
        {
            var result = await client.Device.DevicesForAccViewer(
                new DeviceForAccViewerGetList { ContractIds = contractSyncIds!.ToHashSet() },
                ct);
            var payload = result?.Content?.Data;
            if (payload is { Count: > 0 })
            {
                deviceAccModels.AddRange(result!.Content!.Data);
            }
        }

        logger.LogInformation("Finished loading ACC drawings. Elapsed: {Elapsed}", stepWatch.Elapsed);
    }

    public override async Task ProcessData(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ct.ThrowIfCancellationRequested();

        if (!HasContractSyncIds && !HasDeviceSyncIds)
        {
            return;
        }

        var clearWatch = Stopwatch.StartNew();
        // Clearing runs even when the fetch returned nothing, so scoped devices lose old URLs
        // either way. This local variable hides the field of the same name.
        var deviceSyncIds = await ResolveDeviceSyncIdsForScopeAsync(dc, ct);
        await ClearDeviceAccModelViewerUrlsAsync(dc, deviceSyncIds, ct);
        logger.LogInformation("Cleared ACC model viewer URLs. Elapsed: {Elapsed}", clearWatch.Elapsed);

        if (deviceAccModels == null || deviceAccModels.Count == 0)
        {
            logger.LogInformation("No ACC drawings returned.");
            return;
        }

        // Drawing Id is matched against Device.SyncId when updating, so repeated Ids would only
        // repeat the same UPDATE; DistinctBy keeps the first of each.
        var distinctDrawings = deviceAccModels
            .DistinctBy(it => it.Id)
            .ToList();

        // Drops the reference to the full downloaded list once the distinct copy exists.
        deviceAccModels = null;

        var updateWatch = Stopwatch.StartNew();
        await UpdateDeviceAccModelViewerUrlsAsync(dc, distinctDrawings, ct);
        logger.LogInformation("Updated ACC model viewer URLs. Elapsed: {Elapsed}", updateWatch.Elapsed);
    }

    private async Task<HashSet<long>> ResolveDeviceSyncIdsForScopeAsync(DataContext dc, CancellationToken ct)
    {
        if (HasDeviceSyncIds)
        {
            return deviceSyncIds!.ToHashSet();
        }

        if (!HasContractSyncIds)
        {
            return new HashSet<long>();
        }

        var contractIds = new HashSet<long>();
        // Contract sync ids are turned into local contract primary keys one chunk at a time, and
        // the results of all chunks are merged.
        foreach (var contractSyncIdChunk in SqliteParameterChunker.Chunk(contractSyncIds!))
        {
            ct.ThrowIfCancellationRequested();
            contractIds.UnionWith(await dc.Set<Contract>()
                .Where(contract => contract.SyncId != null && contractSyncIdChunk.Contains(contract.SyncId.Value))
                .Select(contract => contract.Id)
                .ToHashSetAsync(ct));
        }

        // If no given contract sync id exists locally, no device is in scope, and the clear step
        // does nothing.
        if (contractIds.Count == 0)
        {
            return new HashSet<long>();
        }

        var scopedDeviceSyncIds = new HashSet<long>();
        foreach (var contractIdChunk in SqliteParameterChunker.Chunk(contractIds))
        {
            ct.ThrowIfCancellationRequested();
            // Selects devices linked to any contract in the chunk. Devices with a null SyncId are
            // skipped, because both UPDATEs match on SyncId.
            scopedDeviceSyncIds.UnionWith(await dc.Set<Device>()
                .Where(device => device.SyncId != null
                    && device.Contracts.Any(deviceContract => contractIdChunk.Contains(deviceContract.ContractId)))
                .Select(device => device.SyncId!.Value)
                .ToHashSetAsync(ct));
        }

        return scopedDeviceSyncIds;
    }

    private static async Task ClearDeviceAccModelViewerUrlsAsync(
        DbContext dc,
        ISet<long>? deviceSyncIds,
        CancellationToken ct)
    {
        if (deviceSyncIds == null || deviceSyncIds.Count <= 0)
        {
            return;
        }

        await CollectionMemoryHelper.ProcessInBatchesAsync(
            deviceSyncIds,
            AppConstants.SqliteInChunkSize,
            async batch =>
            {
                // Placeholder names restart for each batch: a batch of three values gives "IN
                // (@p0, @p1, @p2)". Only the names go into the SQL text; the values are bound as
                // parameters.
                var parameters = new SqliteParameter[batch.Count];
                for (var i = 0; i < batch.Count; i++)
                {
                    parameters[i] = new SqliteParameter($"@p{i}", batch[i]);
                }

                var placeholders = string.Join(", ", parameters.Select(p => p.ParameterName));
                var sql = $"UPDATE Device SET AccModelViewerUrl = NULL WHERE SyncId IN ({placeholders})";

                await SqliteRetryPolicy.Default.ExecuteAsync(
                    () => dc.Database.ExecuteSqlRawAsync(sql, parameters, ct),
                    ct);
            });
    }

    private static async Task UpdateDeviceAccModelViewerUrlsAsync(
        DbContext dc,
        IReadOnlyCollection<DeviceAccDrawing_MDTO> drawings,
        CancellationToken ct)
    {
        if (drawings == null || drawings.Count <= 0)
        {
            return;
        }

        await CollectionMemoryHelper.ProcessInBatchesAsync(
            drawings,
            AppConstants.SqliteInChunkSize,
            async batch =>
            {
                // One UPDATE per drawing. A drawing whose Id matches no local SyncId updates zero
                // rows, and a null ModelViewerUrl is stored as NULL through DBNull.Value.
                foreach (var drawing in batch)
                {
                    var parameters = new[]
                    {
                        new SqliteParameter("@url", (object?)drawing.ModelViewerUrl ?? DBNull.Value),
                        new SqliteParameter("@syncId", drawing.Id)
                    };

                    // The parameter array is built for each drawing outside the retry lambda, so
                    // every retry of that statement passes the same parameter objects.
                    await SqliteRetryPolicy.Default.ExecuteAsync(
                        () => dc.Database.ExecuteSqlRawAsync(
                            "UPDATE Device SET AccModelViewerUrl = @url WHERE SyncId = @syncId",
                            parameters,
                            ct),
                        ct);
                }
            });
    }
}
