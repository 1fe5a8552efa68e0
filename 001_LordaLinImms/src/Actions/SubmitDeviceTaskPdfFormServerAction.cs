/*
 * Sends a locally recorded device task PDF form submission to the server. CommitAttachments checks
 * that the task still exists locally, puts the task's SyncId into the action's entity and update,
 * uploads the form data file and saves. CommitUpdates posts the action and passes any failure to
 * the exception handler. It then applies the server result to the local database inside one
 * transaction.
 */
namespace LordaLin.Imms.Actions;

public sealed class SubmitDeviceTaskPdfFormServerAction(
    IFileManager fileManager,
    IEventBus eventBus,
    IHasUserSession hasUserSession,
    INetworkStatusMonitor networkStatusMonitor,
    IServerUpdateExceptionHandler serverUpdateExceptionHandler
) : DeviceTaskUpdateServerAction<DeviceTaskSubmitPDFForm, SubmitDeviceTaskPdfFormSnapshot>(fileManager, eventBus, hasUserSession, networkStatusMonitor)
{
    readonly IServerUpdateExceptionHandler serverUpdateExceptionHandler = serverUpdateExceptionHandler ?? throw new ArgumentNullException(nameof(serverUpdateExceptionHandler));

    protected override async Task CommitAttachments(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        var task = await LoadDeviceTaskAsync(dc, ct);
        if (task is null)
        {
            Logger.LogInformation("Skipping device task form submit commit because task [ID: {Id}] is not found locally", GetDeviceTaskId());
            // The exception, rather than a plain return, stops the commit before any upload or
            // save happens for a task that was deleted locally.
            throw new ServerUpdateRollbackRequiredException("Device task no longer exists locally.");
        }

        if (task.SyncId is null)
        {
            Logging.GetLogger(GetType()).LogInformation("A task [ID: {Id}, UUID: {Uuid}] has no SyncId", task.Id, task.Uuid);
            throw new InvalidOperationException("task.SyncId");
        }

        // Both the entity and the update's task reference are set to the task's SyncId, and the
        // Submit call and the logging request later read Entity.Id.
        Snapshot.Action.Entity.Id = task.SyncId.Value;
        Snapshot.Action.EntityUpdate.Task.Id = task.SyncId.Value;

        await UploadFormDataFileAsync(dc, client, ct);

        await dc.SaveChangesAsync(ct);
    }

    protected override async Task CommitUpdates(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        await ProcessSnapshotFilesBeforeSendingAsync(dc, ct);

        HttpResult<MobileListResult<DeviceTask_DTO>> result;
        try
        {
            result = await client.DeviceTask.Submit(Snapshot.Action.Entity.Id, Snapshot.Action, ct);
        }
        catch (Exception e)
        {
            // When the handler reports the exception as handled, the method returns without
            // changing local data. Otherwise the exception is rethrown unchanged.
            if (await serverUpdateExceptionHandler.OnServerUpdateExceptionAsync(e, this, dc, ct))
            {
                return;
            }

            throw;
        }

        // Clearing the change tracker drops entities tracked earlier in this context, so the
        // result is applied to fresh state and committed all at once.
        await using var tx = await dc.BeginTransactionAsync(ct);
        dc.ChangeTracker.Clear();

        await UpdateLocallySavedChanges(dc, result, ct);
        await ProcessResultUpdateAsync(dc, result, Snapshot.Action.EntityUpdate.Uuid, ct);

        await dc.SaveChangesAsync(ct);
        await tx.CommitAsync(ct);
    }

    protected override HttpRequestMessage GetHttpRequestForLogging(ImmsClient client)
    {
        // Builds the same request that Submit sends, for logging, from the current Entity.Id.
        return client.DeviceTask.NewSubmitRequest(Snapshot.Action.Entity.Id, Snapshot.Action);
    }
}
