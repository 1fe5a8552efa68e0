/*
 * Sends a locally recorded asset creation to the server and writes the server's reply back into
 * the local database. CommitUpdates posts the snapshot's create action, then reloads the asset and
 * applies the returned record in one local transaction before committing. CommitAttachments
 * processes custom fields and saves them separately.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Actions.Queue;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;

public sealed class CreateAssetServerAction : AssetEditServerAction<AssetCreate, CreateAssetSnapshot>
{
    public CreateAssetServerAction(
        IFileManager fileManager,
        IEventBus eventBus,
        IHasUserSession hasUserSession,
        INetworkStatusMonitor networkStatusMonitor
    ) : base(fileManager, eventBus, hasUserSession, networkStatusMonitor)
    {
    }

    protected override async Task CommitAttachments(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        await ProcessCustomFieldsAsync(dc, client, ct);
        await dc.SaveChangesAsync(ct);
    }

    protected override async Task CommitUpdates(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        // The server call runs before the transaction opens, so a failed request leaves the local
        // database untouched.
        var result = await client.Asset.Create(Snapshot.Action, ct);

        Logger.LogInformation("Asset creation [ID: {Id}, UUID: {Uuid}]: starting save transaction",
            Snapshot.GetEntityId(typeof(global::LordaLin.Imms.Data.Entities.Asset)), Snapshot.Action.Entity.Uuid);

        await using var tx = await dc.BeginTransactionAsync(ct);

        // Clearing tracked entities makes the next load read the stored row rather than a cached
        // instance.
        dc.ChangeTracker.Clear();

        var asset = await LoadEntityAsync(dc, ct);

        // Single() throws unless the response holds exactly one record.
        await ProcessResultEntityAsync(dc, asset, result.Content.Data.Single(), ct);

        Logger.LogInformation("Asset creation [ID: {Id}, UUID: {Uuid}, SyncID: {SyncId}]: setting SyncId ", asset.Id, asset.Uuid, asset.SyncId);

        await dc.SaveChangesAsync(ct);

        await tx.CommitAsync(ct);

        Logger.LogInformation("Asset creation [ID: {Id}, UUID: {Uuid}]: transaction commited", asset.Id, asset.Uuid);
    }

    protected override global::System.Net.Http.HttpRequestMessage GetHttpRequestForLogging(ImmsClient client)
        => client.Asset.NewCreateRequest(Snapshot.Action);
}
