using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using DynamicData;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using PickerItem = LordaLin.Imms.ViewModels.ItemPickerListViewModel.PickerItem;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Represents the view model for the splnx work package list.
/// </summary>
public sealed partial class SplnxWorkPackageListViewModel :
    ViewModelWithBackStack<SplnxWorkPackageListViewModel.Parameter>,
    IInfiniteScrollLoader
{
    /// <summary>
    /// The key of the status filter.
    /// </summary>
    public const string StatusKey = "Status";

    /// <summary>
    /// The key of the assignee filter.
    /// </summary>
    public const string AssigneeKey = "Assigned To";

    /// <summary>
    /// The key of the due date filter.
    /// </summary>
    public const string DueDateKey = "Due Date";

    private readonly IAnalyticsManager analyticsManager;
    private readonly IDataActionExecutor dataActionExecutor;
    private readonly IEventBus eventBus;
    private readonly Lock loadingStateLock =
        new();
    /// <summary>
    /// All filter and select commands share this gate. It starts enabled.
    /// </summary>
    private readonly BehaviorSubject<bool> canExecuteCommands =
        new(true);
    /// <summary>
    /// Continuations run asynchronously so that a caller awaiting Result does not resume inline
    /// inside the close or select code.
    /// </summary>
    private readonly TaskCompletionSource<long> result =
        new(TaskCreationOptions.RunContinuationsAsynchronously);
    private readonly HashSet<MaintenanceCategoryType> categoryTypes =
    [
        MaintenanceCategoryType.Task
    ];
    private readonly SourceList<SplnxWorkPackageListModel> filteredWorkPackages =
        new();
    private long drawingId;
    private long? selectedWorkPackageId;
    private HashSet<long> stateIds = [];
    private HashSet<long> assigneeIds = [];
    private DueDate dueDate = DueDate.All;
    private const int PageSize = 100;
    private int currentPage;
    private int listGeneration;
    private int selectionCloseCount;

    /// <summary>
    /// Gets the selected work package task.
    /// </summary>
    public Task<long> Result =>
        this.result.Task;

    /// <summary>
    /// Gets the work package summary bar model.
    /// </summary>
    [Reactive]
    private EntityListSummaryBarModel summaryBarModel;

    /// <summary>
    /// Gets a value indicating whether there are no work packages.
    /// </summary>
    [Reactive]
    private bool hasNoWorkPackages;

    /// <summary>
    /// Gets the text to display when there are no work packages.
    /// </summary>
    [Reactive]
    private string noWorkPackagesText;

    /// <summary>
    /// Gets a value indicating whether there are any assignable assignees.
    /// </summary>
    [Reactive]
    private bool hasAssignees;

    /// <summary>
    /// Gets the title of the assignee filter button.
    /// </summary>
    [Reactive]
    private string assigneeButtonTitle = AssigneeKey;

    /// <summary>
    /// Gets the title of the status filter button.
    /// </summary>
    [Reactive]
    private string statusButtonTitle = StatusKey;

    /// <summary>
    /// Gets the title of the due date filter button.
    /// </summary>
    [Reactive]
    private string dueDateButtonTitle = DueDateKey;

    /// <inheritdoc />
    public bool CanLoadMore { get; private set; }

    /// <inheritdoc />
    public bool IsLoadingMore { get; private set; }

    /// <summary>
    /// Gets the filtered work packages.
    /// </summary>
    public IObservableList<SplnxWorkPackageListModel> WorkPackages =>
        this.filteredWorkPackages;

    /// <summary>
    /// Gets the command to select a work package.
    /// </summary>
    public ReactiveCommand<long, Unit> SelectWorkPackageCommand { get; }

    /// <summary>
    /// Gets the command to show the status picker.
    /// </summary>
    public ReactiveCommand<Unit, Unit> ShowStatusPickerCommand { get; }

    /// <summary>
    /// Gets the command to show the assignee picker.
    /// </summary>
    public ReactiveCommand<Unit, Unit> ShowAssigneePickerCommand { get; }

    /// <summary>
    /// Gets the command to show the due date picker.
    /// </summary>
    public ReactiveCommand<Unit, Unit> ShowDueDatePickerCommand { get; }

    /// <summary>
    /// Gets the command to handle closing the view.
    /// </summary>
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="SplnxWorkPackageListViewModel"/> class.
    /// </summary>
    /// <param name="navigator">The view model navigator to use.</param>
    /// <param name="analyticsManager">The analytics manager to use.</param>
    /// <param name="dataActionExecutor">The data action executor to use.</param>
    /// <param name="eventBus">The active event bus.</param>
    /// <exception cref="ArgumentNullException">Thrown when analyticsManager, dataActionExecutor or eventBus is null.</exception>
    public SplnxWorkPackageListViewModel(
        IViewModelNavigator navigator,
        IAnalyticsManager analyticsManager,
        IDataActionExecutor dataActionExecutor,
        IEventBus eventBus)
        : base(navigator)
    {
        this.analyticsManager = analyticsManager ??
                                throw new ArgumentNullException(nameof(analyticsManager));
        this.dataActionExecutor = dataActionExecutor ??
                                  throw new ArgumentNullException(nameof(dataActionExecutor));
        this.eventBus = eventBus ??
                        throw new ArgumentNullException(nameof(eventBus));
        this.SelectWorkPackageCommand = ReactiveCommand.CreateFromTask<long>(
            this.DoSelectWorkPackageAsync,
            this.canExecuteCommands);
        // The picker commands are lockable so that opening one picker blocks the others while it
        // is shown.
        this.ShowStatusPickerCommand = LockableReactiveCommand.CreateFromLockableTask(
            this.DoShowStatusPickerAsync,
            this.canExecuteCommands);
        this.ShowAssigneePickerCommand = LockableReactiveCommand.CreateFromLockableTask(
            this.DoShowAssigneePickerAsync,
            this.canExecuteCommands,
            this.WhenAnyValue(vm => vm.HasAssignees)
                .ObserveOn(RxApp.MainThreadScheduler));
        this.ShowDueDatePickerCommand = LockableReactiveCommand.CreateFromLockableTask(
            this.DoShowDueDatePickerAsync,
            this.canExecuteCommands);
        // Close calls are serialized without waiting, so a repeated tap while a close is running
        // is not queued up.
        this.CloseCommand = ReactiveCommand.CreateFromTask(
            FuncDecorator.SynchronizedTaskNoWait(this.DoCloseCommandAsync));
    }

    /// <inheritdoc />
    public override void SetParameter(Parameter parameter)
    {
        this.drawingId = parameter.DrawingId;
        // These are stored before the base call because the base may read parameters as it sets
        // up.
        this.selectedWorkPackageId = parameter.SelectedWorkPackageId;
        base.SetParameter(parameter);
    }

    /// <inheritdoc />
    public override Task Initialize(CancellationToken ct = default) =>
        this.DoInitializeViewModelAsync(ct);

    /// <inheritdoc />
    public Task LoadMoreAsync(CancellationToken ct = default) =>
        this.DoFilterWorkPackagesAsync(this.currentPage + 1, ct);

    /// <summary>
    /// Executes the SelectWorkPackage command.
    /// </summary>
    /// <param name="workPackageId">The id of the work package being selected.</param>
    /// <param name="ct">The cancellation token to use.</param>
    /// <returns>A task.</returns>
    private async Task DoSelectWorkPackageAsync(long workPackageId, CancellationToken ct)
    {
        await this.eventBus.PostAnalyticsEvent(
            this.GetType(),
            "SplnxWorkPackageListViewShowWorkPackageDetails");
        // While a selection is closing the screen, the counter makes the Close command return
        // without cancelling the result, so the pick is not lost to a concurrent cancel.
        Interlocked.Increment(ref this.selectionCloseCount);

        try
        {
            // The id is set only when the close succeeded; if closing is refused, the screen stays
            // open and Result stays pending.
            if (await this.DoCloseAsync(ct))
            {
                this.result.TrySetResult(workPackageId);
            }
        }
        finally
        {
            // This is decremented in finally so that a failed or cancelled close does not block
            // the Close command for good.
            Interlocked.Decrement(ref this.selectionCloseCount);
        }
    }

    /// <summary>
    /// Executes the ShowStatusPicker command.
    /// </summary>
    /// <param name="ct">The cancellation token to use.</param>
    /// <returns>A task.</returns>
    private async Task DoShowStatusPickerAsync(CancellationToken ct)
    {
        await this.eventBus.PostAnalyticsEvent(
            this.GetType(),
            "SplnxWorkPackageListViewShowStatePicker");
        var items = new List<PickerItem>();
        HashSet<long> defaultIds = null;
        await this.dataActionExecutor.Run(async (dc, ct) =>
        {
            var states = await CaseQueries.GetSrStatesAsync(dc, [], this.categoryTypes, ct);
            items = states.Select(it => new PickerItem(it.Id, it.Name, null, it.Color.ToArgbColor())).ToList();
            defaultIds = GetDefaultSelectedStateIds(states);
        }, ct);

        var stateIds = await PickerFilterSelectionResolver.GetFilterSelectionsAsync(
            this.Navigator,
            new PickerConfig
            {
                Title = StatusKey,
                SelectedIds = this.stateIds,
                DefaultIds = defaultIds,
                Items = items,
                AccessibilityIdentifier = AppConstants.SplnxWorkPackageListStateFilterButtonIdentifier
            },
            ct);
        // Filters are applied only after the picker returns. The refresh runs detached on
        // DisposeToken, so the command ends at once and the reload is cancelled only when the view
        // model is disposed.
        this.stateIds = stateIds;
        this.dataActionExecutor.Run(async (dc, ct) =>
        {
            await this.UpdateStatusButtonTitle(dc, ct);
            // This uses page 0 because a changed filter starts a new generation and replaces the
            // list.
            await this.DoFilterWorkPackagesAsync(0, ct);
        }, this.DisposeToken).RunAndForget();
    }

    /// <summary>
    /// Executes the ShowAssigneePicker command.
    /// </summary>
    /// <param name="ct">The cancellation token to use.</param>
    /// <returns>A task.</returns>
    private async Task DoShowAssigneePickerAsync(CancellationToken ct)
    {
        await this.eventBus.PostAnalyticsEvent(
            this.GetType(),
            "SplnxWorkPackageListViewShowAssigneePicker");
        var items = await this.dataActionExecutor.Run(async (dc, ct) =>
        {
            var visibleContractIds = await ContractQueries.GetVisibleContractIdsAsync(dc, ct);
            // Assignees come only from the work packages loaded so far, so users assigned only on
            // pages not yet loaded are not offered.
            return await GetUsersAsync(dc, visibleContractIds, this.WorkPackages.Items.Select(it => it.Id).ToHashSet(), ct);
        }, ct);
        var assigneeIds = await PickerFilterSelectionResolver.GetFilterSelectionsAsync(
            this.Navigator,
            new PickerConfig
            {
                Title = AssigneeKey,
                SelectedIds = this.assigneeIds,
                Items = items,
                AccessibilityIdentifier = AppConstants.SplnxWorkPackageListAssigneeFilterButtonIdentifier
            },
            ct);
        this.assigneeIds = assigneeIds;
        this.dataActionExecutor.Run(async (dc, ct) =>
        {
            this.AssigneeButtonTitle = await PickerTitleResolver.GetButtonTitle<User>(
                dc,
                this.assigneeIds,
                AssigneeKey,
                AppResources.Assignees,
                ct: ct);
            await this.DoFilterWorkPackagesAsync(0, ct);
        }, this.DisposeToken).RunAndForget();
    }

    /// <summary>
    /// Executes the ShowDueDatePicker command.
    /// </summary>
    /// <param name="ct">The cancellation token to use.</param>
    /// <returns>A task.</returns>
    private async Task DoShowDueDatePickerAsync(CancellationToken ct)
    {
        await this.eventBus.PostAnalyticsEvent(
            this.GetType(),
            "SplnxWorkPackageListViewShowDueDatePicker");
        List<PickerItem> items =
        [
            new PickerItem((long)MaintenanceTaskDueFilter.Today, AppResources.Today),
            new PickerItem((long)MaintenanceTaskDueFilter.PastDue, AppResources.PastDue),
            new PickerItem((long)MaintenanceTaskDueFilter.All, AppResources.All)
        ];

        var dueDateId = (await PickerFilterSelectionResolver.GetFilterSelectionsAsync(
            this.Navigator,
            new PickerConfig
            {
                Title = AppResources.DueDate,
                SelectedIds = [(long)this.dueDate],
                DefaultIds = [(long)DueDate.All],
                Items = items,
                IsSingleValue = true,
                CanClearValue = false,
                AccessibilityIdentifier = AppConstants.SplnxWorkPackageListDueDateFilterButtonIdentifier
            },
            ct)).FirstOrDefault();
        // Any id that is not Today or PastDue, including 0 from an empty selection, falls back to
        // All.
        this.dueDate = dueDateId switch
        {
            (long)MaintenanceTaskDueFilter.Today => DueDate.Today,
            (long)MaintenanceTaskDueFilter.PastDue => DueDate.PastDue,
            _ => DueDate.All
        };
        this.UpdateDueDateButtonTitle();
        // This is awaited on DisposeToken rather than the command token, so closing the picker
        // does not cancel the reload.
        await this.DoFilterWorkPackagesAsync(0, this.DisposeToken);
    }

    /// <summary>
    /// Executes the Close command.
    /// </summary>
    /// <param name="ct">The cancellation token to use.</param>
    /// <returns>A task.</returns>
    private async Task DoCloseCommandAsync(CancellationToken ct = default)
    {
        // A selection is closing the screen and will complete the result itself.
        if (Volatile.Read(ref this.selectionCloseCount) > 0)
        {
            return;
        }

        await this.analyticsManager.Add(
            this.GetType(),
            "SplnxWorkPackageListViewClose");
        // The result is cancelled before closing, so a caller awaiting Result is released even if
        // the close navigation fails. TrySetCanceled does nothing if a selection already completed
        // it.
        this.result.TrySetCanceled(ct);
        await this.DoCloseAsync(ct);
    }

    /// <summary>
    /// Performs the initialization of the view model.
    /// </summary>
    /// <param name="ct">The cancellation token to use.</param>
    /// <returns>A task.</returns>
    private async Task DoInitializeViewModelAsync(CancellationToken ct)
    {
        // The title is set here because the due date filter has no database lookup.
        this.UpdateDueDateButtonTitle();
        // The status filter is preset before the first load so that the first page already
        // reflects the default pending-maintenance states.
        await this.PreselectDefaultStateIdsAsync(ct);
        await this.DoFilterWorkPackagesAsync(0, ct);
    }

    /// <summary>
    /// Performs the logic to filter the work packages.
    /// </summary>
    /// <param name="page">The page index to load.</param>
    /// <param name="ct">The cancellation token to use.</param>
    /// <returns>A task.</returns>
    private async Task DoFilterWorkPackagesAsync(int page, CancellationToken ct)
    {
        int generation;
        using (this.loadingStateLock.EnterScope())
        {
            // Only a first-page load starts a new generation, so later page loads of an older
            // filter can tell they are stale. For example, if page 2 of generation 3 is in flight
            // when a filter change bumps the generation to 4, page 2 is dropped when it returns.
            generation = page == 0 ? ++this.listGeneration : this.listGeneration;
            this.IsLoadingMore = true;
        }

        try
        {
            var data = await this.dataActionExecutor.Run(async (dc, ct) =>
            {
                var action = new GetSplnxWorkPackageListModelsAction
                {
                    DrawingId = this.drawingId,
                    SelectedWorkPackageId = this.selectedWorkPackageId,
                    StateIds = this.stateIds,
                    AssigneeIds = this.assigneeIds,
                    DueDate = this.dueDate,
                    Page = page,
                    PageSize = PageSize
                };
                return await action.Execute(dc, ct);
            }, ct);
            // A null model list is treated as empty, so an empty result shows the empty state
            // instead of failing.
            var models = data.Models ?? [];
            // A first-page load replaces the whole list and the summary; later pages only append
            // and leave the summary and empty-state text as they were.
            if (page == 0)
            {
                using (this.loadingStateLock.EnterScope())
                {
                    // A newer first-page load started while this one was loading, so these rows
                    // belong to an outdated filter and must not replace the list.
                    if (generation != this.listGeneration)
                    {
                        return;
                    }
                }

                this.filteredWorkPackages.Set(models);
                this.SummaryBarModel = data.SummaryBarModel;
                this.HasNoWorkPackages = models.Count == 0;
                this.NoWorkPackagesText = GetNoWorkPackagesText(this.HasNoWorkPackages, data.SummaryBarModel);
            }
            else
            {
                using (this.loadingStateLock.EnterScope())
                {
                    // The first page was reloaded while this page was loading, so its rows belong
                    // to an outdated filter and must not be appended.
                    if (generation != this.listGeneration)
                    {
                        return;
                    }
                }

                this.filteredWorkPackages.Edit(list =>
                {
                    // Pages can overlap when rows shift between queries, so rows whose id is
                    // already listed are skipped. Adding to the set inside the filter also drops
                    // duplicates within the same page.
                    var existingIds = list.Select(it => it.Id).ToHashSet();
                    list.AddRange(models.Where(model => existingIds.Add(model.Id)).ToList());
                });
            }

            // This is set even for a first-page load, so the next LoadMoreAsync asks for page 1
            // after any filter change.
            this.currentPage = page;
            // A page shorter than PageSize means the end was reached. A page of exactly 100 rows
            // still allows one more request, which may come back empty.
            this.CanLoadMore = models.Count >= PageSize;
            // The assignee choices depend on the ids now listed, so the assignee button is enabled
            // again only after the list changes.
            await this.UpdateAssignedToButtonState(ct);
        }
        finally
        {
            using (this.loadingStateLock.EnterScope())
            {
                // Only the newest generation clears the loading flag; an outdated load finishing
                // late must not report loading as done while a newer one is still running.
                if (generation == this.listGeneration)
                {
                    this.IsLoadingMore = false;
                }
            }
        }
    }

    /// <summary>
    /// Gets the text to display when there are no work packages.
    /// </summary>
    /// <param name="hasNoWorkPackages">Whether there are no work packages to show.</param>
    /// <param name="summaryBarModel">The work package summary bar model.</param>
    /// <returns>The text to display.</returns>
    private static string GetNoWorkPackagesText(bool hasNoWorkPackages, EntityListSummaryBarModel summaryBarModel)
    {
        // Text is shown only when the list is empty and a summary is available; otherwise it is an
        // empty string.
        if (!hasNoWorkPackages || summaryBarModel == null)
        {
            return string.Empty;
        }

        // The hint to change filters is added only when the filters hide some items.
        return summaryBarModel.HiddenByFiltersItemsCount == 0
            ? AppResources.NoWorkPackagesMatchFilteringCriteria
            : AppResources.NoWorkPackagesMatchFilteringCriteria + ". " + AppResources.UpdateFiltersToViewMore;
    }

    /// <summary>
    /// Selects the states that match the view model's target maintenance category type as the default values.
    /// </summary>
    /// <param name="ct">The cancellation token to use.</param>
    /// <returns>A task.</returns>
    private Task PreselectDefaultStateIdsAsync(CancellationToken ct)
        => this.dataActionExecutor.Run(async (dc, ct) =>
        {
            var states = await CaseQueries.GetSrStatesAsync(dc, [], this.categoryTypes, ct);
            this.stateIds = GetDefaultSelectedStateIds(states);
            await this.UpdateStatusButtonTitle(dc, ct);
        }, ct);

    /// <summary>
    /// Updates the state filter button title.
    /// </summary>
    /// <param name="dc">The data context to use.</param>
    /// <param name="ct">The cancellation token to use.</param>
    /// <returns>A task.</returns>
    private async Task UpdateStatusButtonTitle(DataContext dc, CancellationToken ct)
        => this.StatusButtonTitle = await PickerTitleResolver.GetButtonTitle<SRState>(
            dc,
            this.stateIds,
            StatusKey,
            AppResources.Statuses,
            ct: ct);

    /// <summary>
    /// Updates the due date filter button title.
    /// </summary>
    private void UpdateDueDateButtonTitle()
    {
        var dueDateTitle = this.dueDate.DueDateToReadableString();
        // If the due date has no readable name, the current title is kept, which at first is
        // DueDateKey.
        this.DueDateButtonTitle = string.IsNullOrEmpty(dueDateTitle)
            ? this.DueDateButtonTitle
            : dueDateTitle;
    }

    /// <summary>
    /// Updates the assignee filter button state.
    /// </summary>
    /// <param name="ct">The cancellation token to use.</param>
    /// <returns>A task.</returns>
    private Task UpdateAssignedToButtonState(CancellationToken ct)
        => this.dataActionExecutor.Run(async (dc, ct) =>
        {
            var visibleContractIds = await ContractQueries.GetVisibleContractIdsAsync(dc, ct);
            var assignees = await GetUsersAsync(dc, visibleContractIds, this.WorkPackages.Items.Select(it => it.Id).ToHashSet(), ct);
            this.HasAssignees = assignees.Count > 0;
        }, ct);

    /// <summary>
    /// Closes this page.
    /// </summary>
    /// <param name="ct">The cancellation token to use.</param>
    /// <returns>A task.</returns>
    private async Task<bool> DoCloseAsync(CancellationToken ct)
    {
        // On Android phones with a back stack the screen is left through back navigation, which is
        // treated as always succeeding; otherwise the navigator decides whether the close
        // happened.
        if (AppDeviceIdiom.IsAndroidPhone && this.CanGoBack)
        {
            await this.GoBack(ct);
            return true;
        }

        return await this.Navigator.Close(this, ct: ct);
    }

    /// <summary>
    /// The default states are those marked as pending maintenance, used both for the initial filter
    /// and for the picker's reset value.
    /// </summary>
    private static HashSet<long> GetDefaultSelectedStateIds(ICollection<SRState> states)
        => states.Where(it => it.IsPendingMaintenance).GetIdsSet();

    /// <summary>
    /// The cache key holds the sorted contract ids and sorted work package ids joined with ':', so
    /// the same sets in any order share one entry, for example {7,3} and {3,7} both give "3:7".
    /// </summary>
    private static Task<List<PickerItem>> GetUsersAsync(DbContext dc, ICollection<long> contractIds, ICollection<long> workPackageIds, CancellationToken ct)
        => SessionMemoryCache.Default.GetOrCreateAsync(CacheKey.For<SplnxWorkPackageListViewModel>(nameof(GetUsersAsync), string.Join(':', contractIds?.OrderBy(it => it) ?? Enumerable.Empty<long>()), string.Join(':', workPackageIds?.OrderBy(it => it) ?? Enumerable.Empty<long>())), async entry =>
        {
            entry.WithProlongedExpiration();
            // With no work packages there are no assignees, so the query is skipped; this empty
            // result is still cached under the key.
            if (workPackageIds == null || workPackageIds.Count == 0)
            {
                return [];
            }

            var users = await dc.Set<SRAssignee>()
                .Where(it => it.SrId.HasValue && workPackageIds.Contains(it.SrId.Value) && it.UserId.HasValue)
                .Join(dc.Set<User>()
                        .Include(it => it.Permissions)
                        .ThenInclude(it => it.Contracts)
                        .Where(it => it.Status == UserStatus.Enabled),
                    srAssignee => srAssignee.UserId,
                    user => user.Id,
                    (_, user) => user)
                .Distinct()
                .OrderBy(it => it.FullName)
                .AsNoTracking()
                .ToListAsync(ct);
            // The permission check runs in memory after loading, because the predicate built from
            // contractIds is applied to the loaded Permissions collections.
            return users
                .Where(it => it.Permissions.Any(UserExtensions.GetHasPermissionPredicate(PermissionTypes.CaseCanBeAssigned, PermissionMode.Read, contractIds)))
                .Select(it => new PickerItem(it.Id, it.FullName))
                .ToList();
        });

    /// <summary>
    /// Represents the parameter of the splnx work package list view model.
    /// </summary>
    public class Parameter : ViewModelBackStackParameter
    {
        /// <summary>
        /// Gets the id of the drawing whose work packages are listed.
        /// </summary>
        public long DrawingId { get; init; }

        /// <summary>
        /// Gets the id of the currently selected work package.
        /// </summary>
        public long? SelectedWorkPackageId { get; init; }
    }
}
