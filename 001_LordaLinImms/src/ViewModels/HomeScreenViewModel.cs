using LordaLin.Imms.Actions;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using DynamicData;
using System.Reactive.Linq;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Represents the presentation state and commands for the application's home screen.
/// </summary>
/// <remarks>
/// <para>
/// This view model owns the current snapshot of actionable home screen items that are
/// displayed to the current user. It loads data from cached server data and does
/// <b>not</b> attempt any server synchronization on its own.
/// </para>
/// </remarks>
public sealed partial class HomeScreenViewModel : BaseScreenViewModel<HomeScreenViewModel.Parameter>
{
  private readonly IHasUserSession hasUserSession;
  private readonly IHomeScreenStateProvider homeScreenStateProvider;
  /// <summary>
  /// Zero means all users in the in-memory filter, the persisted sync id and the picker item, so no
  /// real user may have id zero.
  /// </summary>
  private const long AllUsersId = 0;
  private const string DefaultTileColor = "Gray";
  private const string DueTodayTileColor = "Orange";
  private const string PastDueTileColor = "Red";
  private const string InProgressTileColor = "Green";
  /// <summary>
  /// One subject gates every command; LockableReactiveCommand presumably clears it while a command
  /// runs, which also locks the date control.
  /// </summary>
  private readonly BehaviorSubject<bool> canExecuteCommands = new(true);
  /// <summary>
  /// Holds one entry per contract in My Cases; the Items are mutated in place by the toggle command
  /// and saved through homeScreenStateProvider.
  /// </summary>
  private readonly SourceList<ContractCategoriesExpandedModel> contractCategoriesExpandedModels = new();
  private bool initialized;
  private bool showPerCategoryCaseScreens;
  private long? currentUserId;

  /// <summary>
  /// Gets or sets the identifier of the user whose work packages are shown on the Home screen;
  /// zero shows all users' work packages without assignee filtering.
  /// </summary>
  [Reactive] private long workPackageFilterUserId;

  /// <summary>
  /// Gets or sets a value indicating whether the reset work package filter user button should be displayed.
  /// </summary>
  [Reactive] private bool displayResetUserButton;

  /// <summary>
  /// Gets or sets a value indicating whether the reset work package work breakdown structure (WBS) button should be displayed.
  /// </summary>
  [Reactive] private bool displayResetWbsButton;

  /// <summary>
  /// Gets or sets a value indicating whether the color-coded date control's date/time can be
  /// modified.
  /// </summary>
  [Reactive] private bool canModifyScopeDate = true;

  /// <summary>
  /// Gets or sets the date/time representing the report's scope.
  /// </summary>
  /// <remarks>
  /// The report covers all activity from the start of the scope date (i.e., 00:00) to the
  /// current time.
  /// </remarks>
  [Reactive] private DateTime dailyReportDateTime = DateTime.Now;

  /// <summary>
  /// Gets or sets the current user's name, which is displayed to the
  /// user as a way of letting them know what the current filter user is.
  /// </summary>
  [Reactive] private string currentFilterUserName = string.Empty;

  /// <summary>
  /// Gets or sets the current work breakdown structure (WBS) device identifiers used to filter the homescreen.
  /// </summary>
  [Reactive] private HashSet<long> workPackageFilterWbsIds = [];

  /// <summary>
  /// Gets or sets the current work breakdown structure (WBS) name, which is displayed to the user
  /// as a way of letting them know what the current WBS filter is.
  /// </summary>
  [Reactive] private string currentFilterWbsName = AppResources.AllWbs;

  /// <summary>
  /// Gets or sets the home screen model.
  /// </summary>
  [Reactive] private HomeScreenModel model;

  /// <summary>
  /// Gets or sets a value that toggles each time that items are refreshed.
  /// </summary>
  /// <remarks>
  /// The toggle value is irrelevant, the fact that it changed is the important thing.
  /// </remarks>
  [Reactive] private bool refreshUiToggle;

  /// <summary>
  /// Gets or sets a value indicating whether the home screen is empty.
  /// </summary>
  [Reactive] private bool isHomeScreenEmpty;

  /// <summary>
  /// Gets or sets a value indicating whether the LOTO Permits section should be displayed.
  /// </summary>
  [Reactive] private bool displayLotoPermitsSection;

  /// <summary>
  /// Gets or sets a value indicating whether the Work Package section should be displayed.
  /// </summary>
  [Reactive] private bool displayWorkPackageSection;

  /// <summary>
  /// Gets or sets the daily report items.
  /// </summary>
  [Reactive] private List<HomeScreenDailyReportItem> dailyReportItems = [];

  /// <summary>
  /// Gets or sets the my cases items.
  /// </summary>
  [Reactive] private List<HomeScreenCasesItem> myCasesItems = [];

  /// <summary>
  /// Gets or sets the my work tickets items.
  /// </summary>
  [Reactive] private List<HomeScreenWorkTicketsItem> myWorkTicketsItems = [];

  /// <summary>
  /// Gets or sets the in-progress task items.
  /// </summary>
  [Reactive] private List<HomeScreenInProgressTaskItem> inProgressTaskItems = [];

  /// <summary>
  /// Initializes a new instance of the <see cref="HomeScreenViewModel"/> class.
  /// </summary>
  /// <param name="navigator">Navigation service implementation</param>
  /// <param name="recentScreenManager">The recent screen manager</param>
  /// <param name="dataActionExecutor">The data action executor</param>
  /// <param name="eventBus">The event bus</param>
  /// <param name="favoriteScreenManager">The favorite screen manager</param>
  /// <param name="hasUserSession">The user session</param>
  /// <param name="homeScreenStateProvider">The home screen state provider</param>
  /// <exception cref="System.ArgumentNullException">
  /// Thrown when <paramref name="hasUserSession"/> or <paramref name="homeScreenStateProvider"/> is null.
  /// </exception>
  public HomeScreenViewModel(
      IViewModelNavigator navigator,
      IRecentScreenManager recentScreenManager,
      IDataActionExecutor dataActionExecutor,
      IEventBus eventBus,
      IFavoriteScreenManager favoriteScreenManager,
      IHasUserSession hasUserSession,
      IHomeScreenStateProvider homeScreenStateProvider)
      : base(navigator, recentScreenManager, dataActionExecutor, eventBus, favoriteScreenManager, hasUserSession)
  {
    this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
    this.homeScreenStateProvider = homeScreenStateProvider ?? throw new ArgumentNullException(nameof(homeScreenStateProvider));

    DisplayIssuesIdentifiedCommand = LockableReactiveCommand.CreateFromLockableTask(DoDisplayIssuesIdentifiedAsync, canExecuteCommands);
    DisplayIssuesRemediatedCommand = LockableReactiveCommand.CreateFromLockableTask(DoDisplayIssuesRemediatedAsync, canExecuteCommands);
    DisplayCreatedCasesByCategoryCommand = LockableReactiveCommand.CreateFromLockableTask<long>(DoDisplayCreatedCasesByCategoryAsync, canExecuteCommands);
    DisplayDeviceTasksCompletedCommand = LockableReactiveCommand.CreateFromLockableTask(DoDisplayDeviceTasksCompletedAsync, canExecuteCommands);
    DisplayActivitiesForUserCommand = LockableReactiveCommand.CreateFromLockableTask(DoDisplayActivitiesForUserAsync, canExecuteCommands);
    DisplayWorkPackageListCommand = LockableReactiveCommand.CreateFromLockableTask<WorkPackagePriorityAndTiming>(DoDisplayWorkPackageListAsync, canExecuteCommands);
    DisplayMyDueCasesTodayForContractCommand = LockableReactiveCommand.CreateFromLockableTask<HomeScreenContractCategoryModel>(DoDisplayMyDueCasesTodayForContractAsync, canExecuteCommands);
    DisplayMyPastDueCasesForContractCommand = LockableReactiveCommand.CreateFromLockableTask<HomeScreenContractCategoryModel>(DoDisplayMyPastDueCasesForContractAsync, canExecuteCommands);
    DisplayAllOpenCasesForContractCommand = LockableReactiveCommand.CreateFromLockableTask<HomeScreenContractCategoryModel>(DoDisplayAllOpenCasesForContractAsync, canExecuteCommands);
    DisplayMyDueWorkTicketsTodayForContractCommand = LockableReactiveCommand.CreateFromLockableTask<long>(DoDisplayMyDueWorkTicketsTodayForContractAsync, canExecuteCommands);
    DisplayMyPastDueWorkTicketsForContractCommand = LockableReactiveCommand.CreateFromLockableTask<long>(DoDisplayMyPastDueWorkTicketsForContractAsync, canExecuteCommands);
    DisplayAllOpenWorkTicketsForContractCommand = LockableReactiveCommand.CreateFromLockableTask<long>(DoDisplayAllOpenWorkTicketsForContractAsync, canExecuteCommands);
    DisplayMyInProgressTasksByTaskTemplateCommand = LockableReactiveCommand.CreateFromLockableTask<long>(DoDisplayMyInProgressTasksByTaskTemplateAsync, canExecuteCommands);
    ToggleMyCaseContractSectionCommand = LockableReactiveCommand.Create<long>(DoToggleMyCaseContractSection, canExecuteCommands);
    FilterWorkPackageUsersCommand = LockableReactiveCommand.CreateFromLockableTask(DoFilterWorkPackageUsersAsync, canExecuteCommands);
    ResetWorkPackageFilterUserCommand = LockableReactiveCommand.CreateFromLockableTask(DoResetWorkPackageFilterUserAsync, canExecuteCommands);
    DisplayLotoPermitsByStatusCommand = LockableReactiveCommand.CreateFromLockableTask<HomeScreenLotoPermitTileModel>(DoDisplayLotoPermitsByStatusAsync, canExecuteCommands);
    FilterWorkPackageWbsCommand = LockableReactiveCommand.CreateFromLockableTask(DoFilterWorkPackageWbsAsync, canExecuteCommands);
    ResetWorkPackageFilterWbsCommand = LockableReactiveCommand.CreateFromLockableTask(DoResetWorkPackageFilterWbsAsync, canExecuteCommands);
  }

