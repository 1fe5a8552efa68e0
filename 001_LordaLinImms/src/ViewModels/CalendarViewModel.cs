/*
 * Drives a calendar screen: it loads the calendar model and activity-creation options for the
 * user's filters, tracks which calendar type and date are shown, and opens the details of an
 * activity, case or work ticket in the "RightFrame" sidebar. Data flows from Initialize through
 * RefreshModelsAsync, whose first pass resolves filters, the selected calendar and the restored
 * selection, then sets Loaded so later refreshes keep the current state. Commands and event-bus
 * handlers change SelectedCalendar, save it to the user session and start refreshes. The screen
 * parameter carries the sidebar object type and sync id so a recent-screen entry can reopen the
 * same item.
 */
using System.Text;
using System.Text.Json.Serialization;
using LordaLin.Imms.Models;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public sealed partial class CalendarViewModel : BaseScreenViewModel<CalendarViewModel.Parameter>
{
    /// <summary>
    /// Session used for the current user id and to load and save the calendar choice and filters.
    /// </summary>
    private readonly IHasUserSession hasUserSession;
    /// <summary>
    /// Cached from the last refresh and handed to the activity creation form as-is; null when the
    /// action returned nothing.
    /// </summary>
    private ActivityCreateOptions? activityCreateOptions;
    /// <summary>
    /// Set after the first OnViewCreated; makes that method one-shot, gates recent-screen updates,
    /// and enables the "same item already shown" skip in the Show*Details methods.
    /// </summary>
    private bool initialized;

    public CalendarViewModel(
        IDataActionExecutor dataActionExecutor,
        IEventBus eventBus,
        IViewModelNavigator navigator,
        IHasUserSession hasUserSession,
        IRecentScreenManager recentScreenManager,
        IFavoriteScreenManager favoriteScreenManager) 
        : base(navigator, recentScreenManager, dataActionExecutor, eventBus, favoriteScreenManager, hasUserSession)
    {
        // Guards the field directly; the same instance is also passed to the base constructor.
        ArgumentNullException.ThrowIfNull(hasUserSession);
        this.hasUserSession = hasUserSession;

        SetCalendarTypeCommand = ReactiveCommand.CreateFromTask<SelectedCalendar.CalendarType>(DoSetCalendarTypeAsync);
        ShowTodayCalendarCommand = ReactiveCommand.Create(DoShowTodayCalendar);
        ShowCalendarFiltersCommand = LockableReactiveCommand.Create(DoShowCalendarFilters);
        SetDateCommand = ReactiveCommand.Create<DateTime>(DoSetDate);
        ShowActivityDetailsCommand = LockableReactiveCommand.CreateFromTask<long>(DoShowActivityDetailsAsync);
        ShowCaseDetailsCommand = LockableReactiveCommand.CreateFromTask<long>(DoShowCaseDetailsAsync);
        ShowWorkTicketDetailsCommand = LockableReactiveCommand.CreateFromTask<long>(DoShowWorkTicketDetailsAsync);
        // The create command can run only while canExecuteCommands is true and CanCreateActivity
        // is true, with the flag observed on the main thread so the UI-bound can-execute state
        // changes there.
        ShowActivityCreationForm = LockableReactiveCommand.CreateFromLockableTask(DoDisplayActivityCreationForm, canExecuteCommands, this.WhenAnyValue(vm => vm.CanCreateActivity).ObserveOn(RxApp.MainThreadScheduler));
    }

    /// <summary>
    /// The ReactiveUI source generator turns each [Reactive] field into a change-notifying
    /// property, e.g. this one into SelectedCalendar.
    /// </summary>
    [Reactive]
    private SelectedCalendar selectedCalendar = SelectedCalendar.DayCalendar;

    [Reactive]
    private bool isCalendarToolbarVisible;

    [Reactive]
    private CalendarModel? model;

    /// <summary>
    /// Pulsed true then false by the today handler, so a bound view sees a change on every request.
    /// </summary>
    [Reactive]
    private bool shouldDisplayToday;

    [Reactive]
    private bool canCreateActivity;

    public ReactiveCommand<SelectedCalendar.CalendarType, Unit> SetCalendarTypeCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowTodayCalendarCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowCalendarFiltersCommand { get; }

    public ReactiveCommand<DateTime, Unit> SetDateCommand { get; }

    public ReactiveCommand<long, Unit> ShowActivityDetailsCommand { get; }

    public ReactiveCommand<long, Unit> ShowCaseDetailsCommand { get; }

    public ReactiveCommand<long, Unit> ShowWorkTicketDetailsCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowActivityCreationForm { get; }

    /// <summary>
    /// Starts true; field initializers run before the constructor body, so it already exists when
    /// the create command is built.
    /// </summary>
    private readonly BehaviorSubject<bool> canExecuteCommands = new(true);

    protected override void OnViewCreated(ViewStateFlags flags)
    {
        // The view can be created more than once, but loading the sidebar and calling the base
        // setup happen only on the first creation.
        if (initialized)
        {
            return;
        }

        base.OnViewCreated(flags);

        // Started without awaiting; it reads the SelectedEntityId restored during loading to
        // decide whether to reopen the sidebar.
        RefreshCalendarDetailsAsync().RunAndForget();
        initialized = true;
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        // WhenAnyValue emits the current value on subscribe, so the favorite state is posted once
        // on each activation and again on each change; the subscription ends with the activation's
        // disposables.
        this.WhenAnyValue(vm => vm.IsFavorite)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isFavorite =>
            {
                EventBus.Post(new CalendarSetFavoriteEvent(isFavorite)).RunAndForget();
            }).DisposeWith(disposables);
    }

    public sealed class Parameter : BaseScreenParameter
    {
        /// <summary>
        /// The initial type and date are excluded from JSON and data-contract serialization, so
        /// they apply only to an in-memory navigation and are not part of a persisted parameter.
        /// </summary>
        [JsonIgnore]
        [IgnoreDataMember]
        public SelectedCalendar.CalendarType? InitialSelectedCalendarType { get; set; }

        [JsonIgnore]
        [IgnoreDataMember]
        public DateTime? InitialSelectedCalendarDate { get; set; }

        public override async Task UpdateAccessibility(DbContext dc, bool systemAccessible, CancellationToken ct = default)
        {
            // Accessible either when the system says so or when the device is not a valid system.
            IsAccessible = systemAccessible || !DeviceContainer.IsValidSystem;

            if (!IsAccessible)
            {
                return;
            }

            // Each test runs its database lookup only when CalendarObject matches its type,
            // because && short-circuits. SidebarId is reset to 0 unless the matching entity exists
            // by sync id. Unknown and UnscheduledBlock objects always get 0.
            if (!(CalendarObject == CalendarObjectType.Activity && await EntityExistsBySyncIdAsync<Activity>(dc, SidebarId, ct)) &&
                !(CalendarObject == CalendarObjectType.Case && await EntityExistsBySyncIdAsync<SR>(dc, SidebarId, ct)) &&
                !(CalendarObject == CalendarObjectType.WorkTicket && await EntityExistsBySyncIdAsync<WT>(dc, SidebarId, ct)))
            {
                SidebarId = 0L;
            }
        }
    }

    /// <summary>
    /// DataActionExecutor supplies the DataContext; the initial load is a refresh with default
    /// filters.
    /// </summary>
    public override Task Initialize(CancellationToken ct = default) => DataActionExecutor.Run(InitializeViewModelAsync, ct);

    protected override Task InitializeViewModelAsync(DataContext dc, CancellationToken ct = default) => RefreshModelsAsync(dc, ct: ct);

    protected override async Task UpdateRecentScreenDataAsync(CancellationToken ct)
    {
        // Nothing is recorded before the first load completes or for transient parameters.
        if (!initialized || !Loaded || ScreenParameter.IsTransientScreenParameter)
        {
            return;
        }

        // With no selection the sidebar id is cleared and the screen state is not saved.
        if (SelectedEntityId == 0)
        {
            ScreenParameter.SidebarId = null;
            return;
        }

        // The local SelectedEntityId is turned into a sync id for the current object type and
        // stored as SidebarId; other object types store null.
        await DataActionExecutor.Run(async (dc, ct) => ScreenParameter.SidebarId = ScreenParameter.CalendarObject switch
        {
            BaseScreenParameter.CalendarObjectType.Activity => await GetSelectedActivitySyncId(dc, SelectedEntityId, ct),
            BaseScreenParameter.CalendarObjectType.Case => await GetSelectedCaseSyncId(dc, SelectedEntityId, ct),
            BaseScreenParameter.CalendarObjectType.WorkTicket => await GetSelectedWorkTicketSyncId(dc, SelectedEntityId, ct),
            _ => null
        }, ct);

        SaveScreenState();
    }

    protected override void UpdateFilterLocalIds()
    {
    }

    /// <summary>
    /// Only a week calendar on a weekday snaps back to Monday via FirstDayOfWeek. For example, a
    /// Wednesday in week view returns that week's Monday, while a Saturday, or any date in another
    /// view type, is returned unchanged.
    /// </summary>
    public DateTime GetCalendarStartDate(DateTime date)
    {
        if (SelectedCalendar.Type != SelectedCalendar.CalendarType.Week || date.IsWeekend())
        {
            return date;
        }
        
        return date.FirstDayOfWeek(DayOfWeek.Monday);
    }

    private async Task RefreshModelsAsync(DataContext dc, CalendarFiltersModel? calendarFiltersModel = null, CancellationToken ct = default)
    {
        // Fails before any state changes if the refresh was already cancelled.
        ct.ThrowIfCancellationRequested();
        
        // Filters come from the argument when given. Otherwise the screen parameter's filters are
        // used, passed through Save for this user. Otherwise the user's stored filters are loaded.
        calendarFiltersModel ??= ScreenParameter.CalendarFilters is { } cfm ? cfm.Do(x => x.Save(hasUserSession)) : CalendarFiltersModel.Get(hasUserSession);

        // Must run while Loaded is still false on the first pass so the initial type and date from
        // the parameter are applied.
        SelectedCalendar = ResolveSelectedCalendar();

        IsCalendarToolbarVisible = AppDeviceIdiom.IsPhone;

        Model = await new GetCalendarModelAction
        {
            CalendarFiltersModel = calendarFiltersModel,
            UserId = hasUserSession.UserSession.UserId
        }.Execute(dc, ct);

        activityCreateOptions = await new GetActivityCreateOptionsAction
        {
            UserId = hasUserSession.UserSession.UserId
        }.Execute(dc, ct);

        // Missing create options mean activities cannot be created.
        CanCreateActivity = activityCreateOptions?.CanCreate ?? false;

        // On the first pass this maps the saved sidebar sync id back to a local id; later passes
        // keep the current selection.
        await RestoreSelectionAsync(dc, ct);

        if (!Loaded)
        {
            SetupScreen();
        }

        // Setting Loaded last makes ResolveSelectedCalendar, RestoreSelectionAsync and SetupScreen
        // first-pass only.
        Loaded = true;
    }

    private SelectedCalendar ResolveSelectedCalendar()
    {
        // After the first load the calendar the user is viewing is kept across refreshes.
        if (Loaded)
        {
            return SelectedCalendar;
        }

        var initialType = ScreenParameter.InitialSelectedCalendarType;
        var initialDate = ScreenParameter.InitialSelectedCalendarDate;

        // Initial values are consumed so they cannot override the calendar on any later resolve.
        ScreenParameter.InitialSelectedCalendarType = null;
        ScreenParameter.InitialSelectedCalendarDate = null;

        // The saved choice is the base; a supplied type or date overrides it. The result is not
        // saved here.
        var cal = SelectedCalendar.Get(hasUserSession);

        if (initialType.HasValue)
        {
            cal = cal.CloneWithType(initialType.Value);
        }

        if (initialDate.HasValue)
        {
            cal = cal.CloneWithDate(initialDate.Value);
        }

        return cal;
    }

    private async Task RestoreSelectionAsync(DataContext dc, CancellationToken ct)
    {
        if (Loaded)
        {
            return;
        }

        // SidebarId holds a sync id; it is resolved to the local entity id of the matching type.
        // Unknown and UnscheduledBlock give 0, meaning no selection.
        SelectedEntityId = ScreenParameter.CalendarObject switch
        {
            BaseScreenParameter.CalendarObjectType.Activity => await GetSelectedEntityId<Activity>(dc, ScreenParameter.SidebarId, ct),
            BaseScreenParameter.CalendarObjectType.Case => await GetSelectedEntityId<SR>(dc, ScreenParameter.SidebarId, ct),
            BaseScreenParameter.CalendarObjectType.WorkTicket => await GetSelectedEntityId<WT>(dc, ScreenParameter.SidebarId, ct),
            _ => 0
        };
    }

    private async Task RefreshCalendarDetailsAsync(CancellationToken ct = default)
    {
        // On Phone do not open any sidebar on calendar navigation
        if (AppDeviceIdiom.IsPhone)
        {
            return;
        }

        // The sidebar is reopened only when requested and an entity is selected. Activities must
        // exist and not be disabled; cases and work tickets must only exist. A successful open
        // returns early.
        if (ScreenParameter.ShouldOpenSidebar && SelectedEntityId > 0)
        {
            switch (ScreenParameter.CalendarObject)
            {
                case BaseScreenParameter.CalendarObjectType.Unknown:
                case BaseScreenParameter.CalendarObjectType.UnscheduledBlock:
                    break;
                case BaseScreenParameter.CalendarObjectType.Activity:
                    if (await DataActionExecutor.Run((dc, ct) => dc.Set<Activity>().AnyAsync(it => it.Id == SelectedEntityId && it.Disabled == false, ct), ct))
                    {
                        await DoShowActivityDetailsAsync(SelectedEntityId, ct);
                        return;
                    }
                    break;
                case BaseScreenParameter.CalendarObjectType.Case:
                    if (await DataActionExecutor.Run((dc, ct) => BaseScreenParameter.EntityExistsByIdAsync<SR>(dc, SelectedEntityId, ct), ct))
                    {
                        await DoShowCaseDetailsAsync(SelectedEntityId, ct);
                        return;
                    }
                    break;
                case BaseScreenParameter.CalendarObjectType.WorkTicket:
                    if (await DataActionExecutor.Run((dc, ct) => BaseScreenParameter.EntityExistsByIdAsync<WT>(dc, SelectedEntityId, ct), ct))
                    {
                        await DoShowWorkTicketDetailsAsync(SelectedEntityId, ct);
                        return;
                    }
                    break;
                default:
                    // Enum values outside the listed ones are rejected instead of being treated as
                    // empty.
                    throw new ArgumentOutOfRangeException(nameof(ScreenParameter.CalendarObject));
            }
        }

        // Reached when nothing was reopened: no request, no selection, a non-entity type or a
        // missing entity. The right frame is closed and the sidebar hidden.
        await Navigator.ViewPresenter.CloseViewModelByTagAsync("RightFrame", ct);
        await EventBus.Post(new DisplaySideBarEvent(false));
    }

    private async Task DoSetCalendarTypeAsync(SelectedCalendar.CalendarType type, CancellationToken ct)
    {
        // Analytics are posted even when the type is unchanged.
        await EventBus.PostAnalyticsEvent(GetType(), "CalendarViewSetCalendarType");

        if (type == SelectedCalendar.Type)
        {
            return;
        }

        // The new calendar is saved for the user, then broadcast so other subscribers follow the
        // change.
        SelectedCalendar = SelectedCalendar.CloneWithType(type);
        SelectedCalendar.Save(hasUserSession);

        await EventBus.Post(new CalendarDisplayEvent(type));
    }

    private void DoShowTodayCalendar()
    {
        // Only posts events; the date reset is done in OnCalendarTodayDisplayEvent.
        EventBus.PostAnalyticsEvent(GetType(), "CalendarViewShowTodayCalendar").RunAndForget();

        EventBus.Post(new CalendarTodayDisplayEvent()).RunAndForget();
    }

    private void DoShowCalendarFilters()
    {
        EventBus.PostAnalyticsEvent(GetType(), "CalendarViewShowCalendarFilters").RunAndForget();
        
        // The filters screen gets this screen as its back stack only on Android phones.
        Navigator.Navigate<CalendarFiltersViewModel, ViewModelBackStackParameter>(new ViewModelBackStackParameter
        {
            BackStack = AppDeviceIdiom.IsAndroidPhone ? ToBackStack() : []
        }, ViewPresenterOptionsProvider.GetOptions()).RunAndForget();
    }

    private void DoSetDate(DateTime date)
    {
        EventBus.PostAnalyticsEvent(GetType(), "CalendarViewSetDate").RunAndForget();

        // Today is stored as null, meaning "today". For example, picking today at any time gives
        // null and returns early if the date is already null. Any other day is stored with the
        // time it came with.
        DateTime? newDate = date.Date == DateTime.Today ? null : date;

        if (newDate == SelectedCalendar.Date)
        {
            return;
        }

        SelectedCalendar = SelectedCalendar.CloneWithDate(newDate);
        SelectedCalendar.Save(hasUserSession);
    }

    private async Task DoShowActivityDetailsAsync(long activityId, CancellationToken ct = default)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "CalendarViewShowActivityDetails");

        // The sidebar is shown and the selection recorded before navigating, so
        // UpdateRecentScreenDataAsync can look up the sync id by object type.
        await EventBus.Post(new DisplaySideBarEvent(true));

        SelectedEntityId = activityId;
        ScreenParameter.CalendarObject = BaseScreenParameter.CalendarObjectType.Activity;

        var backStack = Navigator.ViewPresenter.FindBackStackByTag("RightFrame");

        // When the right frame's top entry already shows this activity, navigation is skipped to
        // avoid stacking a duplicate.
        if (initialized && backStack.Any())
        {
            if (backStack.Last().Request.Parameter is ActivityDetailsViewModel.Parameter { ActivityId: var currentActivityId } && currentActivityId == activityId)
            {
                return;
            }
        }

        // Details open in the right frame; on phones this screen is passed as the back stack.
        await Navigator.Navigate<ActivityDetailsViewModel, ActivityDetailsViewModel.Parameter>(new ActivityDetailsViewModel.Parameter
        {
            ActivityId = activityId,
            BackStack = AppDeviceIdiom.IsPhone ? ToBackStack() : []
        }, ViewPresenterOptionsProvider.GetOptions("RightFrame"), ct);
    }

    /// <summary>
    /// Same flow as the activity version, for case details and the case tab container.
    /// </summary>
    private async Task DoShowCaseDetailsAsync(long caseId, CancellationToken ct = default)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "CalendarViewShowCaseDetails");

        await EventBus.Post(new DisplaySideBarEvent(true));

        SelectedEntityId = caseId;
        ScreenParameter.CalendarObject = BaseScreenParameter.CalendarObjectType.Case;

        var backStack = Navigator.ViewPresenter.FindBackStackByTag("RightFrame");

        if (initialized && !backStack.IsEmpty)
        {
            if (backStack.Last().Request.Parameter is CaseDetailsTabContainerViewModel.Parameter { EntityId: var currentCaseId } && currentCaseId == caseId)
            {
                return;
            }
        }

        await Navigator.Navigate<CaseDetailsTabContainerViewModel, CaseDetailsTabContainerViewModel.Parameter>(new CaseDetailsTabContainerViewModel.Parameter
        {
            EntityId = caseId,
            BackStack = AppDeviceIdiom.IsPhone ? ToBackStack() : []
        }, ViewPresenterOptionsProvider.GetOptions("RightFrame"), ct);
    }

    /// <summary>
    /// Same flow as the activity version, for work ticket details.
    /// </summary>
    private async Task DoShowWorkTicketDetailsAsync(long workTicketId, CancellationToken ct = default)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "CalendarViewShowWorkTicketDetails");
        
        await EventBus.Post(new DisplaySideBarEvent(true));

        SelectedEntityId = workTicketId;
        ScreenParameter.CalendarObject = BaseScreenParameter.CalendarObjectType.WorkTicket;

        var backStack = Navigator.ViewPresenter.FindBackStackByTag("RightFrame");

        if (initialized && !backStack.IsEmpty)
        {
            if (backStack.Last().Request.Parameter is WorkTicketDetailsTabContainerViewModel.Parameter { EntityId: var currentWorkTicketId } && currentWorkTicketId == workTicketId)
            {
                return;
            }
        }

        await Navigator.Navigate<WorkTicketDetailsTabContainerViewModel, WorkTicketDetailsTabContainerViewModel.Parameter>(new WorkTicketDetailsTabContainerViewModel.Parameter
        {
            EntityId = workTicketId,
            BackStack = AppDeviceIdiom.IsPhone ? ToBackStack() : []
        }, ViewPresenterOptionsProvider.GetOptions("RightFrame"), ct);
    }

    private async Task DoDisplayActivityCreationForm(CancellationToken ct = default)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "CalendarViewShowActivityCreationForm");

        // Uses the options cached by the last refresh; the task finishes only after
        // AwaitInitialization on the navigation.
        await Navigator.Navigate<ActivityUpdateViewModel, ActivityUpdateViewModel.Parameter>(new ActivityUpdateViewModel.Parameter
        {
            CreateOptions = activityCreateOptions,
            CanCreateBillableLabor = true,
            BackStack = AppDeviceIdiom.IsAndroidPhone ? ToBackStack() : []
        }, ViewPresenterOptionsProvider.GetOptions(), ct).AwaitInitialization();
    }

    [Subscribe(EventHandlerType.MainThread)]
    private void OnCalendarDisplayEvent(CalendarDisplayEvent @event)
    {
        // Applies a type broadcast by any sender; it does not save it.
        SelectedCalendar = SelectedCalendar.CloneWithType(@event.Type);
    }

    [Subscribe(EventHandlerType.MainThread)]
    private void OnCalendarTodayDisplayEvent(CalendarTodayDisplayEvent @event)
    {
        if (SelectedCalendar.Date.HasValue)
        {
            // Clearing the date means "today"; it is saved only when something actually changed.
            SelectedCalendar = SelectedCalendar.CloneWithDate(null);
            SelectedCalendar.Save(hasUserSession);
        }

        ShouldDisplayToday = true;
        ShouldDisplayToday = false;
    }

    [Subscribe(EventHandlerType.MainThread)]
    private void OnCalendarFiltersChangeEvent(CalendarFiltersChangeEvent @event)
    {
        // Stored on the parameter so later refreshes and GenerateScreenName use the new filters,
        // then the model is reloaded with them.
        ScreenParameter.CalendarFilters = @event.CalendarFiltersModel;
        DataActionExecutor.Run(async (dc, ct) => await RefreshModelsAsync(dc, @event.CalendarFiltersModel, ct), CancellationToken.None);
    }

    [Subscribe(EventHandlerType.Default)]
    private void OnUpdatesCreatedEvent(UpdatesCreatedEvent @event)
    {
        // A local change to any of the three object kinds reloads the model with the user's stored
        // filters.
        if (@event.UpdateActionData.ContainsActionData(UpdateActionObject.Activity, actionKind: UpdateActionKind.Local) ||
            @event.UpdateActionData.ContainsActionData(UpdateActionObject.WorkTicket, actionKind: UpdateActionKind.Local) ||
            @event.UpdateActionData.ContainsActionData(UpdateActionObject.Case, actionKind: UpdateActionKind.Local))
        {
            DataActionExecutor.Run(async (dc, ct) => await RefreshModelsAsync(dc, CalendarFiltersModel.Get(hasUserSession), ct), DisposeToken).RunAndForget();
        }

        // A locally created activity then opens in the sidebar, unless the update asks to skip
        // showing details.
        if (@event.UpdateActionData.GetFirstActionData(UpdateActionObject.Activity, UpdateActionType.Create, actionKind: UpdateActionKind.Local) is not { } action)
        {
            return;
        }

        if (@event.UpdateActionData.ContainsActionInstruction(UpdateActionInstruction.SkipDetailsDisplay))
        {
            return;
        }

        DoShowActivityDetailsAsync(action.Id).RunAndForget();
    }

    [Subscribe(EventHandlerType.Default)]
    private void OnEntitySynchronizedEvent(EntitySynchronizedEvent @event)
    {
        // Sync events before the first load, or without a model, are ignored.
        if (!Loaded || Model is null)
        {
            return;
        }

        if (@event.ActionObject is not (UpdateActionObject.Case or UpdateActionObject.WorkTicket))
        {
            return;
        }

        // Only case and work ticket syncs trigger a reload. Null parameter filters fall back
        // through RefreshModelsAsync to the stored filters.
        DataActionExecutor.Run((dc, ct) => RefreshModelsAsync(dc, ScreenParameter.CalendarFilters, ct), DisposeToken).RunAndForget();
    }

    [Subscribe(EventHandlerType.MainThread)]
    private void OnCalendarToggleAddToFavoritesEvent(CalendarToggleAddToFavoritesEvent @event)
    {
        // Forwards the bus request to the base favorite command.
        ToggleAddToFavoritesCommand.InvokeCommand();
    }

    protected override string GenerateScreenName()
    {
        // The parameter's filters take precedence over the stored ones, as in RefreshModelsAsync.
        var filters = ScreenParameter.CalendarFilters ?? CalendarFiltersModel.Get(hasUserSession);
        var sb = new StringBuilder();

        switch (filters.Type)
        {
            case CalendarFiltersModel.AssigneeType.All:
                sb.Append(AppResources.CalendarForEverybody);
                break;
            case CalendarFiltersModel.AssigneeType.My:
                sb.Append(AppResources.MyCalendar);
                break;
            case CalendarFiltersModel.AssigneeType.Selected:
                // Example: three selected assignees give the CalendarFor text, then 3, then the
                // People text.
                sb.Append($"{AppResources.CalendarFor} {filters.SelectedAssigneeIds.Count} {AppResources.People}");
                break;
            default:
                // Unknown assignee types throw rather than produce a name without a prefix.
                throw new ArgumentOutOfRangeException(nameof(filters.Type));
        }

        var items = new List<string>();

        if (filters.ShowActivities)
        {
            items.Add(AppResources.Activities);
        }

        if (filters.ShowWorkTickets)
        {
            items.Add(AppResources.WorkTickets);
        }

        if (filters.ShowCases)
        {
            items.Add(AppResources.Cases);
        }

        if (filters.ShowUnavailableBlocks)
        {
            items.Add(AppResources.UnavailableBlocks);
        }

        // With no object kind shown, the name is only the assignee part.
        if (items.Count == 0)
        {
            return sb.ToString();
        }

        sb.Append(" - ");

        // A count of exactly three is replaced by the AllCalendars text; other non-zero counts are
        // joined with ", ". For example, activities plus cases give "Activities, Cases" in
        // resource text.
        sb.Append(items.Count == 3 ? AppResources.AllCalendars : string.Join(", ", items));

        return sb.ToString();
    }
}
