/*
 * Sends a queued case edit to the server and reconciles the local database with the reply.
 * CommitAttachments replaces the snapshot's entity id with the local case's server SyncId, fills
 * in a blank case number and processes custom fields. CommitUpdates rewrites snapshot file
 * references and posts the SREdit using that entity id. It then clears the tracker, reloads the
 * case inside a transaction and applies the returned DTO. GetHttpRequestForLogging builds the same
 * edit request for logging.
 */
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;

public sealed class CreateCaseEditServerAction(IFileManager fileManager, IEventBus eventBus, IHasUserSession hasUserSession, LordaLin.Imms.Client.INetworkStatusMonitor networkStatusMonitor) :
    CaseUpdateServerAction<SREdit, EditCaseSnapshot>(fileManager, eventBus, hasUserSession, networkStatusMonitor)
{
    protected override async Task CommitAttachments(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        var entity = await LoadEntityAsync(dc, ct);

        if (entity == null)
        {
            Logger.LogInformation("A case [ID: {Id}, UUID: {Uuid}] is not found", Snapshot.GetEntityId(typeof(SR)), Snapshot.Action.Entity.Uuid);
            throw new InvalidOperationException("@case");
        }

        // A case without a SyncId has no server record that an edit could address, so the action
        // fails with the creation-failure message.
        if (entity.SyncId == null)
        {
            Logger.LogInformation("A case [ID: {Id}, UUID: {Uuid}] has no SyncId", entity.Id, entity.Uuid);
            throw new InvalidOperationException(AppResources.CaseCreationOnTheServerFailed);
        }

        // From here the snapshot addresses the server record rather than the local row;
        // CommitUpdates and GetHttpRequestForLogging both use this Id as the route id.
        Snapshot.Action.Entity.Id = entity.SyncId.Value;

        // A number already present in the snapshot is kept; only a blank or whitespace number is
        // taken from the local case.
        if (string.IsNullOrWhiteSpace(Snapshot.Action.Entity.Number))
        {
            Snapshot.Action.Entity.Number = entity.Number;
        }

        await ProcessCustomFieldsAsync(dc, client, ct);

        await dc.SaveChangesAsync(ct);
    }

    protected override async Task CommitUpdates(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        //// Should be executed before committing local chages to update references
        await ProcessSnapshotFilesBeforeSendingAsync(dc, ct);
        
        var result = await client.SR.Edit(Snapshot.Action.Entity.Id, Snapshot.Action, ct);

        var tx = await dc.BeginTransactionAsync(ct);

        try
        {
            //// Remove old tracked entities.
            dc.ChangeTracker.Clear();

            // If the case was deleted locally while the request was in flight, nothing is saved
            // and the transaction is disposed without a commit.
            var entity = await LoadEntityAsync(dc, ct);

            if (entity != null)
            {
                // Single throws unless the reply carries exactly one case DTO.
                var entityDto = result.Content.Data.Single();

                await ProcessResultEntityAsync(dc, entity, entityDto, ct);
                await dc.SaveChangesAsync(ct);
                await tx.CommitAsync(ct);
            }
        }
        finally
        {
            //// Not sure why but Rollback not needed.
            if (tx != null)
            {
                await tx.DisposeAsync();
            }
        }
    }

    protected override HttpRequestMessage GetHttpRequestForLogging(ImmsClient client)
    {
        return client.SR.NewEditRequest(Snapshot.Action.Entity.Id, Snapshot.Action);
    }
}