  /// <inheritdoc />
  public override Task Initialize(CancellationToken ct = default)
  {
    return DataActionExecutor.Run(InitializeViewModelAsync, ct);
  }

  /// <summary>
  /// Gets the expanded state of each contract section in the my cases list.
  /// </summary>
  public IObservableList<ContractCategoriesExpandedModel> ContractCategoriesExpandedModels => contractCategoriesExpandedModels;

  /// <summary>
  /// Gets the message to display when there is no work for the user.
  /// </summary>
  public string HomeScreenEmptyMessage => AppResources.HomeScreenEmptyMessage;

  /// <summary>
  /// Gets the command that displays the issues identified on the report date.
  /// </summary>
  public ReactiveCommand<Unit, Unit> DisplayIssuesIdentifiedCommand { get; }

  /// <summary>
  /// Gets the command that displays the issues remediated on the report date.
  /// </summary>
  public ReactiveCommand<Unit, Unit> DisplayIssuesRemediatedCommand { get; }

  /// <summary>
  /// Gets the command that displays the cases created for a category.
  /// </summary>
  public ReactiveCommand<long, Unit> DisplayCreatedCasesByCategoryCommand { get; }

  /// <summary>
  /// Gets the command that displays the completed device tasks.
  /// </summary>
  public ReactiveCommand<Unit, Unit> DisplayDeviceTasksCompletedCommand { get; }

  /// <summary>
  /// Gets the command that displays the current user's activities.
  /// </summary>
  public ReactiveCommand<Unit, Unit> DisplayActivitiesForUserCommand { get; }

  /// <summary>
  /// Gets the command that displays the work package list.
  /// </summary>
  public ReactiveCommand<WorkPackagePriorityAndTiming, Unit> DisplayWorkPackageListCommand { get; }

  /// <summary>
  /// Gets the command that displays the cases due today for a contract.
  /// </summary>
  public ReactiveCommand<HomeScreenContractCategoryModel, Unit> DisplayMyDueCasesTodayForContractCommand { get; }

  /// <summary>
  /// Gets the command that displays the past due cases for a contract.
  /// </summary>
  public ReactiveCommand<HomeScreenContractCategoryModel, Unit> DisplayMyPastDueCasesForContractCommand { get; }

  /// <summary>
  /// Gets the command that displays all open cases for a contract.
  /// </summary>
  public ReactiveCommand<HomeScreenContractCategoryModel, Unit> DisplayAllOpenCasesForContractCommand { get; }

  /// <summary>
  /// Gets the command that displays the work tickets due today for a contract.
  /// </summary>
  public ReactiveCommand<long, Unit> DisplayMyDueWorkTicketsTodayForContractCommand { get; }

  /// <summary>
  /// Gets the command that displays the past due work tickets for a contract.
  /// </summary>
  public ReactiveCommand<long, Unit> DisplayMyPastDueWorkTicketsForContractCommand { get; }

  /// <summary>
  /// Gets the command that displays all open work tickets for a contract.
  /// </summary>
  public ReactiveCommand<long, Unit> DisplayAllOpenWorkTicketsForContractCommand { get; }

  /// <summary>
  /// Gets the command that displays the in-progress tasks for a task template.
  /// </summary>
  public ReactiveCommand<long, Unit> DisplayMyInProgressTasksByTaskTemplateCommand { get; }

  /// <summary>
  /// Gets the command that expands or collapses a contract section in the my cases list.
  /// </summary>
  public ReactiveCommand<long, Unit> ToggleMyCaseContractSectionCommand { get; }

  /// <summary>
  /// Gets the command that picks the user used to filter work packages.
  /// </summary>
  public ReactiveCommand<Unit, Unit> FilterWorkPackageUsersCommand { get; }

  /// <summary>
  /// Gets the command that resets the work package filter user to the current user.
  /// </summary>
  public ReactiveCommand<Unit, Unit> ResetWorkPackageFilterUserCommand { get; }

  /// <summary>
  /// Gets the command that displays the LOTO permits for a status.
  /// </summary>
  public ReactiveCommand<HomeScreenLotoPermitTileModel, Unit> DisplayLotoPermitsByStatusCommand { get; }

  /// <summary>
  /// Gets the command that picks the work breakdown structure (WBS) used to filter work packages.
  /// </summary>
  public ReactiveCommand<Unit, Unit> FilterWorkPackageWbsCommand { get; }

  /// <summary>
  /// Gets the command that clears the work package work breakdown structure (WBS) filter.
  /// </summary>
  public ReactiveCommand<Unit, Unit> ResetWorkPackageFilterWbsCommand { get; }

  private async Task DoDisplayIssuesIdentifiedAsync(CancellationToken ct)
  {
    await EventBus.PostAnalyticsEvent(GetType(), "HomeScreenViewDisplayIssuesIdentified");
    await DataActionExecutor.Run(async (dc, ct) => {
      var problemCategoryIds = await DoGetProblemSrCategoryIdsAsync(dc, ct);

      var caseRoute = ProblemCaseRoute;
      SetCaseRouteCreatedDate(caseRoute);

      // Create dictionary of search filter IDs
      Dictionary<string, ISet<long>> filters = new();
      // Grouping 1 and a Created value of long.MaxValue are passed on to the list screen, which
      // reads them. The created date range comes from DailyReportDateTime, which
      // SetCaseRouteCreatedDate stores in the session for that screen.
      filters.TryAdd("Grouping", new HashSet<long> { 1 });
      filters.TryAdd("Category", problemCategoryIds);
      filters.TryAdd("Created", new HashSet<long> { long.MaxValue });

      var parameter = CreateCaseRouteParameter(caseRoute, filters, null);

      await EventBus.Post(CreateCaseRouteEvent(caseRoute, parameter));
    }, ct);
  }

  private async Task DoDisplayIssuesRemediatedAsync(CancellationToken ct)
  {
    await EventBus.PostAnalyticsEvent(GetType(), "HomeScreenViewDisplayIssuesRemediated");
    await DataActionExecutor.Run(async (dc, ct) => {
      // Get Categories
      var problemCategoryIds = await DoGetProblemSrCategoryIdsAsync(dc, ct);

      // Get Closed SR States
      var closedSrStateIds = await DoGetClosedSrStateIdsAsync(dc, new() { MaintenanceCategoryType.Problem }, ct);

      var caseRoute = ProblemCaseRoute;
      // The updated date is stored in the session key of the screen that will open: the Issues
      // listing when per-category screens are on, and the general case listing otherwise.
      if (caseRoute == CaseRoute.Issues)
      {
        hasUserSession.SetIssueListingCustomUpdatedDateValue(DailyReportDateTime);
      }
      else
      {
        hasUserSession.SetCaseListingCustomUpdatedDateValue(DailyReportDateTime);
      }

      // Create dictionary of search filter IDs
      Dictionary<string, ISet<long>> filters = new();
      filters.TryAdd("Grouping", new HashSet<long> { 3 });
      filters.TryAdd("Category", problemCategoryIds);
      filters.TryAdd("Status", closedSrStateIds);
      filters.TryAdd("Updated", new HashSet<long> { long.MaxValue });

      var parameter = CreateCaseRouteParameter(caseRoute, filters, null);
      // This limits remediated issues to cases the current user updated, matching the personal
      // daily report.
      parameter.FilterByCurrentUserUpdates = true;

      await EventBus.Post(CreateCaseRouteEvent(caseRoute, parameter));
    }, ct);
  }

