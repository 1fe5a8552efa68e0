/*
 * Provides a generic base for screen view models that keep their navigation parameter in a
 * recent-screens list and a favorites list. SetParameter stores the parameter, SetupScreen
 * reconciles its favorite mark and saves it, and activation keeps IsFavorite in step with the
 * parameter's Uuid and the favorites collection. Event handlers save the screen when
 * assignment-based sync begins and refresh it after sync ends. Refreshes go through
 * DataActionExecutor into InitializeViewModelAsync, which derived classes override. Saving on
 * disappear and on sync start uses a token that is cancelled when the session is terminated.
 */
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Utilities.DataLoader;
using Microsoft.EntityFrameworkCore;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public abstract partial class BaseScreenViewModel<TParameter> : ViewModelWithBackStack<TParameter>
    where TParameter : BaseScreenParameter, new()
{
    /// <summary>
    /// Cancelled by OnSessionTerminated and set to null on Dispose; background saves take their
    /// token from it.
    /// </summary>
    private CancellationTokenSource? sessionTerminatedCts = new();

    protected readonly IRecentScreenManager RecentScreenManager;

    private readonly IFavoriteScreenManager favoriteScreenManager;
    protected readonly IDataActionExecutor DataActionExecutor;
    protected readonly IEventBus EventBus;
    protected readonly IHasUserSession HasUserSession;

    /// <summary>
    /// Set nowhere in this class; derived screens own its meaning.
    /// </summary>
    protected bool Loaded;
    /// <summary>
    /// Set true by SaveRecentScreenDataOnceAsync only while its save runs, then reset to false.
    /// </summary>
    protected bool ShouldUpdateRecentScreenData = true;
    protected string SearchQuery = string.Empty;

    protected BaseScreenViewModel(IViewModelNavigator navigator, IRecentScreenManager recentScreenManager,
        IDataActionExecutor dataActionExecutor, IEventBus eventBus,
        IFavoriteScreenManager favoriteScreenManager, IHasUserSession hasUserSession)
        : base(navigator)
    {
        // Every dependency is checked here, so the rest of the class uses these fields without
        // null checks.
        RecentScreenManager = recentScreenManager ?? throw new ArgumentNullException(nameof(recentScreenManager));
        this.favoriteScreenManager = favoriteScreenManager ??
                                     throw new ArgumentNullException(nameof(favoriteScreenManager));
        DataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        EventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
        HasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));

        // Runs ToggleAddToFavorites with a cancellation token supplied by the command.
        ToggleAddToFavoritesCommand = LockableReactiveCommand.CreateFromTask(ToggleAddToFavorites);
    }

    protected TParameter? ScreenParameter { get; set; }
    protected long SelectedEntityId { get; set; }

    [Reactive] public partial bool IsFavorite { get; set; }

    public ReactiveCommand<Unit, Unit> ToggleAddToFavoritesCommand { get; }

    protected abstract Task UpdateRecentScreenDataAsync(CancellationToken ct);

    protected abstract void UpdateFilterLocalIds();

    protected abstract string GenerateScreenName();

    /// <summary>
    /// Stores the parameter first; other members dereference ScreenParameter with ! and rely on
    /// this having run.
    /// </summary>
    public override void SetParameter(TParameter parameter)
    {
        ArgumentNullException.ThrowIfNull(parameter);
        
        base.SetParameter(parameter);
        ScreenParameter = parameter;

        // The width is read from the user session store, and Normal is the fallback when no value
        // was saved.
        var lastWidth =
            HasUserSession.UserSession.Store.Get("MainViewSideBarLastWidth", MainViewSideBarWidth.Normal);
        // The sidebar opens unless the last width was Full or FullHidden, so a missing stored
        // value opens it.
        ScreenParameter.ShouldOpenSidebar =
            lastWidth is not (MainViewSideBarWidth.Full or MainViewSideBarWidth.FullHidden);
    }

    public Task RefreshAsync(DataContext dc, CancellationToken ct = default)
    {
        return InitializeViewModelAsync(dc, ct);
    }

    public override void Dispose()
    {
        if (sessionTerminatedCts is not null)
        {
            sessionTerminatedCts.Dispose();
            sessionTerminatedCts = null;
        }

        base.Dispose();
    }

    /// <summary>
    /// Does nothing by default; RefreshAsync and RefreshIfParentSystemIsValidAsync both end up
    /// here.
    /// </summary>
    protected virtual Task InitializeViewModelAsync(DataContext dc, CancellationToken ct = default)
    {
        return Task.CompletedTask;
    }

    protected override void OnViewDisappearing(ViewStateFlags flags)
    {
        // Fire-and-forget save; it stops early if the session token has already been cancelled.
        SaveScreenAsync(sessionTerminatedCts!.Token).RunAndForget(false);

        base.OnViewDisappearing(flags);
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        // IsFavorite is set once now, then recomputed from two sources: the parameter's own mark
        // when its Uuid changes, and the manager's collection when favorites change. Both
        // subscriptions run on the main thread and end with this activation's disposables.
        if (ScreenParameter != null)
        {
            IsFavorite = ScreenParameter.IsFavorite();

            ScreenParameter.WhenAnyValue(it => it.Uuid)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => IsFavorite = ScreenParameter.IsFavorite())
                .DisposeWith(disposables);

            favoriteScreenManager.Screens.Connect()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => IsFavorite = favoriteScreenManager.HasScreen(ScreenParameter.Uuid))
                .DisposeWith(disposables);
        }

        // The event bus subscription is also scoped to this activation and ends with deactivation.
        EventBus.Subscribe(this)
            .DisposeWith(disposables);
    }

    protected virtual void SetupScreen()
    {
        // Clears a stale favorite mark when the manager no longer holds a screen with this Uuid.
        if (ScreenParameter!.IsFavorite() && !favoriteScreenManager.HasScreen(ScreenParameter.Uuid))
        {
            ScreenParameter.RemoveFavoriteMark();
        }

        // A favorite with no local filters gets its filters from UpdateFilterLocalIds, and those
        // are copied onto the matching stored favorite if one exists. The lookup runs before the
        // filters are updated.
        if (ScreenParameter.IsFavorite() && ScreenParameter.LocalFilters.Count == 0)
        {
            var casted = favoriteScreenManager.GetSimilar<TParameter>(ScreenParameter);
            UpdateFilterLocalIds();
            casted?.LocalFilters = ScreenParameter.LocalFilters;
        }

        ScreenParameter.LastVisit = DateTime.Now;
        // A name that is already set is kept; only a null name is generated.
        ScreenParameter.Name ??= GenerateScreenName();
        ScreenParameter.UpdateAccessibility();
        RecentScreenManager.Save(ScreenParameter);
    }

    /// <summary>
    /// Filters are updated first so GetSimilar compares against the current filter state. On a
    /// match the screen takes that favorite's Uuid and name; otherwise the mark is removed and the
    /// name is regenerated.
    /// </summary>
    protected void ToggleFavoriteIfNeeded()
    {
        UpdateFilterLocalIds();

        var candidate = favoriteScreenManager.GetSimilar<TParameter>(ScreenParameter!);
        if (candidate != null)
        {
            ScreenParameter!.AddFavoriteMark(candidate.Uuid);
            ScreenParameter.Name = candidate.Name;
        }
        else
        {
            ScreenParameter!.RemoveFavoriteMark();
            ScreenParameter.Name = GenerateScreenName();
        }
    }

    protected void SaveScreenState()
    {
        RecentScreenManager.Save(ScreenParameter!);
    }

    public TParameter? GetParameter()
    {
        return ScreenParameter;
    }

    protected virtual async Task<bool> RefreshIfParentSystemIsValidAsync(CancellationToken ct = default)
    {
        // With a default device container, nothing needs checking and the screen just refreshes.
        if (ScreenParameter!.DeviceContainer.IsDefault)
        {
            await DataActionExecutor.Run(RefreshAsync, ct);

            return true;
        }

        // The device lookup happens only for a valid system with a sync id. If that check fails or
        // no enabled, non-reference device matches, the container falls back to Default before
        // refreshing. Either branch returns true.
        var device = ScreenParameter.DeviceContainer is { IsValidSystem: true, SystemSyncId: { } systemSyncId }
            ? await DataActionExecutor.Run((dc, _) => GetDeviceAsync(dc, systemSyncId, ct), ct)
            : null;

        if (device is null)
        {
            ScreenParameter.DeviceContainer = DeviceContainer.Default;
        }

        await DataActionExecutor.Run(RefreshAsync, ct);

        return true;
    }

    protected virtual void UpdateSearchFilter(string query)
    {
        SearchQuery = query;
    }

    /// <summary>
    /// Returns the zero-based position of SelectedEntityId, or -1. For example, with ids 5, 9, 12
    /// and a selected id of 9 the result is 1. A selected id of 0 (the default) returns -1 without
    /// scanning.
    /// </summary>
    protected virtual int GetSelectedIndex(IEnumerable<IEntityListModel> listModels)
    {
        if (SelectedEntityId == default)
        {
            return -1;
        }

        var index = 0;

        foreach (var listModel in listModels)
        {
            if (listModel.Id == SelectedEntityId)
            {
                return index;
            }

            index++;
        }

        return -1;
    }

    /// <summary>
    /// Each of these lookups masks SyncStatus with Deleted and keeps only rows where the result
    /// equals Default. The result is null when no row matches or the row has no sync id.
    /// </summary>
    protected static Task<long?> GetSelectedActivitySyncId(DbContext dc, long id, CancellationToken ct)
    {
        return dc.Set<Activity>()
            .Where(it => it.Id == id && (it.SyncStatus & DataSyncStatus.Deleted) == DataSyncStatus.Default)
            .Select(it => it.SyncId)
            .FirstOrDefaultAsync(ct);
    }

    protected static Task<long?> GetSelectedAssetSyncId(DbContext dc, long id, CancellationToken ct)
    {
        return dc.Set<Asset>()
            .Where(it => it.Id == id && (it.SyncStatus & DataSyncStatus.Deleted) == DataSyncStatus.Default)
            .Select(it => it.SyncId)
            .FirstOrDefaultAsync(ct);
    }

    protected static Task<long?> GetSelectedCaseSyncId(DbContext dc, long id, CancellationToken ct)
    {
        return dc.Set<SR>()
            .Where(it => it.Id == id && (it.SyncStatus & DataSyncStatus.Deleted) == DataSyncStatus.Default)
            .Select(it => it.SyncId)
            .FirstOrDefaultAsync(ct);
    }

    protected static Task<long?> GetSelectedDeviceSyncId(DbContext dc, long id, CancellationToken ct)
    {
        return dc.Set<Device>()
            .Where(it => it.Id == id && (it.SyncStatus & DataSyncStatus.Deleted) == DataSyncStatus.Default)
            .Select(it => it.SyncId)
            .FirstOrDefaultAsync(ct);
    }

    protected static Task<long?> GetSelectedDeviceTaskSyncId(DbContext dc, long id, CancellationToken ct)
    {
        return dc.Set<DeviceTask>()
            .Where(it => it.Id == id && (it.SyncStatus & DataSyncStatus.Deleted) == DataSyncStatus.Default)
            .Select(it => it.SyncId)
            .FirstOrDefaultAsync(ct);
    }

    protected static Task<long?> GetSelectedDrawingSyncId(DbContext dc, long id, CancellationToken ct)
    {
        return dc.Set<Drawing>()
            .Where(it => it.Id == id && (it.SyncStatus & DataSyncStatus.Deleted) == DataSyncStatus.Default)
            .Select(it => it.SyncId)
            .FirstOrDefaultAsync(ct);
    }

    protected static Task<long?> GetSelectedDrawingSetSyncId(DbContext dc, long id, CancellationToken ct)
    {
        return dc.Set<DrawingSet>()
            .Where(it => it.Id == id && (it.SyncStatus & DataSyncStatus.Deleted) == DataSyncStatus.Default)
            .Select(it => it.SyncId)
            .FirstOrDefaultAsync(ct);
    }

    protected static Task<long?> GetSelectedLocationSyncId(DbContext dc, long id, CancellationToken ct)
    {
        return dc.Set<Location>()
            .Where(it => it.Id == id && (it.SyncStatus & DataSyncStatus.Deleted) == DataSyncStatus.Default)
            .Select(it => it.SyncId)
            .FirstOrDefaultAsync(ct);
    }

    protected static Task<long?> GetSelectedTaskSyncId(DbContext dc, long id, CancellationToken ct)
    {
        return dc.Set<ImmsTask>()
            .Where(it => it.Id == id && (it.SyncStatus & DataSyncStatus.Deleted) == DataSyncStatus.Default)
            .Select(it => it.SyncId)
            .FirstOrDefaultAsync(ct);
    }

    protected static Task<long?> GetSelectedWorkTicketSyncId(DbContext dc, long id, CancellationToken ct)
    {
        return dc.Set<WT>()
            .Where(it => it.Id == id && (it.SyncStatus & DataSyncStatus.Deleted) == DataSyncStatus.Default)
            .Select(it => it.SyncId)
            .FirstOrDefaultAsync(ct);
    }

    /// <summary>
    /// Returns 0 when no non-reference row has the sync id. That matches the default that
    /// GetSelectedIndex treats as no selection.
    /// </summary>
    protected static Task<long> GetSelectedEntityId<TEntity>(DbContext dc, long? syncId, CancellationToken ct)
        where TEntity : DataEntity
    {
        return dc.Set<TEntity>()
            .NonRefOnly()
            .Where(it => it.SyncId == syncId)
            .Select(it => it.Id)
            .FirstOrDefaultAsync(ct);
    }

    /// <summary>
    /// Rows with a null sync id are skipped. Unmatched sync ids produce no entry, and the result
    /// order is whatever the query returns, not the order of syncIds.
    /// </summary>
    protected static Task<List<long>> GetSelectedEntityIds<TEntity>(DbContext dc, List<long?> syncIds,
        CancellationToken ct)
        where TEntity : DataEntity
    {
        return dc.Set<TEntity>()
            .NonRefOnly()
            .Where(it => it.SyncId.HasValue && syncIds.Contains(it.SyncId.Value))
            .Select(it => it.Id)
            .ToListAsync(ct);
    }

    /// <summary>
    /// One sync id comes back per matching row, and it can be null. Ids with no row are dropped, so
    /// the result can be shorter than ids.
    /// </summary>
    protected static Task<List<long?>> GetSelectedEntitySyncIds<TEntity>(DbContext dc, List<long> ids,
        CancellationToken ct)
        where TEntity : DataEntity
    {
        return dc.Set<TEntity>()
            .NonRefOnly()
            .Where(it => ids.Contains(it.Id))
            .Select(it => it.SyncId)
            .ToListAsync(ct);
    }

    private async Task SaveScreenAsync(CancellationToken ct)
    {
        // Inaccessible screens are never written back to the recent list.
        if (!ScreenParameter!.IsAccessible)
        {
            return;
        }

        await UpdateRecentScreenDataAsync(ct);
        // shouldInsert: false passes the updated parameter to the manager without the insert flag set,
        // unlike the other Save calls here.
        RecentScreenManager.Save(ScreenParameter, shouldInsert: false);
    }

    private async Task RefreshScreenAsync(CancellationToken ct)
    {
        // RefreshIfParentSystemIsValidAsync returns true on both of its paths here, so recent data
        // is then updated.
        if (!await RefreshIfParentSystemIsValidAsync(ct))
        {
            return;
        }

        await UpdateRecentScreenDataAsync(ct);
    }

    private async Task ToggleAddToFavorites(CancellationToken ct)
    {
        if (IsFavorite)
        {
            // Removes the stored favorite that matches this screen, or the parameter itself when
            // none matches.
            var candidate = favoriteScreenManager.GetSimilar<TParameter>(ScreenParameter!) ?? ScreenParameter!;
            favoriteScreenManager.Remove(candidate);
        }
        else
        {
            // Recent data is brought up to date before the save dialog opens.
            await UpdateRecentScreenDataAsync(ct);
            await AddToFavoritesAsync(ct);
        }

        // The analytics label is chosen from IsFavorite as read after the remove or add step.
        Dictionary<string, string> plugins = new()
        {
            { "ToggleAddToFavoritesAction", IsFavorite ? AppResources.RemoveInternal : AppResources.AddInternal }
        };
        EventBus.PostAnalyticsEvent(GetType(), nameof(ToggleAddToFavorites), nameof(ToggleAddToFavorites), plugins)
            .RunAndForget(false);
    }

    private async Task AddToFavoritesAsync(CancellationToken ct = default)
    {
        // The save dialog gets the current name and the back stack, with an empty stack as the
        // fallback.
        var parameter = new SaveToFavoritesViewModel.Parameter
        {
            Name = ScreenParameter!.Name,
            BackStack = Navigator.GetBackStack(false, () => ImmutableStack<ViewModelBackStackEntry>.Empty)
        };

        var viewModel = await Navigator.Navigate<SaveToFavoritesViewModel, SaveToFavoritesViewModel.Parameter?>(parameter, ct: ct);
        // Returns if navigation produced no view model; a blank or whitespace result also cancels,
        // and nothing is saved.
        if (viewModel is null)
        {
            return;
        }

        var result = await viewModel.Result;
        if (string.IsNullOrWhiteSpace(result))
        {
            return;
        }

        // The entered name replaces the screen name before the favorite is stored.
        ScreenParameter.Name = result;

        await UpdateRecentScreenDataAsync(ct);
        favoriteScreenManager.Save(ScreenParameter);
    }

    [Subscribe(EventHandlerType.MainThread)]
    private void OnBeginDataSynchronization(BeginDataSynchronizationEvent @event)
    {
        // Only assignment-based loading triggers a save before sync.
        if (@event.DataLoaderType != DataLoaderType.ByAssignment)
        {
            return;
        }

        SaveRecentScreenDataOnceAsync().RunAndForget(false);
    }

    [Subscribe(EventHandlerType.MainThread)]
    private void OnDataSynchronized(DataSynchronizedEvent @event)
    {
        // Refresh runs under DisposeToken, so it is not tied to the session-termination token.
        RefreshScreenAsync(DisposeToken).RunAndForget(false);
    }

    [Subscribe(EventHandlerType.MainThread)]
    private void OnDataSyncFailed(DataSyncFailedOrCancelledEvent @event)
    {
        RefreshScreenAsync(DisposeToken).RunAndForget(false);
    }

    [Subscribe(EventHandlerType.Default)]
    private void OnSessionTerminated(SessionTerminatedEvent @event)
    {
        // Cancels pending saves that use this token; the null check covers a call after Dispose.
        sessionTerminatedCts?.Cancel();
    }

    [Subscribe(EventHandlerType.MainThread)]
    protected virtual void OnSearchQueryUpdated(SearchQueryUpdatedEvent @event)
    {
        UpdateSearchFilter(@event.SearchQuery);
    }

    /// <summary>
    /// Returns null for disabled devices, reference rows, or an unknown sync id.
    /// </summary>
    private static Task<Device?> GetDeviceAsync(DbContext dc, long deviceSyncId, CancellationToken ct)
    {
        return dc.Set<Device>()
            .NonRefOnly()
            .Where(it => it.SyncId == deviceSyncId && !it.Disabled)
            .FirstOrDefaultAsync(ct);
    }

    /// <summary>
    /// The flag is true only for the duration of this save and is left false afterwards, even if it
    /// was true before.
    /// </summary>
    private async Task SaveRecentScreenDataOnceAsync()
    {
        ShouldUpdateRecentScreenData = true;
        await SaveScreenAsync(sessionTerminatedCts!.Token);
        ShouldUpdateRecentScreenData = false;
    }
}
