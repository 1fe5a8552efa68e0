/*
 * Sends a queued follow-up SR assignment for a PM task to the server and records the result
 * locally. CommitUpdates puts server ids into the snapshot, uploads snapshot files and calls the
 * PM task update endpoint. In a fresh transaction it then copies the returned timestamps onto the
 * task and processes the update record. GetHttpRequestForLogging builds the same request for
 * logging.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions;

public sealed class SetPmTaskFollowupSrServerAction : PmTaskUpdateServerAction<PMTaskSetFollowupSR, SetPmTaskFollowupSrSnapshot>
{
    public SetPmTaskFollowupSrServerAction(IFileManager fileManager, IEventBus eventBus, IHasUserSession hasUserSession, INetworkStatusMonitor networkStatusMonitor)
        : base(fileManager, eventBus, hasUserSession, networkStatusMonitor)
    {
    }

    protected override async Task CommitUpdates(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        var task = await LoadPmTaskAsync(dc, ct);

        // A task no longer in the local database ends the commit quietly, without contacting the
        // server.
        if (task == null)
        {
            return;
        }
        if (task.SyncId == null)
        {
            Logging.GetLogger(GetType()).LogInformation("A task [Id: {Id}, UUID: {Uuid}] has no SyncId", task.Id, task.Uuid);

            throw new InvalidOperationException("task.SyncId");
        }

        // An Id of 0 means the SR had no SyncId when the local action ran, so there is no server
        // case to link and the commit fails.
        var followupSrId = Snapshot.Action.Entity.FollowupSR?.Id ?? 0;

        if (followupSrId == 0)
        {
            this.Logger.LogInformation("A follow-up case cannot be resolved for task [ID: {Id}, UUID: {Uuid}, FollowupSrId: {FollowupSrId}, SnapshotFollowupSrId: {SnapshotFollowupSrId}]",
                task.Id, task.Uuid, task.FollowupSrId, Snapshot.Action.Entity.FollowupSR?.Id);

            throw new InvalidOperationException(AppResources.CaseCreationOnTheServerFailed);
        }

        // The request carries the server's task id, on both the entity and the update record's
        // task.
        Snapshot.Action.Entity.Id = task.SyncId.Value;
        Snapshot.Action.EntityUpdate.Task.Id = task.SyncId.Value;

        Snapshot.Action.Entity.FollowupSR.Id = followupSrId;

        await ProcessSnapshotFilesBeforeSendingAsync(dc, ct);

        var result = await client.PMTask.Update(
            Snapshot.Action.Entity.Id,
            Snapshot.Action.Entity.FollowupSR.Id,
            Snapshot.Action,
            ct);

        // The transaction opens only after the server call, so it covers the local writes alone.
        await using var tx = await dc.BeginTransactionAsync(ct);

        dc.ChangeTracker.Clear();

        var taskDb = await LoadPmTaskAsync(dc, ct);

        if (taskDb != null)
        {
            // Single throws unless exactly one returned task has the id just sent.
            var taskDto = result.Content.Data.Single(it => it.Id == Snapshot.Action.Entity.Id);

            taskDb.Updated = taskDto.Updated;
            taskDb.LastModified = taskDto.LastModified;

            await ProcessResultUpdateAsync(dc, result, Snapshot.Action.EntityUpdate.Uuid, ct);

            await dc.SaveChangesAsync(ct);
            await tx.CommitAsync(ct);
        }
    }

    protected override HttpRequestMessage? GetHttpRequestForLogging(ImmsClient client)
    {
        var followupSr = Snapshot.Action.Entity.FollowupSR;

        // No request is built when the follow-up SR is missing or has a non-positive id.
        if (followupSr == null || followupSr.Id <= 0) return null;

        return client.PMTask.NewUpdateRequest(
            Snapshot.Action.Entity.Id,
            followupSr.Id,
            Snapshot.Action);
    }
}