  private async Task DoDisplayCreatedCasesByCategoryAsync(long categoryId, CancellationToken ct)
  {
    await EventBus.PostAnalyticsEvent(GetType(), "HomeScreenViewDisplayCreatedCasesByCategory");

    await DataActionExecutor.Run(async (dc, ct2) =>
    {
      var category = await dc.Set<SRCategory>().FirstOrDefaultAsync(it => it.Id == categoryId, ct2);
      // A missing category or one with no Type cannot be routed; returning here avoids
      // ResolveCaseRoute, which throws for types it does not know.
      if (category?.Type is null)
      {
        return;
      }

      var instanceSetting = await InstanceSettingQueries.GetInstanceSettingAsync(dc, ct2);
      var route = ResolveCaseRoute(category, instanceSetting);
      SetCaseRouteCreatedDate(route);

      Dictionary<string, ISet<long>> filters = new();

      // Only the generic case list gets a Category filter, by sync id; the per-category screens
      // receive the category through CategoryId instead.
      if (route == CaseRoute.Cases)
      {
        filters.TryAdd("Category", new HashSet<long> { await dc.IdToSyncIdAsync<SRCategory>(categoryId, ct2) });
      }

      filters.TryAdd("Grouping", new HashSet<long> { 3 });

      // long.MaxValue is the filter value paired with the custom created date saved by
      // SetCaseRouteCreatedDate above.
      const long createdDate = long.MaxValue; // Show all created dates
      filters.TryAdd("Created", new HashSet<long> { createdDate });

      var parameter = CreateCaseRouteParameter(route, filters, category.Id);
      await EventBus.Post(CreateCaseRouteEvent(route, parameter));
    }, ct);
  }

  private async Task DoDisplayDeviceTasksCompletedAsync(CancellationToken ct)
  {
    await EventBus.PostAnalyticsEvent(GetType(), "HomeScreenViewDisplayDeviceTasksCompleted");
  }

  private async Task DoDisplayActivitiesForUserAsync(CancellationToken ct)
  {
    await EventBus.PostAnalyticsEvent(GetType(), "HomeScreenViewDisplayActivitiesForUser");
    var initialFilters = new CalendarFiltersModel(CalendarFiltersModel.AssigneeType.My, null, true, false, false, false);
    var parameter = new CalendarViewModel.Parameter
    {
      CalendarFilters = initialFilters,
      CalendarObject = BaseScreenParameter.CalendarObjectType.Activity,
      InitialSelectedCalendarType = SelectedCalendar.CalendarType.Day,
      InitialSelectedCalendarDate = DailyReportDateTime,
      // Calendar is transient so it is not saved in favorites
      IsTransientScreenParameter = true,
    };
    var viewEvent = new HomeScreenViewEvent(typeof(CalendarViewModel), parameter, NavigationPoint.Calendar);
    await EventBus.Post(viewEvent);
  }

  private async Task DoDisplayWorkPackageListAsync(WorkPackagePriorityAndTiming grouping, CancellationToken ct)
  {
    await EventBus.PostAnalyticsEvent(GetType(), "HomeScreenViewDisplayWorkPackageList");
    var parameter = new WorkPackageListViewModel.Parameter
    {
      DeviceContainer = ScreenParameter.DeviceContainer,
      AssignedUserId = WorkPackageFilterUserId,
      WorkPackagePriorityAndTiming = grouping,
      LocalFilters = new Dictionary<string, ISet<long>>
      {
        ["Assignee"] = new HashSet<long> { WorkPackageFilterUserId },
        ["WBS"] = WorkPackageFilterWbsIds.ToHashSet(),
      }
    };
    await EventBus.Post(new HomeScreenViewEvent(typeof(WorkPackageListViewModel), parameter, NavigationPoint.WorkPackages));
  }

  private async Task DoDisplayLotoPermitsByStatusAsync(HomeScreenLotoPermitTileModel? tile, CancellationToken ct)
  {
    // Tiles with a zero count do nothing, so no empty list is opened.
    if (tile is null || tile.Count <= 0)
    {
      return;
    }

    await EventBus.PostAnalyticsEvent(GetType(), "HomeScreenViewDisplayLotoPermitsByStatus");

    Dictionary<string, ISet<long>> filters = new();
    filters.TryAdd("Grouping", new HashSet<long> { 3 });
    // A StatusSyncId of zero or below adds no status filter, so that tile opens every permit.
    if (tile.StatusSyncId > 0)
    {
      filters.TryAdd("Status", new HashSet<long> { tile.StatusSyncId });
    }

    var parameter = new LotoCaseListViewModel.Parameter
    {
      Filters = filters,
      IsTransientScreenParameter = true
    };
    await EventBus.Post(new HomeScreenViewEvent(typeof(LotoCaseListViewModel), parameter, NavigationPoint.LotoCases));
  }

  private async Task DoDisplayMyDueCasesTodayForContractAsync(HomeScreenContractCategoryModel homeScreenContractCategoryModel, CancellationToken ct)
  {
    await EventBus.PostAnalyticsEvent(GetType(), "HomeScreenViewDisplayMyDueCasesTodayForContract");
    // The Due filter values are 0 for due today, 1 for past due and 2 for all open; the work
    // ticket commands use the same values for Scheduled Date.
    await DoDisplayMyCasesForContractAsync(homeScreenContractCategoryModel, new HashSet<long> { 0 }, ct);
  }

  private async Task DoDisplayMyPastDueCasesForContractAsync(HomeScreenContractCategoryModel homeScreenContractCategoryModel, CancellationToken ct)
  {
    await EventBus.PostAnalyticsEvent(GetType(), "HomeScreenViewDisplayMyPastDueCasesForContract");
    await DoDisplayMyCasesForContractAsync(homeScreenContractCategoryModel, new HashSet<long> { 1 }, ct);
  }

  private async Task DoDisplayAllOpenCasesForContractAsync(HomeScreenContractCategoryModel homeScreenContractCategoryModel, CancellationToken ct)
  {
    await EventBus.PostAnalyticsEvent(GetType(), "HomeScreenViewDisplayAllOpenCasesForContract");
    await DoDisplayMyCasesForContractAsync(homeScreenContractCategoryModel, new HashSet<long> { 2 }, ct);
  }

  private async Task DoDisplayMyCasesForContractAsync(HomeScreenContractCategoryModel homeScreenContractCategoryModel, ISet<long> dueDateFilters, CancellationToken ct)
  {
    await DataActionExecutor.Run(async (dc, ct) => {
      // Get Contract ID from SyncId
      var contractId = await ContractQueries.GetContractIdBySyncIdAsync(dc, homeScreenContractCategoryModel.ContractSyncId, ct);

      // Get Open SR States
      var openSrStateIds = await DoGetOpenSrStateIdsAsync(dc, contractId, ct);

      // When the row belongs to a specific category, pass that category as a filter so
      // the target case list opens pre-filtered, and resolve the target screen from the
      // category's Type.
      Dictionary<string, ISet<long>> filters = new()
      {
        ["Grouping"] = new HashSet<long> { 0 },
        ["Contract"] = new HashSet<long> { homeScreenContractCategoryModel.ContractSyncId },
        ["Status"] = openSrStateIds,
        ["Due"] = dueDateFilters,
      };

      // A CategorySyncId of zero or below marks the contract header row, which opens the generic
      // case list filtered by contract only.
      if (homeScreenContractCategoryModel.CategorySyncId > 0)
      {
        filters["Category"] = new HashSet<long> { homeScreenContractCategoryModel.CategorySyncId };

        var category = await dc.Set<SRCategory>().FirstOrDefaultAsync(c => c.SyncId == homeScreenContractCategoryModel.CategorySyncId, ct);
        if (category is not null)
        {
          if (category.Type is null)
          {
            // A category row always targets a category; a null Type would resolve to the
            // default Cases screen and silently lose the category context the count was
            // computed from. Log it and fall back to the unscoped route.
            Logger.LogWarning(
                "Category {CategoryId} (SyncId: {CategorySyncId}, Name: {CategoryName}) has null Type, falling back to default case list",
                category.Id, homeScreenContractCategoryModel.CategorySyncId, category.Name);
            await ShowDefaultCaseListAsync(filters);
            return;
          }

          var instanceSetting = await InstanceSettingQueries.GetInstanceSettingAsync(dc, ct);
          var route = ResolveCaseRoute(category, instanceSetting);
          var parameter = CreateCaseRouteParameter(route, filters, category.Id);
          // Only a LOTO route gets the home screen ownership mode; other parameters are left
          // unchanged.
          ApplyHomeScreenLotoCategoryPolicy(parameter);

          await EventBus.Post(CreateCaseRouteEvent(route, parameter));
          return;
        }
      }

      // This is also reached when the category sync id no longer matches a local category. The
      // Category filter set above is kept.
      await ShowDefaultCaseListAsync(filters);
    }, ct);
  }

