/*
 * Submits a device task's native form and records a task update along with the form data. The
 * local action runs ThrowIfCannotUpdateDeviceTask, loads an optional status reason and derives
 * progress from the status. It builds the updated task and a separate task update entity, adds
 * form fields to the action and saves the update records. It then creates automatic transition
 * records for the device and the case, and returns them with the saved records as the snapshot's
 * updates. The server action writes the server Id into the action, uploads form file values and
 * submits. An exception handler decides whether a failed submit is absorbed; otherwise the result
 * and the task update are applied locally in one transaction.
 */
using System.Collections.Immutable;
using System.Diagnostics;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using DeviceTaskUpdate = LordaLin.Imms.Data.Entities.DeviceTaskUpdate;

namespace LordaLin.Imms.Actions;

public sealed class SubmitDeviceTaskNativeFormSnapshot :
    DeviceTaskUpdateSnapshot<DeviceTaskSubmitNativeForm>
{
    public override string Description =>
        $"Device Task Submit Native Form: {Action?.Entity?.Name} with ID: {Action?.Entity?.Id}";
}

public sealed class SubmitDeviceTaskNativeFormLocalAction(
    IHasUserSession hasUserSession,
    IFileManager fileManager,
    IUserLocationService userLocationService) :
    DeviceTaskUpdateLocalAction<DeviceTaskSubmitNativeForm, SubmitDeviceTaskNativeFormSnapshot>(hasUserSession,
        fileManager, userLocationService)
{
    private const string TypeName = nameof(SubmitDeviceTaskNativeFormLocalAction);
    private readonly ILogger logger = Logging.GetLogger<SubmitDeviceTaskNativeFormLocalAction>();

    public override async Task<SubmitDeviceTaskNativeFormSnapshot> Execute(
        DataContext dc,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        if (Model is not EntityNativeFormModel) throw new InvalidOperationException(nameof(Model));
        var totalWatchStartTimestamp = Stopwatch.GetTimestamp();

        logger.LogInformation("Executing {TypeName} ...", TypeName);

        var user = await LoadUserAsync(dc, ct) ??
                   throw new InvalidOperationException("user");
        var task = await LoadDeviceTaskAsync(dc, ct) ??
                   throw new InvalidOperationException("task");
        if (task.Status == TaskStatus.Completed) throw new InvalidOperationException("task.Status.Completed");
        // Called after the completed check and before any mapping or lookup, so a rejection
        // happens before this method writes anything.
        ThrowIfCannotUpdateDeviceTask(user, task);
        if (task.FormRevision == null) throw new InvalidOperationException(nameof(task.FormRevision));
        if (!task.FormRevision.SyncId.HasValue) throw new InvalidOperationException(nameof(task.FormRevision.SyncId));

        var date = DateTime.Now;
        var mapper = new DataMapper();
        var workFormData = new WorkFormNativeData();
        var entityFormData =
            (WorkFormNativeData_MDTO)ProcessFormData(
                workFormData, task.FormRevision, task, user, mapper, date);
        // The status reason is looked up by Id only when the model names one; FindAsync returns
        // null when no row matches, and that null is passed on.
        var statusReason = Model?.StatusReason != null
            ? await dc.FindAsync<TaskStatusReason>([Model.StatusReason.Id], ct)
            : null;
        // Progress is dropped for final statuses. With Status Completed or UnableToPerform it is
        // null even if the model sets it, and any other status passes Model.Progress through.
        // Status is this action's own value, not task.Status.
        var progress = Status is TaskStatus.Completed or TaskStatus.UnableToPerform ? null : Model?.Progress;
        // The new update entity is filled by both UpdateLocalEntity and
        // UpdateLocalEntityUpdateAsync, which share the same mapper, date, reason and progress.
        var taskUpdate = new DeviceTaskUpdate();
        var entity = UpdateLocalEntity(task, taskUpdate, workFormData, statusReason, progress, user, mapper, date);
        var entityUpdate = await UpdateLocalEntityUpdateAsync(
            dc,
            task,
            taskUpdate,
            user,
            mapper,
            date,
            statusReason,
            progress,
            Model?.UpdateComments,
            Model?.EffectiveTime,
            Model?.ActivityUpdateModels,
            Model?.ResourceUsageUpdateModels,
            ct);
        mapper.Reset();

        // Subject is taken from the built update's Sr, so the action carries the same Sr as its
        // update.
        var taskUpdateAction = new DeviceTaskSubmitNativeForm
        {
            ActionId = Guid.NewGuid().ToString(),
            SkipDependencies = true,
            Entity = entity,
            EntityUpdate = entityUpdate,
            FormData = entityFormData,
            Subject = entityUpdate.Sr
        };

        await ProcessFormFieldsAsync(dc, (EntityNativeFormModel)Model, workFormData, taskUpdateAction, ct);

        // A save failure is logged with the task's references and rethrown unchanged, so callers
        // still see the original exception.
        try
        {
            await SaveUpdateRecordsAsync(dc, ct);
        }
        catch (Exception ex)
        {
            logger.LogError(ex,
                "Failed to save to database [Error: {Error}, Info: {Info}]",
                ex.Message,
                await DeviceTaskHelper.GetDeviceTaskReferencesAsync(dc, task, ct));
            throw;
        }

        // Transition records are created only after the update records are saved; Union then
        // merges both transition sets and the saved records, dropping duplicates.
        var automaticTransitions = await CreateDeviceAutomaticTransitionRecordsIfNeeded(dc, task, undo: false, ct: ct);
        var caseAutomaticTransitions = await CreateCaseAutomaticTransitionRecordsIfNeeded(dc, task, ct);
        var additionalUpdates = automaticTransitions.Union(caseAutomaticTransitions);

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}",
            TypeName,
            StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));

        return new SubmitDeviceTaskNativeFormSnapshot
        {
            Action = taskUpdateAction,
            Updates = additionalUpdates.Union(UpdateRecords.Values).ToImmutableHashSet()
        };
    }
}

