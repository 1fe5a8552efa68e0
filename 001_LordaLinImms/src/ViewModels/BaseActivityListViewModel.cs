/*
 * Maintains a sortable list of activities for some entity, along with commands to add an activity,
 * edit one and change the sort order. On activation it maps either the billable or the regular
 * permission set, chosen by Billable, onto the display, create and update flags. It flips
 * RefreshUiToggle whenever the view should redraw. Subclasses supply the contract id, the related
 * object and the activity entities, and UpdateActivityModelsForEntityAsync combines them with the
 * contract's user to rebuild Activities. The sort picker reruns that rebuild after changing
 * SortAscending, and every command is gated by a shared can-execute subject that callers can
 * redirect.
 */
using DynamicData;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace LordaLin.Imms.ViewModels;

public abstract partial class BaseActivityListViewModel : ViewModel
{
    private readonly IViewModelNavigator navigator;
    private readonly IHasUserSession hasUserSession;
    private readonly IAnalyticsManager analyticsManager;
    private readonly IDataActionExecutor dataActionExecutor;

    /// <summary>
    /// Read when models are built, so a change only reorders the list after the next rebuild.
    /// </summary>
    [Reactive]
    private bool sortAscending;

    [Reactive]
    private bool shouldDisplayActivityList;

    [Reactive]
    private bool canCreateActivity;

    [Reactive]
    private bool canUpdateActivity;

    [Reactive]
    private TimeAndMaterialPermissions permissions;

    /// <summary>
    /// Only its changes matter: views can watch this flag to know when to redraw, and its true or
    /// false value carries no meaning.
    /// </summary>
    [Reactive]
    private bool refreshUiToggle;

    /// <summary>
    /// Mutable backing store, exposed read-only through Activities.
    /// </summary>
    private readonly SourceList<ActivityListModel> activities = new();
    public IObservableList<ActivityListModel> Activities => activities;

    /// <summary>
    /// Starts at true, so the commands are enabled until a caller redirects this subject through
    /// SetCanExecuteCommands.
    /// </summary>
    private BehaviorSubject<bool> canExecuteCommands = new BehaviorSubject<bool>(true);

    private readonly SerialDisposable canExecuteCommandsSource = new SerialDisposable();

    /// <summary>
    /// Forwarded to the update and sort screens only on Android phones; elsewhere they get an empty
    /// stack.
    /// </summary>
    public IImmutableStack<ViewModelBackStackEntry> BackStack { get; set; }

    /// <summary>
    /// Subclasses override this to make the list billable, which switches permissions, filtering
    /// and accessibility identifiers.
    /// </summary>
    public virtual bool Billable => false;

