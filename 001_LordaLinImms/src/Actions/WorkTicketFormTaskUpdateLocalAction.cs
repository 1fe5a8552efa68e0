/*
 * Applies a work ticket form task edit to the local database. LoadWorkTicketFormTaskAsync loads
 * the task by EntityId with its form data and revision, work ticket and current form, or returns
 * null. UpdateLocalEntity then stamps the model date, the user and Status onto it and returns a
 * DTO. ProcessFormFieldsAsync handles custom field values for native form submissions.
 */
#nullable disable
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Client.Utilities;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Data.Extensions;
using EntityUpdateType = LordaLin.Imms.Actions.Queue.EntityUpdateType;

namespace LordaLin.Imms.Actions;
public abstract class WorkTicketFormTaskUpdateLocalAction<TServerAction, TSnapshot>(IHasUserSession hasUserSession, IFileManager fileManager)
    : EntityUpdateLocalAction<TSnapshot>(hasUserSession, fileManager)
        where TServerAction : EntityEditAction<WTFormTask_DTO>
        where TSnapshot : WorkTicketFormTaskUpdateSnapshot<TServerAction>
{
    /*
     * Properties
     */

    public EntityBaseFormModel Model { get; set; }
    /// <summary>
    /// A null Status is still written to the task, which clears any status it had.
    /// </summary>
    public TaskStatus? Status { get; set; }

    /*
     * Methods
     */

    protected Task<WTFormTask> LoadWorkTicketFormTaskAsync(DataContext dc, CancellationToken ct)
    {
        return dc.Set<WTFormTask>()
            .Include(it => it.FormData)
                .ThenInclude(it => it.Revision)
            .Include(it => it.Wt)
            .Include(it => it.Form.Current)
            .FirstOrDefaultAsync(it => it.Id == EntityId, ct);
    }

    protected virtual WTFormTask_DTO UpdateLocalEntity(WTFormTask task, WorkFormData workFormData, User user, IMapper mapper, DateTime date)
    {
        // The task is registered as an Update with the change tracking before any of its fields
        // are modified.
        TrackChanges(EntityUpdateType.Update, task);

        task.LastModified = Model.Date;
        task.Updated = Model.Date;
        task.UpdatedBy = user;
        task.Status = Status;

        if (Status == TaskStatus.Completed)
        {
            // The completion time comes from the date argument, while Updated and LastModified use
            // Model.Date, so the two can differ.
            task.Completed = date;
            task.CompletedBy = user;
        }

        // The mapper is reset before each map so that mapping state from earlier calls is not
        // reused.
        mapper.Reset();

        // The DTO is mapped before the new form data is attached, so it reflects the task's form
        // data as it was loaded.
        var dto = mapper.Map<WTFormTask_DTO>(task);

        // A null workFormData leaves the task's existing form data in place.
        if (workFormData != null)
            task.FormData = workFormData;

        return dto;
    }

    protected async Task ProcessFormFieldsAsync(DbContext dc, EntityNativeFormModel model, WorkFormNativeData nativeData,
        WTFormTaskSubmitNative action, CancellationToken ct)
    {
        // A null model gives an empty array, so no custom field work is done.
        var customFields = model?.GroupTypeMap
            .SelectMany(it => it.Value)
            .ToArray() ?? ArraySegment<CustomField>.Empty;

        if (customFields.Any())
        {
            // File digests are pre-processed before field values are written, so the update step
            // sees the processed fields.
            await PreProcessCustomFieldFileDigestsAsync(dc, customFields, true, ct);

            await UpdateFormFieldsAsync(dc, customFields,
                it => it.ToWorkFormNativeAttributeValue(nativeData), ct);

            new WtFormTaskWorkFormNativeDataEavBuilder(action)
                .AddRange(customFields)
                .Build();
        }
    }
}
