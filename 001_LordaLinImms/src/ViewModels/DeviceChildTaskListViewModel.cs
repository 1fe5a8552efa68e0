/*
 * Shows the child tasks of one parent device for one task template, loaded through the data action
 * executor. SetParameter stores the device and template ids, and Initialize then runs the first
 * load with them. While the view model is active it listens on the event bus. A local device-task
 * update reloads the list only when the database confirms that some of the updated task ids belong
 * to the parent device. A generation counter lets only the newest load write Items and clear
 * IsLoading.
 */
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public sealed partial class DeviceChildTaskListViewModel : ViewModelWithBackStack<DeviceChildTaskListViewModel.Parameter>
{
    private readonly IDataActionExecutor dataActionExecutor;
    private readonly IEventBus eventBus;
    private readonly IDeviceTaskActionManager deviceTaskActionManager;
    private long parentDeviceId;
    private long taskTemplateId;
    /// <summary>
    /// Incremented by every load. A load publishes its results only while its number is still the
    /// latest.
    /// </summary>
    private long loadGeneration;

    [Reactive] private IReadOnlyList<DeviceChildTaskListItemModel> items = [];
    [Reactive] private bool isLoading;

    public string? Title { get; private set; }

    public ReactiveUI.ReactiveCommand<long, Unit> ShowTaskCommand { get; }

    public DeviceChildTaskListViewModel(
        IViewModelNavigator navigator,
        IDataActionExecutor dataActionExecutor,
        IEventBus eventBus,
        IDeviceTaskActionManager deviceTaskActionManager)
        : base(navigator)
    {
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
        this.deviceTaskActionManager = deviceTaskActionManager ?? throw new ArgumentNullException(nameof(deviceTaskActionManager));
        ShowTaskCommand = LockableReactiveCommand.CreateFromTask<long>(ShowTaskAsync);
    }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);
        // Without a parameter both ids stay 0, and that value goes unchanged into the query.
        parentDeviceId = parameter?.ParentDeviceId ?? 0;
        taskTemplateId = parameter?.TaskTemplateId ?? 0;
        Title = parameter?.TaskTemplateName;
    }

    public override Task Initialize(CancellationToken ct = default)
    {
        return LoadItemsAsync(ct);
    }

    protected override void OnActivated(System.Reactive.Disposables.CompositeDisposable disposables)
    {
        base.OnActivated(disposables);
        // The subscription is disposed with the activation disposables, so the handler below stops
        // receiving events once the view model deactivates.
        this.eventBus.Subscribe(this)
            .DisposeWith(disposables);
    }

    private async Task LoadItemsAsync(CancellationToken ct)
    {
        // Example: load 1 is still awaiting when load 2 starts and the counter becomes 2. When
        // load 1 returns, IsCurrentLoad(1) is false and its items are dropped.
        var generation = System.Threading.Interlocked.Increment(ref loadGeneration);
        IsLoading = true;

        try
        {
            var loadedItems = await dataActionExecutor.Run(
                new GetDeviceChildTaskListAction {ParentDeviceId = parentDeviceId, TaskTemplateId = taskTemplateId},
                ct);

            if (IsCurrentLoad(generation))
                Items = loadedItems;
        }
        finally
        {
            // Runs even when the query throws, and the exception still propagates. Only the newest
            // load clears the flag, so an older load that ends early cannot hide the indicator
            // while a newer one is running.
            if (IsCurrentLoad(generation))
                IsLoading = false;
        }
    }

    private bool IsCurrentLoad(long generation)
    {
        return generation == System.Threading.Interlocked.Read(ref loadGeneration)
            && !DisposeToken.IsCancellationRequested;
    }

    private async Task ReloadIfChildTasksChangedAsync(IEnumerable<long> deviceTaskIds, CancellationToken ct)
    {
        // Asks the database whether any updated task id belongs to this parent device, so changes
        // to unrelated tasks cause no reload.
        var hasMatchingTask = await dataActionExecutor.Run(
            (dc, ct2) => DeviceQueries.DeviceHasTasksAsync(dc, parentDeviceId, deviceTaskIds, ct2),
            ct);

        if (hasMatchingTask is true)
            await LoadItemsAsync(ct);
    }

    private Task ShowTaskAsync(long taskId, CancellationToken ct = default)
    {
        // An id that is no longer in the current list does nothing, for example a tap that arrives
        // after a reload removed the item.
        if (!Items.Any(it => it.TaskId == taskId))
            return Task.CompletedTask;

        // The task screen receives this view's back stack so it can return here.
        return deviceTaskActionManager.ShowTask(taskId, ToBackStack(), ct: ct);
    }

    [Subscribe(EventHandlerType.Default)]
    private void OnUpdatesCreatedEvent(UpdatesCreatedEvent @event)
    {
        if (!@event.UpdateActionData.ContainsActionData(
                UpdateActionObject.DeviceTask,
                actionKind: UpdateActionKind.Local)) return;

        // Fire-and-forget. DisposeToken cancels the check and the reload once the view model is
        // disposed.
        ReloadIfChildTasksChangedAsync(@event.UpdateActionData.GetActionDataIds(UpdateActionObject.DeviceTask), DisposeToken).RunAndForget();
    }

    public sealed class Parameter : ViewModelBackStackParameter
    {
        public long ParentDeviceId { get; set; }
        public long TaskTemplateId { get; set; }
        public string? TaskTemplateName { get; set; }
    }
}
