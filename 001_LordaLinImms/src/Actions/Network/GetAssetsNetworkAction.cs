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
        // Barcodes are upper-cased before sending, so the request does not depend on the letter
        // case stored locally.
        var hexs = await dc.Assets
            .Select(it => it.AssetBarcode.String.ToUpper())
            .ToListAsync(ct);
        logger.LogInformation("Gathered {Count} asset barcodes in {Elapsed}", hexs.Count, stepWatch.Elapsed);
        
        if (hexs.Count == 0)
        {
            logger.LogInformation("No assets to sync ...");
            return;
        }
        
        var assetIdsData = new AssetIdsData_Dto { AssetIdentifier = [.. hexs] };
        var requestFactory = () => client.Asset.NewAssetsRequest(assetIdsData);
        
        stepWatch.Restart();
        // Client errors for individual ids are skipped and reported in result.Skipped instead of
        // failing the whole request.
        var result = await client.StreamListAndSkipOnClientErrorsAsync(requestFactory, ct);
        logger.LogInformation("Data fetched in {Elapsed}", stepWatch.Elapsed);
        
        // Zero returned assets ends the action before the duplicate handling below, so skipped
        // duplicates are left unchanged when nothing else came back.
        if (result?.Data is not { Count: > 0 } assets)
        {
            logger.LogInformation("No assets synced ...");
            return;
        }

        stepWatch.Restart();
        var import = DataImport.NewDataModelImport(dc)
            .AddRange(assets, ct)
            .Build(ct);
        logger.LogInformation("Import created in {Elapsed}. Total Elapsed: {Elapsed2}", stepWatch.Elapsed, totalWatch.Elapsed);
        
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
        
        stepWatch.Restart();
        await import.RunImport(dc, ct);
        logger.LogInformation("{TypeName} completed in {Elapsed}. Total Elapsed: {Elapsed2}", TypeName, stepWatch.Elapsed, totalWatch.Elapsed);
    }
}
