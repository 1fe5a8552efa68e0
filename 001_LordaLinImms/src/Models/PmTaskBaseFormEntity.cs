/*
 * Presents one preventive-maintenance task, picked by the id given at construction, as a form
 * entity for the shared base class. Each getter first loads the task through GetPmTaskAsync and
 * keeps it in the Task field, so later calls reuse it without another query. The query also brings
 * in the task's form data, case, work tickets, rule contract and saver. Form values, the parent
 * name, the contract and the update, reset and unable-to-perform checks are all read from that
 * cached task. InvalidateCache clears both cached tasks so the next getter queries again.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;

namespace LordaLin.Imms.Models;
using Task = LordaLin.Imms.Data.Entities.Task;

public abstract class PmTaskBaseFormEntity : BaseFormEntity
{
    /// <summary>
    /// Filled lazily through ??= by the getters; if no task matches EntityId it stays null, so
    /// every later getter call queries again.
    /// </summary>
    protected PMTask? Task;
    /// <summary>
    /// Cached result of GetMostRecentCompletedTaskAsync, kept apart from Task because it is a
    /// different row found by a separate query.
    /// </summary>
    protected Task? MostRecentCompletedTask;

    protected PmTaskBaseFormEntity(IDataActionExecutor dataActionExecutor, IHasUserSession hasUserSession, IFileManager fileManager, long taskId)
        : base(dataActionExecutor, hasUserSession, fileManager)
    {
        // GetPmTaskAsync filters on EntityId, so this id decides which task every getter sees.
        EntityId = taskId;
    }

    public override void InvalidateCache()
    {
        base.InvalidateCache();
        // Both caches must be dropped with the base state, or getters would keep returning the
        // task as it was before the change.
        Task = null;
        MostRecentCompletedTask = null;
    }

    public override async Task<Task?> GetTaskAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        Task ??= await GetPmTaskAsync(dc, ct);

        return Task;
    }

    public override async Task<Device?> GetDeviceAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        Task ??= await GetPmTaskAsync(dc, ct);

        // The device is only fetched when the task has a device id; a task without one returns
        // null without a further query.
        if (Task?.DeviceId is { } deviceId)
        {
            return await Task.GetDeviceAsync(dc, ct);
        }

        return null;
    }

    public override async Task<SR?> GetCaseAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        Task ??= await GetPmTaskAsync(dc, ct);

        return Task?.Sr;
    }

    public override async Task<string?> GetParentEntityNameAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        var device = await GetDeviceAsync(dc, ct);
        var @case = await GetCaseAsync(dc, ct);

        // Falls back from the device name to the case number to the not-available text, so a task
        // with no device but with a case shows the case number.
        return device?.Name ?? @case?.Number ?? AppResources.NotAvailable;
    }

    public override async Task<DateTime?> GetFormSavedDateAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        Task ??= await GetPmTaskAsync(dc, ct);

        return Task?.FormSavedDate;
    }

    public override async Task<User?> GetFormSavedByAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        Task ??= await GetPmTaskAsync(dc, ct);

        return Task?.FormSavedBy;
    }

    public override async Task<DateTime?> GetFormCompletedDateAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        Task ??= await GetPmTaskAsync(dc, ct);

        // The Completed value is returned only when IsCompleted is true, so a date stored on a
        // task that is not marked completed gives null.
        return Task?.IsCompleted is true ? Task.Completed : null;
    }

    public override async Task<bool> ShouldShowResultAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // Uses the base class FormRevision cache in the same lazy way as Task.
        FormRevision ??= await GetFormRevisionAsync(dc, ct);

        return FormRevision?.RequiresFormResult is true;
    }

    public override async Task<FormResult> GetFormResultAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        Task ??= await GetPmTaskAsync(dc, ct);

        // Only Pass and Fail map through; any other value, or a missing task, gives NotSet.
        return Task?.FormResult switch
        {
            WorkFormResult.Pass => FormResult.Pass,
            WorkFormResult.Fail => FormResult.Fail,
            _ => FormResult.NotSet
        };
    }

    public override async Task<string?> GetFormCommentsAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        Task ??= await GetPmTaskAsync(dc, ct);

        return Task?.Comment;
    }

    public override async Task<bool> CanUpdateFormAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        Task ??= await GetPmTaskAsync(dc, ct);

        if (Task == null)
        {
            return false;
        }

        var userForContract = await GetUserForContractAsync(dc, ct);
        // A task with no device id uses 0 from GetValueOrDefault, so the contract lookup runs for
        // device id 0.
        var contractIds = await DeviceContractQueries.GetContractIdsAsync(dc, Task.DeviceId.GetValueOrDefault(), ct);

        var canExecuteFormAction = await CanExecuteFormActionAsync(dc, ct);

        // Needs all three: editable task, changeable status and user permission for these
        // contracts; a null user makes it false.
        var constraints = Task.IsEditable && Task.CanChangeStatus && userForContract?.CanUpdatePmTask(Task, contractIds) is true;

        return constraints && canExecuteFormAction;
    }

    public override async Task<bool> CanResetFormAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        Task ??= await GetPmTaskAsync(dc, ct);

        if (Task == null)
        {
            return false;
        }

        var userForContract = await GetUserForContractAsync(dc, ct);
        var contractIds = await DeviceContractQueries.GetContractIdsAsync(dc, Task.DeviceId.GetValueOrDefault(), ct);

        var canExecuteFormAction = await CanExecuteFormActionAsync(dc, ct);

        // The case-state clause is skipped when there is no case or the case has no state;
        // otherwise the task must be status-changeable and the case state must not require the
        // task's current status.
        var constraints = Task.Status.CanReset() && userForContract?.CanResetPmTask(Task, contractIds) is true &&
                          (Task.Sr?.State == null || (Task.CanChangeStatus && !Task.Sr.State.IsPmTaskStateRequired(Task.Status)));

        return constraints && canExecuteFormAction;
    }

    public override async Task<bool> CanUnableToPerformFormAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        Task ??= await GetPmTaskAsync(dc, ct);

        if (Task == null)
        {
            return false;
        }

        var canExecuteFormAction = await CanExecuteFormActionAsync(dc, ct);

        var constraints = Task.Status.CanUnableToPerform() && Task.CanChangeStatus;

        return constraints && canExecuteFormAction;
    }

    public override async Task<bool> CanExecuteFormActionAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        Task ??= await GetPmTaskAsync(dc, ct);

        return Task?.CanChangeStatus is true;
    }

    public override async Task<string?> GetResetConfirmationMessageAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        Task ??= await GetPmTaskAsync(dc, ct);

        // A completed task resets to in progress; any other status, or no task, gets the
        // reset-to-new message.
        return Task?.Status == TaskStatus.Completed ? AppResources.ResetTaskToInProgress : AppResources.ResetTaskToNew;
    }

    public override async Task<Task?> GetLastCompletedTaskAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        Task ??= await GetPmTaskAsync(dc, ct);

        // Hands the loaded task to the base generic overload, typed as PMTask.
        return Task != null ? await GetLastCompletedTaskAsync<PMTask>(dc, Task, ct) : null;
    }

    public override async Task<Task?> GetMostRecentCompletedTaskAsync(DataContext dc, CancellationToken ct = default)
    {
        // The local copy gives the query lambda a non-null task to read DeviceId and Form.Id from.
        var task = Task ??= await GetPmTaskAsync(dc, ct);
        if (task == null)
        {
            return null;
        }

        // Picks the latest completed task on the same device and form, newest Completed first; a
        // null result is not kept, so the query reruns on the next call.
        return MostRecentCompletedTask ??= await dc.Set<PMTask>()
            .Include(it => it.Form.Current)
            .Include(it => it.FormData.Revision)
            .Where(it => it.DeviceId == task.DeviceId && it.Completed != null && it.Form.Id == task.Form.Id)
            .OrderByDescending(it => it.Completed)
            .AsNoTrackingWithIdentityResolution()
            .FirstOrDefaultAsync(ct);
    }

    protected override async Task<WT?> GetWorkTicketAsync(DbContext dc, CancellationToken ct = default)
    {
        var task = Task ??= await GetPmTaskAsync(dc, ct);

        // Only the first work-ticket link is used, in whatever order the loaded collection holds
        // them.
        return task?.Wts.FirstOrDefault()?.Wt;
    }

    protected override async Task<Contract?> GetContractAsync(DbContext dc, CancellationToken ct = default)
    {
        Task ??= await GetPmTaskAsync(dc, ct);

        // The rule's contract wins; the case's contract is used only when the task has no rule or
        // the rule has no contract.
        return Task?.Rule?.Contract ?? (await GetCaseAsync(dc, ct))?.Contract;
    }

    /// <summary>
    /// Loads without tracking but with identity resolution, so related rows shared by several paths
    /// come back as one instance; returns null when no task has EntityId.
    /// </summary>
    protected async Task<PMTask?> GetPmTaskAsync(DbContext dc, CancellationToken ct) =>
        await dc.Set<PMTask>()
            .Include(it => it.FormData.Revision.Form)
            .Include(it => it.Form.Current.Form)
            .Include(it => it.Sr.Contract)
                .ThenInclude(it => it.Calendar)
            .Include(it => it.Sr.State.Logicals).Include(it => it.Sr.Location)
            .Include(it => it.Wts).ThenInclude(it => it.Wt.Location)
            .Include(it => it.Rule.Contract)
            .Include(it => it.FormSavedBy)
            .Include(it => it.LastCompletionUpdate)
            .Where(it => it.Id == EntityId)
            .AsNoTrackingWithIdentityResolution()
            .FirstOrDefaultAsync(ct);
}