    protected BaseActivityListViewModel(IViewModelNavigator navigator,
        IHasUserSession hasUserSession, IAnalyticsManager analyticsManager,
        IDataActionExecutor dataActionExecutor)
    {
        this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));

        // The commands capture canExecuteCommands when they are constructed. SetCanExecuteCommands
        // forwards the values of a new subject into this one, so these commands follow it.
        AddNewActivityCommand = LockableReactiveCommand.CreateFromLockableTask(DoAddNewActivityAsync,
            canExecuteCommands,
            this.WhenAnyValue(static vm => vm.CanCreateActivity).ObserveOn(RxApp.MainThreadScheduler));
        UpdateActivityCommand = LockableReactiveCommand.CreateFromLockableTask<ActivityListModel>(DoUpdateActivityAsync,
            canExecuteCommands, this.WhenAnyValue(static vm => vm.CanUpdateActivity).ObserveOn(RxApp.MainThreadScheduler));
        ShowSortPickerCommand = LockableReactiveCommand.CreateFromLockableTask(DoShowSortPickerAsync, canExecuteCommands);
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        // The early return keeps the regular subscriptions below from also writing
        // CanCreateActivity, CanUpdateActivity and ShouldDisplayActivityList.
        if (Billable)
        {
            // The C# | operator binds tighter than &&, so this is tracks && (canCreate |
            // hasRecords). Example: tracking true, create false, records true shows the list;
            // tracking false hides it whatever the others are.
            this.WhenAnyValue(static vm => vm.Permissions.TracksBillableLabor,
                    static vm => vm.Permissions.CanCreateBillableActivity,
                    static vm => vm.Permissions.HasBillableActivityRecords,
                    (tracksBillableLabor, canCreateBillableActivity, hasBillableActivityRecords) => tracksBillableLabor && canCreateBillableActivity | hasBillableActivityRecords)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(shouldDisplayActivityList =>
                {
                    ShouldDisplayActivityList = shouldDisplayActivityList;
                    SetNeedsUiRefresh();
                }).DisposeWith(disposables);

            this.WhenAnyValue(static vm => vm.Permissions.CanCreateBillableActivity).ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(canCreateBillableActivity => CanCreateActivity = canCreateBillableActivity).DisposeWith(disposables);

            this.WhenAnyValue(static vm => vm.Permissions.CanUpdateBillableActivity).ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(canUpdateBillableActivity => CanUpdateActivity = canUpdateBillableActivity).DisposeWith(disposables);

            return;
        }

        this.WhenAnyValue(static vm => vm.Permissions.CanCreateActivity,
                static vm => vm.Permissions.HasActivityRecords,
                (canCreateActivity, hasActivityRecords) => canCreateActivity | hasActivityRecords)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(shouldDisplayActivityList =>
            {
                ShouldDisplayActivityList = shouldDisplayActivityList;
                SetNeedsUiRefresh();
            }).DisposeWith(disposables);

        this.WhenAnyValue(static vm => vm.Permissions.CanCreateActivity).ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(canCreateActivity => CanCreateActivity = canCreateActivity).DisposeWith(disposables);

        this.WhenAnyValue(static vm => vm.Permissions.CanUpdateActivity).ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(canUpdateActivity => CanUpdateActivity = canUpdateActivity).DisposeWith(disposables);
    }

    /// <summary>
    /// Callers must pass it to a data action executor, as DoShowSortPickerAsync does; subclasses
    /// can call it directly with their own context.
    /// </summary>
    protected async Task UpdateActivityModelsForEntityAsync(DataContext dc, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var activityList = await GetActivitiesForEntity(dc, ct);

        var contractId = await GetContractId(dc, ct);

        var user = await UserQueries.GetUserForContractAsync(dc, hasUserSession, contractId, ct);

        // Set from Permissions right away instead of waiting for the main-thread subscription,
        // because the models built next capture this value.
        CanUpdateActivity = Billable ? Permissions.CanUpdateBillableActivity : Permissions.CanUpdateActivity;
        var activityListModels = GetActivityListModels(user, activityList);

        // Pushes the rebuilt models into the source list, so observers of Activities see the new
        // set and order.
        activities.Set(activityListModels);

        SetNeedsUiRefresh();
    }

    public void SetCanExecuteCommands(BehaviorSubject<bool> canExecute)
    {
        // Assigning to the SerialDisposable disposes the previous subscription. As a result, only
        // the most recent subject drives canExecuteCommands.
        canExecuteCommandsSource.Disposable = canExecute.Subscribe(canExecuteCommands.OnNext);
    }

    void SetNeedsUiRefresh()
    {
        RefreshUiToggle = !RefreshUiToggle;
    }

    IEnumerable<ActivityListModel> GetActivityListModels(Data.Entities.User user, IEnumerable<Data.Entities.Activity> activitiesEnumerable)
    {
        if (Billable)
        {
            // Billable lists keep only activities whose BillableLabor exists and is not disabled;
            // a null BillableLabor is excluded.
            activitiesEnumerable = activitiesEnumerable.Where(it => it.BillableLabor is { Disabled: false });
        }

        // Orders by StartDate using SortAscending, and ties fall back to ascending Duration. Each
        // model gets the current CanUpdateActivity.
        return activitiesEnumerable.OrderBy(it => it.StartDate, SortAscending).ThenBy(it => it.Duration)
            .Select(it => new ActivityListModel(it, user, CanUpdateActivity));
    }

    public ReactiveCommand<Unit, Unit> AddNewActivityCommand { get; }

    public ReactiveCommand<ActivityListModel, Unit> UpdateActivityCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowSortPickerCommand { get; }

    async Task DoAddNewActivityAsync(CancellationToken ct = default)
    {
        await analyticsManager.Add(GetType(), "BaseActivityListViewCreateActivity", nameof(DoAddNewActivityAsync));

        var contractId = await dataActionExecutor.Run(GetContractId, ct);

        var assetEntity = await dataActionExecutor.Run(GetActivityRelatedObjectModel, ct);

        var options = ViewPresenterOptionsProvider.GetOptions(
            duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow);
        await navigator.Navigate<ActivityUpdateViewModel, ActivityUpdateViewModel.Parameter>(
            new ActivityUpdateViewModel.Parameter
            {
                ContractId = contractId,
                CanCreateBillableLabor = (Billable || Permissions.CanCreateBillableActivity) && CanCreateActivity,
                SkipDataCreation = false,
                RelatedObjectModel = assetEntity,
                IsBillableList = Billable,
                BackStack = AppDeviceIdiom.IsAndroidPhone ? BackStack : ImmutableStack<ViewModelBackStackEntry>.Empty
            },
            options,
            ct).AwaitInitialization();
    }

    async Task DoUpdateActivityAsync(ActivityListModel model, CancellationToken ct = default)
    {
        // Non-editable rows are ignored silently, with no analytics event and no navigation.
        if(!model.IsEditable) return;

        await analyticsManager.Add(GetType(), "BaseActivityListViewUpdateActivity", nameof(DoUpdateActivityAsync), AnalyticsEventProperties.WithProperty("Uuid", model.Uuid));

        var options = ViewPresenterOptionsProvider.GetOptions(
            duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow);

        await navigator.Navigate<ActivityUpdateViewModel, ActivityUpdateViewModel.Parameter>(
            new ActivityUpdateViewModel.Parameter
            {
                ActivityId = model.Id,
                IsBillableList = Billable,
                BackStack = AppDeviceIdiom.IsAndroidPhone ? BackStack : ImmutableStack<ViewModelBackStackEntry>.Empty
            },
            options,
            ct).AwaitInitialization();
    }

    async Task DoShowSortPickerAsync(CancellationToken ct)
    {
        var items = new List<ItemSortListViewModel.SortItem>
        {
            new(AppResources.StartDate)
        };

        var parameter = new ItemSortListViewModel.Parameter
        {
            SelectedItem = new(AppResources.StartDate, SortAscending),
            Items = items
        };

        var picker = await navigator.Navigate<ItemSortViewModel, ItemSortListViewModel.Parameter>(parameter,
            ViewPresenterOptionsProvider.GetOptions(
                accessibilityIdentifier: Billable ? 
                    AppConstants.BillableActivityListSortButtonIdentifier :
                    AppConstants.ActivityListSortButtonIdentifier,
                duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), ct);

        // A null picker means no sort screen was shown, so nothing changes.
        if (picker == null) return;

        var result = await picker.Result;

        // A null result or a blank name leaves the sort order unchanged and skips the reload.
        if (!string.IsNullOrWhiteSpace(result?.Name))
        {
            SortAscending = result.Ascending;
            // Rebuilds the list so the new SortAscending takes effect.
            await dataActionExecutor.Run(UpdateActivityModelsForEntityAsync, ct);
        }
    }

    /// <summary>
    /// Subclass hooks that supply entity-specific data; each receives the executor's or caller's
    /// context.
    /// </summary>
    protected abstract Task<ActivityRelatedObjectModel> GetActivityRelatedObjectModel(DataContext dc, CancellationToken ct);

    protected abstract Task<long> GetContractId(DbContext dc, CancellationToken ct);

    protected abstract Task<List<Data.Entities.Activity>> GetActivitiesForEntity(DbContext dc, CancellationToken ct);
}
