/*
 * Records a PDF form submission against a PM task in the local database and returns a snapshot
 * that the PM task PDF server action later sends. Execute checks the model type, the user, the
 * task, the task's device and the form revision. It builds the form data, the task entity and its
 * update record with one DataMapper and one timestamp. It handles the form file while the mapper
 * still holds its state, then saves the collected update records and adds case automatic
 * transition records.
 */
using PMTaskUpdate = LordaLin.Imms.Data.Entities.PMTaskUpdate;
namespace LordaLin.Imms.Actions;

public sealed class SubmitPmTaskPdfFormLocalAction(
    IHasUserSession hasUserSession,
    IFileManager fileManager,
    IUserLocationService userLocationService
) : PmTaskUpdateLocalAction<PMTaskSubmitPDFForm, SubmitPmTaskPdfFormSnapshot>(hasUserSession, fileManager, userLocationService)
{
    const string TypeName = nameof(SubmitPmTaskPdfFormLocalAction);

    readonly ILogger logger = Logging.GetLogger<SubmitPmTaskPdfFormLocalAction>();

    /// <inheritdoc />
    public override async Task<SubmitPmTaskPdfFormSnapshot> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        // Timing and the start log come before the model check, so a rejected model still leaves a
        // start entry.
        long totalWatchStartTimestamp = Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        // The cast to EntityPdfFormModel in the ProcessFormFileAsync call depends on this check.
        if (Model is not EntityPdfFormModel)
        {
            throw new InvalidOperationException(nameof(Model));
        }

        var user = await LoadUserAsync(dc, ct) ?? throw new InvalidOperationException("user");

        // Execution stops when the task is missing or already completed, before anything is built.
        var task = await LoadPmTaskAsync(dc, ct) ?? throw new InvalidOperationException("task");

        if (task.Status == TaskStatus.Completed)
        {
            throw new InvalidOperationException("task.Status.Completed");
        }

        // The task's device must exist locally because UpdateLocalEntityUpdateAsync needs it.
        var device = await LoadDeviceAsync(dc, task.DeviceId, ct) ?? throw new InvalidOperationException("device");

        if (task.FormRevision is null)
        {
            throw new InvalidOperationException(nameof(task.FormRevision));
        }

        // A form revision without a SyncId stops the submission before any record is built.
        if (task.FormRevision.SyncId is not long workFormRevisionSyncId)
        {
            throw new InvalidOperationException(nameof(task.FormRevision.SyncId));
        }

        var date = DateTime.Now;
        var mapper = new DataMapper();

        var workFormData = new WorkFormPDFData();
        // ProcessFormData fills workFormData in place and returns the DTO, cast here to the PDF
        // shape that the action carries.
        var entityFormData = (WorkFormPDFData_DTO)ProcessFormData(workFormData, task.FormRevision, task, user, mapper, date);

        // A missing or unknown status reason id gives null, because FindAsync returns null for an
        // id that is not stored.
        TaskStatusReason? taskStatusReason = Model.StatusReason is null
            ? null
            : await dc.FindAsync<TaskStatusReason>([Model.StatusReason.Id], ct);

        // One update instance is shared by the entity builder and the update-record builder.
        PMTaskUpdate update = new();
        var entity = UpdateLocalEntity(task, update, workFormData, taskStatusReason, user, mapper, date);
        var entityUpdate = await UpdateLocalEntityUpdateAsync(
            dc,
            task,
            device,
            update,
            user,
            mapper,
            date,
            taskStatusReason,
            Model.UpdateComments,
            Model.EffectiveTime,
            Model.ActivityUpdateModels,
            Model.ResourceUsageUpdateModels,
            ct);

        // This runs after the entity and update are built and before mapper.Reset, so the file
        // step can use the shared mapping state.
        await ProcessFormFileAsync(dc, (EntityPdfFormModel)Model, workFormData, entityFormData, mapper, ct);

        mapper.Reset();

        PMTaskSubmitPDFForm formAction = new()
        {
            ActionId = Guid.NewGuid().ToString(),
            SkipDependencies = true,
            Entity = entity,
            EntityUpdate = entityUpdate,
            FormData = entityFormData
        };

        // The save is not wrapped, so a failure propagates with no extra logging here.
        await SaveUpdateRecordsAsync(dc, ct);
        // Case transition records are looked for only after the save, and no device transition
        // step runs for a PM task.
        var caseRecords = await CreateCaseAutomaticTransitionRecordsIfNeeded(dc, task, ct);

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));

        // Updates joins the case records with UpdateRecords, and the set keeps shared records only
        // once.
        return new SubmitPmTaskPdfFormSnapshot
        {
            Action = formAction,
            Updates = caseRecords.Union(UpdateRecords.Values).ToImmutableHashSet()
        };
    }

}
