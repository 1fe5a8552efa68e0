using System.Collections.Immutable;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Represents the next due maintenance task for the selected device.
/// </summary>
public partial class DeviceDetailsNextDueMaintenanceTaskViewModel : ViewModel, IRefreshableViewModel,
    IDataLoadTimeoutViewModel
{
    private readonly IViewModelNavigator navigator;
    private readonly IAnalyticsManager analyticsManager;
    /// <summary>
    /// The commands capture this subject when they are built in the constructor;
    /// SetCanExecuteCommands forwards the values of a later subject into it.
    /// </summary>
    private readonly BehaviorSubject<bool> canExecuteCommands = new(true);
    private readonly SerialDisposable canExecuteForwarding = new();

    [Reactive]
    private bool dataLoadTimedOut = false;

    [Reactive]
    bool hasDuePmTask;
    [Reactive]
    bool hasMoreDuePmTasks;

    [Reactive]
    DeviceNextDueMaintenanceTaskModel model;

    /// <summary>
    /// Gets or sets the device's unique identifier.
    /// </summary>
    public long DeviceId { get; set; }

    /// <summary>
    /// Gets or sets the view model's back stack.
    /// </summary>
    public IImmutableStack<ViewModelBackStackEntry>? BackStack { get; set; }

    /// <summary>
    /// Gets the text to display when the content is loading.
    /// </summary>
    public static string LoadingText => AppResources.LoadingColonMaintenanceTasks;

    /// <summary>
    /// Gets the header to display at the top of the content.
    /// </summary>
    public static string SectionHeader => AppResources.MaintenanceTasks;

    /// <summary>
    /// Gets the command to fire when the user requests to show an individual maintenance task's details.
    /// </summary>
    public ReactiveCommand<TaskModel, System.Reactive.Unit> ShowTaskDetailsCommand { get; }

    /// <summary>
    /// Gets the command to fire when the user requests to show all of this device's maintenance tasks.
    /// </summary>
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ShowTaskListCommand { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="DeviceDetailsNextDueMaintenanceTaskViewModel"/> class.
    /// </summary>
    /// <param name="navigator">The view model navigator to use.</param>
    /// <param name="analyticsManager">
    /// The analytics manager to forward analytics events to.
    /// </param>
    public DeviceDetailsNextDueMaintenanceTaskViewModel(
        IViewModelNavigator navigator, IAnalyticsManager analyticsManager)
    {
        this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
        this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));

        ShowTaskDetailsCommand = LockableReactiveCommand.CreateFromLockableTask<TaskModel>(
            DoShowTaskDetailsAsync, canExecuteCommands);
        ShowTaskListCommand = LockableReactiveCommand.CreateFromLockableTask(DoShowTaskListAsync, canExecuteCommands);
    }

    /// <summary>
    /// Asynchronously refreshes the view model.
    /// </summary>
    /// <param name="dc">The data context to perform operations through.</param>
    /// <param name="ct">The cancellation token to use to terminate the operation.</param>
    /// <returns>A task that represents the operation.</returns>
    public async Task RefreshAsync(DataContext dc, CancellationToken ct = default)
    {
        // A hash set gives constant-time lookups, since IsReal is checked once for each task.
        var pmTransitionNamesSet = (await GetDeviceTransitionNamesAsync(dc, ct)).ToHashSet();

        // Tasks are kept only when their service request has an active, enabled contract, a
        // category, a creation time and a state. Ordering by creation time makes the first due
        // task found below the oldest one.
        var pmTasks = await dc.Set<PMTask>().GetDetails().AsNoTrackingWithIdentityResolution()
        .Where(it =>
            it.DeviceId == DeviceId &&
            it.Sr.Contract != null && it.Sr.Contract.Status == ContractStatus.Active && !it.Sr.Contract.Disabled &&
            it.Sr.Category != null &&
            it.Sr.Created.HasValue && it.Sr.State != null)
        .OrderBy(it => it.Created)
        .ToListAsync(ct);

        ImmsTask? firstDueTask = null;
        var hasDuePmTask = false;
        var hasMoreDuePmTasks = false;
        foreach (var pmTask in pmTasks)
        {
            if (pmTask.IsReal(pmTransitionNamesSet))
            {
                // This is set for any real task, whether due or finished, so it reports that the
                // device has real tasks at all rather than that more than one is due.
                hasMoreDuePmTasks = true;
                var status = pmTask.Status;
                // Completed, Approved and UnableToPerform count as closed. Any other status,
                // including ones added later, counts as due.
                if (status is not (TaskStatus.Completed
                    or TaskStatus.Approved
                    or TaskStatus.UnableToPerform))
                {
                    hasDuePmTask = true;
                    // Because the list is sorted by creation time, keeping only the first match
                    // selects the earliest-created due task.
                    if (firstDueTask == null)
                        firstDueTask = pmTask;
                }
            }
        }

        HasDuePmTask = hasDuePmTask;
        HasMoreDuePmTasks = hasMoreDuePmTasks;
        // A new model is always assigned, even when nothing is due, so bindings see a model whose
        // TaskModel is null instead of stale data.
        Model = new DeviceNextDueMaintenanceTaskModel
        {
            TaskModel = firstDueTask?.ToTaskModel(true, false)
        };
    }

    /// <summary>
    /// Sets a behavior subject indicating whether the command can execute.
    /// </summary>
    /// <param name="canExecute">The behavior subject to set.</param>
    public void SetCanExecuteCommands(BehaviorSubject<bool> canExecute)
    {
        canExecuteForwarding.Disposable = canExecute.Subscribe(canExecuteCommands.OnNext);
    }

    private async Task DoShowTaskDetailsAsync(TaskModel taskModel, CancellationToken ct = default)
    {
        if (taskModel == null) throw new ArgumentNullException(nameof(taskModel));

        await analyticsManager.Add(GetType(),
            "DeviceDetailsNextDueMaintenanceTaskViewShowTaskDetails",
            "DoShowTaskDetailsAsync",
            AnalyticsEventProperties.WithProperty("Name", taskModel.Name));

        // The current back stack is passed along so the details page can navigate back through the
        // same history.
        await navigator.Navigate<PmTaskDetailsListViewModel, BaseTaskDetailsListViewModel.Parameter>(
            new BaseTaskDetailsListViewModel.Parameter { EntityId = taskModel.Id, BackStack = BackStack },
            ViewPresenterOptionsProvider.GetOptions(),
            ct);
    }

    private async Task DoShowTaskListAsync(CancellationToken ct = default)
    {
        await analyticsManager.Add(GetType(),
            "DeviceDetailsNextDueMaintenanceTaskViewShowTaskList", "DoShowTaskListAsync");

        await navigator.Navigate<DeviceMaintenanceTaskListViewModel, DeviceMaintenanceTaskListViewModel.Parameter>(
            new DeviceMaintenanceTaskListViewModel.Parameter { DeviceId = DeviceId, BackStack = BackStack },
            ViewPresenterOptionsProvider.GetOptions(),
            ct);
    }

    /// <summary>
    /// Asynchronously shows the next due task (if any), or does nothing if none.
    /// </summary>
    /// <param name="ct">The cancellation token to use to terminate the operation.</param>
    /// <returns>A task that represents the operation.</returns>
    public Task ShowFirstDueTaskAsync(CancellationToken ct = default)
    {
        // This goes through the command instead of calling DoShowTaskDetailsAsync directly, so the
        // lock and the can-execute state still apply. When no task is due, it completes without
        // doing anything.
        return Model?.TaskModel != null
            ? ShowTaskDetailsCommand.Execute(Model.TaskModel).ToTask(ct)
            : Task.CompletedTask;
    }

    // Get the transition verbs specified on the device:
    static Task<List<string>> GetDeviceTransitionNamesAsync(DbContext dc,
        CancellationToken ct)
    {
        // Blank names are dropped and duplicates are removed in the query. The result covers every
        // device transition in the set, not only this device's.
        return dc.Set<DeviceMachineTransition>()
            .Where(it => !String.IsNullOrWhiteSpace(it.Name))
            .Select(it => it.Name!)
            .Distinct()
            .ToListAsync(ct);
    }
}
