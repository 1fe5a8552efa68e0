/*
 * Provides the local side of editing a case form task. A snapshot type is tied to the server
 * action it replays, and a local action loads the task and stamps it with the model's date, the
 * status and the user. It then maps the task to the DTO that is returned. The mapping runs before
 * any new form data is assigned to the task. For native forms, file digests are pre-processed,
 * field values are written into the native form data, and the same fields are passed to a builder
 * over the submit action.
 */
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Client.Utilities;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using EntityUpdateType = LordaLin.Imms.Actions.Queue.EntityUpdateType;

namespace LordaLin.Imms.Actions;

public abstract class CaseFormTaskUpdateSnapshot<TServerAction>
    : EntityUpdateSnapshot<TServerAction>
    where TServerAction : EntityEditAction<SRFormTask_DTO>;

public abstract class CaseFormTaskUpdateLocalAction<TServerAction, TSnapshot>
    : EntityUpdateLocalAction<TSnapshot>
    where TServerAction : EntityEditAction<SRFormTask_DTO>
    where TSnapshot : CaseFormTaskUpdateSnapshot<TServerAction>
{
    public EntityBaseFormModel? Model { get; set; }

    public TaskStatus? Status { get; set; }

    protected CaseFormTaskUpdateLocalAction(
        IHasUserSession hasUserSession,
        IFileManager fileManager
    )
        : base(hasUserSession, fileManager) { }

    /// <summary>
    /// Looks the task up by EntityId together with the form's current version, its form data with
    /// revision, and its case, and yields null when no task matches.
    /// </summary>
    protected Task<SRFormTask?> LoadCaseFormTaskAsync(DataContext dc, CancellationToken ct)
    {
        return dc.Set<SRFormTask>()
            .Include(it => it.Form.Current)
            .Include(it => it.FormData)
            .ThenInclude(it => it!.Revision)
            .Include(it => it.Sr)
            .FirstOrDefaultAsync(it => it.Id == EntityId, ct);
    }

    protected virtual SRFormTask_DTO UpdateLocalEntity(
        SRFormTask task,
        WorkFormData? workFormData,
        User user,
        IMapper mapper,
        DateTime date
    )
    {
        TrackChanges(EntityUpdateType.Update, task);

        // Model must be set before this runs. Both Updated and LastModified take the model's date,
        // while Completed takes the date parameter.
        task.LastModified = Model!.Date;
        task.Updated = Model.Date;
        task.UpdatedBy = user;
        task.Status = Status;

        // Completion details are written only for the Completed status and are not cleared for any
        // other status.
        if (Status == TaskStatus.Completed)
        {
            task.Completed = date;
            task.CompletedBy = user;
        }

        // The mapper is reset before mapping, and the DTO is produced before FormData is replaced
        // below.
        mapper.Reset();
        var responseDto = mapper.Map<SRFormTask_DTO>(task);

        if (workFormData is not null)
        {
            task.FormData = workFormData;
        }

        return responseDto;
    }

    protected async Task ProcessFormFieldsAsync(
        DbContext dc,
        EntityNativeFormModel? model,
        WorkFormNativeData nativeData,
        SRFormTaskSubmitNative action,
        CancellationToken ct
    )
    {
        // Fields from every group are flattened into one array. A null model gives an empty array,
        // so no digest, update or builder step runs.
        var fields = model?.GroupTypeMap.SelectMany(it => it.Value).ToArray() ?? [];

        if (fields.Any())
        {
            await PreProcessCustomFieldFileDigestsAsync(dc, fields, true, ct);
            await UpdateFormFieldsAsync(dc, fields, it => it.ToWorkFormNativeAttributeValue(nativeData), ct);

            new SrFormTaskWorkFormNativeDataEavBuilder(action).AddRange(fields).Build();
        }
    }
}
