/*
 * Sends a stored PDF-form submit snapshot to the server in two overridden steps. CommitAttachments
 * resolves the local task and its work ticket, and fails unless both exist and have a SyncId. It
 * writes those SyncIds into the action and always uploads the form data file. CommitUpdates sends
 * the action and applies the server result locally inside one transaction. It and
 * GetHttpRequestForLogging use the ids that CommitAttachments wrote.
 */
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Diagnostics;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;

public sealed class SubmitWorkTicketFormTaskPdfFormServerAction(
    IFileManager fileManager,
    IEventBus eventBus,
    IHasUserSession hasUserSession,
    INetworkStatusMonitor networkStatusMonitor)
    : WorkTicketFormTaskUpdateServerAction<WTFormTaskSubmitPDF, SubmitWorkTicketFormTaskPdfFormSnapshot>(
        fileManager,
        eventBus,
        hasUserSession,
        networkStatusMonitor)
{
    protected override async Task CommitAttachments(
        DataContext dc,
        ImmsClient client,
        CancellationToken ct)
    {
        // If the task is gone locally, this throws ServerUpdateRollbackRequiredException rather
        // than the InvalidOperationException used by the later checks.
        var task = await LoadWorkTicketFormTaskAsync(dc, ct);
        if (task is null)
        {
            Logger.LogInformation(
    "Skipping work ticket form task submit commit because task [ID: {TaskId}, UUID: {Uuid}] is not found locally",
    GetWorkTicketFormTaskId(),
    Snapshot.Action.Entity.Uuid);

            throw new ServerUpdateRollbackRequiredException(
                "Work ticket form task no longer exists locally.");
        }

        // Logs the missing SyncId, then leaves the outcome to ThrowIfTaskSyncIdMissing.
        if (!task.SyncId.HasValue)
        {
            Logging.GetLogger(GetType())
                .LogInformation("A task [ID: {Id}, UUID: {Uuid}] has no SyncId", task.Id, task.Uuid);

            ThrowIfTaskSyncIdMissing(task);
        }

        if (task.Wt is null)
        {
            Logger.LogInformation("A work ticket [ID: {Id}, UUID: {Uuid}] is not found",
                Snapshot.GetEntityId(typeof(WT)), Snapshot.Action.Entity.Uuid);

            throw new InvalidOperationException("task.Sr");
        }

        if (!task.Wt.SyncId.HasValue)
        {
            Logger.LogInformation("A work ticket [ID: {Id}, UUID: {Uuid}] has no SyncId", task.Wt.Id, task.Wt.Uuid);

            throw new InvalidOperationException(AppResources.CaseCreationOnTheServerFailed);
        }

        // Replaces the entity's local ids with the server SyncIds. The update request in
        // CommitUpdates is addressed with these values.
        Snapshot.Action.Entity.Id = task.SyncId.Value;
        Snapshot.Action.Entity.Wt.Id = task.Wt.SyncId.Value;

        // Unlike the native-form variant, this has no condition: the upload and save always run
        // once the checks pass.
        await UploadFormDataFileAsync(dc, client, ct);
        await dc.SaveChangesAsync(ct);
    }

    protected override async Task CommitUpdates(
        DataContext dc,
        ImmsClient client,
        CancellationToken ct)
    {
        await ProcessSnapshotFilesBeforeSendingAsync(dc, ct);

        // The work ticket id and the task id come from the server ids set in CommitAttachments.
        var result = await client.WT.UpdateFormTask(
            Snapshot.Action.Entity.Wt.Id,
            Snapshot.Action.Entity.Id,
            Snapshot.Action,
            ct);

        var tx = await dc.BeginTransactionAsync(ct);

        try
        {
            // Detaches every entity tracked so far, so UpdateLocallySavedChanges starts from an
            // empty tracker.
            dc.ChangeTracker.Clear();

            await UpdateLocallySavedChanges(dc, result, ct);

            await dc.SaveChangesAsync(ct);
            // If an exception is thrown before this line, the commit is skipped, and the finally
            // block disposes the transaction without committing it.
            await tx.CommitAsync(ct);
        }
        finally
        {
            if (tx is not null)
            {
                await tx.DisposeAsync();
            }
        }
    }

    /// <summary>
    /// Builds the same update request as CommitUpdates without sending it, so it can be logged.
    /// </summary>
    protected override HttpRequestMessage? GetHttpRequestForLogging(ImmsClient client)
    {
        return client.WT.NewUpdateFormTaskRequest(
            Snapshot.Action.Entity.Wt.Id,
            Snapshot.Action.Entity.Id,
            Snapshot.Action);
    }
}
