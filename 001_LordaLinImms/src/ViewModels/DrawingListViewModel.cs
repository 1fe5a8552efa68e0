/*
 * Shows the drawing sets, locations and drawings of one device container, and opens a drawing in
 * the viewer when it is clicked. Initialization loads the user, checks the system, fetches the
 * drawing set models, starts thumbnail loading and builds the location hierarchy from the
 * database. cachedDrawingSets, cachedDrawings and cachedLocations hold the full data. Set,
 * location and search filters narrow the set models in place with SetItemModels, so each filter
 * first calls RestoreCachedDrawingSetDrawings to undo the previous one. The published source lists
 * feed the view. Event bus subscriptions trigger refreshes, deferred thumbnail loads and a
 * collapsed navigation menu.
 */
using DynamicData;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.ViewModels;

public sealed partial class DrawingListViewModel : SearchableBaseScreenViewModel<DrawingListViewModel.Parameter>
{
    // Constants

    private const int MaxConcurrentThumbnailLoads = 4;

    // Dependencies

    private readonly IDrawingManager drawingManager;
    private readonly IHasUserSession hasUserSession;
    private readonly IRecentScreenManager recentScreenManager;
    private readonly IDrawingActionManager drawingActionManager;

    // State

    private readonly SemaphoreSlim thumbnailLoadSemaphore = new SemaphoreSlim(MaxConcurrentThumbnailLoads);
    /// <summary>
    /// Starts as true and is the can-execute source of the two lockable drawing-click commands.
    /// </summary>
    private readonly BehaviorSubject<bool> canExecuteCommands = new(true);
    /// <summary>
    /// Backs the set selector: the loaded set models followed by the lastDrawingSets entries.
    /// </summary>
    private readonly SourceList<SetListModelBase> drawingSets = new();
    /// <summary>
    /// Backs the location list; RefreshLocationHierarchyAsync fills it from cachedLocations.
    /// </summary>
    private readonly SourceList<LocationListModel> locations = new();
    /// <summary>
    /// Backs the drawing area. The set models in it may have narrowed item lists, so the set models
    /// here are the same objects as in cachedDrawingSets.
    /// </summary>
    private readonly SourceList<SetListModelBase> filteredDrawings = new();

    /// <summary>
    /// Makes OnViewCreated do its one-time work only on the first call.
    /// </summary>
    private bool initialized;
    /// <summary>
    /// Installed by LoadThumbnails when some thumbnails were held back, and invoked from
    /// OnDrawingSaved to load one of them later.
    /// </summary>
    private Action<long> onDrawingSaved;
    private Action onClose;
    private User user;
    private bool keepSideBarExpanded;
    /// <summary>
    /// Set while a drawing is being opened and cleared in OnViewAppeared; OnSearchQueryUpdated is
    /// ignored while it is true.
    /// </summary>
    private bool isNavigatingToDrawingViewer;
    /// <summary>
    /// Incremented for every lock-count request so that a reply belonging to an older selection can
    /// be recognised and dropped.
    /// </summary>
    private int activeLockCountRequestVersion;

    // Source lists
    public IObservableList<SetListModelBase> DrawingSets => drawingSets;
    public IObservableList<LocationListModel> Locations => locations;
    public IObservableList<SetListModelBase> Drawings => filteredDrawings;

    // Commands
    public ReactiveCommand<int, Unit> DrawingSetClickCommand { get; }
    public ReactiveCommand<int, Unit> LocationClickCommand { get; }
    public ReactiveCommand<(int, int), Unit> DrawingClickCommand { get; }
    public ReactiveCommand<(SetListModelBase, int), Unit> DrawingSetDrawingClickCommand { get; }
    public ReactiveCommand<Unit, Unit> ToggleEditModeCommand { get; }
    public ReactiveCommand<(int, long), Unit> UpdateLocationDrawingCommand { get; }
    public ReactiveCommand<string, Unit> FilterDrawingSetsCommand { get; }

    // Reactive properties

    [Reactive] private bool isNavDrawerExpanded;

    [Reactive] private MainViewSideBarWidth sideBarWidth = MainViewSideBarWidth.None;

    [Reactive] private int selectedDrawingSetIndex;
    [Reactive] private int selectedLocationIndex;
    [Reactive] private bool isInEditMode;
    [Reactive] private bool hasInvalidSystem;
    [Reactive] private bool canEditLocation;
    [Reactive] private bool hasNoDrawings;

    // State

    private readonly List<LocationListModel> cachedLocations = new();
    /// <summary>
    /// Every item of every loaded set, flattened; RestoreCachedDrawingSetDrawings regroups it by
    /// GroupingSetId to rebuild each set's full item list.
    /// </summary>
    private readonly List<SetListItemModelBase> cachedDrawings = new();
    /// <summary>
    /// The loaded set models only; the lastDrawingSets entries are never added here.
    /// </summary>
    private readonly List<SetListModelBase> cachedDrawingSets = new();
    /// <summary>
    /// Built once per instance by the static helper, then appended to the selector list on every
    /// update and every selector filter.
    /// </summary>
    private readonly List<SetListModelBase> lastDrawingSets = GetLastDrawingSetListModels();

    // Constructor

