/*
 * Wraps a form around one device task: it loads that task by id once, keeps it in the protected
 * Task field and answers every query from it. Each getter and permission check reuses the cached
 * task or loads it through GetDeviceTaskAsync, then reads the device, case, audit fields or status
 * flags from it. InvalidateCache drops the cached task so the next call queries the database
 * again. The Can* checks combine task status, the CanChangeStatus flag and the rights of the user
 * resolved for the contract. Result, comments and show-result always return fixed defaults.
 */
namespace LordaLin.Imms.Models;

public abstract class DeviceTaskBaseFormEntity : BaseFormEntity
{
    private readonly ILogger logger = Diagnostics.Logging.GetLogger<DeviceTaskBaseFormEntity>();

    /// <summary>
    /// Cached task, where null means either not loaded yet or not found. A missing task is not
    /// remembered, so every later call queries again.
    /// </summary>
    protected DeviceTask? Task;
    
    protected DeviceTaskBaseFormEntity(IDataActionExecutor dataActionExecutor, IHasUserSession hasUserSession, IFileManager fileManager,
        long taskId) : base(dataActionExecutor, hasUserSession, fileManager)
    {
        // EntityId is the task id that GetDeviceTaskAsync filters on.
        this.EntityId = taskId;
    }

    public override void InvalidateCache()
    {
        base.InvalidateCache();
        // Cleared after the base caches so the next access reloads the task; otherwise stale
        // status and permission data would keep being used.
        this.Task = null;
    }

    public override async Task<Data.Entities.Task?> GetTaskAsync(DbContext dc, CancellationToken ct = default)
    {
        if (dc == null) throw new ArgumentNullException(nameof(dc));

        // Lazy-load idiom repeated throughout: the query result is stored and returned in one
        // expression, and a null result leaves the field empty.
        return this.Task ?? (this.Task = await GetDeviceTaskAsync(dc, ct));
    }

    public override async Task<Data.Entities.Device?> GetDeviceAsync(DbContext dc, CancellationToken ct = default)
    {
        if (dc == null) throw new ArgumentNullException(nameof(dc));

        return (this.Task ?? (this.Task = await GetDeviceTaskAsync(dc, ct)))?.Device;
    }

    public override async Task<Data.Entities.SR?> GetCaseAsync(DbContext dc, CancellationToken ct = default)
    {
        if (dc == null) throw new ArgumentNullException(nameof(dc));

        return (this.Task ?? (this.Task = await GetDeviceTaskAsync(dc, ct)))?.Sr;
    }

    public override async Task<string> GetParentEntityNameAsync(DbContext dc, CancellationToken ct = default)
    {
        if (dc == null) throw new ArgumentNullException(nameof(dc));

        // Reuses GetDeviceAsync and so the same cache; falls back to the NotAvailable resource
        // when the task or its device is missing.
        return (await GetDeviceAsync(dc, ct))?.Name ?? AppResources.NotAvailable;
    }

    public override async Task<DateTime?> GetFormSavedDateAsync(DbContext dc, CancellationToken ct = default)
    {
        if (dc == null) throw new ArgumentNullException(nameof(dc));

        return (this.Task ?? (this.Task = await GetDeviceTaskAsync(dc, ct)))?.Updated;
    }

    public override async Task<Data.Entities.User?> GetFormSavedByAsync(DbContext dc, CancellationToken ct = default)
    {
        if (dc == null) throw new ArgumentNullException(nameof(dc));

        return (this.Task ?? (this.Task = await GetDeviceTaskAsync(dc, ct)))?.UpdatedBy;
    }

    public override async Task<DateTime?> GetFormCompletedDateAsync(DbContext dc, CancellationToken ct = default)
    {
        if (dc == null) throw new ArgumentNullException(nameof(dc));
            
        if(this.Task == null) this.Task = await GetDeviceTaskAsync(dc, ct);
        // A Completed value is reported only when IsCompleted is true; otherwise the result is
        // null even if a timestamp is present.
        return this.Task == null ? null : this.Task.IsCompleted ? this.Task.Completed : null;
    }

    public override Task<bool> ShouldShowResultAsync(DbContext dc, CancellationToken ct = default)
    {
        if (dc == null) throw new ArgumentNullException(nameof(dc));

        // Device task forms never show a result, whatever the task holds.
        return System.Threading.Tasks.Task.FromResult(false);
    }

