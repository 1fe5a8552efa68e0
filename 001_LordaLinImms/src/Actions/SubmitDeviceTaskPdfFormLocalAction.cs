/*
 * Records a PDF form submission against a device task in the local database and returns a snapshot
 * that the device task PDF server action later sends. Execute first checks the model type, the
 * user, the task, the user's right to update it and the task's form revision. It then builds the
 * form data, the task entity and its update record, all with one DataMapper and one timestamp. It
 * saves the collected update records and adds any device and case automatic transition records.
 * The snapshot holds the submit action and every record touched.
 */
using DeviceTaskUpdate = LordaLin.Imms.Data.Entities.DeviceTaskUpdate;
namespace LordaLin.Imms.Actions;

public sealed class SubmitDeviceTaskPdfFormLocalAction(
    IHasUserSession hasUserSession,
    IFileManager fileManager,
    IUserLocationService userLocationService
) : DeviceTaskUpdateLocalAction<DeviceTaskSubmitPDFForm, SubmitDeviceTaskPdfFormSnapshot>(hasUserSession, fileManager, userLocationService)
{
    const string TypeName = nameof(SubmitDeviceTaskPdfFormLocalAction);

    readonly ILogger logger = Logging.GetLogger<SubmitDeviceTaskPdfFormLocalAction>();

    /// <inheritdoc />
    public override async Task<SubmitDeviceTaskPdfFormSnapshot> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // Only a PDF form model is accepted, and the later cast to EntityPdfFormModel in the
        // ProcessFormFileAsync call depends on this check.
        if (Model is not EntityPdfFormModel)
        {
            throw new InvalidOperationException(nameof(Model));
        }

        // The timestamp is taken before any loading, so the elapsed time in the completion log
        // covers all database work.
        long totalWatchStartTimestamp = Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        var user = await LoadUserAsync(dc, ct) ?? throw new InvalidOperationException("user");

        var task = await LoadDeviceTaskAsync(dc, ct) ?? throw new InvalidOperationException("task");

        // A completed task cannot take another form submission. The check runs before the
        // permission check, so a completed task is rejected whoever the user is.
        if (task.Status == TaskStatus.Completed)
        {
            throw new InvalidOperationException("task.Status.Completed");
        }

        ThrowIfCannotUpdateDeviceTask(user, task);

        if (task.FormRevision is null)
        {
            throw new InvalidOperationException(nameof(task.FormRevision));
        }

        // The form revision must carry a SyncId. Without one the submission stops here, before
        // anything is built or written.
        if (task.FormRevision.SyncId is not long workFormRevisionSyncId)
        {
            throw new InvalidOperationException(nameof(task.FormRevision.SyncId));
        }

        // The same timestamp and the same mapper go to every build step below, so the form data,
        // the task and the update record share one time and one mapping state.
        var date = DateTime.Now;
        var mapper = new DataMapper();

        var workFormData = new WorkFormPDFData();
        // ProcessFormData fills workFormData in place and returns the DTO form, cast here to the
        // PDF shape. The entity form feeds UpdateLocalEntity, and the DTO goes into the action.
        var entityFormData = (WorkFormPDFData_DTO)ProcessFormData(workFormData, task.FormRevision, task, user, mapper, date);

        TaskStatusReason? taskStatusReason = Model?.StatusReason is null
            ? null
            : await dc.FindAsync<TaskStatusReason>([Model.StatusReason.Id], ct);

        // No progress is recorded for a final status. A model with Progress 40 and a Status of
        // Completed or UnableToPerform gives null, while any other status keeps 40.
        int? progressUpdate = Status is TaskStatus.Completed or TaskStatus.UnableToPerform
            ? null
            : Model?.Progress;

        // One new update object is handed to both builders, so the task entity and its update
        // record are built around the same instance.
        DeviceTaskUpdate update = new();
        var entity = UpdateLocalEntity(task, update, workFormData, taskStatusReason, progressUpdate, user, mapper, date);
        var entityUpdate = await UpdateLocalEntityUpdateAsync(
            dc,
            task,
            update,
            user,
            mapper,
            date,
            taskStatusReason,
            progressUpdate,
            Model?.UpdateComments,
            Model?.EffectiveTime,
            Model?.ActivityUpdateModels,
            Model?.ResourceUsageUpdateModels,
            ct);

        // This runs after the update record is built and before mapper.Reset, so the file step
        // still sees the mapping state built above.
        await ProcessFormFileAsync(dc, (EntityPdfFormModel)Model!, workFormData, entityFormData, mapper, ct);

        mapper.Reset();

        DeviceTaskSubmitPDFForm taskUpdateAction = new()
        {
            ActionId = Guid.NewGuid().ToString(),
            SkipDependencies = true,
            Entity = entity,
            EntityUpdate = entityUpdate,
            FormData = entityFormData,
            Subject = entityUpdate.Sr,
        };

        // Only the save is wrapped. On failure the error is logged with the task's references and
        // rethrown, so no transition records are created for an unsaved submission.
        try
        {
            await SaveUpdateRecordsAsync(dc, ct);
        }
        catch (Exception e)
        {
            logger.LogError(e, "Failed to save to database [Error: {Error}, Info: {Info}]", e.Message, await DeviceTaskHelper.GetDeviceTaskReferencesAsync(dc, task, ct));
            throw;
        }

        // Transition records are looked for only after the save has succeeded.
        var deviceRecords = await CreateDeviceAutomaticTransitionRecordsIfNeeded(dc, task, undo: false, ct);
        var caseRecords = await CreateCaseAutomaticTransitionRecordsIfNeeded(dc, task, ct);
        var union = deviceRecords.Union(caseRecords);

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));

        // Updates merges the device and case transition records with UpdateRecords, and the
        // immutable set keeps a record that appears in more than one source only once.
        return new SubmitDeviceTaskPdfFormSnapshot
        {
            Action = taskUpdateAction,
            Updates = union.Union(UpdateRecords.Values).ToImmutableHashSet()

        };
    }

}
