/*
 * Removes locally stored assets that the server reports as deleted, in two steps. FetchData asks
 * the Asset client for deleted ids, optionally only those after UpdatedAfter, and keeps them in
 * assetIds. ProcessData then batch-deletes Asset rows by those sync ids. ProcessData only sees
 * what an earlier FetchData stored, and does nothing while the list is empty.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions.Network;

public class GetDeletedAssetsNetworkAction : AbstractTwoStepNetworkAction
{
    public GetDeletedAssetsNetworkAction()
    {
    }

    private const string TypeName = nameof(GetDeletedAssetsNetworkAction);

    public long? UpdatedAfter { get; init; }

    private IList<long> assetIds = [];

    public override async Task FetchData(ImmsClient client, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(client);
        ct.ThrowIfCancellationRequested();

        var assetIdsResult = await client.Asset.EntityDeletedIds(UpdatedAfter, ct);
        // A null response, content or data list leaves an empty list rather than null.
        assetIds = assetIdsResult?.Content?.Data == null
            ? []
            : [.. assetIdsResult.Content.Data];
    }

    public override async Task ProcessData(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ct.ThrowIfCancellationRequested();

        if (!assetIds.Any()) return;

        Logger.LogInformation("{TypeName} deleting {AssetIdsCount} assets"
            , TypeName, assetIds.Count);

        await dc.BatchDeleteObjectsBySyncIdsAsync<Asset>(assetIds, ct: ct);
    }
}
