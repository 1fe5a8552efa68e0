/*
 * Sends a locally recorded PM task reset to the server and writes the server's answer back into
 * the local database. CommitUpdates requires the task's case and device to already have server
 * SyncIds and swaps those ids into the snapshot DTO in place of the local 0 fallbacks. It then
 * processes snapshot files and calls the reset endpoint. Finally it reloads the task inside a
 * transaction and copies the returned status, timestamps and comment onto it.
 */
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Actions;

public sealed class ResetPmTaskServerAction(
    IFileManager fileManager,
    IEventBus eventBus,
    IHasUserSession hasUserSession,
    INetworkStatusMonitor networkStatusMonitor)
    : PmTaskUpdateServerAction<PMTaskReset, ResetPmTaskSnapshot>(fileManager, eventBus, hasUserSession, networkStatusMonitor)
{
    protected override async Task CommitUpdates(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        var task = await LoadPmTaskAsync(dc, ct);
        // A task deleted locally ends the commit without contacting the server.
        if (task == null)
        {
            return;
        }

        if (task.Sr == null)
        {
            Logger.LogInformation("A case [ID: {Id}, UUID: {Uuid}] is not found", Snapshot.GetEntityId(typeof(Data.Entities.SR)), Snapshot.Action.Entity.Uuid);
            throw new InvalidOperationException($"{nameof(task)}.{nameof(task.Sr)}");
        }

        if (task.Sr.SyncId == null)
        {
            Logger.LogInformation("A case [ID: {Id}, UUID: {Uuid}] has no SyncId", task.Sr.Id, task.Sr.Uuid);
            throw new InvalidOperationException(AppResources.CaseCreationOnTheServerFailed);
        }

        var device = await LoadDeviceAsync(dc, task.DeviceId, ct);
        if (!device.SyncId.HasValue)
        {
            throw new InvalidOperationException($"{nameof(device)}.{nameof(device.SyncId)}");
        }

        // The local action may have sent 0 for these references, so the server ids are set
        // immediately before the request.
        Snapshot.Action.Entity.Sr.Id = task.Sr.SyncId.Value;
        Snapshot.Action.Entity.Device.Id = device.SyncId.Value;

        await ProcessSnapshotFilesBeforeSendingAsync(dc, ct);

        var res = await client.PMTask.Reset(Snapshot.Action.Entity.Id, Snapshot.Action, ct);
        // The transaction is opened only after the server call returns.
        await using var tx = await dc.BeginTransactionAsync(ct);
        // Clearing the tracker forces the next load to read the task fresh instead of reusing
        // entities tracked earlier in this context.
        dc.ChangeTracker.Clear();
        task = await LoadPmTaskAsync(dc, ct);
        // If the task vanished during the call, nothing is saved and the transaction is never
        // committed.
        if (task != null)
        {
            // Single throws unless exactly one returned task carries the sent id.
            var pmTask = res.Content.Data.Single(it => it.Id == Snapshot.Action.Entity.Id);
            task.Status = pmTask.Status;
            task.Updated = pmTask.Updated;
            task.LastModified = pmTask.LastModified;
            task.FormSavedDate = pmTask.FormSavedDate;
            task.Comment = pmTask.Comment;
            await dc.SaveChangesAsync(ct);
            await tx.CommitAsync(ct);
        }
    }

    protected override HttpRequestMessage GetHttpRequestForLogging(ImmsClient client)
    {
        // Builds the same reset request for logging without sending it.
        return client.PMTask.NewResetRequest(Snapshot.Action.Entity.Id, Snapshot.Action);
    }
}
