/*
 * Sends a confirmation for a locally stored asset to the server and copies the server's answer
 * back into the local database. CommitUpdates loads the asset, requires it to already have a
 * SyncId, calls the confirm endpoint, and then updates the UUID, timestamps, confirmation flag and
 * confirming user inside a single transaction. Rollback runs the base rollback and then posts a
 * local asset edit event. The logging request is built from the same entity Id and action that the
 * real call uses.
 */
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;


namespace LordaLin.Imms.Actions;

///<inheritdoc/>
public sealed class ConfirmAssetServerAction : EntityUpdateServerAction<ConfirmAssetSnapshot>
{
    public ConfirmAssetServerAction(
        IFileManager fileManager,
        IEventBus eventBus,
        IHasUserSession hasUserSession,
        INetworkStatusMonitor networkStatusMonitor
    ) : base(fileManager, eventBus, hasUserSession, networkStatusMonitor)
    {
    }

    protected override async Task CommitUpdates(
        DataContext dc,
        ImmsClient client,
        CancellationToken ct
    )
    {
        Asset? entity = await LoadEntityAsync(dc, ct);

        if (entity == null)
        {
            Logger.LogInformation("An asset [ID: {Id}, UUID: {Uuid}] is not found", Snapshot.GetEntityId(typeof(Asset)), Snapshot.Action.Entity.Uuid);
            throw new InvalidOperationException("asset");
        }

        // An asset without a SyncId was never created on the server, so there is nothing there to
        // confirm.
        if (entity.SyncId == null)
        {
            Logger.LogInformation("An asset [ID: {Id}, UUID: {Uuid}] has no SyncId", entity.Id, entity.Uuid);
            throw new InvalidOperationException(AppResources.AssetCreationOnTheServerFailed);
        }

        // The network call is made before the transaction is opened, so no database transaction is
        // held open while waiting on the server.
        var result = await client.Asset.Confirm(Snapshot.Action.Entity.Id, Snapshot.Action, ct);

        var tx = await dc.BeginTransactionAsync(ct);

        try
        {
            // Single() throws unless the response holds exactly one asset, and that exception
            // skips the save and the commit.
            var assetMdto = result.Content.Data!.Single();

            entity.Uuid = assetMdto.Uuid;

            entity.Updated = assetMdto.Updated;

            entity.LastModified = assetMdto.LastModified;

            entity.Confirmed = assetMdto.Confirmed;

            // The confirming user is matched by server SyncId, not by local Id; if no local user
            // has that SyncId, ConfirmBy becomes null.
            if (assetMdto.ConfirmBy?.Id is long confirmBySyncId)
            {
                entity.ConfirmBy = await dc
                    .Set<User>()
                    .FirstOrDefaultAsync(it => it.SyncId == confirmBySyncId, ct);
            }

            await dc.SaveChangesAsync(ct);

            await tx.CommitAsync(ct);
        }
        finally
        {
            // ReSharper disable once ConditionIsAlwaysTrueOrFalseAccordingToNullableAPIContract
            if (tx != null)
            {
                await tx.DisposeAsync();
            }
        }
    }

    public override async Task Rollback(DataContext dc, bool discarding = false, CancellationToken ct = default)
    {
        await base.Rollback(dc, discarding, ct);

        // After the base rollback, a local Edit update for this asset Id is posted so that
        // listeners can react to the restored data.
        await EventBus.Post(new UpdatesCreatedEvent([
            new UpdateActionData(
                Snapshot.GetEntityId(typeof(Asset)),
                UpdateActionType.Edit,
                UpdateActionObject.Asset,
                UpdateActionKind.Local,
                null)
        ]));
    }

    protected override HttpRequestMessage GetHttpRequestForLogging(ImmsClient client)
    {
        return client.Asset.NewConfirmRequest(Snapshot.Action.Entity.Id, Snapshot.Action);
    }

    private Task<Asset?> LoadEntityAsync(DbContext dc, CancellationToken ct)
    {
        long assetId = Snapshot.GetEntityId(typeof(Asset));

        // SingleAsync throws if no asset has this Id.
        return dc.Set<Asset>()
                 .GetAssetDetails()
                 .SingleAsync(it => it.Id == assetId, ct);
    }
}