  private async Task DoDisplayMyDueWorkTicketsTodayForContractAsync(long contractId, CancellationToken ct)
  {
    await EventBus.PostAnalyticsEvent(GetType(), "HomeScreenViewDisplayMyDueWorkTicketsTodayForContract");
    await DoDisplayMyWorkTicketsForContractAsync(contractId, new HashSet<long> { 0 }, ct);
  }

  private async Task DoDisplayMyPastDueWorkTicketsForContractAsync(long contractId, CancellationToken ct)
  {
    await EventBus.PostAnalyticsEvent(GetType(), "HomeScreenViewDisplayMyPastDueWorkTicketsForContract");
    await DoDisplayMyWorkTicketsForContractAsync(contractId, new HashSet<long> { 1 }, ct);
  }

  private async Task DoDisplayAllOpenWorkTicketsForContractAsync(long contractId, CancellationToken ct)
  {
    await EventBus.PostAnalyticsEvent(GetType(), "HomeScreenViewDisplayAllOpenWorkTicketsForContract");
    await DoDisplayMyWorkTicketsForContractAsync(contractId, new HashSet<long> { 2 }, ct);
  }

  private async Task DoDisplayMyWorkTicketsForContractAsync(long contractId, ISet<long> scheduledDateFilters, CancellationToken ct)
  {
    await DataActionExecutor.Run(async (dc, ct) =>
    {
      var openStateIds = await DoGetOpenWtStateIdsAsync(dc, contractId, ct);

      Dictionary<string, ISet<long>> filters = new();
      filters.TryAdd("Grouping", new HashSet<long> { 0 });
      filters.TryAdd("Contract", new HashSet<long>
      {
        await dc.IdToSyncIdAsync<Contract>(contractId, ct)
      });
      filters.TryAdd("Status", openStateIds);
      filters.TryAdd("Scheduled Date", scheduledDateFilters);

      var parameter = new WorkTicketListViewModel.Parameter
      {
        Filters = filters,
        IsTransientScreenParameter = true
      };
      var viewEvent = new HomeScreenViewEvent(typeof(WorkTicketListViewModel), parameter, NavigationPoint.WorkTickets);
      await EventBus.Post(viewEvent);
    }, ct);
  }

  private async Task DoDisplayMyInProgressTasksByTaskTemplateAsync(long taskTemplateTypeId, CancellationToken ct)
  {
    await EventBus.PostAnalyticsEvent(GetType(), "HomeScreenViewDisplayMyInProgressTasksByTaskTemplate");

    await DataActionExecutor.Run(async (dc, ct) =>
    {
      var user = await UserQueries.GetUserAsync(dc, hasUserSession, ct);

      // Without a synced user the Updated By filter cannot be built, so nothing opens.
      if (user is null || user.SyncId is null)
      {
        return;
      }

      var taskTemplateSyncId = await dc.IdToSyncIdAsync<TaskTemplateType>(taskTemplateTypeId, ct);

      // IdToSyncIdAsync gives zero when the template has no sync id, and that is not a usable
      // filter value.
      if (taskTemplateSyncId == 0)
      {
        return;
      }

      var filters = new Dictionary<string, ISet<long>>();
      // Status sync id 1 is used here as the in-progress status.
      filters.TryAdd("Status", new HashSet<long> { 1 }); // In Progress status sync ID
      filters.TryAdd("Task Template", new HashSet<long> { taskTemplateSyncId });
      filters.TryAdd("Updated By", new HashSet<long> { user.SyncId.Value });

      var parameter = new DeviceTaskListViewModel.Parameter
      {
        Filters = filters,
        IsTransientScreenParameter = true
      };
      var viewEvent = new HomeScreenViewEvent(typeof(DeviceTaskListViewModel), parameter, NavigationPoint.DeviceTasks);
      await EventBus.Post(viewEvent);
    }, ct);
  }

  private void DoToggleMyCaseContractSection(long contractSyncId)
  {
    // The analytics post is fire-and-forget because this command is synchronous.
    EventBus.PostAnalyticsEvent(GetType(), "HomeScreenViewToggleMyCaseContractSection").RunAndForget();

    ContractCategoriesExpandedModel? matchedModel = contractCategoriesExpandedModels.Items.FirstOrDefault(it => it.ContractSyncId == contractSyncId);

    if (matchedModel is null)
    {
      return;
    }

    // The models are mutable and shared with the SourceList, so the flip is in place; it is saved
    // first and the rows are then rebuilt, because BuildMyCasesItems reads IsExpanded from these
    // same items.
    matchedModel.IsExpanded = !matchedModel.IsExpanded;

    homeScreenStateProvider.SaveModels(contractCategoriesExpandedModels.Items.ToList());

    BuildMyCasesItems();
    // The list properties may be reassigned with equal content, so the toggle forces the view to
    // redraw.
    SetNeedsUiRefresh();
  }

  /// <inheritdoc />
  protected override void OnActivated(CompositeDisposable disposables)
  {
    base.OnActivated(disposables);

    // Skip first callback because OnViewCreated().
    this.WhenAnyValue(vm => vm.DailyReportDateTime).Skip(1).Subscribe(_ =>
   {
     Initialize(DisposeToken).RunAndForget();
   }).DisposeWith(disposables);
    this.WhenAnyValue(vm => vm.WorkPackageFilterUserId).Subscribe(_ => UpdateDisplayResetUserButton()).DisposeWith(disposables);
    this.WhenAnyValue(vm => vm.WorkPackageFilterWbsIds).Subscribe(_ => UpdateDisplayResetWbsButton()).DisposeWith(disposables);
    // The scope date picker is only editable while commands can run, so the date cannot change
    // under a command that is still reading DailyReportDateTime.
    canExecuteCommands.Subscribe(canExecute => CanModifyScopeDate = canExecute).DisposeWith(disposables);
  }

  /// <inheritdoc />
  protected override void OnViewCreated(ViewStateFlags flags)
  {
    // The view can be created more than once for the same instance; the guard keeps base setup and
    // the frame close to the first time only.
    if (initialized)
    {
      return;
    }

    base.OnViewCreated(flags);

    HomeScreenCloseRightFrameIfNeededAsync(DisposeToken).RunAndForget();

    initialized = true;
  }

  /// <inheritdoc />
  protected override Task UpdateRecentScreenDataAsync(CancellationToken ct)
  {
    // Saving is skipped until the first view creation and load are done, so an empty state is not
    // written over the saved one.
    if (!initialized || !Loaded)
    {
      return Task.CompletedTask;
    }
    SaveScreenState();
    return Task.CompletedTask;
  }

  /// <inheritdoc />
  protected override void UpdateFilterLocalIds()
  {
  }

  /// <inheritdoc />
  protected override string GenerateScreenName()
  {
    return AppResources.HomeScreen;
  }

