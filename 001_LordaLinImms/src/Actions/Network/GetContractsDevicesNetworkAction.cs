/*
 * Requests service records for a set of device sync ids and imports them into the local
 * DataContext. The request can also be narrowed to SR categories and a status. Execute takes one
 * of two paths. It uses a streaming import of SR_MDTO items when the branch flag is on and the
 * client uses the JSON serializer. Otherwise it makes one buffered ContractsDevices call and
 * passes the result to ImportDataAsync. If StreamingImportHelper accepts a streaming failure as a
 * reason to fall back, the same buffered call runs instead.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;
using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace LordaLin.Imms.Actions.Network;

public sealed class GetContractsDevicesNetworkAction : AbstractNetworkAction, INetworkAction
{
    public GetContractsDevicesNetworkAction(
        HashSet<long> deviceSyncIds,
        HashSet<long> srCategorySyncIds,
        SRForContractsAndDevicesGetListSRStatus status = SRForContractsAndDevicesGetListSRStatus.All)
    {
        // Only the device set is required; srCategorySyncIds may be null, which later means no
        // category filter.
        ArgumentNullException.ThrowIfNull(deviceSyncIds);

        this.deviceSyncIds = deviceSyncIds;
        this.srCategorySyncIds = srCategorySyncIds;
        this.status = status;
    }

    private const string TypeName = nameof(GetContractsDevicesNetworkAction);

    private readonly HashSet<long> deviceSyncIds;
    private readonly HashSet<long> srCategorySyncIds;
    private readonly SRForContractsAndDevicesGetListSRStatus status;

    public async Task Execute(DataContext dc, ImmsClient client, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(client);
        ct.ThrowIfCancellationRequested();

        var totalWatch = Stopwatch.StartNew();
        Logger.LogInformation("Executing {TypeName} ...", TypeName);

        // A null or empty category set both become a null SrCategoryIds, so either way no category
        // filter is sent.
        var config = new SRForContractsAndDevicesGetList
        {
            DeviceIds = deviceSyncIds,
            SrCategoryIds = srCategorySyncIds?.Count > 0 ? srCategorySyncIds : null,
            Status = status
        };

        // Determine if streaming should be used
        bool useStreaming = BranchBehaviors.IsUsingStreamingJsonImport &&
                           client.DtoSerializer is JsonDtoSerializer;

        if (useStreaming)
        {
            try
            {
                // The request is passed as a factory so the streaming import creates it itself,
                // and the import gets CancellationToken.None, so ct is not passed on to it.
                await ImportDataStreamingAsync<SR_MDTO>(
                    dc, client, 
                    () => client.SR.NewContractsDevicesRequest(config), 
                    CancellationToken.None);
            }
            catch (Exception ex) when (StreamingImportHelper.ShouldFallbackToNonStreaming(ex, ct))
            {
                Logger.LogWarning(ex, "Streaming fetch failed, falling back to non-streaming");
                var result = await client.SR.ContractsDevices(config, ct);
                // A missing response, content or data list counts as no results and imports
                // nothing.
                if (result?.Content?.Data != null)
                {
                    await ImportDataAsync(dc, result, CancellationToken.None);
                }
                else
                {
                    Logger.LogInformation("No results found for {TypeName} (fallback)", TypeName);
                }
            }
        }
        else
        {
            var result = await client.SR.ContractsDevices(config, ct);
            if (result?.Content?.Data != null)
            {
                await ImportDataAsync(dc, result, CancellationToken.None);
            }
            else
            {
                Logger.LogInformation("No results found for {TypeName}", TypeName);
            }
        }

        Logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, totalWatch.Elapsed);
    }
}
