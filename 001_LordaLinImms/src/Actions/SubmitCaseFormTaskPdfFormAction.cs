/*
 * Submits a case form task's PDF form in two phases. The local action validates the user and task,
 * maps the form model into PDF form data and an updated entity, and processes the form file with
 * the same mapper. It then saves the update records and returns a snapshot with the submit action,
 * whose form data file is exposed through WorkFormDataFile. On the server side, CommitAttachments
 * replaces local Ids with server SyncIds and uploads the form data file. CommitUpdates then sends
 * the update and applies the result locally in one transaction.
 */
using System.Collections.Immutable;
using System.Diagnostics;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Actions;

public sealed class SubmitCaseFormTaskPdfFormSnapshot :
    CaseFormTaskUpdateSnapshot<SRFormTaskSubmitPDF>,
    IHasActionWithWorkFormDataFile
{
    public override string Description =>
        $"Case Form Task Submit PDF Form: {Action?.Entity?.Name} with ID: {Action?.Entity?.Id}";

    /// <summary>
    /// Null when the action, its form data or the file is missing.
    /// </summary>
    public FileMetaData_DTO? WorkFormDataFile => Action?.FormData?.File;
}

public sealed class SubmitCaseFormTaskPdfFormLocalAction(
    IHasUserSession hasUserSession,
    IFileManager fileManager) :
    CaseFormTaskUpdateLocalAction<SRFormTaskSubmitPDF, SubmitCaseFormTaskPdfFormSnapshot>(hasUserSession, fileManager)
{
    private const string TypeName = nameof(SubmitCaseFormTaskPdfFormLocalAction);
    private readonly ILogger logger = Logging.GetLogger<SubmitCaseFormTaskPdfFormLocalAction>();

    public override async Task<SubmitCaseFormTaskPdfFormSnapshot> Execute(
        DataContext dc,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        // Only a PDF form model is accepted; the cast passed to ProcessFormFileAsync depends on
        // this check.
        if (Model is not EntityPdfFormModel) throw new InvalidOperationException(nameof(Model));
        var totalWatchStartTimestamp = Stopwatch.GetTimestamp();

        logger.LogInformation("Executing {TypeName} ...", TypeName);

        var user = await LoadUserAsync(dc, ct) ??
                   throw new InvalidOperationException("user");
        var task = await LoadCaseFormTaskAsync(dc, ct) ??
                   throw new InvalidOperationException("task");
        // Completed tasks are rejected, and the form revision must exist and be synced before its
        // data is mapped.
        if (task.Status == TaskStatus.Completed) throw new InvalidOperationException("task.Status.Completed");
        if (task.FormRevision == null) throw new InvalidOperationException(nameof(task.FormRevision));
        if (!task.FormRevision.SyncId.HasValue) throw new InvalidOperationException(nameof(task.FormRevision.SyncId));

        var date = DateTime.Now;
        var mapper = new DataMapper();
        var workFormData = new WorkFormPDFData();
        var entityFormData =
            (WorkFormPDFData_DTO)ProcessFormData(
                workFormData, task.FormRevision, task, user, mapper, date);
        // UpdateLocalEntity and ProcessFormFileAsync both run before mapper.Reset, since both
        // receive the mapper; the file step also gets entityFormData, the same object placed in
        // the action below.
        var entity = UpdateLocalEntity(task, workFormData, user, mapper, date);
        await ProcessFormFileAsync(dc, (EntityPdfFormModel)Model, workFormData, entityFormData, mapper, ct);
        mapper.Reset();

        var formAction = new SRFormTaskSubmitPDF
        {
            ActionId = Guid.NewGuid().ToString(),
            SkipDependencies = true,
            Entity = entity,
            FormData = entityFormData
        };

        // Nothing changes the action after it is built here, so the records are saved right away.
        await SaveUpdateRecordsAsync(dc, ct);

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}",
            TypeName,
            StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));

        return new SubmitCaseFormTaskPdfFormSnapshot
        {
            Action = formAction,
            Updates = UpdateRecords.Values.ToImmutableHashSet()
        };
    }
}

public sealed class SubmitCaseFormTaskPdfFormServerAction(
    IFileManager fileManager,
    IEventBus eventBus,
    IHasUserSession hasUserSession,
    INetworkStatusMonitor networkStatusMonitor) :
    CaseFormTaskUpdateServerAction<SRFormTaskSubmitPDF, SubmitCaseFormTaskPdfFormSnapshot>(
        fileManager,
        eventBus,
        hasUserSession,
        networkStatusMonitor)
{
    protected override async Task CommitAttachments(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        var task = await LoadCaseFormTaskAsync(dc, ct);
        if (task == null)
        {
            Logger.LogInformation(
                "Skipping case form task submit commit because task [ID: {TaskId}, UUID: {Uuid}] is not found locally",
                GetCaseFormTaskId(), Snapshot.Action.Entity.Uuid);
            // A task no longer found locally aborts with a rollback exception instead of an
            // upload.
            throw new ServerUpdateRollbackRequiredException("Case form task no longer exists locally.");
        }

        if (!task.SyncId.HasValue)
        {
            // Logs first, then hands the missing-SyncId case to ThrowIfTaskSyncIdMissing.
            Logging.GetLogger(GetType()).LogInformation(
                "A task [Id: {Id}, UUID: {Uuid}] has no SyncId", task.Id, task.Uuid);
            ThrowIfTaskSyncIdMissing(task);
        }

        if (task.Sr == null)
        {
            Logger.LogInformation(
                "A case [ID: {Id}, UUID: {Uuid}] is not found", Snapshot.GetEntityId(typeof(SR)),
                Snapshot.Action.Entity.Uuid);

            throw new InvalidOperationException("task.Sr");
        }

        if (!task.Sr.SyncId.HasValue)
        {
            Logger.LogInformation(
                "A case [ID: {Id}, UUID: {Uuid}] has no SyncId", task.Sr.Id, task.Sr.Uuid);

            // A case without a SyncId is reported with the case creation failure message, since
            // the server request needs the case's server Id.
            throw new InvalidOperationException(AppResources.CaseCreationOnTheServerFailed);
        }

        Snapshot.Action.Entity.Id = task.SyncId.Value;
        Snapshot.Action.Entity.Sr.Id = task.Sr.SyncId.Value;

        // Unlike the native form, the upload is not conditional on any file list; the context is
        // saved after it.
        await UploadFormDataFileAsync(dc, client, ct);
        await dc.SaveChangesAsync(ct);
    }

    protected override async Task CommitUpdates(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        await ProcessSnapshotFilesBeforeSendingAsync(dc, ct);
        var result = await
            client.SR.UpdateFormTask(Snapshot.Action.Entity.Sr.Id, Snapshot.Action.Entity.Id, Snapshot.Action, ct);
        // The same pattern as the native commit. The transaction opens after the server reply,
        // tracked entities are cleared, and the result is applied, saved and committed. An
        // exception before CommitAsync leaves the transaction uncommitted, so it rolls back on
        // disposal.
        await using var tx = await dc.BeginTransactionAsync(ct);
        dc.ChangeTracker.Clear();
        await UpdateLocallySavedChanges(dc, result, ct);
        await dc.SaveChangesAsync(ct);
        await tx.CommitAsync(ct);
    }

    protected override HttpRequestMessage GetHttpRequestForLogging(ImmsClient client) =>
        client.SR.NewUpdateFormTaskRequest(Snapshot.Action.Entity.Sr.Id, Snapshot.Action.Entity.Id, Snapshot.Action);
}