  private async Task DoFilterWorkPackageUsersAsync(CancellationToken ct = default)
  {
    await EventBus.PostAnalyticsEvent(GetType(), "HomeScreenViewFilterWorkPackageUsers");
    var items = await DataActionExecutor.Run(GetAssignedWorkPackageUsersAsync, ct);
    // The all-users entry uses id zero and is added to the front only when the cached list does
    // not already contain it. Insert changes the returned list itself, which may be the cached
    // instance.
    if (items.All(item => item.Id != AllUsersId))
    {
      items.Insert(0, new ItemPickerListViewModel.PickerItem(AllUsersId, AppResources.AllUsers));
    }
    var selectedIds = await PickerFilterSelectionResolver.GetFilterSelectionsAsync(
        Navigator,
        new PickerConfig
        {
          Title = AppResources.FilteredByUser,
          SelectedIds = new() { WorkPackageFilterUserId },
          DefaultIds = new() { currentUserId ?? 0 },
          Items = items,
          IsSingleValue = true,
          CanClearValue = false,
          AccessibilityIdentifier = AppConstants.HomeScreenUserPickerChangeUserButtonIdentifier,
        }, ct);
    if (selectedIds.Count > 0)
    {
      // The reload is fire-and-forget on DisposeToken, so the command finishes, and the buttons
      // unlock, before the home screen reloads.
      DataActionExecutor.Run(async (dc, ct2) =>
      {
        await SetWorkPackageFilterUserAsync(dc, selectedIds.First(), ct2);
        await UpdateCurrentFilterUserNameAsync(dc, ct2);
        await DoFilterHomeScreenAsync(dc, ct2);
      }, DisposeToken).RunAndForget();
    }
    else
    {
      // With no selection the user filter stays as it is, but the name and data are still
      // refreshed.
      DataActionExecutor.Run(async (dc, ct2) =>
      {
        await UpdateCurrentFilterUserNameAsync(dc, ct2);
        await DoFilterHomeScreenAsync(dc, ct2);
      }, DisposeToken).RunAndForget();
    }
  }

  private async Task DoResetWorkPackageFilterUserAsync(CancellationToken ct)
  {
    await EventBus.PostAnalyticsEvent(GetType(), "HomeScreenViewResetWorkPackageFilterUser");
    if (currentUserId is null)
    {
      return;
    }
    await DataActionExecutor.Run(async (dc, ct2) =>
    {
      await SetWorkPackageFilterUserAsync(dc, currentUserId.Value, ct2);
      await UpdateCurrentFilterUserNameAsync(dc, ct2);
      await DoFilterHomeScreenAsync(dc, ct2);
    }, ct);
  }

  private async Task DoFilterWorkPackageWbsAsync(CancellationToken ct = default)
  {
    await EventBus.PostAnalyticsEvent(GetType(), "HomeScreenViewFilterWorkPackageWbs");

    var parameter = new ItemHierarchicalPickerListViewModel.Parameter
    {
      Title = "WBS",
      SelectedIds = WorkPackageFilterWbsIds,
      SelectOnClose = true
    };

    var options = ViewPresenterOptionsProvider.GetOptions(
        tag: null,
        accessibilityIdentifier: AppConstants.HomeScreenUserPickerChangeWbsButtonIdentifier,
        duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow);

    var viewModel = await Navigator.Navigate<SystemPickerViewModel, ItemHierarchicalPickerListViewModel.Parameter>(parameter, options, ct);

    if (viewModel is null)
    {
      return;
    }

    // A null result means the picker closed with no result, and the current WBS filter is kept.
    var result = await viewModel.Result;

    if (result is null)
    {
      return;
    }

    DataActionExecutor.Run(async (dc, ct2) =>
    {
      await SetWorkPackageFilterWbsIdsAsync(dc, result, ct2);
      await UpdateCurrentFilterWbsNameAsync(dc, ct2);
      await DoFilterHomeScreenAsync(dc, ct2);
    }, DisposeToken).RunAndForget();
  }

  private async Task DoResetWorkPackageFilterWbsAsync(CancellationToken ct = default)
  {
    await EventBus.PostAnalyticsEvent(GetType(), "HomeScreenViewResetWorkPackageFilterWbs");

    await DataActionExecutor.Run(async (dc, ct2) =>
    {
      await SetWorkPackageFilterWbsIdsAsync(dc, new HashSet<long>(), ct2);
      await UpdateCurrentFilterWbsNameAsync(dc, ct2);
      await DoFilterHomeScreenAsync(dc, ct2);
    }, ct);
  }

  /// <inheritdoc />
  protected override async Task InitializeViewModelAsync(DataContext dc, CancellationToken ct = default)
  {
    // The current user's local id is looked up only once per view model and is reused by the reset
    // and default logic. It stays null when the session user has no local row.
    if (currentUserId is null)
    {
      var user = await dc.Set<User>().AsNoTracking().FirstOrDefaultAsync(it => it.SyncId == hasUserSession.UserSession.UserId, ct);
      currentUserId = user?.Id;
    }

    var resolvedFilterUserId = await ResolveWorkPackageFilterUserIdAsync(dc, ct);
    var resolvedFilterWbsIds = await ResolveWorkPackageFilterWbsIdsAsync(dc, ct);

    // The user and WBS filters must be set before the names are resolved and the model is loaded,
    // since both read the properties these calls assign.
    await SetWorkPackageFilterUserAsync(dc, resolvedFilterUserId, ct);
    await SetWorkPackageFilterWbsIdsAsync(dc, resolvedFilterWbsIds, ct);
    await UpdateCurrentFilterUserNameAsync(dc, ct);
    await UpdateCurrentFilterWbsNameAsync(dc, ct);
    await DoFilterHomeScreenAsync(dc, ct);
  }

  private async Task DoFilterHomeScreenAsync(DataContext dc, CancellationToken ct)
  {
    var filterSystemIds = await ResolveEffectiveSystemIdsAsync(dc, ct);
    var action = new GetHomeScreenModelAction(hasUserSession)
    {
      DailyReportDateTime = DailyReportDateTime,
      WorkPackageFilterUserId = WorkPackageFilterUserId,
      SystemIds = filterSystemIds,
    };
    var homeScreenModel = await action.Execute(dc, ct);
    DisplayLotoPermitsSection = HasVisibleLotoPermitsSection(homeScreenModel.LotoPermitsModel);
    DisplayWorkPackageSection = HasVisibleWorkPackageSection(homeScreenModel.WorkPackageModel);
    Model = homeScreenModel;
    // This must be set before BuildItemsFromModel and before any case command runs, because
    // ProblemCaseRoute and ResolveCaseRoute both read it. The always-on
    // branch behavior skips the instance setting lookup entirely.
    showPerCategoryCaseScreens = BranchBehaviors.IsAlwaysShowPerCategoryCaseScreensEnabled || (BranchBehaviors.IsShowPerCategoryCaseScreensEnabled && await IsServerConfiguredForPerCategoryScreensAsync(dc, ct));
    // Expanded state is loaded only for the contracts in the new model, so contracts that no
    // longer appear drop out of the list.
    contractCategoriesExpandedModels.Set(homeScreenStateProvider.LoadModels(Model.MyCasesModel.UniqueContractSyncIds));
    BuildItemsFromModel();
  }

  private async Task UpdateCurrentFilterUserNameAsync(DataContext dc, CancellationToken ct)
  {
    if (WorkPackageFilterUserId == AllUsersId)
    {
      CurrentFilterUserName = AppResources.AllUsers;
      return;
    }

    var title = await PickerTitleResolver.GetButtonTitle<User>(
        dc,
        new HashSet<long> { WorkPackageFilterUserId },
        string.Empty,
        string.Empty,
        ct: ct);

    CurrentFilterUserName = title;
  }

  private async Task UpdateCurrentFilterWbsNameAsync(DataContext dc, CancellationToken ct)
  {
    var title = await PickerTitleResolver.GetHierarchicalButtonTitle<Device>(
        dc,
        WorkPackageFilterWbsIds,
        AppResources.AllWbs,
        "WBS",
        ct);

    CurrentFilterWbsName = title;
  }

  private void UpdateDisplayResetUserButton()
  {
    // The reset button appears only when the current user is known and a different user, or all
    // users, is selected.
    DisplayResetUserButton = currentUserId.HasValue && currentUserId.Value != WorkPackageFilterUserId;
  }

  private void UpdateDisplayResetWbsButton()
  {
    DisplayResetWbsButton = WorkPackageFilterWbsIds.Count != 0;
  }

