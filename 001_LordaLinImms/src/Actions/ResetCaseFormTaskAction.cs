/*
 * Resets a case form task on the device and prepares the action that carries the reset to the
 * server. Execute loads the user and the task, refuses a task that is already Open, and loads the
 * task's form data record. It then calls UpdateLocalEntity, which registers every changed or
 * removed entity with TrackChanges before altering it and maps the task to a DTO. The tracked
 * records are saved with SaveUpdateRecordsAsync and returned with the SRFormTaskReset action in a
 * ResetCaseFormTaskSnapshot. The target Status decides whether form data and timestamps survive
 * the reset.
 */
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using System.Collections.Immutable;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using EntityUpdateType = LordaLin.Imms.Actions.Queue.EntityUpdateType;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Pairs the reset action with the tracked entity updates; Description uses null-conditional
/// access, so it tolerates a missing action or entity.
/// </summary>
public sealed class ResetCaseFormTaskSnapshot : CaseFormTaskUpdateSnapshot<SRFormTaskReset>
{
    public override string Description => $"Case Form Task Reset: {Action?.Entity?.Name} with ID: {Action?.Entity?.Id}";
}

public class ResetCaseFormTaskLocalAction : CaseFormTaskUpdateLocalAction<SRFormTaskReset, ResetCaseFormTaskSnapshot>
{
    private const string TypeName = nameof(ResetCaseFormTaskLocalAction);
    private readonly ILogger logger = Logging.GetLogger<ResetCaseFormTaskLocalAction>();

    public ResetCaseFormTaskLocalAction(IHasUserSession hasUserSession, IFileManager fileManager) : base(hasUserSession, fileManager)
    {
    }

    public override async Task<ResetCaseFormTaskSnapshot> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        var totalWatchStartTimestamp = System.Diagnostics.Stopwatch.GetTimestamp();

        logger.LogInformation("Executing {TypeName} ...", TypeName);

        var user = await LoadUserAsync(dc, ct) ?? throw new InvalidOperationException("user");
        var task = await LoadCaseFormTaskAsync(dc, ct) ?? throw new InvalidOperationException("task");

        // A reset is refused with InvalidOperationException when the task's status is already
        // Open.
        if (task.Status == TaskStatus.Open)
        {
            throw new InvalidOperationException("task.IsOpen");
        }

        var workFormData = await LoadWorkFormDataAsync(dc, task, ct);
        var date = DateTime.Now;
        var mapper = new DataMapper();

        var resetTaskEntity = UpdateLocalEntity(task, workFormData, user, mapper, date);

        // PreserveTaskData follows the target Status, not the task's earlier status: Completed or
        // Paused keeps task data and any other target discards it, matching the branch in
        // UpdateLocalEntity.
        var deviceTaskResetAction = new SRFormTaskReset
        {
            ActionId = Guid.NewGuid().ToString(),
            SkipDependencies = true,
            PreserveTaskData = Status is TaskStatus.Completed or TaskStatus.Paused,
            Entity = resetTaskEntity
        };

        // Persists the records gathered by TrackChanges; the same records then make up the
        // snapshot's Updates set.
        await SaveUpdateRecordsAsync(dc, ct);

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));

        return new ResetCaseFormTaskSnapshot
        {
            Action = deviceTaskResetAction,
            Updates = UpdateRecords.Values.ToImmutableHashSet()
        };
    }

    protected override SRFormTask_DTO UpdateLocalEntity(
        SRFormTask task,
        WorkFormData workFormData,
        User user,
        IMapper mapper,
        DateTime date)
    {
        // The task is registered as updated before any of its properties change.
        TrackChanges(EntityUpdateType.Update, task);

        task.Status = Status;
        task.Updated = date;
        task.UpdatedBy = user;

        // The mapper is reset and the task mapped at this point, before Completed, CompletedBy and
        // FormData are cleared further down.
        mapper.Reset();
        var result = mapper.Map<SRFormTask_DTO>(task);

        // Avoid sending the full case navigation graph; downstream action only needs a minimal reference.
        result.Sr = new SR_DTO
        {
            Id = task.Sr?.SyncId ?? default,
            ReferenceOnly = true
        };

        // Completion details are cleared for every target status.
        task.Completed = null;
        task.CompletedBy = null;

        // Completed or Paused sets the editor and timestamps to now and keeps the form data; any
        // other status queues the form data records for removal and clears the editor, timestamps
        // and FormData.
        if (task.Status is TaskStatus.Completed or TaskStatus.Paused)
        {
            task.UpdatedBy = user;
            task.Updated = date;
            task.LastModified = date;
        }
        else
        {
            // A task that references a form by Uuid whose record could not be loaded raises an
            // error rather than being reset silently.
            if (workFormData == null && task.FormData?.Uuid != null)
            {
                throw new InvalidOperationException(nameof(workFormData));
            }

            switch (workFormData)
            {
                case WorkFormNativeData nativeData:
                    // Native forms remove each field value and then the form record itself; PDF
                    // forms remove only the form record.
                    nativeData.GetFormFieldValues().ForAll(it => TrackChanges(EntityUpdateType.Remove, (DataEntity)it));
                    TrackChanges(EntityUpdateType.Remove, nativeData);
                    break;

                case WorkFormPDFData pdfData:
                    TrackChanges(EntityUpdateType.Remove, pdfData);
                    break;
            }

            task.UpdatedBy = null;
            task.Updated = null;
            task.LastModified = null;
            task.FormData = null;
        }

        return result;
    }

    private static async Task<WorkFormData?> LoadWorkFormDataAsync(DbContext dc, LordaLin.Imms.Data.Entities.Task task, CancellationToken ct)
    {
        // Returns null when the task has no form reference or no Uuid; an unrecognised form type
        // also yields null.
        if (task.FormData == null || task.FormData.Uuid == null)
        {
            return null;
        }

        // PDF data is loaded together with its File navigation; native data is loaded on its own.
        return task.GetFormType() switch
        {
            WorkFormType.Pdf => await dc.Set<WorkFormPDFData>()
                .Include(it => it.File)
                .FirstOrDefaultAsync(it => it.Uuid == task.FormData.Uuid, ct),

            WorkFormType.Native => await dc.Set<WorkFormNativeData>()
                .FirstOrDefaultAsync(it => it.Uuid == task.FormData.Uuid, ct),

            _ => null
        };
    }
}
