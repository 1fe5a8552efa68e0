/*
 * Sends a locally recorded device task update to the server in two steps. CommitAttachments
 * requires the task to still exist locally and to have a SyncId. It points the snapshot action at
 * that server id, processes custom fields, and saves. CommitUpdates sends the action and, on
 * success, applies the server result locally inside one transaction.
 */
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using DeviceTaskUpdate = LordaLin.Imms.Client.DeviceTaskUpdate;

namespace LordaLin.Imms.Actions;

public sealed class CreateDeviceTaskUpdateServerAction(
    IFileManager fileManager,
    IEventBus eventBus,
    IHasUserSession hasUserSession,
    INetworkStatusMonitor networkStatusMonitor,
    IServerUpdateExceptionHandler serverUpdateExceptionHandler)
    : DeviceTaskUpdateServerAction<DeviceTaskUpdate, CreateDeviceTaskUpdateSnapshot>(
        fileManager, eventBus, hasUserSession, networkStatusMonitor)
{
    /// <summary>
    /// A null handler fails at construction rather than when a server update throws.
    /// </summary>
    private readonly IServerUpdateExceptionHandler serverUpdateExceptionHandler =
        serverUpdateExceptionHandler ?? throw new ArgumentNullException(nameof(serverUpdateExceptionHandler));

    protected override async Task CommitAttachments(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        var task = await LoadDeviceTaskAsync(dc, ct);
        if (task == null)
        {
            Logger.LogInformation(
                "Skipping device task update commit because task [ID: {Id}] is not found locally",
                GetDeviceTaskId());

            // A task missing locally raises the rollback exception instead of a plain failure.
            throw new ServerUpdateRollbackRequiredException("Device task no longer exists locally.");
        }

        if (task.SyncId is null)
        {
            Logger.LogInformation("A task [ID: {Id}, UUID: {Uuid}] has no SyncId",
                task.Id, task.Uuid);

            throw new InvalidOperationException("task.SyncId");
        }

        // CommitUpdates sends the request to Entity.Id, so both Ids must hold the server SyncId
        // rather than a local id.
        Snapshot.Action.Entity.Id = task.SyncId.Value;
        Snapshot.Action.EntityUpdate.Task.Id = task.SyncId.Value;

        await ProcessCustomFieldsAsync(dc, client, ct);
        await dc.SaveChangesAsync(ct);
    }

    protected override async Task CommitUpdates(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        await ProcessSnapshotFilesBeforeSendingAsync(dc, ct);

        HttpResult<MobileListResult<DeviceTask_DTO>>? result;
        try
        {
            result = await client.DeviceTask.Update(Snapshot.Action.Entity.Id, Snapshot.Action, ct);
        }
        catch (Exception ex)
        {
            // A handler returning true swallows the exception and skips local result processing.
            // When it returns false, the exception is rethrown.
            if (await serverUpdateExceptionHandler.OnServerUpdateExceptionAsync(ex, this, dc, ct))
            {
                return;
            }

            throw;
        }

        var tx = await dc.BeginTransactionAsync(ct);
        try
        {
            // The change tracker is cleared so the result is applied without entities tracked
            // before the request.
            dc.ChangeTracker.Clear();

            await UpdateLocallySavedChanges(dc, result, ct);
            await ProcessResultUpdateAsync(dc, result, Snapshot.Action.EntityUpdate.Uuid, ct);

            await dc.SaveChangesAsync(ct);
            // If any step before the commit throws, the commit is skipped, and disposing the
            // uncommitted transaction rolls its changes back.
            await tx.CommitAsync(ct);
        }
        finally
        {
            if (tx != null)
                await tx.DisposeAsync();
        }
    }

    protected override System.Net.Http.HttpRequestMessage GetHttpRequestForLogging(ImmsClient client)
    {
        // Builds the same request that the update call sends, for logging.
        return client.DeviceTask.NewUpdateRequest(Snapshot.Action.Entity.Id, Snapshot.Action);
    }
}