  private async Task SetWorkPackageFilterUserAsync(DataContext dc, long localUserId, CancellationToken ct = default)
  {
    // Any value at or below zero, including a negative value, is treated as all users, and zero is
    // persisted as the sync id.
    if (localUserId <= AllUsersId)
    {
      WorkPackageFilterUserId = AllUsersId;
      hasUserSession.SetHomeScreenWorkPackageFilterUserSyncId(AllUsersId);
      return;
    }

    // The local id is set before the sync id lookup. If the user row is missing, zero is
    // persisted, and on the next start zero restores as all users.
    WorkPackageFilterUserId = localUserId;
    var syncedUserId = await dc.Set<User>()
       .AsNoTracking()
       .Where(u => u.Id == localUserId)
       .Select(u => u.SyncId)
       .FirstOrDefaultAsync(ct);
    // The session stores the sync id rather than the local id because local ids can differ after
    // the local store is rebuilt; ResolveWorkPackageFilterUserIdAsync maps it back.
    hasUserSession.SetHomeScreenWorkPackageFilterUserSyncId(syncedUserId.GetValueOrDefault());
  }

  private async Task SetWorkPackageFilterWbsIdsAsync(DataContext dc, ISet<long> selectedWbsIds, CancellationToken ct = default)
  {
    // An empty selection means no WBS filter; it clears both the in-memory set and the persisted
    // sync ids.
    if (selectedWbsIds.Count == 0)
    {
      // A new set instance is assigned instead of clearing the existing one, so WhenAnyValue sees
      // a change and the reset button visibility updates.
      WorkPackageFilterWbsIds = new HashSet<long>();
      hasUserSession.SetHomeScreenWorkPackageFilterWbsSyncIds(new HashSet<long>());
      return;
    }

    // The selection is widened through ResolveScopedSystemIdsAsync before it is stored, so
    // WorkPackageFilterWbsIds holds the resolved set, not the raw picker selection.
    var resolvedWbsIds = await WorkPackageAction.ResolveScopedSystemIdsAsync(dc, selectedWbsIds, null, ct);
    WorkPackageFilterWbsIds = resolvedWbsIds.ToHashSet();

    // Cache SyncIds for persistence across server restarts
    var syncedWbsIds = (await IdToSyncIdConverter.GetSyncIds<Device>(dc, WorkPackageFilterWbsIds, ct)).ToHashSet();
    hasUserSession.SetHomeScreenWorkPackageFilterWbsSyncIds(syncedWbsIds);
  }

  private async Task<long> ResolveWorkPackageFilterUserIdAsync(DataContext dc, CancellationToken ct)
  {
    var persistedFilterUserSyncId = hasUserSession.GetHomeScreenWorkPackageFilterUserSyncId();

    // A negative persisted value means no choice has been saved yet, so the filter defaults to the
    // current user, or to all users when the current user is unknown.
    if (persistedFilterUserSyncId < AllUsersId)
    {
      return currentUserId ?? AllUsersId;
    }

    if (persistedFilterUserSyncId == AllUsersId)
    {
      return AllUsersId;
    }

    // Server-restart recovery remaps the cached SyncId to the user's local Id for save-state
    // persistence.
    var restoredUserId = await dc.Set<User>()
       .AsNoTracking()
       .Where(user => user.SyncId == persistedFilterUserSyncId)
       .Select(user => user.Id)
       .FirstOrDefaultAsync(ct);

    // FirstOrDefaultAsync returns zero when no local user has the persisted sync id, so an unknown
    // user falls back to the current user instead of silently meaning all users.
    return restoredUserId != AllUsersId ? restoredUserId : currentUserId ?? AllUsersId;
  }

  private async Task<HashSet<long>> ResolveWorkPackageFilterWbsIdsAsync(DataContext dc, CancellationToken ct)
  {
    var persistedWbsSyncIds = hasUserSession.GetHomeScreenWorkPackageFilterWbsSyncIds();

    if (persistedWbsSyncIds.Count == 0)
    {
      return [];
    }

    // Resolve SyncIds back to local IDs for querying
    return await dc.Set<Device>()
       .AsNoTracking()
       .Where(device => device.SyncId.HasValue && persistedWbsSyncIds.Contains(device.SyncId.Value))
       .Select(device => device.Id)
       .ToHashSetAsync(ct);
  }

  private Task<HashSet<long>> ResolveEffectiveSystemIdsAsync(DataContext dc, CancellationToken ct)
  {
    return WorkPackageAction.ResolveScopedSystemIdsAsync(dc, WorkPackageFilterWbsIds, null, ct);
  }

  private static async Task<bool> IsServerConfiguredForPerCategoryScreensAsync(DbContext dc, CancellationToken ct)
  {
    var instanceSetting = await InstanceSettingQueries.GetInstanceSettingAsync(dc, ct);
    return instanceSetting?.ShowPerCategoryCaseScreens ?? false;
  }

  private async Task HomeScreenCloseRightFrameIfNeededAsync(CancellationToken ct)
  {
    // Phones have no right frame or side bar, so there is nothing to close.
    if (AppDeviceIdiom.IsPhone)
    {
      return;
    }

    await Navigator.ViewPresenter.CloseViewModelByTagAsync("RightFrame", ct);
    await EventBus.Post(new DisplaySideBarEvent(false, null));
  }

  private Task ShowDefaultCaseListAsync(IDictionary<string, ISet<long>> filters)
  {
    var parameter = new CaseListViewModel.Parameter
    {
      Filters = filters,
      IsTransientScreenParameter = true
    };
    return EventBus.Post(new HomeScreenViewEvent(typeof(CaseListViewModel), parameter, NavigationPoint.Cases));
  }

  /// <summary>
  /// Gets the set of assignable user item for the picker on the work packages screen.
  /// </summary>
  private static Task<List<ItemPickerListViewModel.PickerItem>> GetAssignedWorkPackageUsersAsync(DataContext dc, CancellationToken ct)
  {
    // The user list is cached per session under a fixed key, so users added or deactivated later
    // do not show up until that cache entry is cleared.
    return SessionMemoryCache.Default.GetOrCreateAsync(CacheKey.For<HomeScreenViewModel>(nameof(GetAssignedWorkPackageUsersAsync), string.Empty), async _ =>
       await dc.Set<User>()
          .AsNoTracking()
          .Where(u => u.Status == UserStatus.Enabled && u.Name != string.Empty)
          .Select(u => new ItemPickerListViewModel.PickerItem(u.Id, u.Name))
          .ToListAsync(ct));
  }

  private static async Task<ISet<long>> DoGetOpenSrStateIdsAsync(DataContext dc, long contractId, CancellationToken ct)
  {
    var srStates = await CaseQueries.GetSrStatesAsync(dc, [contractId], [], ct);
    HashSet<SRState> openStates = [.. srStates.Where(it => it.IsOpen)];
    var openStateIds = openStates.GetIds().ToHashSet();
    // Only open states that at least one case on this contract actually uses are returned, so the
    // target list's status filter leaves out states with nothing in them. The result is in sync
    // ids, as the list filters expect.
    var availableOpenStateIds = (await dc.Set<SR>()
       .Where(it => it.ContractId == contractId && it.StateId.HasValue && openStateIds.Contains(it.StateId.Value))
       .Select(it => it.StateId!.Value)
       .Distinct()
       .ToArrayAsync(ct));

    return openStates.Where(it => availableOpenStateIds.Contains(it.Id) && it.SyncId.HasValue).Select(it => it.SyncId!.Value).ToHashSet();
  }

  private static async Task<ISet<long>> DoGetProblemSrCategoryIdsAsync(DataContext dc, CancellationToken ct)
  {
    // The filters work with sync ids, so categories without one are skipped.
    return await dc.Set<SRCategory>()
       .AsNoTracking()
       .Where(it => it.Type == MaintenanceCategoryType.Problem && it.SyncId.HasValue)
       .Select(it => it.SyncId!.Value)
       .ToHashSetAsync(ct);
  }

  private static async Task<ISet<long>> DoGetClosedSrStateIdsAsync(DataContext dc, HashSet<MaintenanceCategoryType> categoryTypes, CancellationToken ct)
  {
    var closedSrStates = SRState.NotOpenStateLogicalSet;
    var contractIds = await ContractQueries.GetVisibleContractIdsAsync(dc, ct);
    var srStates = await CaseQueries.GetSrStatesAsync(dc, contractIds, categoryTypes, ct);
    // A state counts as closed when any of its logicals is in the not-open set. States with no
    // sync id are skipped because the filters work with sync ids.
    return srStates.Where(it => it.Logicals.Any(l => closedSrStates.Contains(l.Kind)) && it.SyncId.HasValue).Select(it => it.SyncId!.Value).ToHashSet();
  }

