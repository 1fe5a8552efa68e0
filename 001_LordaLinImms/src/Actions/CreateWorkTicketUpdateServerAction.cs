/*
 * Sends a locally recorded work ticket update to the server. CommitAttachments swaps the local
 * ticket id for its server SyncId in the action and any update template, uploads the update's
 * files and saves the context. CommitUpdates posts the update; on an HTTP status error it splits
 * the update once and resends. GetHttpRequestForLogging builds the same update request for
 * logging.
 */
using System.Net.Http;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using WTUpdate = LordaLin.Imms.Client.WTUpdate;

namespace LordaLin.Imms.Actions;

public sealed class CreateWorkTicketUpdateServerAction(
    IFileManager fileManager,
    IEventBus eventBus,
    IHasUserSession hasUserSession,
    INetworkStatusMonitor networkStatusMonitor) :
    WorkTicketUpdateServerAction<WTUpdate, CreateWorkTicketUpdateSnapshot>(
        fileManager, eventBus, hasUserSession, networkStatusMonitor)
{
    protected override async Task CommitAttachments(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        // Throws InvalidOperationException when the ticket is gone, and
        // ServerUpdateRollbackRequiredException when it never received a SyncId from the server.
        var workTicket = await LoadEntityAsync(dc, ct);
        if (workTicket is null)
        {
            Logger.LogInformation("A work ticket [ID: {Id}, UUID: {Uuid}] is not found",
                Snapshot.GetEntityId(typeof(WT)), Snapshot.Action.Entity.Uuid);
            throw new InvalidOperationException(nameof(workTicket));
        }
        if (workTicket.SyncId is null)
        {
            Logger.LogInformation("A work ticket [ID: {Id}, UUID: {Uuid}] has no SyncId", workTicket.Id, workTicket.Uuid);
            throw new ServerUpdateRollbackRequiredException(AppResources.WorkTicketCreationOnTheServerFailed);
        }
        // Update requests are addressed by Action.Entity.Id, so the server id must be in place
        // before CommitUpdates or GetHttpRequestForLogging build a request.
        Snapshot.Action.Entity.Id = workTicket.SyncId.Value;
        Snapshot.Action.EntityUpdate.Wt.Id = workTicket.SyncId.Value;
        if (Snapshot.UpdateTemplate is not null)
        {
            Snapshot.UpdateTemplate.Entity.Id = workTicket.SyncId.Value;
            Snapshot.UpdateTemplate.EntityUpdate.Wt.Id = workTicket.SyncId.Value;
        }

        await ProcessUploadFilesAsync(dc, client, ct);

        // ReSharper disable once RedundantArgumentDefaultValue
        _ = await dc.SaveChangesAsync(ct);
    }

    protected override async Task CommitUpdates(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        await ProcessSnapshotFilesBeforeSendingAsync(dc, ct);

        // didSplit limits splitting to once: a failed first send triggers
        // TrySplitWorkTicketUpdateAsync, and if that returns true the loop resends; any later HTTP
        // failure, or a false split, is rethrown.
        var didSplit = false;
        while (true)
        {
            try
            {
                var response = await client.WT.Update(Snapshot.Action.Entity.Id, Snapshot.Action, ct);
                await ProcessWorkTicketResultAsync(dc, response, ct, Snapshot.Action.EntityUpdate?.Uuid);
                break;
            }
            catch (HttpStatusCodeException e)
            {
                if (didSplit || !await TrySplitWorkTicketUpdateAsync(dc, client, e, ct))
                    throw;
                didSplit = true;
            }
        }
    }

    protected override HttpRequestMessage GetHttpRequestForLogging(ImmsClient client) =>
        client.WT.NewUpdateRequest(Snapshot.Action.Entity.Id, Snapshot.Action);
}