public sealed class SubmitDeviceTaskNativeFormServerAction :
    DeviceTaskUpdateServerAction<DeviceTaskSubmitNativeForm, SubmitDeviceTaskNativeFormSnapshot>
{
    /// <summary>
    /// Decides whether a failed submit counts as handled; it is set once in the constructor and
    /// must not be null.
    /// </summary>
    private readonly IServerUpdateExceptionHandler serverUpdateExceptionHandler;

    public SubmitDeviceTaskNativeFormServerAction(
        IFileManager fileManager,
        IEventBus eventBus,
        IHasUserSession hasUserSession,
        INetworkStatusMonitor networkStatusMonitor,
        IServerUpdateExceptionHandler serverUpdateExceptionHandler) :
        base(fileManager, eventBus, hasUserSession, networkStatusMonitor)
    {
        this.serverUpdateExceptionHandler = serverUpdateExceptionHandler ??
                                            throw new ArgumentNullException(
                                                nameof(serverUpdateExceptionHandler));
    }

    protected override async Task CommitAttachments(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        var task = await LoadDeviceTaskAsync(dc, ct);
        if (task == null)
        {
            Logger.LogInformation(
                "Skipping device task form submit commit because task [ID: {Id}] is not found locally",
                GetDeviceTaskId());
            throw new ServerUpdateRollbackRequiredException("Device task no longer exists locally.");
        }

        if (!task.SyncId.HasValue)
        {
            Logging.GetLogger(GetType()).LogInformation(
                "A task [ID: {Id}, UUID: {Uuid}] has no SyncId", task.Id, task.Uuid);

            // Here a missing SyncId fails directly with InvalidOperationException.
            throw new InvalidOperationException("task.SyncId");
        }

        // Both the task entity and the update's task reference get the server Id, and the submit
        // request is addressed by Entity.Id.
        Snapshot.Action.Entity.Id = task.SyncId.Value;
        Snapshot.Action.EntityUpdate.Task.Id = task.SyncId.Value;

        // Null or empty FileValues skip both the upload and the save.
        if (Snapshot.Action.FormData.FileValues?.Count > 0)
        {
            await UploadEavFilesAsync(dc, client, Snapshot.Action.FormData.FileValues, isNativeForm: true, ct: ct);
            await dc.SaveChangesAsync(ct);
        }
    }

    protected override async Task CommitUpdates(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        await ProcessSnapshotFilesBeforeSendingAsync(dc, ct);

        HttpResult<MobileListResult<DeviceTask_DTO>> result;
        try
        {
            result = await client.DeviceTask.Submit(Snapshot.Action.Entity.Id, Snapshot.Action, ct);
        }
        catch (Exception ex)
        {
            // When the handler reports the exception as handled, the commit ends without touching
            // local data; otherwise the original exception is rethrown.
            if (await serverUpdateExceptionHandler.OnServerUpdateExceptionAsync(ex, this, dc, ct))
            {
                return;
            }

            throw;
        }

        // Local changes are applied only after a successful reply. Tracked entities are cleared,
        // then the result and the update matched by EntityUpdate.Uuid are applied, saved and
        // committed. An exception before CommitAsync rolls back on disposal.
        await using var tx = await dc.BeginTransactionAsync(ct);
        dc.ChangeTracker.Clear();
        await UpdateLocallySavedChanges(dc, result, ct);
        await ProcessResultUpdateAsync(dc, result, Snapshot.Action.EntityUpdate.Uuid, ct);
        await dc.SaveChangesAsync(ct);
        await tx.CommitAsync(ct);
    }

    protected override HttpRequestMessage GetHttpRequestForLogging(ImmsClient client) =>
        client.DeviceTask.NewSubmitRequest(Snapshot.Action.Entity.Id, Snapshot.Action);
}