  private static async Task<ISet<long>> DoGetOpenWtStateIdsAsync(DataContext dc, long contractId, CancellationToken ct)
  {
    var wtStates = await WorkTicketQueries.GetWtStatesAsync(dc, [contractId], ct);
    HashSet<WTState> openStates = [.. wtStates.Where(it => it.IsOpen)];
    var openStateIds = openStates.GetIds().ToHashSet();
    // This mirrors DoGetOpenSrStateIdsAsync for work tickets: only open states that are used on
    // the contract are returned, as sync ids.
    var availableOpenStateIds = (await dc.Set<WT>()
       .Where(it => it.ContractId == contractId && it.StateId.HasValue && openStateIds.Contains(it.StateId.Value))
       .Select(it => it.StateId!.Value)
       .Distinct()
       .ToArrayAsync(ct));

    return openStates.Where(it => availableOpenStateIds.Contains(it.Id) && it.SyncId.HasValue).Select(it => it.SyncId!.Value).ToHashSet();
  }

  private CaseRoute ProblemCaseRoute => showPerCategoryCaseScreens
    ? CaseRoute.Issues
    : CaseRoute.Cases;

  private CaseRoute ResolveCaseRoute(SRCategory category, InstanceSetting? instanceSetting)
  {
    // A LOTO check runs first and takes priority over the type mapping, but only Configuration
    // categories can match.
    if (IsDedicatedLotoCaseScreen(category, instanceSetting))
    {
      return CaseRoute.Loto;
    }

    return category.Type switch
    {
      MaintenanceCategoryType.Problem => showPerCategoryCaseScreens ? CaseRoute.Issues : CaseRoute.Cases,
      MaintenanceCategoryType.Configuration => showPerCategoryCaseScreens ? CaseRoute.PlansAndPermits : CaseRoute.Cases,
      MaintenanceCategoryType.Install or
      MaintenanceCategoryType.Uninstall or
      MaintenanceCategoryType.Pm => showPerCategoryCaseScreens ? CaseRoute.PreventiveMaintenance : CaseRoute.Cases,
      MaintenanceCategoryType.Task => CaseRoute.Cases,
      _ => throw new ArgumentOutOfRangeException(nameof(category.Type), category.Type, AppResources.UnknownCategoryTypeReceived)
    };
  }

  private static BaseCaseListParameter CreateCaseRouteParameter(CaseRoute route, IDictionary<string, ISet<long>> filters, long? categoryId)
  {
    BaseCaseListParameter parameter = route switch
    {
      CaseRoute.Cases => new CaseListViewModel.Parameter { Filters = filters, CategoryId = categoryId, },
      CaseRoute.Issues => new IssuesListViewModel.Parameter { Filters = filters, CategoryId = categoryId },
      CaseRoute.PlansAndPermits => new PlansAndPermitsListViewModel.Parameter { Filters = filters, CategoryId = categoryId },
      CaseRoute.PreventiveMaintenance => new PreventiveMaintenanceListViewModel.Parameter { Filters = filters, CategoryId = categoryId, },
      CaseRoute.Loto => new LotoCaseListViewModel.Parameter { Filters = filters, CategoryId = categoryId, },
      _ => throw new ArgumentOutOfRangeException(nameof(route), route, null),
    };

    // Every parameter built here is transient, so home screen drill-downs are not saved as
    // favorites.
    parameter.IsTransientScreenParameter = true;
    return parameter;
  }

  private static HomeScreenViewEvent CreateCaseRouteEvent(CaseRoute route, BaseScreenParameter parameter)
  {
    return route switch
    {
      CaseRoute.Cases => new HomeScreenViewEvent(typeof(CaseListViewModel), parameter, NavigationPoint.Cases),
      CaseRoute.Issues => new HomeScreenViewEvent(typeof(IssuesListViewModel), parameter, NavigationPoint.Issues),
      CaseRoute.PlansAndPermits => new HomeScreenViewEvent(typeof(PlansAndPermitsListViewModel), parameter, NavigationPoint.PlansAndPermits),
      CaseRoute.PreventiveMaintenance => new HomeScreenViewEvent(typeof(PreventiveMaintenanceListViewModel), parameter, NavigationPoint.PreventiveMaintenance),
      CaseRoute.Loto => new HomeScreenViewEvent(typeof(LotoCaseListViewModel), parameter, NavigationPoint.LotoCases),
      _ => throw new ArgumentOutOfRangeException(nameof(route), route, null),
    };
  }

  private void SetCaseRouteCreatedDate(CaseRoute route)
  {
    switch (route)
    {
      case CaseRoute.Loto:
        hasUserSession.SetLotoCaseListingCustomCreatedDateValue(DailyReportDateTime);
        return;
      case CaseRoute.Issues:
        hasUserSession.SetIssueListingCustomCreatedDateValue(DailyReportDateTime);
        return;
      case CaseRoute.PlansAndPermits:
        hasUserSession.SetPlansAndPermitListingCustomCreatedDateValue(DailyReportDateTime);
        return;
      case CaseRoute.PreventiveMaintenance:
        hasUserSession.SetPreventiveMaintenanceListingCustomCreatedDateValue(DailyReportDateTime);
        return;
      case CaseRoute.Cases:
        // The generic case list is also the route of task categories when per-category screens are
        // on, so its custom created date is set whenever it opens.
        hasUserSession.SetCaseListingCustomCreatedDateValue(DailyReportDateTime);
        return;
      // This is unreachable for the current CaseRoute values; a new route must be added to this
      // switch, CreateCaseRouteParameter and CreateCaseRouteEvent together.
      default:
        throw new ArgumentOutOfRangeException(nameof(route), route, null);
    }
  }

  private static void ApplyHomeScreenLotoCategoryPolicy(BaseScreenParameter parameter)
  {
    if (parameter is LotoCaseListViewModel.Parameter lotoParameter)
    {
      lotoParameter.MyCaseOwnershipMode = AppConstants.HomeScreenLotoCategoryMyCaseOwnershipMode;
    }
  }

  private bool IsDedicatedLotoCaseScreen(SRCategory category, InstanceSetting? instanceSetting)
  {
    return category.Type == MaintenanceCategoryType.Configuration &&
        LotoCategoryResolver.IsLotoCategory(category, instanceSetting);
  }

  private void SetNeedsUiRefresh()
  {
    // Only the change matters; bindings watch for it to redraw the tiles.
    RefreshUiToggle = !RefreshUiToggle;
  }

  private void BuildItemsFromModel()
  {
    // Model is null until the first DoFilterHomeScreenAsync finishes, so nothing is built before
    // data exists.
    if (Model == null)
    {
      return;
    }

    BuildDailyReportItems();
    BuildMyCasesItems();
    BuildMyWorkTicketsItems();
    BuildInProgressTaskItems();
    DisplayLotoPermitsSection = HasVisibleLotoPermitsSection(Model.LotoPermitsModel);
    DisplayWorkPackageSection = HasVisibleWorkPackageSection(Model.WorkPackageModel);
    // This is computed after every section is built and after the visibility flags are set,
    // because HasVisibleHomeScreenSection reads all of them.
    IsHomeScreenEmpty = !HasVisibleHomeScreenSection();
    SetNeedsUiRefresh();
  }

  private bool HasVisibleHomeScreenSection()
  {
    return DisplayLotoPermitsSection ||
        DailyReportItems.Count > 0 ||
        DisplayWorkPackageSection ||
        MyCasesItems.Count > 0 ||
        MyWorkTicketsItems.Count > 0 ||
        InProgressTaskItems.Count > 0;
  }

  private static bool HasVisibleLotoPermitsSection(HomeScreenLotoPermitsModel? lotoPermitsModel)
  {
    // The section is visible only when at least one tile has a positive count; a null model or
    // null tile list hides it.
    return lotoPermitsModel?.Tiles?.Any(tile => tile.Count > 0) == true;
  }

  private static bool HasVisibleWorkPackageSection(HomeScreenWorkPackageModel? workPackageModel)
  {
    // The work package section shows whenever a model exists, even when all of its counts are
    // zero.
    return workPackageModel is not null;
  }

