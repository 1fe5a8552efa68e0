/*
 * Drives a pageable, filterable list of tasks for a parent entity, and the detail pane that opens
 * beside it. SetParameter records the frame mode and the sidebar back stack. For a center-frame
 * list, Initialize runs InitializeViewModelAsync, which restores the saved filters, sets the
 * button titles, then loads page 0 through DoFilterListAsync, RefreshModelsAsync and the
 * subclass's GetModelAsync into the taskModels list. Each picker command stores its new selection
 * in a HashSet or day field, updates its button title and starts a refresh without awaiting it.
 * Filter state is written back to ScreenParameter as sync IDs for recent screens, and separately
 * as local IDs.
 */
namespace LordaLin.Imms.ViewModels;
using Task = System.Threading.Tasks.Task;

using Actions;
using Client;
using Client.Extensions;
using Data;
using Data.Entities;
using Data.Extensions;
using Data.Queries;
using DynamicData;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Models;
using ReactiveUI.SourceGenerators;
using Serilog;
using Serilog.Events;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using Utilities;
using Views;

public abstract partial class BaseTaskListViewModel
    : PageableListViewModel<BaseTaskListViewModel.Parameter>
{
    /// <summary>
    /// EntityKey comes from localized resources, so it is static readonly rather than const. The
    /// other keys each serve as a ScreenParameter.Filters dictionary key, and most also serve as
    /// the default button title and the picker title.
    /// </summary>
    public static readonly string EntityKey = AppResources.TasksColon;
    public const string SystemKey = "System";
    public const string LocationKey = "Location";
    public const string AssigneeKey = "Assignee";
    public const string StatusKey = "Status";
    public const string DueDateKey = "Due Date";
    public const string UpdatedOnKey = "Updated On";
    public const string FormTypeKey = "Form Type";
    /// <summary>
    /// Used only as a filter dictionary key; there is no work-ticket button title field.
    /// </summary>
    private const string WorkTicketKey = "Work Ticket";

    /// <summary>
    /// Assigned in SetParameter, where a null value becomes an empty stack. On non-phone devices a
    /// non-empty stack also enables back navigation, and GoBackCore replays the action of its top
    /// entry.
    /// </summary>
    private IImmutableStack<ViewModelBackStackEntry> sidebarBackStack;

    /// <summary>
    /// Replaced on every DoFilterListAsync call, so starting a new filter run cancels the refresh
    /// still in flight. OnViewDestroyed also cancels it.
    /// </summary>
    private CancellationTokenSource? filterCancellationTokenSource;

    /// <summary>
    /// The source generator turns each [Reactive] field into a public property that raises change
    /// notifications, here DisplayLoadingOverlay.
    /// </summary>
    [Reactive]
    private bool displayLoadingOverlay;

    /// <summary>
    /// Set only after the first RefreshTaskDetailsAsync finishes. Until then OnViewCreated may run
    /// again, ShowTaskDetailsAsync skips its duplicate-pane check, and UpdateRecentScreenDataAsync
    /// saves nothing.
    /// </summary>
    private bool initialized; // used to make sure that the screen has been visited at least once, so that details pane worked on

    /// <summary>
    /// Field initializers run before this body, so canExecuteCommands already exists here even
    /// though it is declared below. The picker commands and ShowTaskDetailsCommand share it as
    /// their can-execute source; ShowFullListCommand and CloseCommand do not.
    /// </summary>
    protected BaseTaskListViewModel(
        IDataActionExecutor dataActionExecutor,
        IHasUserSession hasUserSession,
        IViewModelNavigator navigator,
        IEventBus eventBus,
        IRecentScreenManager recentScreenManager,
        IFavoriteScreenManager favoriteScreenManager) : base(
        navigator,
        recentScreenManager,
        dataActionExecutor,
        eventBus,
        favoriteScreenManager,
        hasUserSession)
    {
        ShowFullListCommand = LockableReactiveCommand.CreateFromTask(ShowFullListAsync);
        ShowTaskDetailsCommand = LockableReactiveCommand.CreateFromLockableTask<long>(ShowTaskDetailsAsync, canExecuteCommands);
        // CloseCommand is a plain ReactiveCommand, not a lockable one, and has no can-execute
        // source.
        CloseCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(DoCloseAsync));
        ShowEntitiesPicker = LockableReactiveCommand.CreateFromLockableTask(DoShowEntityPickerAsync, canExecuteCommands);
        ShowSystemPicker = LockableReactiveCommand.CreateFromLockableTask(DoShowSystemPickerAsync, canExecuteCommands);
        ShowLocationPicker = LockableReactiveCommand.CreateFromLockableTask(DoShowLocationPickerAsync, canExecuteCommands);
        ShowAssigneePicker = LockableReactiveCommand.CreateFromLockableTask(DoShowAssigneePickerAsync, canExecuteCommands);
        ShowStatePicker = LockableReactiveCommand.CreateFromLockableTask(DoShowStatePickerAsync, canExecuteCommands);
        ShowDueDatePicker = LockableReactiveCommand.CreateFromLockableTask(DoShowDueDatePickerAsync, canExecuteCommands);
        ShowUpdatedOnPicker = LockableReactiveCommand.CreateFromLockableTask(DoShowUpdatedOnPickerAsync, canExecuteCommands);
        ShowFormTypePicker = LockableReactiveCommand.CreateFromLockableTask(DoShowFormTypePickerAsync, canExecuteCommands);
        ShowSortPicker = LockableReactiveCommand.CreateFromLockableTask(DoShowSortPickerAsync, canExecuteCommands);

        // The default sort is due date, ascending. RestoreFiltersFromParameterAsync overwrites it
        // when the parameter carries saved Sorting.
        SortItem = DueDateKey;
        SortAscending = true;
    }

    /// <summary>
    /// Starts at true, so every command gated by it is enabled as soon as it is constructed.
    /// </summary>
    private readonly BehaviorSubject<bool> canExecuteCommands = new(true);

    /// <summary>
    /// Filter selections, held as local database IDs. RestoreFiltersFromParameterAsync sets
    /// EntityIds to a copy of WorkTicketIds, or to a single 0 when there are none. TaskStateIds and
    /// FormTypeIds hold enum values, which are cast to long whenever they are persisted or passed
    /// to a picker.
    /// </summary>
    protected HashSet<long> EntityIds = [];
    protected HashSet<long> WorkTicketIds = [];
    protected HashSet<long> SystemIds = [];
    protected HashSet<long> LocationIds = [];
    protected HashSet<long> AssigneeIds = [];
    protected HashSet<TaskStatus> TaskStateIds = [];
    protected HashSet<WorkFormType> FormTypeIds = [];

    /// <summary>
    /// Each button title starts as its key constant and returns to it when its selection is
    /// emptied, as in SetStateButtonTitle and SetDueDateTitle.
    /// </summary>
    [Reactive]
    private string entityButtonTitle = EntityKey;

    [Reactive]
    private string systemButtonTitle = SystemKey;

    [Reactive]
    private string locationButtonTitle = LocationKey;

    [Reactive]
    private string assigneeButtonTitle = AssigneeKey;

    [Reactive]
    private string stateButtonTitle = StatusKey;

    [Reactive]
    private string dueDateButtonTitle = DueDateKey;

    [Reactive]
    private string updatedOnButtonTitle = UpdatedOnKey;

    [Reactive]
    private string formTypeButtonTitle = FormTypeKey;

    /// <summary>
    /// CurrentPage is the page index that LoadMoreAsync builds on: it requests CurrentPage + 1 from
    /// GetModelAsync.
    /// </summary>
    protected const int PageSize = 100;
    protected int CurrentPage;

    /// <summary>
    /// A value of 0 means no date filter. The pickers offer 1, 7 and 30 days. Each value is
    /// persisted as a one-element set and read back with FirstOrDefault, which gives 0 when the key
    /// is missing.
    /// </summary>
    protected long DueDateDays;
    protected long UpdatedOnDays;

    /// <summary>
    /// RefreshModelsAsync replaces the whole contents and LoadMoreAsync appends to them. Views see
    /// only the read-only IObservableList.
    /// </summary>
    private readonly SourceList<EntityTaskListModel.Model> taskModels = new();
    public IObservableList<EntityTaskListModel.Model> TaskModels => taskModels;

    [Reactive]
    private bool hasNoTasks;

    /// <summary>
    /// True only when the model reports more than ten tasks and the list is not in the center
    /// frame.
    /// </summary>
    [Reactive]
    private bool showSeeAllBanner;

    /// <summary>
    /// Copied from the parameter in SetParameter. When it is false, Initialize, OnViewCreated and
    /// OnSearchQueryUpdated exit early, and InitializeViewModelAsync only loads page 0, with no
    /// filter restore.
    /// </summary>
    [Reactive]
    private bool isCenterFrame;

    [Reactive]
    private bool sortAscending;

    /// <summary>
    /// Holds one of the key constants. It is passed to the sort picker and saved as
    /// ScreenParameter.Sorting.Name.
    /// </summary>
    protected string? SortItem { get; set; }

    /// <summary>
    /// RefreshModelsAsync requests page 0 and LoadMoreAsync requests later pages. A null model, or
    /// a model with no TaskModels, counts as an empty list.
    /// </summary>
    protected abstract Task<EntityTaskListModel?> GetModelAsync(DataContext dc, int page, CancellationToken ct);

    /// <summary>
    /// OnUpdatesCreatedEvent calls this with the IDs of locally updated device or PM tasks.
    /// </summary>
    protected abstract Task RefreshIfEntityHasTasksAsync(ICollection<long> taskIds, CancellationToken ct = default);

    /// <summary>
    /// Called only when the screen parameter has no saved filters, so the subclass can set the
    /// initial entity filter.
    /// </summary>
    protected abstract Task UpdateEntityFilterAsync(DataContext dc, CancellationToken ct);

    /// <summary>
    /// Supplies the items for the status picker. The protected overload taking a caseId below is a
    /// helper that implementations can use.
    /// </summary>
    protected abstract Task<List<ItemPickerListViewModel.PickerItem>> GetTaskStatesAsync(CancellationToken ct);

    protected abstract Task DoShowEntityPickerAsync(CancellationToken ct);

    public ReactiveCommand<Unit, Unit> ShowEntitiesPicker { get; }

    public ReactiveCommand<Unit, Unit> ShowSystemPicker { get; }

    public ReactiveCommand<Unit, Unit> ShowLocationPicker { get; }

    public ReactiveCommand<Unit, Unit> ShowAssigneePicker { get; }

    public ReactiveCommand<Unit, Unit> ShowStatePicker { get; }

    public ReactiveCommand<Unit, Unit> ShowDueDatePicker { get; }

    public ReactiveCommand<Unit, Unit> ShowUpdatedOnPicker { get; }

    public ReactiveCommand<Unit, Unit> ShowFormTypePicker { get; }

    public ReactiveCommand<Unit, Unit> ShowSortPicker { get; }

    public ReactiveCommand<Unit, Unit> ShowFullListCommand { get; }

    public ReactiveCommand<long, Unit> ShowTaskDetailsCommand { get; }

    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    /// <summary>
    /// Reads the scroll position straight from the screen parameter; UpdateScrollPosition writes it
    /// back.
    /// </summary>
    public int ScrollPosition => ScreenParameter.ScrollPosition;

    /// <summary>
    /// Computed from the current TaskModels items each time it is read.
    /// </summary>
    public int SelectedIndex => GetSelectedIndex(TaskModels.Items);

    /// <summary>
    /// Without back navigation the navigator closes this view model. Otherwise GoBackCommand is
    /// invoked and not awaited.
    /// </summary>
    private async Task DoCloseAsync(CancellationToken ct = default)
    {
        if (!CanGoBack)
        {
            await Navigator.Close(this, default, ct);
            return;
        }
        GoBackCommand.InvokeCommand();
    }

    /// <summary>
    /// base.SetParameter runs first, so the CanGoBack read below is the base's value. A screen
    /// loaded from recents or favorites can never go back. For example, on a tablet with one
    /// sidebar entry, not loaded from recents and with the base value false, CanGoBack becomes
    /// true.
    /// </summary>
    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);
        sidebarBackStack = parameter.SidebarBackStack ?? ImmutableStack<ViewModelBackStackEntry>.Empty;
        IsCenterFrame = parameter.IsCenterFrame;
        CanGoBack = !parameter.LoadedFromRecentOrFavorites && (CanGoBack || (!AppDeviceIdiom.IsPhone && !sidebarBackStack.IsEmpty));
    }

    /// <summary>
    /// Non-center-frame instances return a completed task without touching the data layer.
    /// </summary>
    public override Task Initialize(CancellationToken ct = default)
    {
        if (!IsCenterFrame)
        {
            return Task.CompletedTask;
        }

        return DataActionExecutor.Run(InitializeViewModelAsync, ct);
    }

    /// <summary>
    /// The step order matters. The sidebar is shown first. The parameter of the top BackStack entry
    /// is captured before base.GoBackCore runs, and its ShouldOpenSidebar is set to false so the
    /// restored view does not open its own detail pane. After the top sidebarBackStack action has
    /// been replayed, ShouldOpenSidebar is set back to true.
    /// </summary>
    protected override async Task GoBackCore(CancellationToken ct = default)
    {
        if (!CanGoBack)
        {
            return;
        }

        await EventBus.Post(new DisplaySideBarEvent(true));

        BaseScreenParameter? centerViewParameter = null;
        // The capture happens only on non-phone devices, and only when both stacks have entries
        // and the top parameter is a BaseScreenParameter.
        if (!AppDeviceIdiom.IsPhone && !sidebarBackStack.IsEmpty && !BackStack.IsEmpty)
        {
            if (BackStack.Peek().Request.Parameter is BaseScreenParameter newCenterViewParameter)
            {
                centerViewParameter = newCenterViewParameter;
                centerViewParameter.ShouldOpenSidebar = false;
            }
        }

        await base.GoBackCore(ct);
        // The mode-change event is not awaited. Phones stop here, because they have no sidebar to
        // restore.
        EventBus.Post(new TaskListModeChangeEvent()).RunAndForget();
        if (AppDeviceIdiom.IsPhone)
        {
            return;
        }

        if (centerViewParameter != null)
        {
            await sidebarBackStack.Peek().Action.Invoke(Navigator, ct);
            centerViewParameter.ShouldOpenSidebar = true;
        }
    }

    /// <summary>
    /// Does nothing while a load is running or when no more pages are available. Otherwise it
    /// fetches page CurrentPage + 1 and appends its tasks to the existing list.
    /// </summary>
    public override async Task LoadMoreAsync(CancellationToken ct = default)
    {
        if (!CanLoadMore || IsLoadingMore)
        {
            return;
        }

        var model = await DataActionExecutor.Run((dc, ct) => GetModelAsync(dc, CurrentPage + 1, ct), ct);
        taskModels.Edit(it => it.AddRange(model.TaskModels));
    }

    /// <summary>
    /// Filters must be restored before SetupScreen and DoFilterListAsync, so the first query
    /// already uses the saved selections.
    /// </summary>
    protected override async Task InitializeViewModelAsync(DataContext dc, CancellationToken ct = default)
    {
        if (!IsCenterFrame)
        {
            await RefreshModelsAsync(dc, ct);
            return;
        }

        await RestoreFiltersFromParameterAsync(dc, ct);
        SetupScreen();
        await DoFilterListAsync(dc, ct);
    }

    /// <summary>
    /// Recomputes IsAccessible for the parent entity. Parameter.UpdateAccessibility does not use
    /// the false argument. When the parent no longer exists, the home screen event is posted and
    /// false is returned without calling the base check.
    /// </summary>
    protected override async Task<bool> RefreshIfParentSystemIsValidAsync(CancellationToken ct = default)
    {
        await DataActionExecutor.Run(async (dc, ct) => await ScreenParameter.UpdateAccessibility(dc, false, ct), ct);
        if (!ScreenParameter.IsAccessible)
        {
            await EventBus.Post(new DisplayHomeScreenEvent(false));
            return false;
        }
        return await base.RefreshIfParentSystemIsValidAsync(ct);
    }

    /// <summary>
    /// Runs at most once, and only for a center-frame list; in every other case base.OnViewCreated
    /// is skipped too. The detail-pane refresh is not awaited, and initialized becomes true only
    /// when it finishes.
    /// </summary>
    protected override void OnViewCreated(ViewStateFlags flags)
    {
        if (!IsCenterFrame || initialized)
        {
            return;
        }
        base.OnViewCreated(flags);

        async Task RefreshTaskDetailsAndSetInitializedAsync()
        {
            await RefreshTaskDetailsAsync();
            initialized = true;
        }
        RefreshTaskDetailsAndSetInitializedAsync().RunAndForget();
    }

    /// <summary>
    /// Any pending filter run is always cancelled. Only center-frame screens opened from recents or
    /// favorites go on to save themselves, with an empty back stack, to the recent-screen manager.
    /// </summary>
    protected override void OnViewDestroyed(ViewStateFlags flags)
    {
        CancelAndDisposeFilterToken();
        if (!IsCenterFrame || !ScreenParameter.LoadedFromRecentOrFavorites)
        {
            return;
        }

        ScreenParameter.BackStack = ImmutableStack<ViewModelBackStackEntry>.Empty;
        RecentScreenManager.Save(ScreenParameter);
    }

    /// <summary>
    /// The event-bus subscription lives in the activation disposables, so the [Subscribe] handlers
    /// receive events only while the view model is active.
    /// </summary>
    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        EventBus.Subscribe(this).DisposeWith(disposables);
    }

    /// <summary>
    /// Always loads page 0. When there are no tasks, it sets HasNoTasks and clears the list.
    /// Otherwise it replaces the whole list with Set, and the see-all banner appears only in the
    /// embedded, non-center mode.
    /// </summary>
    protected async Task RefreshModelsAsync(DataContext dc, CancellationToken ct = default)
    {
        var model = await GetModelAsync(dc, 0, ct);
        var taskModelsList = model?.TaskModels;
        if (taskModelsList is null or { Count: 0 })
        {
            HasNoTasks = true;
            taskModels.Clear();
            return;
        }

        HasNoTasks = false;
        ShowSeeAllBanner = model.HasMoreThanTenTasks && !IsCenterFrame;
        taskModels.Set(model.TaskModels);
    }

    /// <summary>
    /// Records an analytics event and signals the mode change. On larger devices it then closes the
    /// RightFrame detail pane and hides the sidebar.
    /// </summary>
    protected virtual async Task ShowFullListAsync(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "BaseTaskListViewShowFullList", nameof(ShowFullListAsync));
        EventBus.Post(new TaskListModeChangeEvent()).RunAndForget();
        if (AppDeviceIdiom.IsPhone)
        {
            return;
        }

        await Navigator.ViewPresenter.CloseViewModelByTagAsync("RightFrame", ct);
        EventBus.Post(new DisplaySideBarEvent(false)).RunAndForget();
    }

    /// <summary>
    /// Returns the first stored view model that has a back stack and is one of the listed list or
    /// search types, or null if there is none.
    /// </summary>
    protected IViewModelWithBackStack? GetCenterViewModel()
    {
        return Navigator.ViewPresenter.ViewModelStore.OfType<IViewModelWithBackStack>()
            .FirstOrDefault(it =>
                it is CaseListViewModel or LotoCaseListViewModel or PlansAndPermitsListViewModel
                    or IssuesListViewModel or PreventiveMaintenanceListViewModel or WorkTicketListViewModel
                    or CalendarViewModel or SearchResultsViewModel or WorkPackageListViewModel);
    }

    /// <summary>
    /// Throws at once if the caller's token is already cancelled. Otherwise it cancels the previous
    /// run and links the caller's token to a fresh source, so either one can stop this refresh. The
    /// linked source is disposed when the method returns.
    /// </summary>
    protected async Task DoFilterListAsync(DataContext dc, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        CancelAndDisposeFilterToken();
        filterCancellationTokenSource = new CancellationTokenSource();
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct, filterCancellationTokenSource.Token);
        await RefreshModelsAsync(dc, cts.Token);

        // The first completed load only sets Loaded. ToggleFavoriteIfNeeded runs on reloads after
        // that.
        if (Loaded)
        {
            ToggleFavoriteIfNeeded();
        }

        Loaded = true;
    }

    /// <summary>
    /// An unchanged query is ignored. The refresh uses DisposeToken directly and does not go
    /// through DoFilterListAsync, so a later filter run does not cancel it.
    /// </summary>
    protected override void UpdateSearchFilter(string query)
    {
        if (SearchQuery == query)
        {
            return;
        }

        base.UpdateSearchFilter(query);
        DataActionExecutor.Run(RefreshModelsAsync, DisposeToken).RunAndForget();
    }

    /// <summary>
    /// Device-task updates are checked first and end the method. If one event holds both
    /// device-task and PM-task updates, only the device-task IDs are passed on.
    /// </summary>
    [Subscribe(EventHandlerType.Default)]
    protected void OnUpdatesCreatedEvent(UpdatesCreatedEvent @event)
    {
        if (@event.UpdateActionData.ContainsActionData(UpdateActionObject.DeviceTask, actionKind: UpdateActionKind.Local))
        {
            RefreshIfEntityHasTasksAsync(@event.UpdateActionData.GetActionDataIds(UpdateActionObject.DeviceTask).ToList(), DisposeToken).RunAndForget();
            return;
        }

        if (@event.UpdateActionData.ContainsActionData(UpdateActionObject.PmTask, actionKind: UpdateActionKind.Local))
        {
            RefreshIfEntityHasTasksAsync(@event.UpdateActionData.GetActionDataIds(UpdateActionObject.PmTask).ToList(), DisposeToken).RunAndForget();
        }
    }

    /// <summary>
    /// Search queries are handled only by the center-frame instance.
    /// </summary>
    [Subscribe(EventHandlerType.MainThread)]
    protected override void OnSearchQueryUpdated(SearchQueryUpdatedEvent @event)
    {
        if (!IsCenterFrame)
        {
            return;
        }
        base.OnSearchQueryUpdated(@event);
    }

    /// <summary>
    /// Saved Filters hold sync IDs, which GetIdsForKey maps back to local IDs for the entity-backed
    /// keys. Status, date and form-type values are stored as raw numbers and only cast back. When
    /// nothing was saved, the subclass sets the entity filter instead.
    /// </summary>
    private async Task RestoreFiltersFromParameterAsync(DataContext dc, CancellationToken ct)
    {
        if (ScreenParameter.Filters.Any())
        {
            WorkTicketIds = await ScreenParameter.GetIdsForKey<WT>(dc, WorkTicketKey, ct);
            // Select plus ToHashSet makes a separate set, so EntityIds and WorkTicketIds do not
            // share an instance. With no work tickets, EntityIds becomes a single 0.
            EntityIds = WorkTicketIds.Count > 0 ? WorkTicketIds.Select(id => id).ToHashSet() : new HashSet<long> { 0 };

            SystemIds = await ScreenParameter.GetIdsForKey<Device>(dc, SystemKey, ct);
            LocationIds = await ScreenParameter.GetIdsForKey<Location>(dc, LocationKey, ct);
            AssigneeIds = await ScreenParameter.GetIdsForKey<User>(dc, AssigneeKey, ct);

            TaskStateIds = ScreenParameter.Filters.GetOrDefault(StatusKey, _ => new HashSet<long>()).Select(it => (TaskStatus)it).ToHashSet();
            // FirstOrDefault gives 0, meaning no date filter, when the key is missing or its set
            // is empty.
            DueDateDays = ScreenParameter.Filters.GetOrDefault(DueDateKey, _ => new HashSet<long>()).FirstOrDefault();
            UpdatedOnDays = ScreenParameter.Filters.GetOrDefault(UpdatedOnKey, _ => new HashSet<long>()).FirstOrDefault();
            FormTypeIds = ScreenParameter.Filters.GetOrDefault(FormTypeKey, _ => new HashSet<long>()).Select(it => (WorkFormType)it).ToHashSet();
        }
        else
        {
            await UpdateEntityFilterAsync(dc, ct);
        }

        if (ScreenParameter.Sorting != null)
        {
            // A saved sort with a null name falls back to the due-date sort, but its Ascending
            // value is still applied.
            SortItem = ScreenParameter.Sorting.Name ?? DueDateKey;
            SortAscending = ScreenParameter.Sorting.Ascending;
        }

        SelectedEntityId = await GetSelectedEntityId<ImmsTask>(dc, ScreenParameter.SidebarId, ct);
        await UpdateAllButtons(dc, ct);
    }

    /// <summary>
    /// Writes only when the value changes.
    /// </summary>
    public void UpdateScrollPosition(int scrollPosition)
    {
        if (ScreenParameter.ScrollPosition == scrollPosition)
        {
            return;
        }
        ScreenParameter.ScrollPosition = scrollPosition;
    }

    /// <summary>
    /// Nothing is saved before the first detail refresh and first load have finished, when updates
    /// are turned off, or for a transient parameter.
    /// </summary>
    protected override async Task UpdateRecentScreenDataAsync(CancellationToken ct)
    {
        if (!initialized || !Loaded || !ShouldUpdateRecentScreenData || ScreenParameter.IsTransientScreenParameter)
        {
            return;
        }

        // Local IDs are turned into sync IDs so that RestoreFiltersFromParameterAsync can map them
        // back with GetIdsForKey. The day values are wrapped as one-element sets even when they
        // are 0.
        async Task UpdateParameterIds(DataContext dc, CancellationToken ct)
        {
            ScreenParameter.SidebarId = await GetSelectedTaskSyncId(dc, SelectedEntityId, ct);
            ScreenParameter.Filters = new Dictionary<string, ISet<long>>
            {
                { WorkTicketKey, (await IdToSyncIdConverter.GetSyncIds<WT>(dc, WorkTicketIds, ct)).ToHashSet() },
                { SystemKey, (await IdToSyncIdConverter.GetSyncIds<Device>(dc, SystemIds, ct)).ToHashSet() },
                { LocationKey, (await IdToSyncIdConverter.GetSyncIds<Location>(dc, LocationIds, ct)).ToHashSet() },
                { AssigneeKey, (await IdToSyncIdConverter.GetSyncIds<User>(dc, AssigneeIds, ct)).ToHashSet() },
                { StatusKey, TaskStateIds.Select(it => (long)it).ToHashSet() },
                { DueDateKey, new HashSet<long> { DueDateDays } },
                { UpdatedOnKey, new HashSet<long> { UpdatedOnDays } },
                { FormTypeKey, FormTypeIds.Select(it => (long)it).ToHashSet() }
            };
        }

        await DataActionExecutor.Run(UpdateParameterIds, ct);

        // Sorting is written after the data action finishes, and SaveScreenState comes last, so
        // the saved state includes both the filters and the sort.
        ScreenParameter.Sorting = new Parameter.SortItem
        {
            Name = SortItem,
            Ascending = SortAscending
        };

        SaveScreenState();
    }

    /// <summary>
    /// Uses the same keys as the saved filters but keeps local IDs. The four ID sets are stored by
    /// reference, while the status, form-type and day entries are new sets.
    /// </summary>
    protected override void UpdateFilterLocalIds()
    {
        ScreenParameter.LocalFilters = new Dictionary<string, ISet<long>>
        {
            { WorkTicketKey, WorkTicketIds },
            { SystemKey, SystemIds },
            { LocationKey, LocationIds },
            { AssigneeKey, AssigneeIds },
            { StatusKey, TaskStateIds.Select(it => (long)it).ToHashSet() },
            { DueDateKey, new HashSet<long> { DueDateDays } },
            { UpdatedOnKey, new HashSet<long> { UpdatedOnDays } },
            { FormTypeKey, FormTypeIds.Select(it => (long)it).ToHashSet() }
        };
    }

    /// <summary>
    /// Depends on EntityButtonTitle, so the name reflects whatever title was set last.
    /// </summary>
    protected override string GenerateScreenName()
    {
        return $"{AppResources.Tasks} for {EntityButtonTitle}";
    }

    /// <summary>
    /// Loads the task with its template includes and does nothing if it does not exist. The
    /// selection is recorded before the pane is opened.
    /// </summary>
    private async Task ShowTaskDetailsAsync(long taskId, CancellationToken ct = default)
    {
        var task = await DataActionExecutor.Run(
            async (dc, ct) => await dc.Set<ImmsTask>()
                .Include(it => it.TaskTemplate.EavIncludes)
                .FirstOrDefaultAsync(it => it.Id == taskId, ct),
            ct);

        if (task == null)
        {
            return;
        }

        SelectedEntityId = taskId;

        var existingRightFrameBackStack = Navigator.ViewPresenter.FindBackStackByTag("RightFrame");

        // Once initialized, a task already shown in the last RightFrame entry is not opened again.
        // The check covers PMTask and DeviceTask, the only two types the switch below navigates
        // to.
        if (initialized && existingRightFrameBackStack.Any())
        {
            if (task is PMTask && existingRightFrameBackStack.Last().Request.Parameter is BaseTaskDetailsListViewModel.Parameter { EntityId: var existingPmTaskId } && existingPmTaskId == taskId)
            {
                return;
            }

            if (task is DeviceTask && existingRightFrameBackStack.Last().Request.Parameter is BaseTaskDetailsListViewModel.Parameter { EntityId: var existingDeviceTaskId } && existingDeviceTaskId == taskId)
            {
                return;
            }
        }

        await EventBus.Post(new DisplaySideBarEvent(true));

        // A center-frame list on a tablet opens the details with an empty back stack. On a phone,
        // a center-frame list passes ToBackStack(), and an embedded list passes its own BackStack.
        var backStack = IsCenterFrame && AppDeviceIdiom.IsNotPhone ? ImmutableStack<ViewModelBackStackEntry>.Empty : IsCenterFrame ? ToBackStack() : BackStack;
        // A task that is neither a DeviceTask nor a PMTask gets the sidebar event but no
        // navigation.
        switch (task)
        {
            case DeviceTask:
                await Navigator.Navigate<DeviceTaskDetailsListViewModel, BaseTaskDetailsListViewModel.Parameter>(
                    new BaseTaskDetailsListViewModel.Parameter
                    {
                        EntityId = taskId,
                        BackStack = backStack
                    }, options: ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), ct: ct);
                break;
            case PMTask:
                await Navigator.Navigate<PmTaskDetailsListViewModel, BaseTaskDetailsListViewModel.Parameter>(
                    new BaseTaskDetailsListViewModel.Parameter
                    {
                        EntityId = taskId,
                        BackStack = backStack
                    }, options: ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), ct: ct);
                break;
        }
    }

    /// <summary>
    /// Phones do nothing here. On other devices the saved selection is reopened only when the
    /// sidebar should open and the ID is positive; otherwise the pane is closed and the sidebar
    /// hidden.
    /// </summary>
    private async Task RefreshTaskDetailsAsync(CancellationToken ct = default)
    {
        if (AppDeviceIdiom.IsPhone)
        {
            return;
        }

        if (ScreenParameter.ShouldOpenSidebar && SelectedEntityId > 0)
        {
            await ShowTaskDetailsAsync(SelectedEntityId, ct);
        }
        else
        {
            await Navigator.ViewPresenter.CloseViewModelByTagAsync("RightFrame", ct);
            await EventBus.Post(new DisplaySideBarEvent(false));
        }
    }

    /// <summary>
    /// Acts only on a source that exists and is not yet cancelled: it cancels it, disposes it and
    /// clears the field. A null or already-cancelled source leaves the method with no effect.
    /// </summary>
    private void CancelAndDisposeFilterToken()
    {
        if (filterCancellationTokenSource is not { IsCancellationRequested: false })
        {
            return;
        }

        filterCancellationTokenSource.Cancel();
        filterCancellationTokenSource.Dispose();
        filterCancellationTokenSource = null;
    }

    /// <summary>
    /// Decides which sync ID Parameter compares in IsEqual and checks in UpdateAccessibility.
    /// </summary>
    public enum TaskListType
    {
        CaseTaskList,
        WorkTicketTaskList
    }

    /// <summary>
    /// The [DataMember] properties are persisted. SidebarBackStack is excluded from JSON because
    /// its entries carry actions that are invoked with the navigator.
    /// </summary>
    public class Parameter : BaseScreenParameter
    {
        [DataMember]
        public TaskListType TaskListType { get; set; }

        [DataMember]
        public long? CaseSyncId { get; set; }

        [DataMember]
        public long? WorkTicketSyncId { get; set; }

        [DataMember]
        public long CaseId { get; set; }

        [DataMember]
        public long WorkTicketId { get; set; }

        [JsonIgnore]
        public IImmutableStack<ViewModelBackStackEntry>? SidebarBackStack { get; set; }

        [DataMember]
        public bool IsCenterFrame { get; set; }

        [DataMember]
        public bool LoadedFromRecentOrFavorites { get; set; }

        /// <summary>
        /// Equal only when the base comparison succeeds and the sync ID for the current list type
        /// matches. An unrecognised list type is never equal.
        /// </summary>
        public override bool IsEqual(BaseScreenParameter? other, bool includeFilters = true, bool useLocalFilters = false)
        {
            if (base.IsEqual(other, includeFilters, useLocalFilters) && other is Parameter otherParameter)
            {
                return TaskListType switch
                {
                    TaskListType.CaseTaskList => CaseSyncId == otherParameter.CaseSyncId,
                    TaskListType.WorkTicketTaskList => WorkTicketSyncId == otherParameter.WorkTicketSyncId,
                    _ => false
                };
            }

            return false;
        }

        /// <summary>
        /// Clears the back stack and marks the parameter so that SetParameter forces CanGoBack to
        /// false.
        /// </summary>
        public void SetupBackNavigation()
        {
            LoadedFromRecentOrFavorites = true;
            BackStack = ImmutableStack<ViewModelBackStackEntry>.Empty;
        }

        /// <summary>
        /// systemAccessible is not read. The parent's sync ID is checked according to the list
        /// type, and when the parent exists, a SidebarId whose task has gone is reset to 0.
        /// </summary>
        public override async Task UpdateAccessibility(DbContext dc, bool systemAccessible, CancellationToken ct = default)
        {
            IsAccessible = TaskListType == TaskListType.CaseTaskList
                ? await EntityExistsBySyncIdAsync<SR>(dc, CaseSyncId, ct)
                : await EntityExistsBySyncIdAsync<WT>(dc, WorkTicketSyncId, ct);

            if (!IsAccessible)
            {
                return;
            }

            if (!await EntityExistsBySyncIdAsync<ImmsTask>(dc, SidebarId, ct))
            {
                SidebarId = 0;
            }
        }
    }

    #region Data Getters

    /// <summary>
    /// An untracked read by local Id, returning null when no row matches.
    /// </summary>
    private static async Task<TEntity?> GetDataEntityAsync<TEntity>(DbContext dc, long id, CancellationToken ct) where TEntity : DataEntity
    {
        return await dc.Set<TEntity>()
            .AsNoTracking()
            .FirstOrDefaultAsync(it => it.Id == id, ct);
    }

    protected static async Task<SR?> GetCaseAsync(DbContext dc, long caseId, CancellationToken ct)
    {
        return await CaseQueries.GetCaseWithWorkTicketsAsync(dc, caseId, ct);
    }

    /// <summary>
    /// With a work-ticket filter, the states come from tasks joined through TaskWT to the selected
    /// WTs. Otherwise they come from tasks whose SrId equals caseId. The full status list is then
    /// filtered, keeping its order: tasks that are Completed, Open, Open give Open then Completed.
    /// </summary>
    protected Task<List<ItemPickerListViewModel.PickerItem>> GetTaskStatesAsync(long caseId, CancellationToken ct)
    {
        return DataActionExecutor.Run(async (dc, ct) =>
        {
            List<TaskStatus> localStates;
            if (WorkTicketIds.Any())
            {
                localStates = await dc.Set<TaskWT>()
                    .NonRefOnly()
                    .Join(
                        dc.Set<WT>()
                            .Where(it => WorkTicketIds.Contains(it.Id)),
                        taskWt => taskWt.WtId,
                        wt => wt.Id,
                        (taskWt, wt) => taskWt)
                    .Join(
                        dc.Set<ImmsTask>()
                            .Where(it => it.Status.HasValue),
                        taskWt => taskWt.TaskId,
                        task => task.Id,
                        (taskWt, task) => task.Status!.Value)
                    .Distinct()
                    .ToListAsync(ct);
            }
            else
            {
                localStates = await dc.Set<ImmsTask>()
                    .NonRefOnly()
                    .Where(it => it.SrId == caseId && it.Status.HasValue)
                    .Select(it => it.Status!.Value)
                    .Distinct()
                    .ToListAsync(ct);
            }

            return GetTaskStates()
                .Where(it => localStates.Contains((TaskStatus)it.Id))
                .ToList();
        }, ct);
    }

    /// <summary>
    /// Eight statuses in a fixed order. Each picker ID is the enum value cast to long, so
    /// GetSelectedStateIds and SetSelectedStateIds convert back and forth without a lookup.
    /// </summary>
    protected static List<ItemPickerListViewModel.PickerItem> GetTaskStates()
    {
        return
        [
            new ItemPickerListViewModel.PickerItem((long)TaskStatus.Open, TaskStatus.Open.ToReadableString(), null, statusArgbColor: TaskStatus.Open.GetStatusArgbColor()),
            new ItemPickerListViewModel.PickerItem((long)TaskStatus.InProgress, TaskStatus.InProgress.ToReadableString(), null, statusArgbColor: TaskStatus.InProgress.GetStatusArgbColor()),
            new ItemPickerListViewModel.PickerItem((long)TaskStatus.Paused, TaskStatus.Paused.ToReadableString(), null, statusArgbColor: TaskStatus.Paused.GetStatusArgbColor()),
            new ItemPickerListViewModel.PickerItem((long)TaskStatus.PendingApproval, TaskStatus.PendingApproval.ToReadableString(), null, statusArgbColor: TaskStatus.PendingApproval.GetStatusArgbColor()),
            new ItemPickerListViewModel.PickerItem((long)TaskStatus.Completed, TaskStatus.Completed.ToReadableString(), null, statusArgbColor: TaskStatus.Completed.GetStatusArgbColor()),
            new ItemPickerListViewModel.PickerItem((long)TaskStatus.Approved, TaskStatus.Approved.ToReadableString(), null, statusArgbColor: TaskStatus.Approved.GetStatusArgbColor()),
            new ItemPickerListViewModel.PickerItem((long)TaskStatus.Rejected, TaskStatus.Rejected.ToReadableString(), null, statusArgbColor: TaskStatus.Rejected.GetStatusArgbColor()),
            new ItemPickerListViewModel.PickerItem((long)TaskStatus.UnableToPerform, TaskStatus.UnableToPerform.ToReadableString(), null, statusArgbColor: TaskStatus.UnableToPerform.GetStatusArgbColor())
        ];
    }

    /// <summary>
    /// The picker IDs are the enum values cast to long, and they must agree with the explicit 0–3
    /// mapping in GetSelectedFormTypeIds and SetSelectedFormTypeIds.
    /// </summary>
    private static List<ItemPickerListViewModel.PickerItem> GetFormTypes()
    {
        return
        [
            new ItemPickerListViewModel.PickerItem((long)WorkFormType.None, WorkFormType.None.ToString() ),
            new ItemPickerListViewModel.PickerItem((long)WorkFormType.Native, WorkFormType.Native.ToString()),
            new ItemPickerListViewModel.PickerItem((long)WorkFormType.Pdf, WorkFormType.Pdf.ToString()),
            new ItemPickerListViewModel.PickerItem((long)WorkFormType.PowerDb, WorkFormType.PowerDb.ToString())
        ];
    }
    #endregion

    #region Pickers

    /// <summary>
    /// A missing navigation result or a null picker result keeps the old selection. The new title
    /// and the refresh run on DisposeToken and are not awaited, so they outlive this command's
    /// token and finish after the command completes.
    /// </summary>
    private async Task DoShowSystemPickerAsync(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "BaseTaskListViewShowSystemPicker", nameof(DoShowSystemPickerAsync));
        var parameters = new ItemHierarchicalPickerListViewModel.Parameter { Title = SystemKey, SelectedIds = SystemIds, SelectOnClose = true };
        var options = ViewPresenterOptionsProvider.GetOptions(accessibilityIdentifier: AppConstants.EntityTaskListSystemFilterButtonIdentifier);
        if (await Navigator.Navigate<SystemPickerViewModel, ItemHierarchicalPickerListViewModel.Parameter>(parameters, options, ct) is not { Result: var result })
        {
            return;
        }

        if (await result is not { } items)
        {
            return;
        }

        SystemIds = items;
        DataActionExecutor.Run(async (dc, ct) =>
        {
            SystemButtonTitle = await GetUpdatedButtonTitle<Device>(dc, SystemIds, SystemKey, AppResources.Systems, ct);
            await DoFilterListAsync(dc, ct);
        }, DisposeToken).RunAndForget();
    }

    /// <summary>
    /// Works like the system picker, for locations. Dismissing the picker without a result keeps
    /// the current selection.
    /// </summary>
    private async Task DoShowLocationPickerAsync(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "BaseTaskListViewShowLocationPicker", nameof(DoShowLocationPickerAsync));
        var parameters = new ItemHierarchicalPickerListViewModel.Parameter { Title = LocationKey, SelectedIds = LocationIds, SelectOnClose = true };
        var options = ViewPresenterOptionsProvider.GetOptions(accessibilityIdentifier: AppConstants.EntityTaskListLocationFilterButtonIdentifier);
        if (await Navigator.Navigate<LocationPickerViewModel, ItemHierarchicalPickerListViewModel.Parameter>(parameters, options, ct) is not { Result: var result })
        {
            return;
        }

        if (await result is not { } items)
        {
            return;
        }
        LocationIds = items;
        DataActionExecutor.Run(async (dc, ct) =>
        {
            LocationButtonTitle = await GetUpdatedButtonTitle<Location>(dc, LocationIds, LocationKey, AppResources.Locations, ct);
            await DoFilterListAsync(dc, ct);
        }, DisposeToken).RunAndForget();
    }

    /// <summary>
    /// The users are loaded before the picker opens. GetFilterSelectionsAsync returns an empty set
    /// when the picker is dismissed, so dismissing it clears the assignee filter.
    /// </summary>
    private async Task DoShowAssigneePickerAsync(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "BaseTaskListViewShowAssigneePicker", nameof(DoShowAssigneePickerAsync));
        var items = await DataActionExecutor.Run(async (dc, ct) => await dc.GetUsersForItemPickerListAsync(ct), ct);
        AssigneeIds = await GetFilterSelectionsAsync(AssigneeKey, AssigneeIds, items, AppConstants.EntityTaskListAssigneeFilterButtonIdentifier, showSearch: true, isSingleValue: false, canClearValue: true, ct: ct);
        DataActionExecutor.Run(async (dc, ct) =>
        {
            AssigneeButtonTitle = await GetUpdatedButtonTitle<User>(dc, AssigneeIds, AssigneeKey, AppResources.Assignees, ct);
            await DoFilterListAsync(dc, ct);
        }, DisposeToken).RunAndForget();
    }

    /// <summary>
    /// Statuses go from enum to long for the picker and back to enum. An empty selection resets the
    /// button to StatusKey.
    /// </summary>
    private async Task DoShowStatePickerAsync(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "BaseTaskListViewShowStatePicker", nameof(DoShowStatePickerAsync));
        var oldSelectedStateIds = GetSelectedStateIds();
        var localStates = await GetTaskStatesAsync(ct);
        var newSelectedStateIds = await GetFilterSelectionsAsync(StatusKey, oldSelectedStateIds, localStates, AppConstants.EntityTaskListStateFilterButtonIdentifier, isSingleValue: false, canClearValue: true, ct: ct);
        TaskStateIds = SetSelectedStateIds(newSelectedStateIds);
        SetStateButtonTitle();

        DataActionExecutor.Run(DoFilterListAsync, DisposeToken).RunAndForget();
    }

    /// <summary>
    /// The positional flags mean no search, single value and clearable. A day value of 0 or less
    /// opens the picker with nothing selected, and a cleared picker yields 0 through
    /// FirstOrDefault.
    /// </summary>
    private async Task DoShowDueDatePickerAsync(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "BaseTaskListViewShowDueDatePicker", nameof(DoShowDueDatePickerAsync));
        var dueDates = new List<ItemPickerListViewModel.PickerItem>
        {
            new(1, AppResources.Today),
            new(7, AppResources.Next7Days),
            new(30, AppResources.Next30Days)
        };
        var selected = await GetFilterSelectionsAsync(DueDateKey, DueDateDays <= 0 ? new HashSet<long>() : new HashSet<long> { DueDateDays }, dueDates, AppConstants.EntityTaskListDueDateFilterButtonIdentifier, false, true, true, ct);
        DueDateDays = selected.FirstOrDefault();
        SetDueDateTitle();

        DataActionExecutor.Run(DoFilterListAsync, DisposeToken).RunAndForget();
    }

    /// <summary>
    /// Mirrors the due-date picker with look-back periods. Selecting 7, for example, sets
    /// UpdatedOnDays to 7 and the title to the last-7-days text.
    /// </summary>
    private async Task DoShowUpdatedOnPickerAsync(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "BaseTaskListViewShowUpdatedOnPicker", nameof(DoShowUpdatedOnPickerAsync));
        var updatedOn = new List<ItemPickerListViewModel.PickerItem>
        {
            new (1, AppResources.Last24Hours),
            new (7, AppResources.Last7Days),
            new (30, AppResources.Last30Days)
        };
        var selected = await GetFilterSelectionsAsync(UpdatedOnKey, UpdatedOnDays <= 0 ? new HashSet<long>() : new HashSet<long> { UpdatedOnDays }, updatedOn, AppConstants.EntityTaskListUpdatedOnFilterButtonIdentifier, false, true, true, ct);
        UpdatedOnDays = selected.FirstOrDefault();
        SetUpdatedOnTitle();

        DataActionExecutor.Run(DoFilterListAsync, DisposeToken).RunAndForget();
    }

    /// <summary>
    /// Uses the default flags: no search, multiple values, clearable. The 0–3 mapping helpers
    /// convert the selection in both directions.
    /// </summary>
    private async Task DoShowFormTypePickerAsync(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "BaseTaskListViewShowFormTypePicker", nameof(DoShowFormTypePickerAsync));
        var formTypes = await GetFilterSelectionsAsync(FormTypeKey, GetSelectedFormTypeIds(), GetFormTypes(), AppConstants.EntityTaskListFormTypeFilterButtonIdentifier, ct: ct);
        FormTypeIds = SetSelectedFormTypeIds(formTypes);
        SetFormTypeButtonTitle();

        DataActionExecutor.Run(DoFilterListAsync, DisposeToken).RunAndForget();
    }

    /// <summary>
    /// Throws when the title or items are null and treats a null selection as empty. If the
    /// navigation returns no result, or the result is null, an empty set is returned, so to callers
    /// a dismissed picker looks the same as a cleared one.
    /// </summary>
    protected async Task<HashSet<long>> GetFilterSelectionsAsync(
        string title,
        HashSet<long> selectedIds,
        List<ItemPickerListViewModel.PickerItem> items,
        string accessibilityIdentifier,
        bool showSearch = false,
        bool isSingleValue = false,
        bool canClearValue = true,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(title);
        ArgumentNullException.ThrowIfNull(items);

        var parameters = new ItemPickerListViewModel.Parameter
        {
            Title = title,
            SelectedIds = selectedIds ?? [],
            Items = items,
            IsSingleValue = isSingleValue,
            CanClearValue = canClearValue,
            SelectOnClose = true
        };

        var options = ViewPresenterOptionsProvider.GetOptions(accessibilityIdentifier: accessibilityIdentifier);
        return await Navigator.Navigate<ItemPickerViewModel, ItemPickerListViewModel.Parameter>(parameters, options, ct) is { Result: var result } && await result is { } newIds ? newIds : new HashSet<long>();
    }

    /// <summary>
    /// Offers five sort fields, without assignee or form type. A missing result or a blank name
    /// leaves the current sort in place.
    /// </summary>
    private async Task DoShowSortPickerAsync(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "BaseTaskListViewShowSortPicker", nameof(DoShowSortPickerAsync));
        var picks = new List<ItemSortListViewModel.SortItem> { new(SystemKey), new(LocationKey), new(StatusKey), new(DueDateKey), new(UpdatedOnKey) };
        var parameter = new ItemSortListViewModel.Parameter { SelectedItem = new(SortItem, SortAscending), Items = picks };
        var options = ViewPresenterOptionsProvider.GetOptions(accessibilityIdentifier: AppConstants.EntityTaskListSortButtonIdentifier);
        if (await Navigator.Navigate<ItemSortViewModel, ItemSortListViewModel.Parameter>(parameter, options, ct) is not { Result: var result })
        {
            return;
        }

        if (await result is not { } selectedItem || string.IsNullOrWhiteSpace(selectedItem.Name))
        {
            return;
        }
        SortItem = selectedItem.Name;
        SortAscending = selectedItem.Ascending;
        DataActionExecutor.Run(DoFilterListAsync, DisposeToken).RunAndForget();
    }

    /// <summary>
    /// Casts each status to its numeric value for the picker.
    /// </summary>
    private HashSet<long> GetSelectedStateIds()
    {
        var selectedIds = new HashSet<long>();
        foreach (var state in TaskStateIds)
        {
            selectedIds.Add((long)state);
        }
        return selectedIds;
    }

    /// <summary>
    /// Throws on null. Any ID is cast to TaskStatus without a range check.
    /// </summary>
    private static HashSet<TaskStatus> SetSelectedStateIds(ISet<long> selectedIds)
    {
        ArgumentNullException.ThrowIfNull(selectedIds);

        if (!selectedIds.Any())
        {
            return [];
        }

        var taskStateIds = new HashSet<TaskStatus>();
        foreach (var selectedId in selectedIds)
        {
            taskStateIds.Add((TaskStatus)selectedId);
        }
        return taskStateIds;
    }

    /// <summary>
    /// Any value outside the four known form types throws InvalidEnumArgumentException.
    /// </summary>
    private HashSet<long> GetSelectedFormTypeIds()
    {
        var selectedIds = new HashSet<long>();
        foreach (var state in FormTypeIds)
        {
            selectedIds.Add(state switch
            {
                WorkFormType.None => 0,
                WorkFormType.Native => 1,
                WorkFormType.Pdf => 2,
                WorkFormType.PowerDb => 3,
                _ => throw new InvalidEnumArgumentException("taskStateIds.state")
            });
        }
        return selectedIds;
    }

    /// <summary>
    /// Any ID outside 0–3 throws InvalidOperationException.
    /// </summary>
    private static HashSet<WorkFormType> SetSelectedFormTypeIds(ISet<long> selectedIds)
    {
        ArgumentNullException.ThrowIfNull(selectedIds);

        if (!selectedIds.Any())
        {
            return [];
        }

        var taskStateIds = new HashSet<WorkFormType>();
        foreach (var selectedId in selectedIds)
        {
            taskStateIds.Add(selectedId switch
            {
                0 => WorkFormType.None,
                1 => WorkFormType.Native,
                2 => WorkFormType.Pdf,
                3 => WorkFormType.PowerDb,
                _ => throw new InvalidOperationException("selectedIds.selectedId")
            });
        }
        return taskStateIds;
    }

    /// <summary>
    /// No IDs gives emptyTitle. Several IDs give a count plus the plural label: {5, 9} with Systems
    /// becomes "2 Systems". A single ID is looked up by name, and a missing entity throws
    /// InvalidOperationException.
    /// </summary>
    private static async Task<string> GetUpdatedButtonTitle<TEntity>(
        DbContext dc,
        ISet<long> selectedIds,
        string emptyTitle,
        string multipleSelectionTitle,
        CancellationToken ct = default) where TEntity : DataEntity, INamed
    {
        ArgumentNullException.ThrowIfNull(selectedIds);
        ArgumentNullException.ThrowIfNull(emptyTitle);
        ArgumentNullException.ThrowIfNull(multipleSelectionTitle);

        if (!selectedIds.Any())
        {
            return emptyTitle;
        }

        if (selectedIds.Count > 1)
        {
            return $"{selectedIds.Count} {multipleSelectionTitle}";
        }

        var entity = await GetDataEntityAsync<TEntity>(dc, selectedIds.First(), ct);

        if (entity is null)
        {
            throw new InvalidOperationException("entity");
        }

        return entity.Name;
    }

    /// <summary>
    /// With no work tickets the title is the SR's Number. With one, it is the Number of the
    /// matching entry in that SR's WorkTickets, or null if there is no match. Three tickets give
    /// "3" followed by the WorkTickets label.
    /// </summary>
    protected void SetEntityButtonTitle(SR? @case)
    {
        if (!WorkTicketIds.Any())
        {
            EntityButtonTitle = @case?.Number;
            return;
        }

        if (WorkTicketIds.Count == 1)
        {
            var workTicketId = WorkTicketIds.First();
            EntityButtonTitle = @case?.WorkTickets.FirstOrDefault(it => it.Id == workTicketId)?.Number;
            return;
        }

        EntityButtonTitle = $"{WorkTicketIds.Count} {AppResources.WorkTickets}";
    }

    /// <summary>
    /// Empty shows StatusKey, one status shows its readable text, and several show a count such as
    /// "2" plus the TaskStatuses label.
    /// </summary>
    private void SetStateButtonTitle()
    {
        if (!TaskStateIds.Any())
        {
            StateButtonTitle = StatusKey;
            return;
        }

        if (TaskStateIds.Count == 1)
        {
            var state = TaskStateIds.First();
            StateButtonTitle = state.ToReadableString();
            return;
        }

        StateButtonTitle = $"{TaskStateIds.Count} {AppResources.TaskStatuses}";
    }

    /// <summary>
    /// Only 1, 7 and 30 have their own labels. Any other value, including 0, shows DueDateKey.
    /// </summary>
    private void SetDueDateTitle()
    {
        DueDateButtonTitle = DueDateDays switch
        {
            1 => AppResources.Today,
            7 => AppResources.Next7Days,
            30 => AppResources.Next30Days,
            _ => DueDateKey,
        };
    }

    private void SetUpdatedOnTitle()
    {
        UpdatedOnButtonTitle = UpdatedOnDays switch
        {
            1 => AppResources.Last24Hours,
            7 => AppResources.Last7Days,
            30 => AppResources.Last30Days,
            _ => UpdatedOnKey,
        };
    }

    /// <summary>
    /// Follows the same pattern as the status title, using the enum name for a single selection.
    /// </summary>
    private void SetFormTypeButtonTitle()
    {
        if (!FormTypeIds.Any())
        {
            FormTypeButtonTitle = FormTypeKey;
            return;
        }

        if (FormTypeIds.Count == 1)
        {
            var state = FormTypeIds.First();
            FormTypeButtonTitle = state.ToString();
            return;
        }

        FormTypeButtonTitle = $"{FormTypeIds.Count} {AppResources.FormTypes}";
    }

    /// <summary>
    /// The titles that need no database are set first, then the system, assignee and location
    /// titles through PickerTitleResolver. The entity button title is not set here.
    /// </summary>
    protected virtual async Task UpdateAllButtons(DataContext dc, CancellationToken ct = default)
    {
        SetDueDateTitle();
        SetUpdatedOnTitle();
        SetStateButtonTitle();
        SetFormTypeButtonTitle();
        SystemButtonTitle = await PickerTitleResolver.GetButtonTitle<Device>(dc, SystemIds, SystemKey, AppResources.Systems, ct: ct);
        AssigneeButtonTitle = await PickerTitleResolver.GetButtonTitle<User>(dc, AssigneeIds, AssigneeKey, AppResources.Assignees, ct: ct);
        LocationButtonTitle = await PickerTitleResolver.GetButtonTitle<Location>(dc, LocationIds, LocationKey, AppResources.Locations, ct: ct);
    }
    #endregion
}
