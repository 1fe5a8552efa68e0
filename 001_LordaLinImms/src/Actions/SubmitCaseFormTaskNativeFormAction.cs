/*
 * Submits a case form task's native form in two phases. The local action checks the user and the
 * task, maps the form model into form data and an updated entity, and saves the resulting update
 * records. It returns a snapshot holding the submit action and those records. Later the server
 * action reloads the task and swaps the action's local Ids for the server SyncIds of the task and
 * its case. It then uploads any form file values, sends the update and applies the server result
 * locally inside one transaction.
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

public sealed class SubmitCaseFormTaskNativeFormSnapshot :
    CaseFormTaskUpdateSnapshot<SRFormTaskSubmitNative>
{
    /// <summary>
    /// Null-conditional access keeps the text usable when the action or its entity is not set yet;
    /// missing parts render as empty.
    /// </summary>
    public override string Description =>
        $"Case Form Task Submit Native Form: {Action?.Entity?.Name} with ID: {Action?.Entity?.Id}";
}

public sealed class SubmitCaseFormTaskNativeFormLocalAction(
    IHasUserSession hasUserSession,
    IFileManager fileManager) :
    CaseFormTaskUpdateLocalAction<SRFormTaskSubmitNative, SubmitCaseFormTaskNativeFormSnapshot>(
        hasUserSession,
        fileManager)
{
    private const string TypeName = nameof(SubmitCaseFormTaskNativeFormLocalAction);
    private readonly ILogger logger = Logging.GetLogger<SubmitCaseFormTaskNativeFormLocalAction>();

    /// <summary>
    /// Fails with InvalidOperationException before any mapping in any of these cases: the model is
    /// not a native form, the user or task can't be loaded, the task is already completed, or its
    /// form revision is missing or has no SyncId.
    /// </summary>
    public override async Task<SubmitCaseFormTaskNativeFormSnapshot> Execute(
        DataContext dc,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        if (Model is not EntityNativeFormModel) throw new InvalidOperationException(nameof(Model));
        var totalWatchStartTimestamp = Stopwatch.GetTimestamp();

        logger.LogInformation("Executing {TypeName} ...", TypeName);

        var user = await LoadUserAsync(dc, ct) ??
                   throw new InvalidOperationException("user");
        var task = await LoadCaseFormTaskAsync(dc, ct) ??
                   throw new InvalidOperationException("task");
        if (task.Status == TaskStatus.Completed) throw new InvalidOperationException("task.Status.Completed");
        if (task.FormRevision == null) throw new InvalidOperationException(nameof(task.FormRevision));
        if (!task.FormRevision.SyncId.HasValue) throw new InvalidOperationException(nameof(task.FormRevision.SyncId));

        // One timestamp, in local time, is passed to both the form data mapping and the entity
        // update so they carry the same date.
        var date = DateTime.Now;
        // The mapper is shared by ProcessFormData and UpdateLocalEntity and is reset only after
        // both have used it.
        var mapper = new DataMapper();
        var workFormData = new WorkFormNativeData();
        // ProcessFormData fills workFormData and returns the form data object placed in the
        // action; the cast expects the native form type back for native form data.
        var entityFormData =
            (WorkFormNativeData_MDTO)ProcessFormData(
                workFormData, task.FormRevision, task, user, mapper, date);
        var entity = UpdateLocalEntity(task, workFormData, user, mapper, date);
        mapper.Reset();

        var formAction = new SRFormTaskSubmitNative
        {
            ActionId = Guid.NewGuid().ToString(),
            SkipDependencies = true,
            Entity = entity,
            FormData = entityFormData
        };

        // Runs after the action is built because it takes the action itself; the cast holds
        // because of the Model check at the start.
        await ProcessFormFieldsAsync(dc, (EntityNativeFormModel)Model, workFormData, formAction, ct);
        await SaveUpdateRecordsAsync(dc, ct);

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}",
            TypeName,
            StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));

        // Updates holds the values of UpdateRecords as an immutable set, so a record repeated in
        // the values appears once.
        return new SubmitCaseFormTaskNativeFormSnapshot
        {
            Action = formAction,
            Updates = UpdateRecords.Values.ToImmutableHashSet()
        };
    }
}

public sealed class SubmitCaseFormTaskNativeFormServerAction(
    IFileManager fileManager,
    IEventBus eventBus,
    IHasUserSession hasUserSession,
    INetworkStatusMonitor networkStatusMonitor) :
    CaseFormTaskUpdateServerAction<SRFormTaskSubmitNative, SubmitCaseFormTaskNativeFormSnapshot>(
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
            // A task no longer found locally aborts with a rollback exception instead of sending
            // an update for it.
            throw new ServerUpdateRollbackRequiredException("Case form task no longer exists locally.");
        }

        if (!task.SyncId.HasValue)
        {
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

            throw new InvalidOperationException(AppResources.CaseCreationOnTheServerFailed);
        }

        // Overwrites the action's Ids with the server SyncIds of the task and its case;
        // CommitUpdates and GetHttpRequestForLogging address the server with these values.
        Snapshot.Action.Entity.Id = task.SyncId.Value;
        Snapshot.Action.Entity.Sr.Id = task.Sr.SyncId.Value;

        // A null FileValues makes the comparison false, so both null and empty lists skip the
        // upload; the save afterwards persists what the upload changed in the context.
        if (Snapshot.Action.FormData.FileValues?.Count > 0)
        {
            await UploadEavFilesAsync(dc, client, Snapshot.Action.FormData.FileValues, isNativeForm: true, ct: ct);
            await dc.SaveChangesAsync(ct);
        }
    }

    protected override async Task CommitUpdates(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        await ProcessSnapshotFilesBeforeSendingAsync(dc, ct);
        var result = await
            client.SR.UpdateFormTask(Snapshot.Action.Entity.Sr.Id, Snapshot.Action.Entity.Id, Snapshot.Action, ct);
        // The transaction opens only after the server call succeeds. Clearing the change tracker
        // drops previously tracked entities before the result is applied. If anything throws
        // before CommitAsync, disposing the uncommitted transaction rolls it back.
        await using var tx = await dc.BeginTransactionAsync(ct);
        dc.ChangeTracker.Clear();
        await UpdateLocallySavedChanges(dc, result, ct);
        await dc.SaveChangesAsync(ct);
        await tx.CommitAsync(ct);
    }

    /// <summary>
    /// Builds the same request CommitUpdates sends, with the same Ids, without sending it.
    /// </summary>
    protected override HttpRequestMessage GetHttpRequestForLogging(ImmsClient client) =>
        client.SR.NewUpdateFormTaskRequest(Snapshot.Action.Entity.Sr.Id, Snapshot.Action.Entity.Id, Snapshot.Action);
}
