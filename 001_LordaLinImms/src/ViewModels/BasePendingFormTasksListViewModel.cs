/*
 * Base view model listing pending form tasks grouped by workflow for one entity. It is opened by a
 * parent BasePendingFormTasksViewModel, which arrives through SetParameter together with the
 * entity id. Initialize and RefreshAsync share one load path. The subclass's data action fills the
 * workflow list, then the header text and CanUpdate are computed, and finally a toggle flips so
 * the view redraws. While active, the view model mirrors the parent's non-blank Title and stays
 * subscribed to the event bus. Closing can shut both this view and the parent.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Text.Json;
using DynamicData;
using LordaLin.Imms.Data;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.ViewModels;

public abstract partial class BasePendingFormTasksListViewModel : ViewModelWithBackStack<BasePendingFormTasksListViewModel.Parameter>
{
    public sealed class Parameter : ViewModelBackStackParameter
    {
        public long EntityId { get; set; }

        public BasePendingFormTasksViewModel BasePendingFormTasksViewModel { get; set; }
    }

    /// <summary>
    /// Replaced wholesale on each load and exposed read-only through WorkflowModels.
    /// </summary>
    private readonly SourceList< WorkflowListModel> workflowModels = new();

    private readonly IEventBus eventBus;

    protected readonly IDataActionExecutor DataActionExecutor;
    protected readonly IHasUserSession HasUserSession;

    /// <summary>
    /// The parent whose Title is mirrored here and which DoCloseWindow closes.
    /// </summary>
    private BasePendingFormTasksViewModel basePendingFormTasksViewModel;

    [Reactive]
    private string title;

    [Reactive]
    private string headerText;

    /// <summary>
    /// Its value carries no meaning; only the flip in SetNeedsUiRefresh matters, as a signal for
    /// the view to redraw.
    /// </summary>
    [Reactive]
    private bool refreshUiToggle;

    protected long EntityId { get; private set; }

    public IObservableList<WorkflowListModel> WorkflowModels => workflowModels;

    /// <summary>
    /// A plain property with no change notification; it is set before the toggle flips, so a redraw
    /// triggered by the toggle reads the new value.
    /// </summary>
    public bool CanUpdate { get; private set; }

    protected abstract string GetHeaderText();

    public ReactiveCommand<(TaskModel, Point ButtonLocation), Unit> TaskClickedCommand { get; }

    public ReactiveCommand<(WorkflowListModel.OptionalTaskTemplateModel, Point ButtonLocation), Unit> OptionalTaskClickedCommand { get; }

    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    protected BasePendingFormTasksListViewModel(
        IDataActionExecutor dataActionExecutor,
        IViewModelNavigator navigator,
        IHasUserSession hasUserSession,
        IEventBus eventBus)
        : base(navigator)
    {
        DataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        HasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));

        TaskClickedCommand = ReactiveCommand.CreateFromTask<(TaskModel, Point)>(TaskClicked);
        OptionalTaskClickedCommand = ReactiveCommand.CreateFromTask<(WorkflowListModel.OptionalTaskTemplateModel, Point)>(OptionalTaskClicked);

        CloseCommand = ReactiveCommand.CreateFromTask(((Func<CancellationToken, Task>)DoCloseWindow).SynchronizedTaskNoWait());
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);
        // Blank titles are filtered out so that a parent whose title has not loaded yet does not
        // clear this view's title.
        this.WhenAnyValue(it => it.basePendingFormTasksViewModel.Title).Where(title => !string.IsNullOrWhiteSpace(title))
            .ObserveOn(RxApp.MainThreadScheduler).Subscribe(title => { Title = title; }).DisposeWith(disposables);

        // The subscription is disposed on deactivation together with the title mirror.
        eventBus.Subscribe(this).DisposeWith(disposables);
    }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);
        EntityId = parameter.EntityId;
        basePendingFormTasksViewModel = parameter.BasePendingFormTasksViewModel;
    }

    public override Task Initialize(CancellationToken ct = default)
    {
        return DataActionExecutor.Run(InitializeModelAsync, ct: ct);
    }

    protected abstract Task OptionalTaskClicked((WorkflowListModel.OptionalTaskTemplateModel, Point ButtonLocation) @params, CancellationToken ct = default);

    protected Task RefreshAsync(DataContext dc, CancellationToken ct = default)
    {
        // Protected so subclasses can reload with a DataContext they already hold, using the same
        // steps as Initialize.
        return InitializeModelAsync(dc, ct);
    }

    protected abstract IDataAction<List<WorkflowListModel>> GetDataAction();

    protected virtual Task TaskClicked((TaskModel, Point ButtonLocation) @params, CancellationToken ct = default)
    {
        // Counts tasks across every workflow: 1 task in one workflow and 0 in another gives 1 and
        // closes; 2 tasks in total keep the list open.
        if (workflowModels.Items.SelectMany(it => it.Tasks).Count() == 1)
        {
            // Starts the close without awaiting it, so this method completes before the windows
            // are closed.
            CloseCommand.InvokeCommand();
        }

        return Task.CompletedTask;
    }

    private async Task InitializeModelAsync(DataContext dc, CancellationToken ct)
    {
        var workflowModels = await GetDataAction().Execute(dc, ct);
        this.workflowModels.Set(workflowModels);
        // Computed after the list is replaced, so a subclass that builds the header from
        // WorkflowModels sees the new data.
        HeaderText = GetHeaderText();
        CanUpdate = await GetCanUpdate(dc, ct);

        // Runs last so the redraw sees the list, header and CanUpdate together.
        SetNeedsUiRefresh();
    }

    protected abstract Task<bool> GetCanUpdate(DataContext dc, CancellationToken ct);

    private async Task DoCloseWindow(CancellationToken ct = default)
    {
        // On an Android phone this view is closed first and then the parent; elsewhere only the
        // parent is closed.
        if (AppDeviceIdiom.IsAndroidPhone)
        {
            await Navigator.Close(this, ct: ct);
        }

        await Navigator.Close(basePendingFormTasksViewModel, ct: ct);
    }

    private void SetNeedsUiRefresh()
    {
        RefreshUiToggle = !RefreshUiToggle;
    }
}