    public DrawingListViewModel(IDataActionExecutor dataActionExecutor,
        IViewModelNavigator navigator,
        IEventBus eventBus,
        IDrawingManager drawingManager,
        IHasUserSession hasUserSession,
        IRecentScreenManager recentScreenManager,
        IFavoriteScreenManager favoriteScreenManager,
        IDrawingActionManager drawingActionManager)
        : base(navigator, recentScreenManager, dataActionExecutor, eventBus, favoriteScreenManager, hasUserSession)
    {
        // Each dependency that is stored in a field is checked, so a missing one fails at
        // construction rather than at first use.
        this.drawingManager = drawingManager ?? throw new ArgumentNullException(nameof(drawingManager));
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.recentScreenManager = recentScreenManager ?? throw new ArgumentNullException(nameof(recentScreenManager));
        this.drawingActionManager =
            drawingActionManager ?? throw new ArgumentNullException(nameof(drawingActionManager));

        DrawingSetClickCommand = ReactiveCommand.Create<int>(OnDrawingSetClick);
        LocationClickCommand = ReactiveCommand.Create<int>(OnLocationClick);
        DrawingClickCommand = LockableReactiveCommand.CreateFromLockableTask<(int, int)>(OnDrawingClick, canExecuteCommands);
        DrawingSetDrawingClickCommand =
            LockableReactiveCommand.CreateFromLockableTask<(SetListModelBase, int)>(OnDrawingSetDrawingClick, canExecuteCommands);
        ToggleEditModeCommand = ReactiveCommand.Create(DoToggleEditMode);
        // The cast turns the method group into a delegate so that the SynchronizedTaskNoWait
        // extension can be called on it.
        UpdateLocationDrawingCommand = ReactiveCommand.CreateFromTask<(int, long)>(((Func<(int, long), CancellationToken, Task>)UpdateLocationDrawingsAsync)
            .SynchronizedTaskNoWait());
        // The filter command can run only while HasInvalidSystem is false; the value is observed
        // on the main thread scheduler.
        FilterDrawingSetsCommand = ReactiveCommand.Create<string>(DoFilterDrawingSets,
            this.WhenAnyValue(it => it.HasInvalidSystem, (hasInvalidSystem) => !hasInvalidSystem)
                .ObserveOn(RxApp.MainThreadScheduler));
    }

    // Overrides

    public override async Task Initialize(CancellationToken ct = default) =>
        await DataActionExecutor.Run(InitializeViewModelAsync, ct);