  private void BuildDailyReportItems()
  {
    List<HomeScreenDailyReportItem> tilesList = [];
    var dailyReportModel = Model.MyDailyReportModel;
    if (dailyReportModel is null)
    {
      DailyReportItems = tilesList;
      return;
    }

    tilesList.Add(new HomeScreenDailyReportItem
    {
      Name = AppResources.IssuesIdentified,
      Value = dailyReportModel.IssuesIdentifiedCount.ToString(),
      TileColor = DefaultTileColor,
      Command = DisplayIssuesIdentifiedCommand
    });

    tilesList.Add(new HomeScreenDailyReportItem
    {
      Name = AppResources.IssuesRemediated,
      Value = dailyReportModel.IssuesRemediatedCount.ToString(),
      TileColor = DefaultTileColor,
      Command = DisplayIssuesRemediatedCommand
    });

    foreach (var caseCategoryCreatedCount in dailyReportModel.CaseCategoryCreatedCountMap)
    {
      tilesList.Add(new HomeScreenDailyReportItem
      {
        Name = caseCategoryCreatedCount.Name + " " + AppResources.Created,
        Value = caseCategoryCreatedCount.Count.ToString(),
        TileColor = DefaultTileColor,
        Command = DisplayCreatedCasesByCategoryCommand,
        CommandParameter = caseCategoryCreatedCount.Id,
      });
    }

    // This tile has no command, so tapping it does nothing.
    tilesList.Add(new HomeScreenDailyReportItem
    {
      Name = dailyReportModel.TaskDisplayText,
      Value = dailyReportModel.TasksCompletedCount.ToString(),
      TileColor = DefaultTileColor,
    });

    // Activities Completed Tile - conditionally shown based on feature flag.
    if (dailyReportModel.ShouldShowActivitiesRow)
    {
      var timeEntryCount = dailyReportModel.NumberOfActivitiesCreatedCount.ToString();
      var hourCount = dailyReportModel.NumberOfHoursForCreatedActivitiesCount;
      // An hour text that is empty or whitespace shows the count alone, for example "4"; otherwise
      // both are shown, for example "4 (6.5)".
      var display = string.IsNullOrWhiteSpace(hourCount) ? timeEntryCount : $"{timeEntryCount} ({hourCount})";

      tilesList.Add(new HomeScreenDailyReportItem
      {
        Name = AppResources.Activities,
        Value = display,
        TileColor = DefaultTileColor,
        Command = DisplayActivitiesForUserCommand
      });
    }

    DailyReportItems = tilesList;
  }

  /// <summary>
  /// Builds the list of HomeScreenCasesItem objects from the MyCasesModel.
  /// </summary>
  private void BuildMyCasesItems()
  {
    List<HomeScreenCasesItem> tilesList = [];
    var myCasesModel = Model.MyCasesModel;
    if (myCasesModel?.Records is null || !myCasesModel.Records.Any())
    {
      MyCasesItems = tilesList;
      return;
    }

    // ToDictionary throws on a duplicate ContractSyncId, so the loaded expanded models must hold
    // each contract only once.
    var contractExpandedMap = ContractCategoriesExpandedModels.Items
        .ToDictionary(it => it.ContractSyncId, it => it.IsExpanded);

    foreach (var record in myCasesModel.Records)
    {
      var hasExpandedEntry = contractExpandedMap.TryGetValue(record.ContractSyncId, out var isExpanded);
      // A record with an empty CategoryName is the contract header row and is always shown.
      // Category rows appear only while their contract has an expanded entry set to true; a
      // contract with no entry stays collapsed.
      if (record.CategoryName == string.Empty || (hasExpandedEntry && isExpanded))
      {
        // Only header rows get a toggle, which is why ToggleCommand is null for category rows.
        var isExpandable = record.CategoryName == string.Empty;
        var model = new HomeScreenContractCategoryModel
        {
          ContractSyncId = record.ContractSyncId,
          CategorySyncId = record.CategorySyncId,
        };
        tilesList.Add(new HomeScreenCasesItem
        {
          DisplayName = record.ResolveDisplayName(),
          IsExpandable = isExpandable,
          IsExpanded = hasExpandedEntry && isExpanded,
          ContractSyncId = record.ContractSyncId,
          Model = model,
          ToggleCommand = isExpandable ? ToggleMyCaseContractSectionCommand : null,
          DueTodayCount = record.DueTodayCount.ToString(),
          DueTodayTileColor = DueTodayTileColor,
          DueTodayCommand = record.DueTodayCount > 0 ? DisplayMyDueCasesTodayForContractCommand : null,
          PastDueCount = record.PastDueCount.ToString(),
          PastDueTileColor = PastDueTileColor,
          PastDueCommand = record.PastDueCount > 0 ? DisplayMyPastDueCasesForContractCommand : null,
          AllOpenCount = record.AllOpenCount.ToString(),
          AllOpenTileColor = DefaultTileColor,
          AllOpenCommand = record.AllOpenCount > 0 ? DisplayAllOpenCasesForContractCommand : null,
        });
      }
    }
    MyCasesItems = tilesList;
  }

  /// <summary>
  /// Builds the list of HomeScreenWorkTicketsItem objects from the MyWorkTicketsModel.
  /// </summary>
  private void BuildMyWorkTicketsItems()
  {
    List<HomeScreenWorkTicketsItem> tilesList = [];
    var myWorkTicketsModel = Model.MyWorkTicketsModel;
    if (myWorkTicketsModel?.Records is null || !myWorkTicketsModel.Records.Any())
    {
      MyWorkTicketsItems = tilesList;
      return;
    }
    var sortedRecords = myWorkTicketsModel.Records.ToArray();
    // Ordinal sort, so case matters: "Zeta" comes before "alpha".
    Array.Sort(sortedRecords, (a, b) => string.CompareOrdinal(a.ContractName, b.ContractName));
    foreach (var record in sortedRecords)
    {
      tilesList.Add(new HomeScreenWorkTicketsItem
      {
        ContractId = record.ContractId,
        ContractName = record.ContractName,
        DueTodayCount = record.DueTodayCount.ToString(),
        DueTodayTileColor = DueTodayTileColor,
        DueTodayCommand = record.DueTodayCount > 0 ? DisplayMyDueWorkTicketsTodayForContractCommand : null,
        PastDueCount = record.PastDueCount.ToString(),
        PastDueTileColor = PastDueTileColor,
        PastDueCommand = record.PastDueCount > 0 ? DisplayMyPastDueWorkTicketsForContractCommand : null,
        AllOpenCount = record.AllOpenCount.ToString(),
        AllOpenTileColor = DefaultTileColor,
        AllOpenCommand = record.AllOpenCount > 0 ? DisplayAllOpenWorkTicketsForContractCommand : null,
      });
    }
    MyWorkTicketsItems = tilesList;
  }

  /// <summary>
  /// Builds the list of HomeScreenInProgressTaskItem objects from the InProgressDeviceTaskModel.
  /// </summary>
  private void BuildInProgressTaskItems()
  {
    List<HomeScreenInProgressTaskItem> tilesList = [];
    var myTasksModel = Model.InProgressDeviceTaskModel;
    if (myTasksModel is null || myTasksModel.Count == 0)
    {
      InProgressTaskItems = tilesList;
      return;
    }
    // This sorts the model's own list in place, which also changes the order inside Model.
    myTasksModel.Sort((a, b) => string.CompareOrdinal(a.TaskTemplateTypeName, b.TaskTemplateTypeName));
    foreach (var task in myTasksModel)
    {
      tilesList.Add(new HomeScreenInProgressTaskItem
      {
        TaskTemplateTypeId = task.Id,
        TaskName = task.TaskTemplateTypeName,
        Count = task.Count.ToString(),
        TileColor = InProgressTileColor,
        Command = DisplayMyInProgressTasksByTaskTemplateCommand
      });
    }
    InProgressTaskItems = tilesList;
  }

  /// <summary>
  /// Parameter for home screen navigation.
  /// </summary>
  public class Parameter : BaseScreenParameter;

  /// <summary>
  /// Route to open after resolving a case's category.
  /// </summary>
  private enum CaseRoute
  {
    Cases,
    Issues,
    PlansAndPermits,
    PreventiveMaintenance,
    Loto,
  }

  /// <summary>
  /// Model for tracking whether the contract in the my case items list is expanded.
  /// </summary>
  public sealed class ContractCategoriesExpandedModel
  {
    /// <summary>
    /// Contract identifier.
    /// </summary>
    public required long ContractSyncId { get; init; }

    /// <summary>
    /// Whether the contract section is expanded.
    /// </summary>
    public bool IsExpanded { get; set; }
  }

  /// <summary>
  /// Model for tracking the contract and case category needed for a count/lookup.
  /// </summary>
  public sealed class HomeScreenContractCategoryModel
  {
    /// <summary>
    /// Contract identifier.
    /// </summary>
    public required long ContractSyncId { get; init; }

    /// <summary>
    /// Case category identifier.
    /// </summary>
    public required long CategorySyncId { get; init; }
  }
}
