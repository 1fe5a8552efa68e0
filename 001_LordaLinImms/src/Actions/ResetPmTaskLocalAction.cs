/*
 * Performs the local half of resetting a preventive maintenance task that is no longer open.
 * Execute loads the user, task and device, rewrites the tracked task to the target Status and
 * wraps the resulting DTO in a PMTaskReset inside a ResetPmTaskSnapshot. Every change and removal
 * is registered through TrackChanges before the fields are touched. The snapshot's Updates are
 * read from UpdateRecords after SaveUpdateRecordsAsync. A Completed or UnableToPerform target
 * keeps the work form data; any other target queues the form data, its field values and the
 * matching PMTaskUpdate for removal.
 */
using Microsoft.EntityFrameworkCore;
using EntityUpdateType = LordaLin.Imms.Actions.Queue.EntityUpdateType;
using PMTaskUpdate = LordaLin.Imms.Data.Entities.PMTaskUpdate;

namespace LordaLin.Imms.Actions;

public class ResetPmTaskLocalAction(IHasUserSession hasUserSession, IFileManager fileManager, IUserLocationService userLocationService)
    : PmTaskUpdateLocalAction<PMTaskReset, ResetPmTaskSnapshot>(hasUserSession, fileManager, userLocationService)
{
    private const string TypeName = nameof(ResetPmTaskLocalAction);

    private readonly ILogger logger = Logging.GetLogger<ResetPmTaskLocalAction>();

    public override async Task<ResetPmTaskSnapshot> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        var totalWatchStartTimestamp = Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        // Each missing prerequisite aborts with an InvalidOperationException naming what was
        // absent, before anything is tracked or modified.
        var user = await LoadUserAsync(dc, ct) ?? throw new InvalidOperationException("user");
        var task = await LoadPmTaskAsync(dc, ct) ?? throw new InvalidOperationException("task");
        var device = await LoadDeviceAsync(dc, task.DeviceId, ct) ?? throw new InvalidOperationException("device");

        // Only tasks that have left the Open status can be reset.
        if (task.Status == TaskStatus.Open)
        {
            throw new InvalidOperationException($"{nameof(task)}.{nameof(task.IsOpen)}");
        }

        // The case reference must exist because UpdateLocalEntity places its SyncId into the DTO.
        if (task.Sr == null)
        {
            throw new InvalidOperationException(nameof(task.Sr));
        }

        var workFormData = await LoadWorkFormDataAsync(dc, task, ct);
        // The update record is matched on both this action's EntityId and the task's current
        // FormDataId, so it is only found while form data is attached.
        var taskUpdate = await LoadEntityUpdateAsync(dc, task.FormDataId, ct);
        // One local timestamp is shared by every field written during this reset.
        var date = DateTime.Now;
        var mapper = new DataMapper();
        var localEntity = UpdateLocalEntity(task, device, workFormData, taskUpdate, user, mapper, date);

        var pmTaskResetAction = new PMTaskReset
        {
            ActionId = Guid.NewGuid().ToString(),
            SkipDependencies = true,
            PreserveTaskData = Status is TaskStatus.Completed or TaskStatus.UnableToPerform,
            Entity = localEntity
        };

        await SaveUpdateRecordsAsync(dc, ct);
        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, totalWatchStartTimestamp.GetElapsedTime());
        // The snapshot is built only after SaveUpdateRecordsAsync has been awaited.
        return new ResetPmTaskSnapshot { Action = pmTaskResetAction, Updates = UpdateRecords.Values.ToHashSet() };
    }

    /// <summary>
    /// Mutates the tracked task in place and returns the DTO to send. The DTO is mapped after the
    /// status change but before the completion fields are cleared, so it still carries those values
    /// unless it is rebuilt further down. Device and case are sent as id-only references, with 0
    /// standing in where no SyncId exists yet.
    /// </summary>
    private PMTask_DTO UpdateLocalEntity(Data.Entities.PMTask task,
                                Device device,
                                Data.Entities.WorkFormData? workFormData,
                                PMTaskUpdate? taskUpdate,
                                User user,
                                IMapper mapper,
                                DateTime date)
    {
        // Registered before any field changes so the update record sees the task in its pre-reset
        // state.
        TrackChanges(EntityUpdateType.Update, task);

        // Kept to decide below whether a task without form data needs its DTO rebuilt.
        var previousStatus = task.Status;

        task.Status = Status;
        task.Updated = date;
        task.UpdatedBy = user;
        task.FollowupSr = null;

        mapper.Reset();
        var localEntity = mapper.Map<PMTask_DTO>(task);
        localEntity.Device = new Device_DTO { Id = device.SyncId ?? 0, ReferenceOnly = true };
        localEntity.Sr = new SR_DTO { Id = task.Sr?.SyncId ?? 0, ReferenceOnly = true };

        task.LastCompletionUpdate = null;
        task.Completed = null;
        task.CompletedBy = null;
        task.FormResult = null;

        // The target keeps the form, so the current user and date are recorded as the form's
        // saver.
        if (task.Status is TaskStatus.Completed or TaskStatus.UnableToPerform)
        {
            task.FormSavedBy = user;
            task.FormSavedDate = date;
        }
        else
        {
            // The update record tied to the form data is dropped together with the form.
            if (taskUpdate != null)
            {
                TrackChanges(EntityUpdateType.Remove, taskUpdate);
            }

            switch (workFormData)
            {
                case WorkFormNativeData nativeData:
                    // Native forms store separate field value entities, each queued for removal
                    // before the form record itself.
                    nativeData.GetFormFieldValues().ForAll(it => TrackChanges(EntityUpdateType.Remove, (DataEntity)it));
                    TrackChanges(EntityUpdateType.Remove, nativeData);
                    break;
                case WorkFormPDFData pdfData:
                    TrackChanges(EntityUpdateType.Remove, pdfData);
                    break;
                case null:
                    // For example, resetting a Completed task that has no form data nulls the DTO
                    // here, so it is remapped below from the fully cleared task. A previous status
                    // of UnableToPerform keeps the DTO mapped earlier.
                    if (previousStatus != TaskStatus.UnableToPerform)
                    {
                        localEntity = null;
                    }
                    break;
            }

            // Form ownership, the link to the form and the comment are cleared only on this
            // branch.
            task.FormSavedBy = null;
            task.FormSavedDate = null;
            task.FormData = null;
            task.Comment = null;
        }

        if (localEntity == null)
        {
            // Need to re-construct the DTO because the work form type is different from the current supported type
            mapper.Reset();
            localEntity = mapper.Map<PMTask_DTO>(task);
            localEntity.Device = new Device_DTO { Id = device.SyncId ?? 0, ReferenceOnly = true };
            localEntity.Sr = new SR_DTO { Id = task.Sr?.SyncId ?? 0, ReferenceOnly = true };
        }

        return localEntity;
    }

    /// <summary>
    /// Returns null when the task has no form data or the form data has no Uuid. Otherwise the form
    /// type selects the table to search, the PDF query also loads the attached File, and any other
    /// form type yields null.
    /// </summary>
    private static async Task<Data.Entities.WorkFormData?> LoadWorkFormDataAsync(DbContext dc, Data.Entities.Task task, CancellationToken ct)
    {
        if (task.FormData == null || task.FormData.Uuid == null)
        {
            return null;
        }

        return (task.GetFormType()) switch
        {
            WorkFormType.Native => await dc.Set<WorkFormNativeData>().FirstOrDefaultAsync(it => it.Uuid == task.FormData.Uuid, ct),
            WorkFormType.Pdf => await dc.Set<WorkFormPDFData>().Include(it => it.File).FirstOrDefaultAsync(it => it.Uuid == task.FormData.Uuid, ct),
            _ => null,
        };
    }

    private async Task<PMTaskUpdate?> LoadEntityUpdateAsync(DbContext dc, long? formDataId, CancellationToken ct)
    {
        return formDataId.HasValue
            ? await dc.Set<PMTaskUpdate>().FirstOrDefaultAsync(it => it.TaskId == EntityId && it.FormDataId == formDataId.Value, ct)
            : null;
    }
}
