/*
 * Records a native form submission against a PM task in the local database and returns a snapshot
 * that the PM task native form server action later sends. Execute checks the model type, the user,
 * the task, the task's device and its form revision. It builds the form data, the task entity and
 * its update record with one shared DataMapper and one timestamp. It then runs the form fields
 * against the finished action, saves the collected update records and adds case automatic
 * transition records. The snapshot holds the action and every record touched.
 */
using PMTaskUpdate = LordaLin.Imms.Data.Entities.PMTaskUpdate;
namespace LordaLin.Imms.Actions;

public sealed class SubmitPmTaskNativeFormLocalAction(
    IHasUserSession hasUserSession,
    IFileManager fileManager,
    IUserLocationService userLocationService
) : PmTaskUpdateLocalAction<PMTaskSubmitNativeForm, SubmitPmTaskNativeFormSnapshot>(hasUserSession, fileManager, userLocationService)
{
    const string TypeName = nameof(SubmitPmTaskNativeFormLocalAction);

    readonly ILogger logger = Logging.GetLogger<SubmitPmTaskNativeFormLocalAction>();

    /// <inheritdoc />
    public override async Task<SubmitPmTaskNativeFormSnapshot> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        // Timing starts and the start log is written before the model check, so a rejected model
        // still leaves a start entry.
        long totalWatchStartTimestamp = Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        // The cast to EntityNativeFormModel in the ProcessFormFieldsAsync call depends on this
        // check.
        if (Model is not EntityNativeFormModel)
        {
            throw new InvalidOperationException(nameof(Model));
        }

        var user = await LoadUserAsync(dc, ct) ?? throw new InvalidOperationException("user");

        var task = await LoadPmTaskAsync(dc, ct) ?? throw new InvalidOperationException("task");

        if (task.Status == TaskStatus.Completed)
        {
            throw new InvalidOperationException("task.Status.Completed");
        }

        // The task's device must exist locally because UpdateLocalEntityUpdateAsync needs it. A
        // task whose device is missing stops the submission.
        var device = await LoadDeviceAsync(dc, task.DeviceId, ct) ?? throw new InvalidOperationException("device");

        if (task.FormRevision is null)
        {
            throw new InvalidOperationException(nameof(task.FormRevision));
        }

        if (task.FormRevision.SyncId is not long workFormRevisionSyncId)
        {
            throw new InvalidOperationException(nameof(task.FormRevision.SyncId));
        }

        var date = DateTime.Now;
        var mapper = new DataMapper();

        var workFormData = new WorkFormNativeData();
        // The returned DTO is cast to the native form shape, while workFormData is filled in place
        // for the local entity.
        var entityFormData = (WorkFormNativeData_MDTO)ProcessFormData(workFormData, task.FormRevision, task, user, mapper, date);

        // A status reason is looked up only when the model names one. FindAsync returns null for
        // an id that is not stored, which gives the same result as no reason.
        TaskStatusReason? taskStatusReason = Model.StatusReason is null
            ? null
            : await dc.FindAsync<TaskStatusReason>([Model.StatusReason.Id], ct);

        PMTaskUpdate update = new();
        // The PM entity builder takes no progress value, only the status reason.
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

        // Reset runs before the action is built, so ProcessFormFieldsAsync gets the finished
        // action rather than mapper state.
        mapper.Reset();

        PMTaskSubmitNativeForm formAction = new()
        {
            ActionId = Guid.NewGuid().ToString(),
            SkipDependencies = true,
            Entity = entity,
            EntityUpdate = entityUpdate,
            FormData = entityFormData
        };

        // formAction is passed in, so this step has to come after the action object exists and
        // before the records are saved.
        await ProcessFormFieldsAsync(dc, (EntityNativeFormModel)Model, workFormData, formAction, ct);
        // The save is not wrapped, so a database failure propagates straight to the caller with no
        // extra logging here.
        await SaveUpdateRecordsAsync(dc, ct);

        // Only case transition records are created here, because no device transition step runs
        // for a PM task.
        var caseRecords = await CreateCaseAutomaticTransitionRecordsIfNeeded(dc, task, ct);

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));

        // The set joins the case records with UpdateRecords and drops any record that appears in
        // both.
        return new SubmitPmTaskNativeFormSnapshot
        {
            Action = formAction,
            Updates = caseRecords.Union(UpdateRecords.Values).ToImmutableHashSet()

        };
    }

}
