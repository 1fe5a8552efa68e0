using System.Diagnostics;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Import;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions.Network;

/// <summary>
/// A network action that retrieves a list of assets 
/// </summary>
public sealed class GetAssetsNetworkAction : AbstractNetworkAction, INetworkAction
{
    private const string TypeName = nameof(GetAssetsNetworkAction);
    private readonly ILogger logger = Logging.GetLogger<GetAssetsNetworkAction>();

    /// <summary>
    /// Executes the network action.
    /// </summary>
    public async Task Execute(DataContext dc, ImmsClient client, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(client);
        
        Debug.Assert(!BranchBehaviors.IsUsingStreamingJsonImport);
        
        var totalWatch = Stopwatch.StartNew();
        logger.LogInformation("Executing {TypeName} ...", TypeName);
        
        var stepWatch = Stopwatch.StartNew();
        // Only assets known to the server are asked for again.
        var assetIds = await dc.Assets
            .Where(it => it.SyncId != null)
            .Select(it => it.SyncId!.Value)
            .ToHashSetAsync(ct);
        logger.LogInformation("Gathered {Count} asset ids in {Elapsed}", assetIds.Count, stepWatch.Elapsed);
        
        if (assetIds.Count == 0)
        {
            logger.LogInformation("No assets to sync ...");
            return;
        }
        
        var assetIdsData = new AssetIdsData_Dto { AssetIds = assetIds };
        
        stepWatch.Restart();
        var result = await client.Asset.Assets(assetIdsData, ct);
        logger.LogInformation("Data fetched in {Elapsed}", stepWatch.Elapsed);
        
        // Zero returned assets ends the action before anything is imported.
        if (result?.Content?.Data is not { Count: > 0 } assets)
        {
            logger.LogInformation("No assets synced ...");
            return;
        }

        stepWatch.Restart();
        var import = DataImport.NewDataModelImport(dc)
            .AddRange(assets, ct)
            .Build(ct);
        logger.LogInformation("Import created in {Elapsed}. Total Elapsed: {Elapsed2}", stepWatch.Elapsed, totalWatch.Elapsed);
        
#if ASSET_CHECKIN_COPY // another version's check-in of skipped duplicate barcodes: Asset has no barcode or transfer status here, and the client reports no skipped ids
        var skippedEarlyDuplicateBarcodeIds = result.Skipped?.GetSkippedIdsForErrorCode((int)ClientErrorStatusCode.ExactDuplicateFound) 
                                           ?? [];
        if (skippedEarlyDuplicateBarcodeIds is { Count: > 0 })
        {
            logger.LogInformation(
                "[{Count}] duplicate assets that are also early check-outs will be modified to be check-ins ..."
                , skippedEarlyDuplicateBarcodeIds.Count);

            // The SyncId!.Value access assumes skipped ids map only to local assets that have a
            // SyncId.
            var skippedAssets = await dc.Assets
                .Where(it => skippedEarlyDuplicateBarcodeIds.Contains(it.SyncId!.Value))
                .ToListAsync(ct);
            
            skippedAssets.ForEach(it =>
            {
                // These edits are tracked, not saved here; they are expected to be persisted by
                // the RunImport call below on the same context.
                it.AssetTransferStatusId = 1; // Check-In
                it.LastChanged = DateTime.Now;
            });
            
            logger.LogInformation("Applied transfer status updates to skipped assets");
        }
#endif
        
        stepWatch.Restart();
        await import.RunImport(dc, ct);
        logger.LogInformation("{TypeName} completed in {Elapsed}. Total Elapsed: {Elapsed2}", TypeName, stepWatch.Elapsed, totalWatch.Elapsed);
    }
}
