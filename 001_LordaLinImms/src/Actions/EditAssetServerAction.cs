/*
 * Sends a queued asset edit to the server and applies the reply locally. CommitAttachments writes
 * the asset's server SyncId into the snapshot entity and processes custom fields. CommitUpdates
 * and the logging request both address the server by that entity ID. CommitUpdates then reconciles
 * the local row inside a transaction.
 */
namespace LordaLin.Imms.Actions;

public sealed class EditAssetServerAction(
    IFileManager fileManager,
    IEventBus eventBus,
    IHasUserSession hasUserSession,
    INetworkStatusMonitor networkStatusMonitor
) : AssetEditServerAction<AssetEdit, EditAssetSnapshot>(fileManager, eventBus, hasUserSession, networkStatusMonitor)
{
    protected override async Task CommitAttachments(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        Asset asset = await LoadEntityAsync(dc, ct);
        // Without a SyncId the asset has no server counterpart, so the edit cannot be addressed.
        if (!asset.SyncId.HasValue)
            throw new InvalidOperationException("asset.SyncId");

        Snapshot.Action.Entity.Id = asset.SyncId.Value;
                
        // custom fields
        await ProcessCustomFieldsAsync(dc, client, ct);
        await dc.SaveChangesAsync(ct);
    }

    protected override async Task CommitUpdates(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        await ProcessSnapshotFilesBeforeSendingAsync(dc, ct);

        var r = await client.Asset.Edit(Snapshot.Action.Entity.Id, Snapshot.Action, ct);

        await using var tx = await dc.BeginTransactionAsync(ct);

        // Detaching every tracked entity makes the reload below read the current stored row
        // instead of a stale instance.
        dc.ChangeTracker.Clear();
        Asset asset = await LoadEntityAsync(dc, ct);

        // if the returned dataset is empty, the asset is deleted
        // otherwise try to update the asset
        if (r.Content.Data.Count == 0)
        {
            dc.Remove(asset);
        }
        else
        {
            await ProcessResultEntityAsync(dc, asset, r.Content.Data.Single(), ct);
        }

        await dc.SaveChangesAsync(ct);
        await tx.CommitAsync(ct);
    }

    protected override HttpRequestMessage GetHttpRequestForLogging(ImmsClient client)
    {
        // Builds the same request as the edit call, only for logging.
        return client.Asset.NewEditRequest(Snapshot.Action.Entity.Id, Snapshot.Action);
    }
}
