/*
 * Performs the local half of resetting a work ticket form task that is no longer open, and defines
 * the snapshot that carries the reset. Execute loads the user and task, then UpdateLocalEntity
 * rewrites the task to the target Status and maps it to a WTFormTask_DTO. When the target is
 * Completed or UnableToPerform, form data is kept and the update stamps are refreshed. For any
 * other target, the form data and its field values are queued for removal and the stamps are
 * cleared. Changes are registered through TrackChanges, and the snapshot's Updates come from
 * UpdateRecords.
 */
using Microsoft.EntityFrameworkCore;
using EntityUpdateType = LordaLin.Imms.Actions.Queue.EntityUpdateType;

namespace LordaLin.Imms.Actions;

public sealed class ResetWorkTicketFormTaskSnapshot : WorkTicketFormTaskUpdateSnapshot<WTFormTaskReset>
{
    /// <summary>
    /// The null-conditional operators leave the name and id empty when Action or Entity is unset,
    /// rather than throwing.
    /// </summary>
    public override string Description => $"Work Ticket Form Task Reset: {Action?.Entity?.Name} with ID: {Action?.Entity?.Id}";
}

public class ResetWorkTicketFormTaskLocalAction(IHasUserSession hasUserSession, IFileManager fileManager)
    : WorkTicketFormTaskUpdateLocalAction<WTFormTaskReset, ResetWorkTicketFormTaskSnapshot>(hasUserSession, fileManager)
{
    private const string TypeName = nameof(ResetWorkTicketFormTaskLocalAction);

    private readonly ILogger logger = Logging.GetLogger<ResetWorkTicketFormTaskLocalAction>();

    public override async Task<ResetWorkTicketFormTaskSnapshot> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        var totalWatchStartTimestamp = Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        // Both loads must succeed; unlike the PM task reset, no device or case is required here.
        var user = await LoadUserAsync(dc, ct) ?? throw new InvalidOperationException("user");
        var task = await LoadWorkTicketFormTaskAsync(dc, ct) ?? throw new InvalidOperationException("task");

        // Only tasks that have left the Open status can be reset.
        if (task.Status == TaskStatus.Open)
        {
            throw new InvalidOperationException($"{nameof(task)}.{nameof(task.IsOpen)}");
        }

        var workFormData = await LoadWorkFormDataAsync(dc, task, ct);
        var date = DateTime.Now;
        var mapper = new DataMapper();
        var localEntity = UpdateLocalEntity(task, workFormData, user, mapper, date);

        var pmTaskResetAction = new WTFormTaskReset
        {
            ActionId = Guid.NewGuid().ToString(),
            SkipDependencies = true,
            PreserveTaskData = Status is TaskStatus.Completed or TaskStatus.UnableToPerform,
            Entity = localEntity
        };

        await SaveUpdateRecordsAsync(dc, ct);
        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, totalWatchStartTimestamp.GetElapsedTime());
        return new ResetWorkTicketFormTaskSnapshot { Action = pmTaskResetAction, Updates = UpdateRecords.Values.ToHashSet() };
    }

    /// <summary>
    /// Mutates the tracked task and returns the DTO. The DTO is mapped right after Status, Updated
    /// and UpdatedBy are set, so it carries the new date and user even when the branch below later
    /// clears those fields locally. The work ticket is referenced by SyncId, with 0 used when it
    /// has none yet.
    /// </summary>
    protected override WTFormTask_DTO UpdateLocalEntity(WTFormTask task,
                                WorkFormData? workFormData,
                                User user,
                                IMapper mapper,
                                DateTime date)
    {
        // Registered before any field changes so the update record captures the pre-reset state.
        TrackChanges(EntityUpdateType.Update, task);

        task.Status = Status;
        task.Updated = date;
        task.UpdatedBy = user;

        mapper.Reset();
        var localEntity = mapper.Map<WTFormTask_DTO>(task);
        localEntity.Wt = new WT_DTO { Id = task.Wt?.SyncId ?? 0, ReferenceOnly = true };

        task.Completed = null;
        task.CompletedBy = null;

        // A preserving target refreshes the user, update date and LastModified, all to the same
        // timestamp.
        if (task.Status is TaskStatus.Completed or TaskStatus.UnableToPerform)
        {
            task.UpdatedBy = user;
            task.Updated = date;
            task.LastModified = date;
        }
        else
        {
            switch (workFormData)
            {
                case WorkFormNativeData nativeData:
                    // Native forms hold separate field value entities, each queued for removal
                    // before the form record.
                    nativeData.GetFormFieldValues().ForAll(it => TrackChanges(EntityUpdateType.Remove, (DataEntity)it));
                    TrackChanges(EntityUpdateType.Remove, nativeData);
                    break;
                case WorkFormPDFData pdfData:
                    TrackChanges(EntityUpdateType.Remove, pdfData);
                    break;
                // A non-preserving reset requires form data to remove, so a task without any is
                // rejected here. Form data of any other subtype matches no case and is left
                // untracked.
                case null:
                    throw new InvalidOperationException(nameof(workFormData));
            }

            // Clearing these stamps and the FormData link returns the task to an unstamped state.
            task.UpdatedBy = null;
            task.Updated = null;
            task.LastModified = null;
            task.FormData = null;
        }

        return localEntity;
    }

    /// <summary>
    /// Returns null when the task has no form data or no form data Uuid. Otherwise the form type
    /// picks the table to search, the PDF query also loads the attached File, and other types yield
    /// null.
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
}
