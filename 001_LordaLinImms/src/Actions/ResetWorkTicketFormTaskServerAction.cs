/*
 * Sends a locally recorded work ticket form task reset to the server and applies the response
 * locally. CommitUpdates requires the task and its work ticket to exist locally with server
 * SyncIds and writes both ids into the snapshot DTO. It then processes snapshot files and calls
 * the reset endpoint addressed by those ids. Finally it clears the change tracker and, inside a
 * transaction, applies the response through UpdateLocallySavedChanges and saves.
 */
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Actions;

public sealed class ResetWorkTicketFormTaskServerAction(
    IFileManager fileManager,
    IEventBus eventBus,
    IHasUserSession hasUserSession,
    INetworkStatusMonitor networkStatusMonitor)
    : WorkTicketFormTaskUpdateServerAction<WTFormTaskReset, ResetWorkTicketFormTaskSnapshot>(fileManager, eventBus, hasUserSession, networkStatusMonitor)
{
    protected override async Task CommitUpdates(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        var task = await LoadWorkTicketFormTaskAsync(dc, ct);
        if (task == null)
        {
            Logger.LogInformation("Skipping work ticket form task reset commit because task [ID: {TaskId}, UUID: {Uuid}] is not found locally", GetWorkTicketFormTaskId(), Snapshot.Action.Entity.Uuid);
            // Unlike the PM task reset, a missing task raises an exception that asks for the
            // queued update to be rolled back, instead of returning quietly.
            throw new ServerUpdateRollbackRequiredException("Work ticket form task no longer exists locally.");
        }

        if (task.SyncId == null)
        {
            Logging.GetLogger(GetType()).LogInformation("A task with [ID: {Id}, UUID: {Uuid}] has no SyncId", task.Id, task.Uuid);
            // ThrowIfTaskSyncIdMissing decides how a task without a server id is handled.
            ThrowIfTaskSyncIdMissing(task);
        }

        if (task.Wt == null)
        {
            Logger.LogInformation("A work ticket [ID: {Id}, UUID: {Uuid}] is not found", Snapshot.GetEntityId(typeof(Data.Entities.WT)), Snapshot.Action.Entity.Uuid);
            throw new InvalidOperationException("task.Sr");
        }

        if (task.Wt.SyncId == null)
        {
            Logger.LogInformation("A work ticket [ID: {Id}, UUID: {Uuid}] has no SyncId", task.Wt.Id, task.Wt.Uuid);
            throw new InvalidOperationException(AppResources.CaseCreationOnTheServerFailed);
        }

        // Both ids form the request route, so they must be server ids rather than the local 0
        // fallback.
        Snapshot.Action.Entity.Id = task.SyncId.Value;
        Snapshot.Action.Entity.Wt.Id = task.Wt.SyncId.Value;

        await ProcessSnapshotFilesBeforeSendingAsync(dc, ct);

        var res = await client.WT.ResetFormTask(Snapshot.Action.Entity.Wt.Id, Snapshot.Action.Entity.Id, Snapshot.Action, ct);
        // The transaction begins only after the server has answered.
        await using var tx = await dc.BeginTransactionAsync(ct);
        // Clearing tracked entities makes UpdateLocallySavedChanges work against freshly loaded
        // data.
        dc.ChangeTracker.Clear();
        await UpdateLocallySavedChanges(dc, res, ct);
        await dc.SaveChangesAsync(ct);
        await tx.CommitAsync(ct);
    }

    protected override HttpRequestMessage GetHttpRequestForLogging(ImmsClient client)
    {
        // Builds the same reset request for logging without sending it.
        return client.WT.NewResetFormTaskRequest(Snapshot.Action.Entity.Wt.Id, Snapshot.Action.Entity.Id, Snapshot.Action);
    }
}