    public override Task<FormResult> GetFormResultAsync(DbContext dc, CancellationToken ct = default)
    {
        if (dc == null) throw new ArgumentNullException(nameof(dc));

        return System.Threading.Tasks.Task.FromResult(FormResult.NotSet);
    }

    public override Task<string?> GetFormCommentsAsync(DbContext dc, CancellationToken ct = default)
    {
        if (dc == null) throw new ArgumentNullException(nameof(dc));

        return System.Threading.Tasks.Task.FromResult<string?>(null);
    }

    public override async Task<bool> CanUpdateFormAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // Checks run in order: existence, IsEditable, CanChangeStatus, then user rights. Each
        // failure logs its reason and returns false.
        if ((this.Task ?? (this.Task = await GetDeviceTaskAsync(dc, ct))) is not { } task)
        {
            this.logger.LogInformation("Cannot update form - task with ID {TaskId} not found", this.EntityId);
            return false;
        }

        if (!task.IsEditable)
        {
            this.logger.LogInformation("Cannot update form Task {TaskName} status {Status} is not editable", task.Name, task.StatusName);
            return false;
        }

        if (!task.CanChangeStatus)
        {
            this.logger.LogInformation("Cannot update form Task {TaskName} case {CaseNumber} status {Status} does not allow task status change", task.Name, task.Sr?.Number, task.Sr?.State?.Name);
            return false;
        }

        // The only path that returns true: a user resolved for the contract who may update this
        // task.
        if ((await GetUserForContractAsync(dc, ct)) is { } user && user.CanUpdateDeviceTask(task))
        {
            return true;
        }

        // From here on, every branch ends in false; the remaining steps only log why the user was
        // denied.
        var sr = await GetCaseAsync(dc, ct);
        if (sr == null)
        {
            if (this.logger.IsEnabled(LogLevel.Information))
            {
                this.logger.LogInformation("Cannot update form Task {TaskName} case is missing", task.Name);
            }
            return false;
        }

        // A case whose SyncStatus carries the IsReference flag is read-only for this form.
        if(sr.SyncStatus.HasFlag(DataSyncStatus.IsReference))
        {
            if (this.logger.IsEnabled(LogLevel.Information))
            {
                this.logger.LogInformation("Cannot update form Task {TaskName} case is a reference only", task.Name);
            }
            return false;
        }
        
        // Fills the Contract cache as a side effect. A missing contract is only logged, so the
        // later diagnostics still run.
        if ((this.Contract ?? (this.Contract = await GetContractAsync(dc, ct))) == null)
        {
            this.logger.LogInformation("Cannot update form Task {TaskName} case {CaseNumber} contract is missing", task.Name, sr.Number);
        }
        
        if ((await GetUserForContractAsync(dc, ct)) == null)
        {
            this.logger.LogInformation("Cannot update form Task {TaskName} user is missing", task.Name);
        }
        
        // When the case has a contract, its name is logged. Otherwise the log lists the device's
        // contracts instead.
        if (task.Sr is { } taskSr && taskSr.ContractId != null)
        {
            this.logger.LogInformation("Cannot update form Task {TaskName} user does not have permission in case contract {ContractName}", task.Name, task.Sr?.Contract?.Name);
        }
        else
        {
            if (task.Device == null)
            {
                this.logger.LogInformation("Cannot update form Task {TaskName} device is missing", task.Name);
            }
            // Only active contracts are named. For example, a device linked to active A and
            // inactive B logs "A". With no device, the empty array gives an empty list.
            var deviceContractNames = task.Device?.Contracts.Where(it => it.Contract != null && it.Contract.IsActive).Select(it => it.Contract.Name).ToArray() ?? [];

            this.logger.LogInformation("Cannot update form Task {TaskName} user does not have permission in device contracts {ContractsName}", task.Name, string.Join(", ", deviceContractNames));
        }
        
