/*
 * Shared base for form entities that are backed by a work ticket form task identified by EntityId.
 * Most getters go through the protected Task field, which loads the form task on first use with
 * its work ticket, case, contract calendar, state, location, assignees, form and users, then keeps
 * it until InvalidateCache clears it. Work ticket, case, contract and parent name are all read
 * through that one loaded task. The permission checks combine the task's own flags with the
 * contract user's rights, then defer to CanExecuteFormActionAsync. Members with no meaning for
 * this kind of task return fixed values.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Models;

public abstract class WorkTicketFormTaskBaseFormEntity : BaseFormEntity
{
    /// <summary>
    /// Caches the loaded form task. Because this field is named Task, it hides the
    /// System.Threading.Tasks.Task type inside the class, which is why the fully qualified name is
    /// used for Task.FromResult below.
    /// </summary>
    protected WTFormTask? Task;

    protected WorkTicketFormTaskBaseFormEntity(IDataActionExecutor dataActionExecutor,
        IHasUserSession hasUserSession, IFileManager fileManager, long taskId)
        : base(dataActionExecutor, hasUserSession, fileManager)
    {
        EntityId = taskId;
    }

    /// <summary>
    /// The base cache is cleared first, and then the form task is dropped so that the next getter
    /// reloads it from the database.
    /// </summary>
    public override void InvalidateCache()
    {
        base.InvalidateCache();
        Task = null;
    }

    public override async Task<LordaLin.Imms.Data.Entities.Task?> GetTaskAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        // The ??= assignment runs the query only while the cache is empty. A task id that matches
        // no row leaves the field null, so every later call queries the database again.
        return Task ??= await GetWorkTicketFormTaskAsync(dc, ct);
    }

    public override Task<Device?> GetDeviceAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        return System.Threading.Tasks.Task.FromResult<Device?>(null);
    }

    public override async Task<SR?> GetCaseAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        var workTicket = await GetWorkTicketAsync(dc, ct);
        return workTicket?.Sr;
    }

    public override async Task<string?> GetParentEntityNameAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        var workTicket = await GetWorkTicketAsync(dc, ct);
        // Falls back to the NotAvailable text when the task or its work ticket is missing, or when
        // the ticket has no number.
        return workTicket?.Number ?? AppResources.NotAvailable;
    }

    public override async Task<DateTime?> GetFormSavedDateAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        var task = Task ??= await GetWorkTicketFormTaskAsync(dc, ct);
        return task?.Updated;
    }

    public override async Task<User?> GetFormSavedByAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        var task = Task ??= await GetWorkTicketFormTaskAsync(dc, ct);
        return task?.UpdatedBy;
    }

    public override async Task<DateTime?> GetFormCompletedDateAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        var task = Task ??= await GetWorkTicketFormTaskAsync(dc, ct);
        // Only a task flagged as completed reports its Completed value. Any other task gives null,
        // as does a missing one.
        return task?.IsCompleted == true
            ? Task.Completed
            : null;
    }

    public override Task<bool> ShouldShowResultAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        return System.Threading.Tasks.Task.FromResult(false);
    }

    public override Task<FormResult> GetFormResultAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        return System.Threading.Tasks.Task.FromResult(FormResult.NotSet);
    }

    public override Task<string?> GetFormCommentsAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        return System.Threading.Tasks.Task.FromResult<string?>(null);
    }
    
    /// <summary>
    /// Returns false when the task does not exist. Otherwise the task must be editable and the
    /// contract user must be allowed to update it. Only after both pass is the form-action check
    /// awaited.
    /// </summary>
    public override async Task<bool> CanUpdateFormAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        Task ??= await GetWorkTicketFormTaskAsync(dc, ct);
        if (Task == null) return false;
        var result = Task.IsEditable &&
                     (await GetUserForContractAsync(dc, ct))?.CanUpdateWtFormTask(Task) == true;
        if (result)
        {
            result = await CanExecuteFormActionAsync(dc, ct);
        }
        return result;
    }

    public override async Task<bool> CanResetFormAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        Task ??= await GetWorkTicketFormTaskAsync(dc, ct);
        if (Task == null) return false;
        // A reset needs a task that has been started, is neither UnableToPerform nor Approved,
        // already has form data, and that the contract user may reset. For example, a started task
        // in Approved status gets false without any permission lookup.
        var result = Task is { IsStarted: true, Status: not Client.TaskStatus.UnableToPerform }
                     and not { Status: Client.TaskStatus.Approved }
                     && Task.FormData != null
                     && (await GetUserForContractAsync(dc, ct))?.CanResetWtFormTask(Task) == true;
        if (result)
        {
            result = await CanExecuteFormActionAsync(dc, ct);
        }

        return result;
    }

    public override Task<bool> CanUnableToPerformFormAsync(DbContext dc,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        return System.Threading.Tasks.Task.FromResult(false);
    }

    /// <summary>
    /// Always allows the action here, so the update and reset checks rest only on the task state
    /// and the user's rights unless a subclass overrides this.
    /// </summary>
    public override Task<bool> CanExecuteFormActionAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        return System.Threading.Tasks.Task.FromResult(true);
    }

    public override async Task<string> GetResetConfirmationMessageAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        Task ??= await GetWorkTicketFormTaskAsync(dc, ct);
        // A completed task is reset back to in progress. Every other status, or a missing task,
        // uses the reset-to-new message.
        if (Task?.Status == Client.TaskStatus.Completed)
        {
            return AppResources.ResetTaskToInProgress;
        }

        return AppResources.ResetTaskToNew;
    }

    public override async Task<LordaLin.Imms.Data.Entities.Task?> GetLastCompletedTaskAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        var task = Task ??= await GetWorkTicketFormTaskAsync(dc, ct);
        // Passes the cached task, which may be null, to the base helper using WTFormTask as the
        // type argument.
        return await GetLastCompletedTaskAsync<WTFormTask>(dc, task, ct);
    }

    protected override async Task<WT?> GetWorkTicketAsync(DbContext dc, CancellationToken ct = default)
    {
        var task = Task ??= await GetWorkTicketFormTaskAsync(dc, ct);
        return task?.Wt;
    }

    protected override async Task<Contract?> GetContractAsync(DbContext dc, CancellationToken ct = default)
    {
        var wt = await GetWorkTicketAsync(dc, ct);
        return wt?.Contract;
    }
    
    /// <summary>
    /// The query is run without change tracking but with identity resolution, so the shared work
    /// ticket reached through several includes comes back as a single object. FirstOrDefaultAsync
    /// returns null when no form task has the EntityId.
    /// </summary>
    protected async Task<WTFormTask?> GetWorkTicketFormTaskAsync(DbContext dc, CancellationToken ct) =>
        await dc.Set<WTFormTask>()
            .Include(it => it.Wt.Sr)
            .Include(it => it.Wt.Contract!)
            .ThenInclude(it => it.Calendar)
            .Include(it => it.Wt.State!.Logicals)
            .Include(it => it.Wt.Location)
            .Include(it => it.Wt.Assigned!)
            .ThenInclude(it => it.User)
            .Include(it => it.Form.Current.Form)
            .Include(it => it.FormData!.Revision.Form)
            .Include(it => it.UpdatedBy)
            .Include(it => it.CompletedBy)
            .AsNoTrackingWithIdentityResolution()
            .FirstOrDefaultAsync(it => it.Id == EntityId, ct);
}
