/*
 * Sends a locally recorded PM task native form submission to the server. CommitAttachments checks
 * that the task still exists locally. It then uploads any file values from the form data and saves
 * only when there were files. CommitUpdates posts the action, passes any failure to the exception
 * handler, and applies the returned task and update to the local database in one transaction.
 */
namespace LordaLin.Imms.Actions;

public sealed class SubmitPmTaskNativeFormServerAction(
    IFileManager fileManager,
    IEventBus eventBus,
    IHasUserSession hasUserSession,
    INetworkStatusMonitor networkStatusMonitor,
    IServerUpdateExceptionHandler serverUpdateExceptionHandler
) : PmTaskUpdateServerAction<PMTaskSubmitNativeForm, SubmitPmTaskNativeFormSnapshot>(fileManager, eventBus, hasUserSession, networkStatusMonitor)
{
    readonly IServerUpdateExceptionHandler serverUpdateExceptionHandler = serverUpdateExceptionHandler ?? throw new ArgumentNullException(nameof(serverUpdateExceptionHandler));

    protected override async Task CommitAttachments(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        var task = await LoadPmTaskAsync(dc, ct);
        if (task is null)
        {
            // The task could not be loaded, so the log takes its id from the snapshot and its UUID
            // from the action.
            Logger.LogInformation(
                "Skipping PM task form submit commit because task [ID: {TaskId}, UUID: {Uuid}] is not found locally",
                Snapshot.GetEntityId(typeof(PMTask)),
                Snapshot.Action.Entity.Uuid);
            // The exception stops the commit, so nothing is uploaded for a task that was deleted
            // locally.
            throw new ServerUpdateRollbackRequiredException("PM task no longer exists locally.");
        }

        // Count > 0 on a null list evaluates to false, so a null or empty FileValues list skips
        // both the upload and the save.
        if (Snapshot.Action.FormData.FileValues?.Count > 0)
        {
            await UploadEavFilesAsync(dc, client, Snapshot.Action.FormData.FileValues, isNativeForm: true, ct);
            await dc.SaveChangesAsync(ct);
        }
    }

    protected override async Task CommitUpdates(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        await ProcessSnapshotFilesBeforeSendingAsync(dc, ct);

        HttpResult<MobileListResult<PMTask_DTO>> result;
        try
        {
            result = await client.PMTask.Submit(Snapshot.Action.Entity.Id, Snapshot.Action, ct);
        }
        catch (Exception e)
        {
            // When the handler reports the exception as handled, the method returns without
            // applying any result. Otherwise the exception is rethrown.
            if (await serverUpdateExceptionHandler.OnServerUpdateExceptionAsync(e, this, dc, ct))
            {
                return;
            }

            throw;
        }

        // Tracked entities are cleared inside the transaction, so the entity and update results
        // are committed together or not at all.
        await using var tx = await dc.BeginTransactionAsync(ct);
        dc.ChangeTracker.Clear();

        await ProcessResultEntityAsync(dc, result, ct);
        await ProcessResultUpdateAsync(dc, result, Snapshot.Action.EntityUpdate.Uuid, ct);

        await dc.SaveChangesAsync(ct);
        await tx.CommitAsync(ct);
    }

    protected override HttpRequestMessage GetHttpRequestForLogging(ImmsClient client)
    {
        // Builds the same request as the Submit call for logging, using the action's current
        // Entity.Id.
        return client.PMTask.NewSubmitRequest(Snapshot.Action.Entity.Id, Snapshot.Action);
    }
}
