/*
 * Gives a form a read-only view of one case form task, found by the id passed to the constructor.
 * The first getter that needs the task loads it once, together with its case, contract, location,
 * assignees, form and form data. Later getters reuse that copy from the Task field until
 * InvalidateCache clears it. The update and reset checks combine the task's state, the user from
 * GetUserForContractAsync, a permission helper and CanExecuteFormActionAsync. Device, result,
 * comments and unable-to-perform get fixed answers here.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Models;

public abstract class CaseFormTaskBaseFormEntity: BaseFormEntity
{
    /// <summary>
    /// Holds the loaded task. It is null before the first load and also when no row matched, so a
    /// missing task is queried again on each later call.
    /// </summary>
    protected SRFormTask? Task;

    protected CaseFormTaskBaseFormEntity(IDataActionExecutor dataActionExecutor, IHasUserSession hasUserSession, IFileManager fileManager, long taskId) : base(dataActionExecutor, hasUserSession, fileManager)
    {
        // GetCaseFormTaskAsync filters on EntityId, so that lookup uses this task id.
        EntityId = taskId;
    }

    public override void InvalidateCache()
    {
        base.InvalidateCache();
        // Clearing the copy makes the next getter reload from the database; without this, getters
        // keep returning the old task state.
        Task = null;
    }

    public override async Task<LordaLin.Imms.Data.Entities.Task?> GetTaskAsync(DbContext dc, CancellationToken ct = default)
    {
        if (dc == null)
            throw new ArgumentNullException(nameof(dc));
        
        // The ??= operator queries only while the field is null, so repeated calls share one load.
        return Task ??= await GetCaseFormTaskAsync(dc, ct);
    }

    public override Task<Device?> GetDeviceAsync(DbContext dc, CancellationToken ct = default)
    {
        if (dc == null)
            throw new ArgumentNullException(nameof(dc));

        // A case form task has no device, so this is always null.
        return System.Threading.Tasks.Task.FromResult((Device?)null);
    }

    public override async Task<SR?> GetCaseAsync(DbContext dc, CancellationToken ct = default)
    {
        if (dc == null)
            throw new ArgumentNullException(nameof(dc));
        
        return (Task ??= await GetCaseFormTaskAsync(dc, ct))?.Sr;
    }

    public override async Task<string> GetParentEntityNameAsync(DbContext dc, CancellationToken ct = default)
    {
        if (dc == null)
            throw new ArgumentNullException(nameof(dc));

        // Falls back to the NotAvailable resource when the task or its case is missing.
        return (await GetCaseAsync(dc, ct))?.Number ?? AppResources.NotAvailable;
    }

    public override async Task<DateTime?> GetFormSavedDateAsync(DbContext dc, CancellationToken ct = default)
    {
        if (dc == null)
            throw new ArgumentNullException(nameof(dc));

        return (Task ??= await GetCaseFormTaskAsync(dc, ct))?.Updated;
    }

    public override async Task<User?> GetFormSavedByAsync(DbContext dc, CancellationToken ct = default)
    {
        if (dc == null)
            throw new ArgumentNullException(nameof(dc));

        return (Task ??= await GetCaseFormTaskAsync(dc, ct))?.UpdatedBy;
    }

    public override async Task<DateTime?> GetFormCompletedDateAsync(DbContext dc, CancellationToken ct = default)
    {
        if (dc == null)
            throw new ArgumentNullException(nameof(dc));

        // Gives a date only when IsCompleted is true. A missing task or an IsCompleted of false
        // gives null, and Completed is read from the cached Task assigned just before.
        return (Task ??= await GetCaseFormTaskAsync(dc, ct))?.IsCompleted != true ? null : Task.Completed;
    }

    public override Task<bool> ShouldShowResultAsync(DbContext dc, CancellationToken ct = default)
    {
        if (dc == null)
            throw new ArgumentNullException(nameof(dc));

        return System.Threading.Tasks.Task.FromResult(false);
    }

    public override Task<FormResult> GetFormResultAsync(DbContext dc, CancellationToken ct = default)
    {
        if (dc == null)
            throw new ArgumentNullException(nameof(dc));

        return System.Threading.Tasks.Task.FromResult(FormResult.NotSet);
    }

    public override Task<string?> GetFormCommentsAsync(DbContext dc, CancellationToken ct = default)
    {
        if (dc == null)
            throw new ArgumentNullException(nameof(dc));

        return System.Threading.Tasks.Task.FromResult<string?>(null);
    }

    public override async Task<bool> CanUpdateFormAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        Task ??= await GetCaseFormTaskAsync(dc, ct);
        if (Task is null)
            return false;

        // The conditions short-circuit: a task that isn't editable returns false before the user
        // lookup or the permission check runs.
        var canUpdate = Task is
        {
            IsEditable: true
        }
        && await GetUserForContractAsync(dc, ct) is { } u
        && UserPermissionCaseFormTaskExtensions.CanUpdateSrFormTask(u, Task);

        // CanExecuteFormActionAsync is consulted only after the task, user and permission checks
        // have all passed.
        if (canUpdate)
            canUpdate = await CanExecuteFormActionAsync(dc, ct);

        return canUpdate;
    }

    public override async Task<bool> CanResetFormAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        Task ??= await GetCaseFormTaskAsync(dc, ct);
        if (Task is null)
            return false;

        // Reset needs a started task with saved form data whose status is neither UnableToPerform
        // nor Approved. For example, a started Completed task with form data can pass, while an
        // Approved one cannot.
        var canReset = Task is
        {
            IsStarted: true,
            Status: not (LordaLin.Imms.Client.TaskStatus.UnableToPerform or LordaLin.Imms.Client.TaskStatus.Approved),
            FormData: not null
        }
        && await GetUserForContractAsync(dc, ct) is { } u
        && UserPermissionCaseFormTaskExtensions.CanResetSrFormTask(u, Task);

        if (canReset)
            canReset = await CanExecuteFormActionAsync(dc, ct);

        return canReset;
    }

    public override Task<bool> CanUnableToPerformFormAsync(DbContext dc, CancellationToken ct = default)
    {
        if (dc == null)
            throw new ArgumentNullException(nameof(dc));

        return System.Threading.Tasks.Task.FromResult(false);
    }

    public override Task<bool> CanExecuteFormActionAsync(DbContext dc, CancellationToken ct = default)
    {
        if (dc == null)
            throw new ArgumentNullException(nameof(dc));

        return System.Threading.Tasks.Task.FromResult(true);
    }

    public override async Task<string> GetResetConfirmationMessageAsync(DbContext dc, CancellationToken ct = default)
    {
        if (dc == null)
            throw new ArgumentNullException(nameof(dc));

        var task = (Task ??= await GetCaseFormTaskAsync(dc, ct));
        // A Completed task shows the message for going back to in progress; any other status,
        // including a missing task, shows the message for going back to new.
        return task?.Status == LordaLin.Imms.Client.TaskStatus.Completed
            ? AppResources.ResetTaskToInProgress
            : AppResources.ResetTaskToNew;
    }

	public override async Task<LordaLin.Imms.Data.Entities.Task?> GetLastCompletedTaskAsync(
        DbContext dc,
        CancellationToken ct = default)
	{
		if (dc == null)
			throw new ArgumentNullException(nameof(dc));

		// Loads the task first if needed and passes it to the generic base helper typed to
		// SRFormTask.
		return (await GetLastCompletedTaskAsync<SRFormTask>(dc, Task ??= await GetCaseFormTaskAsync(dc, ct), ct));
    }

    protected override Task<WT?> GetWorkTicketAsync(DbContext dc, CancellationToken ct = default)
    {
        // Case form tasks have no work ticket.
        return System.Threading.Tasks.Task.FromResult<WT?>(null);
    }

    protected override async Task<Contract?> GetContractAsync(DbContext dc, CancellationToken ct = default)
    {
        // The contract comes from the case, which the task query already includes along with its
        // calendar.
        return (await GetCaseAsync(dc, ct))?.Contract;
    }

    protected async Task<SRFormTask?> GetCaseFormTaskAsync(DbContext dc, CancellationToken ct)
    {
        // AsNoTrackingWithIdentityResolution leaves the graph untracked but gives rows reached by
        // more than one path a single shared instance. FirstOrDefaultAsync returns null when no
        // task has this id.
        return await dc.Set<SRFormTask>()
            .AsNoTrackingWithIdentityResolution()
            .Include(it => it.Sr.State.Logicals)
            .Include(it => it.Sr.Contract.Calendar)
            .Include(it => it.Sr.Location)
            .Include(it => it.Sr.Assigned)
            .ThenInclude(it => it.User)
            .Include(it => it.Form.Current.Form)
            .Include(it => it.FormData.Revision.Form)
            .Include(it => it.UpdatedBy)
            .Include(it => it.CompletedBy)
            .FirstOrDefaultAsync(it => it.Id == EntityId, ct);
    }
}
