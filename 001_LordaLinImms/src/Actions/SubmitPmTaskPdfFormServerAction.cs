/*
 * Sends a locally recorded PM task PDF form submission to the server. CommitAttachments checks
 * that the task still exists locally, uploads the form data file and saves. CommitUpdates posts
 * the action, passes any failure to the exception handler, and applies the returned task and
 * update inside one transaction.
 */
namespace LordaLin.Imms.Actions;

public sealed class SubmitPmTaskPdfFormServerAction(
    IFileManager fileManager,
    IEventBus eventBus,
    IHasUserSession hasUserSession,
    INetworkStatusMonitor networkStatusMonitor,
    IServerUpdateExceptionHandler serverUpdateExceptionHandler
) : PmTaskUpdateServerAction<PMTaskSubmitPDFForm, SubmitPmTaskPdfFormSnapshot>(fileManager, eventBus, hasUserSession, networkStatusMonitor)
{
    readonly IServerUpdateExceptionHandler serverUpdateExceptionHandler = serverUpdateExceptionHandler ?? throw new ArgumentNullException(nameof(serverUpdateExceptionHandler));

    protected override async Task CommitAttachments(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        var task = await LoadPmTaskAsync(dc, ct);
        if (task is null)
        {
            Logger.LogInformation(
                "Skipping PM task form submit commit because task [ID: {TaskId}, UUID: {Uuid}] is not found locally",
                Snapshot.GetEntityId(typeof(PMTask)),
                Snapshot.Action.Entity.Uuid);
            // The exception stops the commit, so nothing is uploaded or saved for a task that was
            // deleted locally.
            throw new ServerUpdateRollbackRequiredException("PM task no longer exists locally.");
        }

        // The form data file is uploaded and saved with no check for empty data.
        await UploadFormDataFileAsync(dc, client, ct);

        await dc.SaveChangesAsync(ct);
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

        // Tracked entities are cleared so the entity and update results are applied to fresh state
        // and committed together.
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