        return false;
    }

    public override async Task<bool> CanPauseFormAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // The && chain short-circuits, so the user lookup and CanExecuteFormActionAsync run only
        // once the task exists, its status allows pausing and CanChangeStatus is true.
        return (this.Task ?? (this.Task = await GetDeviceTaskAsync(dc, ct))) is { } task && 
               task.Status.CanPause() && task.CanChangeStatus && 
               (await GetUserForContractAsync(dc, ct)) is { } user && user.CanUpdateDeviceTask(task)  && await CanExecuteFormActionAsync(dc, ct);
    }

    public override async Task<bool> CanResumeFormAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        return (this.Task ?? (this.Task = await GetDeviceTaskAsync(dc, ct))) is { } task && 
               task.Status.CanResume() && task.CanChangeStatus &&
               (await GetUserForContractAsync(dc, ct)) is { } user && user.CanUpdateDeviceTask(task)  && await CanExecuteFormActionAsync(dc, ct);
    }

    public override async Task<bool> CanResetFormAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // Reset uses the CanResetDeviceTask right, whereas pause and resume use
        // CanUpdateDeviceTask.
        return (this.Task ?? (this.Task = await GetDeviceTaskAsync(dc, ct))) is { } task && 
               task.Status.CanReset() && task.CanChangeStatus && 
               (await GetUserForContractAsync(dc, ct)) is { } user && user.CanResetDeviceTask(task)  && await CanExecuteFormActionAsync(dc, ct);
    }

    public override async Task<bool> CanUnableToPerformFormAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // Skipping needs an explicit AllowSkip of true on the template, so a null template denies
        // it. The user needs both the update and the abandon rights.
        return (this.Task ?? (this.Task = await GetDeviceTaskAsync(dc, ct))) is { } task &&
                     task.Status.CanUnableToPerform() && task.CanChangeStatus &&
               task.TaskTemplate?.AllowSkip == true &&
               (await GetUserForContractAsync(dc, ct)) is { } user && user.CanUpdateDeviceTask(task)  && user.CanAbandonDeviceTask(task)  && await CanExecuteFormActionAsync(dc, ct);
    }

    public override async Task<bool> CanExecuteFormActionAsync(DbContext dc, CancellationToken ct = default)
    {
        if (dc == null) throw new ArgumentNullException(nameof(dc));
            
        // Returns false when the task cannot be loaded.
        return (this.Task ?? (this.Task = await GetDeviceTaskAsync(dc, ct)))?.CanChangeStatus ?? false;
    }

    public override async Task<string> GetResetConfirmationMessageAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // A missing task gets the reset-to-new message. A Completed task resets to in progress,
        // and any other status resets to new.
        if ((this.Task ?? (this.Task = await GetDeviceTaskAsync(dc, ct))) is not { } task)
        {
            return AppResources.ResetTaskToNew;
        }
        
        return task.Status == TaskStatus.Completed ? AppResources.ResetTaskToInProgress : AppResources.ResetTaskToNew;
    }
    
    public override async Task<Data.Entities.Task?> GetLastCompletedTaskAsync(DbContext dc, CancellationToken ct = default)
    {
        if (dc == null) throw new ArgumentNullException(nameof(dc));
            
        // Passes the cached or freshly loaded task, which may be null, to the generic base
        // overload typed as DeviceTask.
        return await base.GetLastCompletedTaskAsync<DeviceTask>(dc, this.Task ?? (this.Task = await GetDeviceTaskAsync(dc, ct)), ct);
    }
    
    protected override async Task<Data.Entities.WT?> GetWorkTicketAsync(DbContext dc, CancellationToken ct = default)
    {
        var task = this.Task ?? (this.Task = await GetDeviceTaskAsync(dc, ct));
        // Takes the Wt of the first linked work ticket in the collection's existing order, or null
        // when there are no links.
        return task?.Wts.FirstOrDefault()?.Wt;
    }
    
    protected override async Task<Data.Entities.Contract?> GetContractAsync(DbContext dc, CancellationToken ct = default)
    {
        // Null when the task, its case or the case's contract is missing.
        return (await GetCaseAsync(dc, ct))?.Contract;
    }

    protected async Task<DeviceTask?> GetDeviceTaskAsync(DbContext dc, CancellationToken ct)
    {
        // AsNoTrackingWithIdentityResolution leaves the loaded graph untracked by dc while sharing
        // one instance per repeated entity. FirstOrDefaultAsync yields null when no task has this
        // id.
        return await dc.Set<Data.Entities.DeviceTask>()
            .GetDeviceTaskDetails()
            .AsNoTrackingWithIdentityResolution()
            .FirstOrDefaultAsync(it => it.Id == this.EntityId, ct);
    }
}