    /// <summary>
    /// Copies the close callback and the side bar flag out of the parameter, because later code
    /// reads the fields rather than the parameter.
    /// </summary>
    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);

        onClose = parameter.OnClose;
        keepSideBarExpanded = parameter.KeepRightSideBarExpanded;
    }

    protected override Task GoBackCore(CancellationToken ct = default)
    {
        // The close callback runs before the base class performs the back navigation.
        onClose?.Invoke();

        return base.GoBackCore(ct);
    }

    protected override void OnViewCreated(ViewStateFlags flags)
    {
        if (initialized) return;

        base.OnViewCreated(flags);
        // Runs without being awaited, so initialized is set before the side bar and device
        // container events have been posted.
        OnViewCreatedAsync(DisposeToken).RunAndForget();

        // Mark Initialized
        initialized = true;
    }

    protected override void OnViewAppeared(ViewStateFlags flags)
    {
        base.OnViewAppeared(flags);
        // Returning to this screen ends the navigation to the viewer, so search query events apply
        // again.
        isNavigatingToDrawingViewer = false;
        EventBus.Post(new NavigationMenuExpandedEvent(false)).RunAndForget();
    }

    /// <summary>
    /// Passes DisposeToken instead of ct, which ties the load to the view model's lifetime rather
    /// than to the caller's token.
    /// </summary>
    protected override Task InitializeViewModelAsync(DataContext dc, CancellationToken ct = default) =>
        RefreshModelsAsync(dc, DisposeToken);

    // Data

    private async Task RefreshModelsAsync(DataContext dc, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        SetupScreen();

        try
        {
            // With no user, the method returns and leaves the lists as they were.
            user = await UserQueries.GetUserAsync(dc, hasUserSession, ct);
            if (user == null) return;

            // For this load type a valid system with an id is required; otherwise HasInvalidSystem
            // is set, which also disables FilterDrawingSetsCommand, and nothing is loaded.
            if (user.MobileProductionLoadType())
            {
                if (!ScreenParameter.DeviceContainer.IsValidSystem
                    || !ScreenParameter.DeviceContainer.SystemId.HasValue)
                {
                    HasInvalidSystem = true;
                    return;
                }
            }

            // When there is no SystemId, GetValueOrDefault sends 0. The production cell id also
            // feeds this query, which is why a production cell change triggers a refresh.
            var models = (await new GetDrawingSetListModelsAction(drawingManager)
            {
                SystemId = ScreenParameter.DeviceContainer.SystemId.GetValueOrDefault(),
                UserDataLoaderType = hasUserSession.UserSession.DataLoaderType,
                ProductionCellId = hasUserSession.GetCurrentProductionCellId(),
            }.Execute(dc, ct)).OfType<SetListModelBase>().ToList();

            // Thumbnails are compared against the previous cache before the sets are published;
            // locations load afterwards, because they read the cached lists filled here.
            var thumbnailTask = LoadThumbnails(models, ct);
            // A copy is passed because UpdateDrawingSets appends the lastDrawingSets entries to
            // the list it receives.
            UpdateDrawingSets([.. models]);

            var tasks = new[]
            {
                thumbnailTask,
                UpdateLocationHierarchy(dc, ct)
            };

            // Thumbnail loading and the location hierarchy run concurrently, and both must finish
            // before the saved selection is restored.
            await Task.WhenAll(tasks);

            // Re-applies the saved set selection. If the id is no longer loaded, FirstOrDefault
            // yields null and OnDrawingSetClick ignores it.
            if (ScreenParameter.SelectedDrawingSet is { } drawingSetId)
                OnDrawingSetClick(drawingSets.Items.FirstOrDefault(it => it.Id == drawingSetId));
        }
        catch (Exception e)
        {
            // Failures are reported and swallowed, so the lists can be left partly updated, for
            // example with sets published but no locations.
            ExceptionHandler.OnIgnoredException(e);
            CrashHelper.TrackError(e);
        }
    }

    private async Task OnViewCreatedAsync(CancellationToken ct)
    {
        // On devices other than phones the right frame is closed and the side bar hidden, unless
        // the caller asked to keep it expanded.
        if (AppDeviceIdiom.IsNotPhone && !keepSideBarExpanded)
        {
            await Navigator.ViewPresenter.CloseViewModelByTagAsync("RightFrame", ct);
            await EventBus.Post(new DisplaySideBarEvent(false));
        }

        // Posts a copy of the container built from the system fields and the drawings flag only,
        // without any drawing identity.
        await EventBus.Post(new DeviceContainerDisplayEvent(new DeviceContainer(ScreenParameter.DeviceContainer.SystemId,
            ScreenParameter.DeviceContainer.SystemSyncId,
            ScreenParameter.DeviceContainer.SystemName, ScreenParameter.DeviceContainer.HasDrawings,
            allowDefaultSystem: ScreenParameter.DeviceContainer.AllowDefaultSystem), GetType()));
    }

    private async Task UpdateLocationHierarchy(DbContext dc, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        cachedLocations.Clear();
        // In edit mode, locations without drawings are included as well.
        cachedLocations.AddRange(await GetLocationModelsAsync(dc, IsInEditMode, ct));

        var selectedLocation = ScreenParameter.SelectedLocation is not null
            ? cachedLocations.FirstOrDefault(it => it.Id == ScreenParameter.SelectedLocation)
            : null;

        // -1 when no location is saved. It is also -1 when the saved id is not among the cached
        // locations, because IndexOf(null) finds nothing.
        SelectedLocationIndex = ScreenParameter.SelectedLocation is not null
            ? cachedLocations.IndexOf(selectedLocation)
            : -1;
    }

    /// <summary>
    /// Decides which thumbnails load now and which wait for a save. On the first load everything
    /// loads. Later, items whose sync id was not cached before or is absent from drawingManager's
    /// existing ids count as missing, and cached items whose Digest bytes differ count as changed.
    /// Both groups are held back. Example: cached ids {1,2}, existing ids {1,2}, new ids {1,2,3},
    /// and item 2 has a new digest: 3 is missing, 2 is changed, and only 1 loads now.
    /// </summary>
    private Task LoadThumbnails(IEnumerable<SetListModelBase> newSetListModels, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        // Items without a sync id are dropped, since the thumbnail is loaded by sync id.
        var drawingListItems = newSetListModels.SelectMany(it => it.SetListItemModels.Items)
            .OfType<DrawingListItemModel>().Where(it => it.SyncId != null).ToList();

        // First update
        if (cachedDrawings.Count == 0) return LoadThumbnailsAsync(drawingListItems, ct);

        // Find missing thumbnails
        var cachedItems = cachedDrawings.OfType<DrawingListItemModel>().Where(it => it.SyncId != null).ToList();
        var existingDrawingIds = drawingManager.GetExistingDrawingIds();
        var cachedItemsBySyncId = BuildFirstWinsSyncIdMap(cachedItems);

        var itemsWithMissingThumbnails =
            drawingListItems.Where(it => !(cachedItemsBySyncId.ContainsKey(it.SyncId!.Value)
                                           && existingDrawingIds.Contains(it.SyncId!.Value))).ToList();

        var itemsWithChangedThumbnails = drawingListItems.Where(it =>
            cachedItemsBySyncId.TryGetValue(it.SyncId!.Value, out var cachedItem)
            && !cachedItem.Digest.SequenceEqual(it.Digest)).ToList();

        // When nothing is held back, the previous onDrawingSaved callback is left in place.
        if (itemsWithMissingThumbnails.Count != 0 || itemsWithChangedThumbnails.Count != 0)
        {
            var itemsBySyncId = BuildFirstWinsSyncIdMap(drawingListItems);
            // The value passed in is looked up among the new items' sync ids; a match starts a
            // single thumbnail load for that item without waiting for it.
            onDrawingSaved = syncId =>
            {
                if (itemsBySyncId.TryGetValue(syncId, out var item))
                    LoadThumbnailAsync(item).RunAndForget();
            };
        }

        // Except is lazy, but LoadThumbnailsAsync enumerates it at once, so it is evaluated before
        // UpdateDrawingSets clears cachedDrawings.
        var itemsWithoutMissingThumbnails =
            drawingListItems.Except(itemsWithMissingThumbnails).Except(itemsWithChangedThumbnails);

        return LoadThumbnailsAsync(itemsWithoutMissingThumbnails, ct);

        async Task LoadThumbnailAsync(DrawingListItemModel item)
        {
            // Uses the ct of the LoadThumbnails call that installed the callback.
            item.Thumbnail = await drawingManager.LoadThumbnail(item.SyncId!.Value, ct);
        }
    }

    private async Task LoadThumbnailsAsync(IEnumerable<DrawingListItemModel> drawingListItems,
        CancellationToken ct)
    {
        // Starts one task per item, and the semaphore lets at most MaxConcurrentThumbnailLoads
        // calls to LoadThumbnail run at a time.
        await Task.WhenAll(drawingListItems.Select(async item =>
        {
            var hasThumbnailLoadPermit = false;

            try
            {
                try
                {
                    await thumbnailLoadSemaphore.WaitAsync(ct);
                    // The flag records that the permit was taken. Releasing a permit that was
                    // never acquired would raise the semaphore's count, because SemaphoreSlim has
                    // no maximum here, and more than four loads could then run at once.
                    hasThumbnailLoadPermit = true;
                }
                catch (OperationCanceledException) when (ct.IsCancellationRequested)
                {
                    // Cancellation while waiting ends this item quietly. Cancellation or errors
                    // thrown by LoadThumbnail itself still propagate to Task.WhenAll.
                    return;
                }

                item.Thumbnail = await drawingManager.LoadThumbnail(item.SyncId!.Value, ct);
            }
            finally
            {
                if (hasThumbnailLoadPermit)
                    thumbnailLoadSemaphore.Release();
            }
        }));
    }

    /// <summary>
    /// Maps sync id to item. With duplicate sync ids, TryAdd keeps the first item and ignores the
    /// rest. Every item must have a sync id, which the callers ensure by filtering.
    /// </summary>
    private static Dictionary<long, DrawingListItemModel>
        BuildFirstWinsSyncIdMap(List<DrawingListItemModel> items)
    {
        var map = new Dictionary<long, DrawingListItemModel>(items.Count);
        foreach (var item in items)
            map.TryAdd(item.SyncId!.Value, item);
        return map;
    }

    /// <summary>
    /// Replaces all loaded state with the given models: it clears the caches and the published
    /// lists, stamps each drawing with its last visit, fills the caches, then publishes the sets
    /// with the lastDrawingSets entries appended.
    /// </summary>
    private void UpdateDrawingSets(List<SetListModelBase> models)
    {
        cachedDrawingSets.Clear();
        filteredDrawings.Clear();
        cachedDrawings.Clear();

        drawingSets.Clear();

        // Last visit times come from the recent DrawingViewModel screens. A drawing takes the
        // first match by DrawingId, or null when there is none.
        var recentlyViewedDrawings = recentScreenManager.GetScreensOfType<DrawingViewModel.Parameter>()
            .Select(it => new { DrawingId = it.DeviceContainer.DrawingId, it.LastVisit }).ToArray();

        models.ForAll(it =>
        {
            it.SetListItemModels.Items.OfType<DrawingListItemModel>().ForAll(d =>
                d.LastViewed = recentlyViewedDrawings.FirstOrDefault(r => r.DrawingId == d.Id)?.LastVisit);
        });

        // With the new selector enabled, the drawing area stays empty until a set is selected.
        if (!BranchBehaviors.IsNewDrawingSelectorEnabled) filteredDrawings.Set(models);

        cachedDrawingSets.AddRange(models);
        // Taken from the freshly loaded models, before any filter has narrowed them, so this is
        // the full item set.
        cachedDrawings.AddRange(models.SelectMany(it => it.SetListItemModels.Items));

        // Appended after the caches are filled, so cachedDrawingSets never contains these entries.
        models.AddRange(lastDrawingSets);
        drawingSets.Set(models);

        UpdateSelectedDrawingSet();
    }

    private void UpdateSelectedDrawingSet()
    {
        var selectedDrawingSet = ScreenParameter.SelectedDrawingSet is not null
            ? drawingSets.Items.FirstOrDefault(it => it.Id == ScreenParameter.SelectedDrawingSet)
            : null;

        // Reset first, so the index stays -1 when the saved id is not in the current, possibly
        // filtered, selector list.
        SelectedDrawingSetIndex = -1;

        if (selectedDrawingSet != null)
            SelectedDrawingSetIndex = drawingSets.Items.IndexOf(selectedDrawingSet);
    }

    /// <summary>
    /// Queries enabled, named locations that have a sync id and a path, then keeps those that hold
    /// drawings and their ancestors, meaning every location whose path is a prefix of such a
    /// location's path. In edit mode it also adds locations under set locations or under drawing
    /// locations. The result is ordered by path length and then by name, so shallower locations
    /// come first.
    /// </summary>
    private async Task<IEnumerable<LocationListModel>> GetLocationModelsAsync(DbContext dc,
        bool includeWithoutDrawings = false,
        CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        // Gather Cached Drawing Location Ids
        RestoreCachedDrawingSetDrawings();
        var drawingLocationIds = cachedDrawingSets.OfType<DrawingSetListModel>()
            .SelectMany(it => it.SetListItemModels.Items.OfType<DrawingListItemModel>().Select(d => d.LocationId))
            .ToHashSet();

        var locations = await dc.Set<Location>()
            .Where(it => !string.IsNullOrEmpty(it.Name) && !it.Disabled && it.SyncId != null &&
                         it.MaterializedPath != null)
            .Select(it => new DrawingListLocationModel
            {
                Id = it.Id,
                Name = it.Name,
                MaterializedPath = it.MaterializedPath.Path,
                Contracts = it.Contracts.Select(d => d.Contract).ToList(),
            })
            .ToListAsync(ct);

        var locationHierarchy = new HashSet<long>(drawingLocationIds);
        var drawingLocationPaths = locations.Where(it => drawingLocationIds.Contains(it.Id))
            .Select(it => it.MaterializedPath).ToHashSet();
        // Example: a drawing at path A/B/C also keeps the locations at A and A/B, since both paths
        // are prefixes of A/B/C.
        locationHierarchy.UnionWith(locations.Where(it => drawingLocationPaths.Any(p => p.StartsWith(it.MaterializedPath)))
            .Select(it => it.Id).ToHashSet());

        // Set Drawing Set Locations (these may include subfolders or extra drawings)
        if (includeWithoutDrawings)
        {
            var drawingSetLocationIds = drawingSets.Items.OfType<DrawingSetListModel>().Select(it => it.LocationId)
                .ToHashSet();
            var drawingSetLocations = locations.Where(it => drawingSetLocationIds.Contains(it.Id)).ToHashSet();
            var hierarchy = locations
                .Where(it => drawingSetLocations.Any(l => it.MaterializedPath.StartsWith(l.MaterializedPath)) || drawingLocationPaths.Any(drawingLocationPath => it.MaterializedPath.StartsWith(drawingLocationPath)))
                .Select(it => it.Id);

            locationHierarchy.UnionWith(hierarchy);
        }

        // In edit mode only locations the user may update survive. Drawings is filled only in edit
        // mode, with the ids of drawings located exactly at that location.
        return locations.Where(it =>
                locationHierarchy.Contains(it.Id) && (!IsInEditMode || user.CanUpdateLocation(it.Contracts.GetIds())))
            .OrderBy(it => it.MaterializedPath.Length).ThenBy(it => it.Name)
            .Select(it => new LocationListModel(it)
            {
                Drawings =
                    IsInEditMode
                        ? drawingSets.Items.OfType<DrawingSetListModel>().SelectMany(ds =>
                            ds.SetListItemModels.Items.OfType<DrawingListItemModel>()
                                .Where(d => d.LocationId == it.Id)
                                .Select(d => d.Id)).ToHashSet()
                        : new HashSet<long>(),
                CanEdit = user.CanUpdateLocation(it.Contracts.GetIds()),
            });
    }

    // Actions

    private async Task ShowDrawingViewerAsync(SetListItemModelBase model, List<long> drawingInSetIds,
        CancellationToken ct = default)
    {
        // Non-drawing items are ignored.
        if (model is not DrawingListItemModel it) return;

        // A null system id becomes 0 and a null system name becomes the default container text;
        // the drawing fields come from the clicked item.
        var parameter = recentScreenManager.GetOrNew(new DeviceContainer(ScreenParameter.DeviceContainer.SystemId ?? 0,
            ScreenParameter.DeviceContainer.SystemSyncId,
            ScreenParameter.DeviceContainer.SystemName ?? AppResources.MenuDefaultDeviceContainer,
            true, it.Id, it.SyncId, it.Name, true));

        // The current set and location selection and the back stack are copied, so the viewer can
        // return to this list in the same state.
        parameter.ClearDirectSourceNavigationContext();
        parameter.DrawingInSetSyncIds = drawingInSetIds;
        parameter.SelectedDrawingSet = ScreenParameter.SelectedDrawingSet;
        parameter.SelectedLocation = ScreenParameter.SelectedLocation;
        parameter.BackStack = ToBackStack();

        EventBus.Post(new NavigationPointChangeEvent(NavigationPoint.Drawing)).RunAndForget();

        // Stores the system and drawing ids, with 0 for missing values, before navigating.
        hasUserSession.SetSystemStoreData(parameter.DeviceContainer.SystemId ?? 0,
            parameter.DeviceContainer.DrawingId ?? 0);
        // Duplicate viewer screens are allowed, so each click can open a new viewer even if one is
        // already open.
        await Navigator.Navigate<DrawingViewModel, DrawingViewModel.Parameter>(parameter, ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow),
            ct);

        // Runs only after the navigation has completed.
        recentScreenManager.UpdateOrder();
    }

    private void OnDrawingSetClick(int index)
    {
        // Validate
        if (index < 0 || index >= DrawingSets.Count) return;

        // Event
        var drawingSet = DrawingSets.Items.ElementAt(index);
        EventBus.PostAnalyticsEvent(GetType(), "DrawingListViewDrawingSetClick", "OnDrawingSetClick",
            AnalyticsEventProperties.WithProperty("Name", drawingSet.Name)).RunAndForget();

        OnDrawingSetClick(drawingSet);
    }

    private void OnDrawingSetClick(SetListModelBase drawingSet)
    {
        if (drawingSet == null) return;

        // Drawings + Locations
        ScreenParameter.SelectedDrawingSet = drawingSet.Id;
        // The order matters. RefreshDrawingList resets the drawing area to the whole set,
        // RefreshLocationHierarchyAsync may then narrow it again through the saved location, and
        // lock counts load for the chosen set. Any other type marker throws
        // ArgumentOutOfRangeException.
        switch (drawingSet.TypeMarker)
        {
            case IModelWithTypeMarker.Type.AllDrawings:
            case IModelWithTypeMarker.Type.Drawing:
                RefreshDrawingList(drawingSet);
                RefreshLocationHierarchyAsync(drawingSet);
                LoadActiveLockCountsForDrawingSet(drawingSet);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    private void OnLocationClick(int index)
    {
        // Event
        EventBus.PostAnalyticsEvent(GetType(), "DrawingListViewLocationClick", "OnLocationClick").RunAndForget();

        // Validate
        if (index < 0 || index >= Locations.Count) return;

        // Refresh - Filter Drawing Sets
        OnLocationClick(Locations.Items.ElementAt(index));
    }

    private void OnLocationClick(LocationListModel location)
    {
        if (location == null) return;

        // Filter Drawings
        ScreenParameter.SelectedLocation = location.Id;
        // The previous location or search filter is undone before the new narrowing.
        RestoreCachedDrawingSetDrawings();

        var selectedDrawingSet =
            DrawingSets.Items.FirstOrDefault(it => it.Id == ScreenParameter.SelectedDrawingSet);
        if (selectedDrawingSet == null)
        {
            // On this path the item lists stay restored, but filteredDrawings is not republished.
            Logger.LogWarning("Couldn't find drawing set with id: {DrawingSetId}", ScreenParameter.SelectedDrawingSet);
            return;
        }

        // With the all-drawings entry selected, every set located in the clicked location is kept;
        // otherwise only the selected set, and only if it is located there.
        var drawingSetModels = DrawingSets.Items.OfType<DrawingSetListModel>()
            .Where(it => (selectedDrawingSet.TypeMarker == IModelWithTypeMarker.Type.AllDrawings || it.Id == selectedDrawingSet.Id) && it.IsLocatedIn(location, IsInEditMode)).ToList();

        // Outside edit mode, drawings at the location or anywhere below it are kept, by path
        // prefix; in edit mode only drawings exactly at the location. Example: clicking A keeps a
        // drawing at A/B normally, but not in edit mode.
        drawingSetModels.ForAll(it =>
            it.SetItemModels(
                it.SetListItemModels.Items.OfType<DrawingListItemModel>().Where(d => (
                    (d.LocationPath?.StartsWith(location.MaterializedPath) == true
                     && !IsInEditMode)
                    || d.LocationPath?.Equals(location.MaterializedPath) == true)).ToArray()));
        filteredDrawings.Set(drawingSetModels);
    }

    private async Task OnDrawingClick((int, int) item, CancellationToken ct)
    {
        // Item1 indexes the visible sets and Item2 the drawing inside that set.
        if (item.Item1 < 0 || item.Item1 >= filteredDrawings.Items.Count()) return;
        var drawingSet = filteredDrawings.Items.ElementAt(item.Item1);
        await OnDrawingSetDrawingClick((drawingSet, item.Item2), ct);
    }

    private async Task OnDrawingSetDrawingClick((SetListModelBase, int) item, CancellationToken ct)
    {
        // Checked against the set's current, possibly filtered, items, which are the ones the view
        // shows.
        if (item.Item2 < 0 || item.Item2 >= item.Item1.SetListItemModels.Items.Count()) return;

        // The flag is cleared when this screen appears again, so search-query events are ignored
        // by this screen while a drawing is being opened.
        isNavigatingToDrawingViewer = true;

        var backStack = Navigator.ViewPresenter.FindBackStackByTag("RightFrame");

        // A barcode result open in the right frame is closed, and the side bar hidden, before the
        // viewer opens.
        if (!backStack.IsEmpty)
        {
            var top = backStack.Peek();
            if (top.Request.Parameter is DeviceDetailsContainerViewModel.Parameter
                {
                    IsBarcodeResult: true
                })
            {
                await Navigator.ViewPresenter.CloseViewModelByTagAsync("RightFrame", DisposeToken);
                await EventBus.Post(new DisplaySideBarEvent(false));
            }
        }

        var entry = item.Item1.SetListItemModels.Items.ElementAt(item.Item2);

        var properties = AnalyticsEventProperties.WithProperty("Name", item.Item1.Name);
        if (!string.IsNullOrWhiteSpace(entry?.Name))
            properties.WithProperty(AppResources.DrawingInternal, entry.Name);
        EventBus.PostAnalyticsEvent(GetType(), "DrawingListViewDrawingClick", "OnDrawingSetDrawingClick", properties).RunAndForget();

        // Passes the sync ids of the set's visible drawings in list order.
        await ShowDrawingViewerAsync(entry, item.Item1.SetListItemModels.Items.OfType<DrawingListItemModel>().Where(it => it.SyncId != null).Select(it => it.SyncId.Value).ToList(),
            ct);
    }

    private void DoToggleEditMode()
    {
        EventBus.PostAnalyticsEvent(GetType(), "DrawingListViewToggleEditMode", "DoToggleEditMode").RunAndForget();

        IsInEditMode = !IsInEditMode;

        // Edit mode changes which locations are listed and how drawings are matched to a location,
        // so the hierarchy is rebuilt.
        ReloadLocationHierarchy().RunAndForget();
    }

    /// <summary>
    /// Item1 is the location index and Item2 the drawing id. The analytics event is awaited before
    /// validation. An out-of-range index or a zero id returns without a change.
    /// </summary>
    private async Task UpdateLocationDrawingsAsync((int, long) parameter,
        CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "DrawingListViewUpdateLocationDrawing",
            "UpdateLocationDrawingsAsync");
        if (parameter.Item1 < 0 || parameter.Item1 >= locations.Count || parameter.Item2 == 0) return;

        var location = Locations.Items.ElementAt(parameter.Item1);
        // Takes the current location from the first set that contains the drawing; First throws if
        // no set contains it.
        var drawingLocationId = drawingSets.Items.OfType<DrawingSetListModel>()
            .Select(it => it.GetDrawing(parameter.Item2)).First(it => it != null).LocationId;

        if (location.Id == drawingLocationId) return;

        // The local Drawings set is updated before the edit is persisted.
        location.Drawings.Add(parameter.Item2);
        await drawingActionManager.EditDrawing(parameter.Item2, location.Id, ct);
    }

    // Filtering

    protected override void UpdateSearchFilter(string query)
    {
        base.UpdateSearchFilter(query);

        RestoreCachedDrawingSetDrawings();
        if (string.IsNullOrEmpty(query))
        {
            filteredDrawings.Set(cachedDrawingSets);
            return;
        }

        foreach (var drawingSet in cachedDrawingSets)
            drawingSet.SetItemModels(drawingSet.SetListItemModels.Items.Where(it =>
                it.Name.Contains(query, StringComparison.InvariantCultureIgnoreCase)).ToArray());

        filteredDrawings.Set(cachedDrawingSets.Where(it => it.SetListItemModels.Count > 0));
    }

    /// <summary>
    /// Publishes the locations of the given set synchronously. Location editing is allowed only
    /// when the branch enables it, the session can access the public API, some listed location is
    /// editable and some drawing is editable by the user.
    /// </summary>
    private void RefreshLocationHierarchyAsync(IModelWithTypeMarker drawingSetModel)
    {
        locations.Set(GetLocationModelsAsync(drawingSetModel));

        // Disable edit mode if user cannot edit anything
        if (BranchBehaviors.IsDrawingLocationEditingEnabled &&
            hasUserSession.UserSession.Store.Get<bool>("CanAccessPublicApi") &&
            Locations.Items.Any(it => it.CanEdit) &&
            drawingSets.Items.SelectMany(it => it.SetListItemModels.Items).OfType<DrawingListItemModel>().Any(it => it.CanEdit(user)))
        {
            CanEditLocation = true;
        } else
        {
            CanEditLocation = false;
        }

        // Refresh Drawings
        if (ScreenParameter.SelectedLocation == null || ScreenParameter.SelectedDrawingSet == null) return;

        OnLocationClick(Locations.Items.FirstOrDefault(it => it.Id == ScreenParameter.SelectedLocation));
    }

    private void RefreshDrawingList(SetListModelBase drawingSetModel)
    {
        RestoreCachedDrawingSetDrawings();

        // Detects the all-drawings entry by comparing its Name with the resource text, then shows
        // either all cached sets or only the set with the same id.
        filteredDrawings.Set(drawingSetModel.Name != AppResources.AllDrawings
            ? cachedDrawingSets.Where(it => it.Id == drawingSetModel.Id)
            : cachedDrawingSets);

        // True when no visible set has any item, including the case where no set is visible.
        HasNoDrawings = !filteredDrawings.Items.Any(it => it.SetListItemModels.Items.Any());
    }

    private void LoadActiveLockCountsForDrawingSet(SetListModelBase drawingSetModel)
    {
        // Incremented before any branch, so a pending reply from an earlier set is always dropped.
        activeLockCountRequestVersion++;

        // For the all-drawings entry or any other non-DrawingSetListModel, every count is cleared
        // and nothing is loaded.
        if (drawingSetModel is not DrawingSetListModel drawingSetListModel)
        {
            ClearActiveLockCounts(cachedDrawings);
            return;
        }

        var drawingItems = cachedDrawings.OfType<DrawingListItemModel>()
            .Where(drawing => drawing.GroupingSetId == drawingSetListModel.Id)
            .ToList();

        // Counts are zeroed right away, so stale values are not shown while the request runs.
        ClearActiveLockCounts(drawingItems);

        if (drawingItems.Count == 0) return;

        var requestVersion = activeLockCountRequestVersion;
        // Runs in the background; failures go to the ignored-exception handler.
        DataActionExecutor
            .Run((dc, ct) => LoadActiveLockCountsForDrawingSetAsync(dc, drawingSetListModel.Id, drawingItems,
                requestVersion,
                ct), DisposeToken)
            .RunAndForget(ExceptionHandler.OnIgnoredException);
    }

    private async Task LoadActiveLockCountsForDrawingSetAsync(DataContext dc,
        long drawingSetId,
        IReadOnlyCollection<DrawingListItemModel> drawingItems,
        int requestVersion,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var locksByDrawingId = await new GetDrawingActiveLockCountsAction(
            drawingItems.Select(drawing => drawing.Id).ToHashSet(),
            drawingManager).Execute(dc, ct);

        // Example: clicking set A uses version 1 and clicking set B uses version 2, so A's late
        // reply, which carries 1, is discarded. The selected set id is also checked.
        if (requestVersion != activeLockCountRequestVersion ||
            ScreenParameter.SelectedDrawingSet != drawingSetId)
            return;

        // Drawings missing from the reply get 0 through GetValueOrDefault.
        foreach (var drawing in drawingItems)
            drawing.ActiveLockCount = locksByDrawingId.GetValueOrDefault(drawing.Id);
    }

    private static void ClearActiveLockCounts(IEnumerable<SetListItemModelBase> drawingItems)
    {
        foreach (var drawing in drawingItems.OfType<DrawingListItemModel>())
            drawing.ActiveLockCount = 0;
    }

    /// <summary>
    /// For the all-drawings entry or a non-DrawingSetListModel, all cached locations are returned.
    /// Otherwise it returns the locations whose path is a prefix of some drawing's LocationPath in
    /// the set, meaning its locations and their ancestors. It reads the set's current items, which
    /// RefreshDrawingList has just restored.
    /// </summary>
    private IEnumerable<LocationListModel> GetLocationModelsAsync(IModelWithTypeMarker setListModel)
    {
        if (setListModel.TypeMarker == IModelWithTypeMarker.Type.AllDrawings
            || setListModel is not DrawingSetListModel drawingSetModel)
            return cachedLocations.ToArray();

        return cachedLocations.Where(it => drawingSetModel.SetListItemModels.Items.OfType<DrawingListItemModel>()
            .Any(d => d.LocationPath?.StartsWith(it.MaterializedPath) == true)).ToArray();
    }

    /// <summary>
    /// Undoes every SetItemModels narrowing. Each cached set gets the items whose GroupingSetId
    /// equals its id, in cachedDrawings order, or an empty list if it has none.
    /// </summary>
    private void RestoreCachedDrawingSetDrawings()
    {
        var drawingsByGroupingSet = new Dictionary<long, List<SetListItemModelBase>>();
        foreach (var drawing in cachedDrawings)
        {
            if (!drawingsByGroupingSet.TryGetValue(drawing.GroupingSetId, out var groupedDrawings))
            {
                groupedDrawings = [];
                drawingsByGroupingSet.Add(drawing.GroupingSetId, groupedDrawings);
            }

            groupedDrawings.Add(drawing);
        }

        foreach (var drawingSet in cachedDrawingSets)
        {
            drawingSet.SetItemModels(drawingsByGroupingSet.GetValueOrDefault(drawingSet.Id)
                                     ?? new List<SetListItemModelBase>());
        }
    }

    /// <summary>
    /// Filters only the selector list, which holds the cached sets plus the lastDrawingSets
    /// entries. Sets with a null name never match a non-blank query, and a blank query shows all of
    /// them.
    /// </summary>
    private void DoFilterDrawingSets(string query)
    {
        var items = cachedDrawingSets.Concat(lastDrawingSets);
        drawingSets.Set(string.IsNullOrWhiteSpace(query) ? items : items.Where(it =>
            it.Name != null && it.Name.Contains(query, StringComparison.InvariantCultureIgnoreCase)));
        // Positions shift after filtering, so the saved set is looked up again; the index becomes
        // -1 if that set was filtered out.
        UpdateSelectedDrawingSet();
    }

    protected override Task UpdateRecentScreenDataAsync(CancellationToken ct)
    {
        if (ScreenParameter.IsTransientScreenParameter)
            return Task.CompletedTask;

        // Cleared before saving, so a screen restored from the recent list closes the right side
        // bar again in OnViewCreatedAsync.
        ScreenParameter.KeepRightSideBarExpanded = false;
        SaveScreenState();
        return Task.CompletedTask;
    }

    protected override void UpdateFilterLocalIds()
    {
    }

    protected override string GenerateScreenName() => AppResources.Drawings + " in " + ScreenParameter.DeviceContainer.ShortName;

    protected override async Task<bool> RefreshIfParentSystemIsValidAsync(CancellationToken ct = default) =>
        await DataActionExecutor.Run(async (dc, ct) =>
        {
            // The default container is always refreshed. Any other container must still exist as
            // an enabled device, otherwise the screen closes and false is returned.
            if (ScreenParameter.DeviceContainer.IsDefault)
            {
                await RefreshAsync(dc, ct);
                return true;
            }

            if (!await dc.Set<Device>().AnyAsync(it => it.Id == ScreenParameter.DeviceContainer.SystemId && !it.Disabled, ct))
            {
                await Navigator.Close(this, ct: ct);
                return false;
            }

            await RefreshAsync(dc, ct);
            return true;
        }, ct);

    // Event Bus

    private async Task ReloadLocationHierarchy(CancellationToken ct = default)
    {
        // The saved location may not exist in the rebuilt hierarchy, so it is dropped first.
        ScreenParameter.SelectedLocation = null;

        await DataActionExecutor.Run(UpdateLocationHierarchy, ct);

        // Re-applying the set selection rebuilds the drawing area, the location list and the lock
        // counts from the new hierarchy.
        if (ScreenParameter.SelectedDrawingSet is { } drawingSetId)
            OnDrawingSetClick(DrawingSets.Items.FirstOrDefault(it => it.Id == drawingSetId));
    }

    /// <summary>
    /// Returns the all-drawings entry only when the new drawing selector is enabled, otherwise an
    /// empty list.
    /// </summary>
    private static List<SetListModelBase> GetLastDrawingSetListModels()
    {
        var result = new List<SetListModelBase>();

        if (BranchBehaviors.IsNewDrawingSelectorEnabled)
        {
            result.Add(new AllDrawingsItemModel());
        }

        return result;
    }

    // Events
    [Subscribe(EventHandlerType.MainThread)]
    private void OnNavigationMenuExpanded(NavigationMenuExpandedEvent @event) =>
        IsNavDrawerExpanded = @event.IsExpanded;

    [Subscribe(EventHandlerType.MainThread)]
    private void OnSideBarWidthUpdated(SidebarWidthUpdatedEvent @event) => SideBarWidth =
        @event.SideBarWidth;

    /// <summary>
    /// Refreshes only for update batches that contain an edit action and local drawing data.
    /// </summary>
    [Subscribe]
    private void OnUpdatesCreatedEvent(UpdatesCreatedEvent @event)
    {
        if (!@event.UpdateActionData.ContainsActionType(UpdateActionType.Edit)
            || !@event.UpdateActionData.ContainsActionData(UpdateActionObject.Drawing,
                actionKind: UpdateActionKind.Local)) return;

        DataActionExecutor.Run(RefreshAsync, DisposeToken).RunAndForget();
    }

    /// <summary>
    /// Does nothing until LoadThumbnails has installed a callback.
    /// </summary>
    [Subscribe(EventHandlerType.MainThread)]
    private void OnDrawingSaved(DrawingSavedEvent @event) => onDrawingSaved?.Invoke(@event.DrawingId);

    [Subscribe]
    private void OnProductionCellChangedEvent(ProductionCellChangedEvent @event) => DataActionExecutor.Run(RefreshAsync, DisposeToken).RunAndForget();

    [Subscribe(EventHandlerType.MainThread)]
    protected override void OnSearchQueryUpdated(SearchQueryUpdatedEvent @event)
    {
        // Prevents a search query posted during navigation to the viewer from refiltering this
        // list.
        if (isNavigatingToDrawingViewer) return;
        UpdateSearchFilter(@event.SearchQuery);
    }
    
    public sealed class Parameter : BaseScreenParameter
    {
        /// <summary>
        /// Persisted, and used to restore the selected set.
        /// </summary>
        [DataMember]
        public long? SelectedDrawingSet { get; set; }
        
        /// <summary>
        /// Persisted, and re-applied as a location filter after each set selection.
        /// </summary>
        [DataMember]
        public long? SelectedLocation { get; set; }
        
        /// <summary>
        /// The delegate is excluded from both data-contract and System.Text.Json serialization.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public Action OnClose { get; set; }
        
        public bool KeepRightSideBarExpanded { get; set; }
    }
}
