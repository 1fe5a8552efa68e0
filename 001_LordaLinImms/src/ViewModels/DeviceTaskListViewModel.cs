/*
 * Backs the screen that lists device tasks for one device container. Filters, text searches and
 * paging feed a single load action, in pages of 100. Initialization restores saved filters from
 * the screen parameter, converting sync ids back to local ids, and then loads page 0. Each page 0
 * load replaces the list and each later page is appended. An increasing scopeGeneration counter
 * discards results of loads overtaken by a newer filter change. Filters are written back to the
 * screen parameter as sync ids for recent screens and as local ids for local state. Taps open task
 * actions, details or a read-only form, and selected tasks can feed case creation.
 */
#nullable enable

using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.InteropServices;
using DynamicData;
using DynamicData.Binding;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Client;
using LordaLin.Imms.Client.Extensions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;

namespace LordaLin.Imms.ViewModels;

public sealed partial class DeviceTaskListViewModel
    : ScreenViewModelWithContractFilter<DeviceTaskListViewModel.Parameter>
        , IIsSelectable
{
    /// <summary>
    /// Screen parameter; on an accessibility check it drops a sidebar task that no longer exists.
    /// </summary>
    public class Parameter : BaseScreenParameter
    {
        public override async Task UpdateAccessibility(DbContext dc, bool systemAccessible, CancellationToken ct = default)
        {
            await base.UpdateAccessibility(dc, systemAccessible, ct);

            if (!IsAccessible)
                return;

            // SidebarId holds a sync id; resetting it to 0 stops a deleted task from being
            // reopened in the sidebar.
            if (!await EntityExistsBySyncIdAsync<DeviceTask>(dc, SidebarId, ct))
                SidebarId = 0L;
        }
    }

    /// <summary>
    /// Values are stored as longs in saved filters and double as the form picker's Ids 0 to 2.
    /// </summary>
    public enum FormFilter
    {
        All = 0,
        Forms = 1,
        NoForms = 2
    }

    /// <summary>
    /// Tells UpdateTextFilter which of the three column text filters to change.
    /// </summary>
    public enum SearchColumn
    {
        System = 0,
        SystemType = 1,
        TaskTemplate = 2
    }

    private readonly IHasUserSession hasUserSession;
    private readonly IFormManager formManager;
    private readonly IMessagePresenter messagePresenter;
    /// <summary>
    /// Shared gate passed to every lockable command; it starts as true.
    /// </summary>
    private readonly BehaviorSubject<bool> canExecuteCommands = new(true);
    /// <summary>
    /// Backing list for Models: page 0 loads replace its contents, and later pages append to it.
    /// </summary>
    private readonly SourceList<TaskListModel> models = new();
    /// <summary>
    /// Set on the first OnViewCreated; gates the one-time view setup, recent-screen updates and the
    /// duplicate check in ShowTaskDetailsAsync.
    /// </summary>
    private bool initialized;
    /// <summary>
    /// Null until the first load finishes; OnActivated compares it with the current BTE torque
    /// state to decide whether to reload.
    /// </summary>
    private bool? bteActiveAtLastLoad;
    /// <summary>
    /// One source per DoFilterListAsync call, cancelled when a newer filter load starts or the view
    /// is destroyed.
    /// </summary>
    private CancellationTokenSource? filterCancellationTokenSource;
    /// <summary>
    /// An empty set means no status filter; the same holds for the id sets below.
    /// </summary>
    private HashSet<TaskStatus> taskStateIds = new();
    private HashSet<long> taskTemplateTypeIds = new();
    private HashSet<long> locationIds = new();
    private HashSet<long> updatedByIds = new();
    private HashSet<long> completedByIds = new();
    /// <summary>
    /// Raw column search text; FilterTextToSearchQuery only passes it to the query once it is
    /// longer than two characters.
    /// </summary>
    private string? systemFilterText;
    private string? systemTypeFilterText;
    private string? taskTemplateTypeFilterText;
    /// <summary>
    /// A page returning exactly this many tasks is taken to mean more may follow.
    /// </summary>
    private const int PageSize = 100;
    /// <summary>
    /// Last page loaded under the current scope; LoadMoreAsync asks for currentPage + 1.
    /// </summary>
    private int currentPage;
    /// <summary>
    /// Incremented by every page 0 load; a load whose captured value no longer matches is
    /// discarded.
    /// </summary>
    private int scopeGeneration;
    private FormFilter formFilter;
    /// <summary>
    /// 0 means no filter, 1, 7 or 30 mean that many days, and long.MaxValue means the date in
    /// completedDaysCustomDate.
    /// </summary>
    private long completedOnDays;
    private DateTime? completedDaysCustomDate;
    private HashSet<long> systemIds = new();

    [Reactive]
    private bool areAllSelected;

    [Reactive]
    private bool viewReloadToggle;

    [Reactive]
    private bool canBulkUpdate;

    [Reactive]
    private bool hasNoTasks;

    /// <summary>
    /// Assigned on the first DoFilterListAsync, before which the view should not read it.
    /// </summary>
    [Reactive]
    private string noTasksText = null!;

    /// <summary>
    /// Initial titles match the empty titles used when no value is selected.
    /// </summary>
    [Reactive]
    private string contractButtonTitle = "Contract";

    [Reactive]
    private string stateButtonTitle = "Status";

    [Reactive]
    private string templateButtonTitle = "Task Template";

    [Reactive]
    private string locationButtonTitle = "Location";

    [Reactive]
    private string formTypeButtonTitle = "All Tasks";

    [Reactive]
    private string updatedByButtonTitle = "Updated By";

    [Reactive]
    private string completedByButtonTitle = "Completed By";

    [Reactive]
    private string completedOnButtonTitle = "Completed On";

    [Reactive]
    private string systemButtonTitle = "System";

    [Reactive]
    private EntityListSummaryBarModel summaryBarModel = null!;

    /// <summary>
    /// Validates the dependencies kept here (the rest go to the base) and creates the commands,
    /// each gated by canExecuteCommands.
    /// </summary>
    public DeviceTaskListViewModel(IDataActionExecutor dataActionExecutor
        , IHasUserSession hasUserSession
        , IViewModelNavigator navigator
        , IEventBus eventBus
        , IRecentScreenManager recentScreenManager
        , IFavoriteScreenManager favoriteScreenManager
        , IObjectSelectionManager objectSelectionManager
        , IFormManager formManager
        , IMessagePresenter messagePresenter)
        : base(navigator
            , recentScreenManager
            , dataActionExecutor
            , eventBus
            , favoriteScreenManager
            , hasUserSession)
    {
        this.hasUserSession = hasUserSession
            ?? throw new ArgumentNullException(nameof(hasUserSession));
        ObjectSelectionManager = objectSelectionManager
            ?? throw new ArgumentNullException(nameof(objectSelectionManager));
        this.formManager = formManager
            ?? throw new ArgumentNullException(nameof(formManager));
        this.messagePresenter = messagePresenter
            ?? throw new ArgumentNullException(nameof(messagePresenter));

        HandleStatusTapCommand = LockableReactiveCommand
            .CreateFromLockableTask<TaskListModel>(HandleStatusTapAsync
                , canExecuteCommands);

        ShowTaskDetailsCommand = LockableReactiveCommand.CreateFromLockableTask<long>(ShowTaskDetailsAsync
            , canExecuteCommands);

        ShowContractPickerCommand = LockableReactiveCommand
            .CreateFromLockableTask(DoShowContractPickerAsync
            , canExecuteCommands);

        ShowStatePickerCommand = LockableReactiveCommand
            .CreateFromLockableTask(DoShowStatePickerAsync
            , canExecuteCommands);

        ShowTemplatePickerCommand = LockableReactiveCommand
            .CreateFromLockableTask(DoShowTemplatePickerAsync
            , canExecuteCommands);

        ShowLocationPickerCommand = LockableReactiveCommand
            .CreateFromLockableTask(DoShowLocationPickerAsync
            , canExecuteCommands);

        ShowFormTypePickerCommand = LockableReactiveCommand
            .CreateFromLockableTask(DoShowFormFilterPickerAsync
            , canExecuteCommands);

        ShowUpdatedByPickerCommand = LockableReactiveCommand
            .CreateFromLockableTask(DoShowUpdatedByPickerAsync
            , canExecuteCommands);

        ShowCompletedByPickerCommand = LockableReactiveCommand
            .CreateFromLockableTask(DoShowCompletedByPickerAsync
            , canExecuteCommands);

        ShowCompletedOnPickerCommand = LockableReactiveCommand
            .CreateFromLockableTask(DoShowCompletedOnPickerAsync
            , canExecuteCommands);

        ShowSystemPickerCommand = LockableReactiveCommand.CreateFromLockableTask(DoShowSystemPickerAsync
            , canExecuteCommands);

        ResetFiltersToDefaultCommand = LockableReactiveCommand
            .CreateFromLockableTask(DoResetFiltersToDefaultAsync
            , canExecuteCommands);

        // Case creation is also gated by CanBulkUpdate, observed on the main thread because the
        // command's enabled state drives the UI.
        ShowCaseCreateCommand = LockableReactiveCommand.CreateFromLockableTask(DoShowCaseCreate
            , canExecuteCommands
            , this.WhenAnyValue(vm => vm.CanBulkUpdate).ObserveOn(RxApp.MainThreadScheduler));

        // Seeds CanBulkUpdate from device tasks already selected before this screen opened.
        CanBulkUpdate = ObjectSelectionManager.GetSelected(SelectedObjectType).Any();
        ToggleSelectAllCommand = ReactiveCommand.Create(((IIsSelectable)this).ToggleSelectAll);
    }

    public IObservableList<TaskListModel> Models => models;

    public int SelectedIndex => GetSelectedIndex(Models.Items);

    public IObjectSelectionManager ObjectSelectionManager { get; }

    public SelectedObjectType SelectedObjectType => SelectedObjectType.DeviceTask;

    public ICollection<long>? AllSelectableIds { get; set; }

    public ReactiveCommand<Unit, Unit> ShowContractPickerCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowStatePickerCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowTemplatePickerCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowLocationPickerCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowFormTypePickerCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowUpdatedByPickerCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowCompletedByPickerCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowCompletedOnPickerCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowSystemPickerCommand { get; }

    public ReactiveCommand<long, Unit> ShowTaskDetailsCommand { get; }

    public ReactiveCommand<TaskListModel, Unit> HandleStatusTapCommand { get; }

    public ReactiveCommand<Unit, Unit> ResetFiltersToDefaultCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowCaseCreateCommand { get; }

    public ReactiveCommand<Unit, Unit> ToggleSelectAllCommand { get; }

    /// <summary>
    /// Runs under DisposeToken, so initialization is cancelled with the view model rather than by
    /// the caller's token.
    /// </summary>
    public override Task Initialize(CancellationToken ct = default)
        => DataActionExecutor.Run(InitializeViewModelAsync, DisposeToken);

    protected override void OnViewCreated(ViewStateFlags flags)
    {
        // Later view creations skip this block, so the sidebar refresh and the container event
        // happen once per view model.
        if (initialized)
            return;

        if (CanUpdateEntityDetails())
            RefreshTaskDetailsAsync(DisposeToken).RunAndForget();

        EventBus.Post(new DeviceContainerDisplayEvent(ScreenParameter.DeviceContainer, GetType())).RunAndForget();

        initialized = true;
    }

    protected override void OnViewDestroyed(ViewStateFlags flags)
    {
        // Cancels any in-flight filter load before the base tears the view down.
        CancelAndDisposeFilterToken();
        base.OnViewDestroyed(flags);
    }

    protected override void OnActivated(System.Reactive.Disposables.CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        // Reloads page 0 when the BTE torque functionality was switched since the last load; a
        // null value means nothing has loaded yet, so no reload happens.
        if (bteActiveAtLastLoad is { } value
            && value != hasUserSession.IsBteTorqueFunctionalityActive())
            DataActionExecutor.Run((dc, ct2) => DoFilterListAsync(dc, 0, ct2), DisposeToken).RunAndForget();

        // Forwards selection changes to IIsSelectable while the screen is active; the subscription
        // is disposed with the activation's disposables.
        Observable
            .FromEventPattern<SelectionEventArgs>(eventHandler
                => ObjectSelectionManager.SelectionChanged += eventHandler
                , eventHandler => ObjectSelectionManager.SelectionChanged -= eventHandler)
            .Subscribe(eventPattern => ((IIsSelectable)this).OnSelectionChanged(eventPattern.Sender
                , eventPattern.EventArgs))
            .DisposeWith(disposables);
    }

    public override void Dispose()
    {
        ((IIsSelectable)this).DeselectAll();
        base.Dispose();
    }

    /// <summary>
    /// Appends the next page only when paging is allowed and no load is running.
    /// </summary>
    public override async Task LoadMoreAsync(CancellationToken ct = default)
    {
        if (CanLoadMore && !IsLoadingMore)
        {
            // Captures the scope first; if a filter change starts a page 0 load meanwhile (for
            // example 3 becomes 4), the fetched page is dropped.
            var generation = scopeGeneration;

            using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct, DisposeToken);
            var model = await DataActionExecutor.Run(
                (dc, ct2) => LoadTaskListAsync(dc, currentPage + 1, generation, ct2),
                cts.Token);

            if (generation != scopeGeneration)
                return;

            models.Edit(it => it.AddRange(model.Tasks));
        }
    }

    /// <summary>
    /// Order matters: the production cell filter and the restored filters must be in place before
    /// SetupScreen and the first load read them.
    /// </summary>
    protected override async Task InitializeViewModelAsync(DataContext dc, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        await base.InitializeViewModelAsync(dc, ct);
        await UpdateProductionCellFilter(dc, null, ct);
        await RestoreFiltersFromParameterAsync(dc, ct);
        SetupScreen();
        await DoFilterListAsync(dc, 0, ct);
    }

    /// <summary>
    /// Restores the custom date from the user session, then the saved filters. Id sets are
    /// converted from sync ids, while status, form filter and day values are stored raw. A missing
    /// key gives an empty set, so formFilter becomes All (0) and completedOnDays becomes 0. With no
    /// saved filters, only the default contracts apply.
    /// </summary>
    private async Task RestoreFiltersFromParameterAsync(DataContext dc, CancellationToken ct)
    {
        RestoreCustomCompletedOnDate();

        if (ScreenParameter.Filters.Any())
        {
            ContractIds = await ScreenParameter.GetIdsForKey<Contract>(dc, "Contract", ct);
            taskStateIds = ScreenParameter.Filters.GetOrDefault("Status", _ => new HashSet<long>()).Select(it => (TaskStatus)it).ToHashSet();
            taskTemplateTypeIds = await ScreenParameter.GetIdsForKey<TaskTemplateType>(dc, "Task Template", ct);
            locationIds = await ScreenParameter.GetIdsForKey<Location>(dc, "Location", ct);
            formFilter = ScreenParameter.Filters.GetOrDefault("All Tasks", _ => new HashSet<long>()).Select(it => (FormFilter)it).FirstOrDefault();
            updatedByIds = await ScreenParameter.GetIdsForKey<User>(dc, "Updated By", ct);
            completedByIds = await ScreenParameter.GetIdsForKey<User>(dc, "Completed By", ct);
            completedOnDays = ScreenParameter.Filters.GetOrDefault("Completed On", _ => new HashSet<long>()).FirstOrDefault();
            systemIds = await ScreenParameter.GetIdsForKey<Device>(dc, "System", ct);
        }
        else
        {
            ContractIds = DefaultContractIds;
        }
        
        // The sidebar task is stored as a sync id and converted back to a local id before the
        // titles are built.
        SelectedEntityId = await GetSelectedEntityId<DeviceTask>(dc, ScreenParameter.SidebarId, ct);
        await UpdateAllButtons(dc, ct);
    }

    protected override async Task UpdateRecentScreenDataAsync(CancellationToken ct)
    {
        // Skipped before the first view creation and first load, and for transient parameters, so
        // an empty or partial state is never saved.
        if (!initialized || !Loaded || !ShouldUpdateRecentScreenData || ScreenParameter.IsTransientScreenParameter)
            return;

        await DataActionExecutor.Run(async (dc, ct2) =>
        {
            ScreenParameter.SidebarId = await GetSelectedDeviceTaskSyncId(dc, SelectedEntityId, ct2);

            // Keys must match those read in RestoreFiltersFromParameterAsync; entity ids are saved
            // as sync ids.
            ScreenParameter.Filters = new Dictionary<string, ISet<long>>
            {
                {"Contract", (await IdToSyncIdConverter.GetSyncIds<Contract>(dc, ContractIds, ct2)).ToHashSet()},
                {"Status", taskStateIds.Select(it => (long)it).ToHashSet()},
                {"Task Template", (await IdToSyncIdConverter.GetSyncIds<TaskTemplateType>(dc, taskTemplateTypeIds, ct2)).ToHashSet()},
                {"Location", (await IdToSyncIdConverter.GetSyncIds<Location>(dc, locationIds, ct2)).ToHashSet()},
                {"All Tasks", new HashSet<long> {(long)formFilter}},
                {"Updated By", (await IdToSyncIdConverter.GetSyncIds<User>(dc, updatedByIds, ct2)).ToHashSet()},
                {"Completed By", (await IdToSyncIdConverter.GetSyncIds<User>(dc, completedByIds, ct2)).ToHashSet()},
                {"Completed On", new HashSet<long> {completedOnDays}},
                {"System", (await IdToSyncIdConverter.GetSyncIds<Device>(dc, systemIds, ct2)).ToHashSet()}
            };
        }, ct);

        SaveScreenState();
    }

    public void UpdateTextFilter(string filterText, SearchColumn searchColumn)
    {
        // Arguments are evaluated left to right, so the old text is read before the assignment
        // stores the new one.
        var shouldUpdateList = searchColumn switch
        {
            SearchColumn.System => GetShouldUpdateList(systemFilterText, systemFilterText = filterText),
            SearchColumn.SystemType => GetShouldUpdateList(systemTypeFilterText, systemTypeFilterText = filterText),
            SearchColumn.TaskTemplate => GetShouldUpdateList(taskTemplateTypeFilterText, taskTemplateTypeFilterText = filterText),
            _ => throw new ArgumentOutOfRangeException(nameof(searchColumn), searchColumn, null)
        };

        // Changes that leave the effective query the same do not reload.
        if (!shouldUpdateList)
            return;

        ((IIsSelectable)this).UpdateAllSelectableIds([]);
        CanLoadMore = false;
        DataActionExecutor.Run(async (dc, ct) =>
        {
            await DoFilterListAsync(dc, 0, ct);
        }, DisposeToken).RunAndForget();
    }

    protected override void UpdateFilterLocalIds()
    {
        // Same keys as the saved filters, but holding local ids instead of sync ids.
        ScreenParameter.LocalFilters = new Dictionary<string, ISet<long>>()
        {
            {"Contract", ContractIds},
            {"Status", taskStateIds.Select(it => (long)it).ToHashSet()},
            {"Task Template", taskTemplateTypeIds},
            {"Location", locationIds},
            {"All Tasks", new HashSet<long> {(long)formFilter}},
            {"Updated By", updatedByIds},
            {"Completed By", completedByIds},
            {"Completed On", new HashSet<long> {completedOnDays}},
            {"System", systemIds}
        };
    }

    protected override string GenerateScreenName()
        => $"{AppResources.Tasks} in {ScreenParameter.DeviceContainer.ShortName}";

    /// <summary>
    /// Loads one page as a new result and replaces the list, discarding the result if a newer page
    /// 0 load started meanwhile.
    /// </summary>
    private async Task DoFilterListAsync(DataContext dc, int page, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        // Only page 0 opens a new scope; for example, with scopeGeneration at 2 a page 0 call
        // takes 3 and later pages keep 3.
        var generation = page == 0 ? ++scopeGeneration : scopeGeneration;

        // Cancels the previous filter load so only the newest query keeps running.
        CancelAndDisposeFilterToken();

        filterCancellationTokenSource = new CancellationTokenSource();
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct, filterCancellationTokenSource.Token);

        var model = await LoadTaskListAsync(dc, page, generation, cts.Token);
        if (generation != scopeGeneration)
            return;

        SummaryBarModel = model.SummaryBarModel;
        models.Set(model.Tasks);
        bteActiveAtLastLoad = hasUserSession.IsBteTorqueFunctionalityActive();
        
        // The first load only sets Loaded; favorite toggling starts from the second load.
        if (Loaded)
            ToggleFavoriteIfNeeded();
        
        Loaded = true;

        HasNoTasks = !models.Items.Any();

        // An empty list gets a hint to change filters only when the summary reports items hidden
        // by filters.
        NoTasksText = HasNoTasks && SummaryBarModel != null
            ? model.SummaryBarModel.HiddenByFiltersItemsCount == 0
                ? AppResources.NoDeviceTaskssMatchFilteringCriteria
                : AppResources.NoDeviceTaskssMatchFilteringCriteria + ". " + AppResources.UpdateFiltersToViewMore
            : string.Empty;
    }

    /// <summary>
    /// Builds the load action from every filter and text search, runs it, and updates the paging
    /// state unless the result is stale.
    /// </summary>
    private async Task<TaskListDataModel> LoadTaskListAsync(DataContext dc
        , int page
        , int? generation
        , CancellationToken ct)
    {
        IsLoadingMore = true;

        try
        {
            var model = await new GetDeviceTaskListModelAction
            {
                HasUserSession = hasUserSession,
                UserId = hasUserSession.UserSession.UserId,
                DeviceId = ScreenParameter.DeviceContainer.SystemId.GetValueOrDefault(),
                ProductionCellTaskTemplateIds = ProductionCellTaskTemplateIds,
                ContractIds = ContractIds.Count == 0 ? DefaultContractIds : ContractIds,
                TaskStateIds = taskStateIds,
                TaskTemplateTypeIds = taskTemplateTypeIds,
                LocationIds = locationIds,
                CompletedByIds = completedByIds,
                UpdatedByIds = updatedByIds,
                CompletedOnDays = completedOnDays,
                CompletedOnDaysCustomDate = completedDaysCustomDate,
                SystemIds = systemIds,
                FormFilter = formFilter,
                Page = page,
                PageSize = PageSize,
                SearchQuery = SearchQuery,
                SystemSearchQuery = FilterTextToSearchQuery(systemFilterText),
                SystemTypeSearchQuery = FilterTextToSearchQuery(systemTypeFilterText),
                TaskTemplateSearchQuery = FilterTextToSearchQuery(taskTemplateTypeFilterText),
                GetSelectionToggleAction = ((IIsSelectable)this).GetSelectionToggleAction
            }.Execute(dc, ct);

            // A stale result is returned untouched so it cannot overwrite the paging state of the
            // newer scope.
            if (generation.HasValue && generation.Value != scopeGeneration)
                return model;

            currentPage = page;
            // For example, 100 tasks allow another page, while 37 end paging.
            CanLoadMore = model.Tasks.Count == PageSize;

            // Only page 0 carries the full id list of the filtered result for select-all.
            if (page == 0)
                ((IIsSelectable)this).UpdateAllSelectableIds(model.TaskIds);

            return model;
        }
        finally
        {
            // If a newer scope just started, its metadata finally block owns this flag now.
            if (!generation.HasValue || generation.Value == scopeGeneration)
                IsLoadingMore = false;
        }
    }

    /// <summary>
    /// Passing a null generation means the result is never treated as stale.
    /// </summary>
    public Task<TaskListDataModel> LoadTaskListAsync(DataContext dc
        , int page
        , CancellationToken ct = default)
            => LoadTaskListAsync(dc, page, null, ct);

    /// <summary>
    /// Text of one or two characters becomes an empty string, while null, empty and longer text
    /// pass through; for example "ab" gives "" and "abc" gives "abc".
    /// </summary>
    private static string? FilterTextToSearchQuery(string? filterText)
    {
        return !string.IsNullOrEmpty(filterText) && filterText.Length <= 2
            ? string.Empty
            : filterText;
    }

    /// <summary>
    /// On tablets, shows the saved task in the sidebar if it is in the loaded list, and otherwise
    /// closes the right frame and hides the sidebar; phones skip this.
    /// </summary>
    private async Task RefreshTaskDetailsAsync(CancellationToken ct)
    {
        if (AppDeviceIdiom.IsPhone)
            return;

        if (ScreenParameter.ShouldOpenSidebar
            && SelectedEntityId > 0
            && models.Items.Any(it => it.Id == SelectedEntityId))
        {
            ShowTaskDetailsAsync(SelectedEntityId, ct).RunAndForget();
            return;
        }

        await Navigator.ViewPresenter.CloseViewModelByTagAsync("RightFrame", ct);
        EventBus.Post(new DisplaySideBarEvent(false)).RunAndForget();
    }

    private Task HandleStatusTapAsync(TaskListModel model, CancellationToken ct = default)
    {
        if (model is null)
            return Task.CompletedTask;
            
        // On Apple devices, tasks with the termination UI or BTE torque always open details; other
        // platforms fall through to the status rules.
        if (model.UsesTerminationUi || model.IsBteTorqueEnabled)
        {
            if (AppDeviceIdiom.IsApple)
                return ShowTaskDetailsAsync(model.Id, ct);
        }
        
        // Open, in-progress and paused tasks show actions, completed tasks with a form open it
        // read-only, and everything else opens details.
        return model.Status switch
        {
            TaskStatus.Open or TaskStatus.InProgress or TaskStatus.Paused => ShowActionsAsync(model.Id, ct),
            TaskStatus.Completed when model.HasForm => OpenFormAsync(model.Id, ct),
            _ => ShowTaskDetailsAsync(model.Id, ct)
        };
    }

    /// <summary>
    /// Selects the task and opens its details in the right frame, unless that frame already shows
    /// it.
    /// </summary>
    private async Task ShowTaskDetailsAsync(long taskId, CancellationToken ct = default)
    {
        SelectedEntityId = taskId;

        var backStack = Navigator.ViewPresenter.FindBackStackByTag("RightFrame");

        // The duplicate check runs only after the view is initialized.
        if (initialized && !backStack.IsEmpty)
            if (backStack.Last().Request.Parameter is BaseTaskDetailsListViewModel.Parameter {EntityId: var entityId} && entityId == taskId)
                return;

        await EventBus.Post(new DisplaySideBarEvent(true));

        await Navigator.Navigate<DeviceTaskDetailsListViewModel, BaseTaskDetailsListViewModel.Parameter>(new()
        {
            EntityId = taskId,
            BackStack = AppDeviceIdiom.IsNotPhone ? [] : ToBackStack()
        }, ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), ct);
    }

    private async Task OpenFormAsync(long id, CancellationToken ct = default)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "DeviceTaskListViewOpenForm");

        await DataActionExecutor.Run(async (dc, ct2) =>
        {
            // Opens the task's form in read-only mode.
            await formManager.ShowDeviceTaskForm(dc, id, transitionDetails: null, FormDisplayType.ReadOnly, false, false, ct2);
        }, ct);
    }

    private async Task ShowActionsAsync(long id, CancellationToken ct = default)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "DeviceTaskListViewShowActions");

        await Navigator.Navigate<DeviceTaskActionsViewModel, DeviceTaskActionsViewModel.Parameter>(new()
        {
            TaskId = id,
            BackStack = AppDeviceIdiom.IsAndroidPhone ? ToBackStack() : []
        }, ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), ct);
    }

    /// <summary>
    /// Text shorter than three characters has no effect on the query, so moving between two such
    /// values ("a" to "ab") does nothing. Any other change reloads, for example "ab" to "abc" or
    /// "abc" back to "ab".
    /// </summary>
    private static bool GetShouldUpdateList(string? oldFilterText, string? newFilterText)
    {
        if (string.IsNullOrEmpty(oldFilterText) || oldFilterText.Length < 3)
            if (string.IsNullOrEmpty(newFilterText) || newFilterText.Length < 3)
                return false;

        return oldFilterText != newFilterText;
    }

    /// <summary>
    /// Clears every filter back to its default (contracts return to DefaultContractIds, not empty),
    /// then refreshes the titles and the production cell filter and reloads page 0 under the
    /// command's token.
    /// </summary>
    private async Task DoResetFiltersToDefaultAsync(CancellationToken ct = default)
    {
        ((IIsSelectable)this).UpdateAllSelectableIds([]);
        CanLoadMore = false;
                    
        currentPage = 0;

        ContractIds = DefaultContractIds;
        taskStateIds = [];
        taskTemplateTypeIds = [];
        locationIds = [];
        formFilter = FormFilter.All;
        updatedByIds = [];
        completedByIds = [];
        completedOnDays = 0L;
        completedDaysCustomDate = null;
        systemIds = [];

        await DataActionExecutor.Run(async (dc, ct2) =>
        {
            await UpdateAllButtons(dc, ct2);
            await UpdateProductionCellFilter(dc, null, ct2);
            await DoFilterListAsync(dc, 0, ct2);
        }, ct);
    }

    /// <summary>
    /// The custom completed-on date is kept in the user session, apart from the screen parameter
    /// filters.
    /// </summary>
    private void RestoreCustomCompletedOnDate()
    {
        completedDaysCustomDate = hasUserSession.GetDeviceTaskListingCustomCompletedDateValue();
    }

    private void SaveCustomCompletedOnDate(DateTime? customCompletedOnDate)
    {
        hasUserSession.SetDeviceTaskListingCustomCompletedDateValue(customCompletedOnDate);
    }

    /// <summary>
    /// Turns the selected tasks into the distinct devices they belong to, skipping tasks without a
    /// device, and opens case creation for those devices.
    /// </summary>
    private async Task DoShowCaseCreate(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "DeviceListViewModelShowCaseCreate");

        var deviceTaskIds = ObjectSelectionManager.GetSelected(SelectedObjectType.DeviceTask);

        var caseDeviceIds = await DataActionExecutor.Run(async (dc, ct2) =>
        {
            return await dc.Set<DeviceTask>()
                .Where(it => deviceTaskIds.Contains(it.Id) && it.DeviceId != null)
                .Select(it => it.DeviceId!.Value)
                .Distinct()
                .ToListAsync(ct2);
        }, ct);

        // Stops when CanCreateCases rejects the number of devices.
        if (!await CaseUpdateViewModel.CanCreateCases(messagePresenter, caseDeviceIds.Count, ct))
            return;

        await Navigator.Navigate<CaseUpdateViewModel, BaseUpdateViewModel.Parameter>(new()
            {CaseDeviceIds = caseDeviceIds, BackStack = AppDeviceIdiom.IsAndroidPhone ? ToBackStack() : []}
            , ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.ReturnExisting)
            , ct).AwaitInitialization();
    }

    private void CancelAndDisposeFilterToken()
    {
        // A source that was already cancelled is left as it is and the field is not cleared.
        if (filterCancellationTokenSource is not null && !filterCancellationTokenSource.IsCancellationRequested)
        {
            filterCancellationTokenSource.Cancel();
            filterCancellationTokenSource.Dispose();
            filterCancellationTokenSource = null;
        }
    }

    [Subscribe]
    private void OnUpdatesCreatedEvent(UpdatesCreatedEvent @event)
    {
        // Reloads only for local update actions that touch device tasks.
        if (@event.UpdateActionData.ContainsActionData(UpdateActionObject.DeviceTask, actionKind: UpdateActionKind.Local))
        {
            ((IIsSelectable)this).UpdateAllSelectableIds([]);
            CanLoadMore = false;
            DataActionExecutor.Run((dc, ct2) => DoFilterListAsync(dc, 0, ct2), DisposeToken).RunAndForget();
        }
    }

    /// <summary>
    /// Resets paging, then applies the new production cell to the filter before reloading page 0.
    /// </summary>
    [Subscribe]
    private void OnProductionCellChangedEvent(ProductionCellChangedEvent @event)
    {
        ((IIsSelectable)this).UpdateAllSelectableIds([]);
        CanLoadMore = false;
        DataActionExecutor.Run(async (dc, ct2) =>
        {
            await UpdateProductionCellFilter(dc, @event.Model, ct2);
            await DoFilterListAsync(dc, 0, ct2);
        }, DisposeToken);
    }
}
