/*
 * Lists the results of a search, lets the user filter them by kind of result, and on non-phone
 * devices opens the chosen result's details in a side frame. Results either arrive already loaded
 * through the parameter or come from the search handler during initialization. They are held in
 * allSearchModels. From there GetSegments builds one segment per kind of result present, and
 * UpdateFilterSegments copies the matching subset into searchModels whenever SelectedSegment
 * changes. The shown result is tracked in selectedEntity: UpdateRecentScreenDataAsync turns it
 * into a stored SidebarItem, and RestoreSideBarItemFromParameterAsync turns that back on a later
 * visit. OnViewCreated acts only once per instance and consumes what initialization left in
 * autoSelectedEntity and selectedEntity.
 */
using DynamicData;
using LordaLin.Imms.Actions.Search.Extensions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Models.Search;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System.Collections.Immutable;
using System.ComponentModel.DataAnnotations;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.ViewModels;

public partial class SearchResultsViewModel :
    BaseScreenViewModel<SearchResultsViewModel.Parameter>
{
    public sealed partial class Parameter : BaseScreenParameter
    {
        /// <summary>
        /// Backing field for the generated SearchQuery property: the text searched for. It is the
        /// only value IsEqual compares beyond the base check.
        /// </summary>
        [DataMember]
        [Reactive]
        private string searchQuery;

        /// <summary>
        /// Results that were already loaded and handed over with the parameter. They are not
        /// serialized, so a restored parameter arrives without them and InitializeViewModelAsync
        /// runs the search again.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public IList<BaseSearchListModel> SearchResults { get; init; }

        /// <summary>
        /// Holds the Name, not the Title, of the selected segment, so RestoreSelectedSegment can
        /// find the same segment even when the result counts in the titles have changed.
        /// </summary>
        [DataMember]
        [Reactive]
        private string segmentName;

        /// <summary>
        /// The kind of result last shown in the side frame, paired with the id produced by
        /// UpdateRecentScreenDataAsync. It is null when nothing is recorded.
        /// </summary>
        [DataMember]
        public (Type Type, long? Id)? SidebarItem { get; set; }

        /// <summary>
        /// Besides the base reset, clears SegmentName, so the next restore falls back to the first
        /// segment, which GetSegments always makes the All segment.
        /// </summary>
        public override void ResetToDefault()
        {
            base.ResetToDefault();
            SegmentName = null;
        }

        /// <summary>
        /// Two parameters are equal when the base check passes and the queries match. A different
        /// segment or side item does not make them unequal.
        /// </summary>
        public override bool IsEqual(BaseScreenParameter other, bool includeFilters = true,
            bool useLocalFilters = false)
        {
            if (base.IsEqual(other, includeFilters, useLocalFilters))
            {
                if (other is Parameter otherParameter)
                {
                    return SearchQuery == otherParameter.SearchQuery;
                }
            }

            return false;
        }

        /// <summary>
        /// Drops SidebarItem when the entity it points to no longer exists, so a later restore does
        /// not try to open it. The first check whose type matches decides. A type matching none of
        /// these checks keeps its SidebarItem unchanged.
        /// </summary>
        public override async Task UpdateAccessibility(DbContext dc, bool systemAccessible,
            CancellationToken ct = default)
        {
            await base.UpdateAccessibility(dc, true, ct);

            if (!SidebarItem.HasValue)
            {
                return;
            }

            // Example: SidebarItem (DrawingSearchListModel, 42) with no Drawing found for 42 is
            // cleared, and no further checks run.
            if (SidebarItem.Value.Type == typeof(DrawingSearchListModel)
                && !await EntityExistsBySyncIdAsync<Drawing>(dc, SidebarItem.Value.Id, ct))
            {
                SidebarItem = null;
                return;
            }

            if (SidebarItem.Value.Type == typeof(DrawingSetSearchListModel)
                && !await EntityExistsBySyncIdAsync<DrawingSet>(dc, SidebarItem.Value.Id, ct))
            {
                SidebarItem = null;
                return;
            }

            if (SidebarItem.Value.Type == typeof(AssetSearchListModel)
                && !await EntityExistsBySyncIdAsync<Asset>(dc, SidebarItem.Value.Id, ct))
            {
                SidebarItem = null;
                return;
            }

            if (SidebarItem.Value.Type == typeof(CaseSearchListModel)
                && !await EntityExistsBySyncIdAsync<SR>(dc, SidebarItem.Value.Id, ct))
            {
                SidebarItem = null;
                return;
            }

            if (SidebarItem.Value.Type == typeof(DeviceSearchListModel)
                && !await EntityExistsBySyncIdAsync<Device>(dc, SidebarItem.Value.Id, ct))
            {
                SidebarItem = null;
                return;
            }

            if (SidebarItem.Value.Type == typeof(PmTaskSearchListModel)
                && !await EntityExistsBySyncIdAsync<PMTask>(dc, SidebarItem.Value.Id, ct))
            {
                SidebarItem = null;
                return;
            }

            if (SidebarItem.Value.Type == typeof(DeviceTaskSearchListModel)
                && !await EntityExistsBySyncIdAsync<DeviceTask>(dc, SidebarItem.Value.Id, ct))
            {
                SidebarItem = null;
                return;
            }

            if (SidebarItem.Value.Type == typeof(WorkTicketSearchListModel)
                && !await EntityExistsBySyncIdAsync<WT>(dc, SidebarItem.Value.Id, ct))
            {
                SidebarItem = null;
                return;
            }

            // Last check, so it falls through to the end without a return.
            if (SidebarItem.Value.Type == typeof(LocationSearchListModel)
                && !await EntityExistsBySyncIdAsync<Location>(dc, SidebarItem.Value.Id, ct))
            {
                SidebarItem = null;
            }
        }
    }

    private readonly ISearchHandler searchHandler;
    private readonly IDrawingNavigator drawingNavigator;

    /// <summary>
    /// Set at the end of the first OnViewCreated. It makes later view creations do nothing, and
    /// until it is set no screen state is saved.
    /// </summary>
    private bool initialized;

    /// <summary>
    /// Every result of the current search, unfiltered. It is the source for the segment counts, the
    /// filtering and the checks on selectedEntity.
    /// </summary>
    private readonly SourceList<BaseSearchListModel> allSearchModels = new();

    /// <summary>
    /// The subset for the selected segment, exposed read-only to the view. Only
    /// UpdateFilterSegments replaces it.
    /// </summary>
    private readonly SourceList<BaseSearchListModel> searchModels = new();
    public IObservableList<BaseSearchListModel> SearchModels => searchModels;

    private readonly SourceList<Segment> filterSegments = new();
    public IObservableList<Segment> FilterSegments => filterSegments;

    /// <summary>
    /// Takes the type and id of a tapped result and runs DoShowResultAsync through
    /// FuncDecorator.SynchronizedTaskNoWait.
    /// </summary>
    public ReactiveCommand<(Type Type, long Id), Unit> ShowResultCommand { get; }

    /// <summary>
    /// Watched in OnActivated. Each non-null assignment refilters the list.
    /// </summary>
    [Reactive]
    private Segment selectedSegment;

    public int ScrollPosition => ScreenParameter.ScrollPosition;
    /// <summary>
    /// Position of selectedEntity in the filtered list, or -1. See GetSelectedIndex.
    /// </summary>
    public int SelectedIndex => GetSelectedIndex(SearchModels.Items);

    /// <summary>
    /// A device or case result that singly matches the query. It is found during initialization and
    /// shown once by OnViewCreated, then cleared.
    /// </summary>
    private BaseSearchListModel autoSelectedEntity;

    /// <summary>
    /// The type and id of the result shown in the side frame. An id of 0 means nothing could be
    /// resolved, and RefreshItemDetailsAsync then shows nothing.
    /// </summary>
    private (Type Type, long Id)? selectedEntity;

    public SearchResultsViewModel(IDataActionExecutor dataActionExecutor,
        IViewModelNavigator navigator, IEventBus eventBus,
        IRecentScreenManager recentScreenManager, IFavoriteScreenManager favoriteScreenManager,
        ISearchHandler searchHandler, IDrawingNavigator drawingNavigator,
        IHasUserSession hasUserSession)
        : base(navigator, recentScreenManager, dataActionExecutor, eventBus, favoriteScreenManager, hasUserSession)
    {
        this.searchHandler = searchHandler ?? throw new ArgumentNullException(nameof(searchHandler));
        this.drawingNavigator =
            drawingNavigator ?? throw new ArgumentNullException(nameof(drawingNavigator));

        // The command wraps DoShowResultAsync, which also records the selection and saves the
        // screen state.
        ShowResultCommand = LockableReactiveCommand.CreateFromTask<(Type Type, long Id)>(
            FuncDecorator.SynchronizedTaskNoWait<(Type Type, long Id)>(DoShowResultAsync));
    }

    /// <summary>
    /// Preloaded results go straight into allSearchModels, so InitializeViewModelAsync skips its
    /// own search. When none are supplied, the list keeps whatever it already held.
    /// </summary>
    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);

        if (parameter.SearchResults != null)
        {
            allSearchModels.Set(parameter.SearchResults);
        }
    }

    /// <summary>
    /// Matches by Title, which includes the count, e.g. a cases tab titled with "(3)". An unknown
    /// title selects null and clears SegmentName, and the OnActivated subscription ignores null, so
    /// the list keeps its current filter.
    /// </summary>
    public void UpdateFilter(string tabTitle)
    {
        SelectedSegment = FilterSegments.Items.FirstOrDefault(it => it.Title == tabTitle);
        ScreenParameter.SegmentName = SelectedSegment?.Name;
    }

    public override Task Initialize(CancellationToken ct = default)
    {
        // Runs initialization through the data action executor, which supplies the DataContext.
        return DataActionExecutor.Run(InitializeViewModelAsync, ct);
    }

    protected override async Task InitializeViewModelAsync(DataContext dc, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        // The search runs only when SetParameter supplied no results.
        if (!allSearchModels.Items.Any())
        {
            var loadedSearchResults = await searchHandler.Search(ScreenParameter.SearchQuery,
                ScreenParameter.DeviceContainer.SystemId, SearchType.Default, ct);

            // A failed search returns before the segments are built, so the screen keeps no
            // segments and no selection.
            if (loadedSearchResults == null)
            {
                return;
            }

            allSearchModels.Set(loadedSearchResults);

            // An empty result shows the not-found message and stops before segments are built.
            if (!allSearchModels.Items.Any())
            {
                await Navigator.NavigateMessage(AppResources.MenuSearchNotFoundMessage, null, null, ct);
                return;
            }
        }

        filterSegments.Set(GetSegments());

        // Prefers the segment saved by Name in the parameter and falls back to the first one, All.
        // Example: a SegmentName equal to the Cases label restores the cases segment when cases
        // are present, otherwise All.
        var restoredSegment = RestoreSelectedSegment() ?? FilterSegments.Items.FirstOrDefault();
        // Assigns only a different instance, so an equal selection does not trigger another
        // refilter.
        if (restoredSegment != null && !ReferenceEquals(restoredSegment, SelectedSegment))
        {
            SelectedSegment = restoredSegment;
        }

        // Phones have no side frame, so neither the sidebar restore nor the auto-selection is
        // needed there.
        if (AppDeviceIdiom.IsPhone)
        {
            return;
        }

        await RestoreSideBarItemFromParameterAsync(ct);

        // A device result found by SingleFullyMatching takes precedence over a case result. When
        // neither matches, this is null and OnViewCreated restores the earlier selection instead.
        autoSelectedEntity = (BaseSearchListModel?)allSearchModels.Items.OfType<DeviceSearchListModel>()
                                 .SingleFullyMatching(ScreenParameter.SearchQuery)
                             ?? allSearchModels.Items.OfType<CaseSearchListModel>()
                                 .SingleFullyMatching(ScreenParameter.SearchQuery);
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        // Refilters on the main thread for each non-null segment. The subscription lives only
        // while the view model is active.
        this.WhenAnyValue(vm => vm.SelectedSegment)
            .Where(segment => segment != null)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(UpdateFilterSegments)
            .DisposeWith(disposables);
    }

    protected override void OnViewCreated(ViewStateFlags flags)
    {
        // Runs once per instance. Later view creations keep the current side frame as it is.
        if (initialized)
        {
            return;
        }

        SetupScreen();

        // An auto-selected entity wins over the restored selection. It is shown without awaiting,
        // bound to DisposeToken, and cleared so it is never reused.
        if (autoSelectedEntity != null)
        {
            selectedEntity = (autoSelectedEntity.GetType(), autoSelectedEntity.Id);
            DoShowResultAsync(selectedEntity!.Value, DisposeToken).RunAndForget();
            autoSelectedEntity = null;
        }
        else
        {
            // Without an auto-selection, reopens or closes the side frame according to
            // selectedEntity.
            RefreshItemDetailsAsync().RunAndForget();
        }

        initialized = true;
    }

    protected override async Task<bool> RefreshIfParentSystemIsValidAsync(CancellationToken ct = default)
    {
        // A refresh repeats the search with the stored query and always reports success.
        await RunSearchAsync(ct);
        return true;
    }

    /// <summary>
    /// Resolves the stored SidebarItem id back to an entity id through GetSelectedEntityId for the
    /// matching entity type.
    /// </summary>
    private async Task RestoreSideBarItemFromParameterAsync(CancellationToken ct)
    {
        await DataActionExecutor.Run(async (dc, ct) =>
        {
            var sideBarItemType = ScreenParameter.SidebarItem?.Type;
            long? id = null;

            if (sideBarItemType == typeof(DeviceSearchListModel))
            {
                id = await GetSelectedEntityId<Device>(dc, ScreenParameter.SidebarItem!.Value.Id, ct);
            }
            else if (sideBarItemType == typeof(CaseSearchListModel))
            {
                id = await GetSelectedEntityId<SR>(dc, ScreenParameter.SidebarItem!.Value.Id, ct);
            }
            else if (sideBarItemType == typeof(WorkTicketSearchListModel))
            {
                id = await GetSelectedEntityId<WT>(dc, ScreenParameter.SidebarItem!.Value.Id, ct);
            }
            else if (sideBarItemType == typeof(AssetSearchListModel))
            {
                id = await GetSelectedEntityId<Asset>(dc, ScreenParameter.SidebarItem!.Value.Id, ct);
            }
            else if (sideBarItemType == typeof(TaskSearchListModel))
            {
                id = await GetSelectedEntityId<ImmsTask>(dc, ScreenParameter.SidebarItem!.Value.Id, ct);
            }
            else if (sideBarItemType == typeof(DrawingSearchListModel))
            {
                id = await GetSelectedEntityId<Drawing>(dc, ScreenParameter.SidebarItem!.Value.Id, ct);
            }
            else if (sideBarItemType == typeof(DrawingSetSearchListModel))
            {
                id = await GetSelectedEntityId<DrawingSet>(dc, ScreenParameter.SidebarItem!.Value.Id, ct);
            }
            else if (sideBarItemType == typeof(LocationSearchListModel))
            {
                id = await GetSelectedEntityId<Location>(dc, ScreenParameter.SidebarItem!.Value.Id, ct);
            }

            // A null or unknown type leaves id null, which is stored as 0. selectedEntity is
            // therefore non-null even when nothing was stored, which GetSelectedIndex and
            // RefreshItemDetailsAsync must tolerate.
            selectedEntity = (ScreenParameter.SidebarItem?.Type, id ?? 0);
        }, ct);
    }

    private async Task RefreshItemDetailsAsync(CancellationToken ct = default)
    {
        if (AppDeviceIdiom.IsPhone)
        {
            return;
        }

        var detailBackStack = Navigator.ViewPresenter.FindBackStackByTag("RightFrame");
        // If the right frame already shows the search history, or a screen flagged with the search
        // results banner, it is left untouched.
        if (!detailBackStack.IsEmpty
            && (detailBackStack.Peek().Request.ViewModelType == typeof(SearchHistoryViewModel)
                || detailBackStack.Peek().Request.Parameter is SearchableViewModelBackStackParameter
                {
                    HasSearchResultsBanner: true
                }))
        {
            return;
        }

        // Reopens only a selection with a positive id whose exact type and id are still in the
        // results. Example: (CaseSearchListModel, 17) reopens only if a case result with Id 17 is
        // present.
        if (selectedEntity is { Id: > 0 }
            && allSearchModels.Items.Any(it =>
                it.GetType() == selectedEntity.Value.Type && it.Id == selectedEntity.Value.Id))
        {
            await DoShowResultAsync(selectedEntity.Value, ct);
            return;
        }

        // Otherwise the detail frame is closed and the sidebar hidden, so no details of a result
        // outside this search remain on screen.
        await Navigator.ViewPresenter.CloseViewModelByTagAsync("RightFrame", ct);
        EventBus.Post(new DisplaySideBarEvent(false)).RunAndForget();
    }

    /// <summary>
    /// The All segment always comes first, titled with the total count, followed by one segment for
    /// each kind present, in a fixed order. Example: 5 device and 2 case results give All (7), then
    /// the device segment (5), then the case segment (2).
    /// </summary>
    private IEnumerable<Segment> GetSegments()
    {
        var result = new List<Segment>
        {
            new()
            {
                Name = AppResources.AllInternal,
                Title = $"{AppResources.All} ({allSearchModels.Count})"
            }
        };

        // With no results, only the All segment is returned.
        if (allSearchModels.Count == 0)
        {
            return result;
        }

        if (allSearchModels.Items.OfType<DeviceSearchListModel>().Any())
        {
            result.Add(CreateSegmentForType<DeviceSearchListModel>(AppResources.SystemElements));
        }

        if (allSearchModels.Items.OfType<CaseSearchListModel>().Any())
        {
            result.Add(CreateSegmentForType<CaseSearchListModel>(AppResources.Cases));
        }

        if (allSearchModels.Items.OfType<WorkTicketSearchListModel>().Any())
        {
            result.Add(CreateSegmentForType<WorkTicketSearchListModel>(AppResources.WorkTickets));
        }

        if (allSearchModels.Items.OfType<AssetSearchListModel>().Any())
        {
            result.Add(CreateSegmentForType<AssetSearchListModel>(AppResources.Assets));
        }

        if (allSearchModels.Items.OfType<TaskSearchListModel>().Any())
        {
            result.Add(CreateSegmentForType<TaskSearchListModel>(AppResources.Tasks));
        }

        if (allSearchModels.Items.OfType<DrawingSearchListModel>().Any())
        {
            result.Add(CreateSegmentForType<DrawingSearchListModel>(AppResources.Drawings));
        }

        if (allSearchModels.Items.OfType<DrawingSetSearchListModel>().Any())
        {
            result.Add(CreateSegmentForType<DrawingSetSearchListModel>(AppResources.DrawingSets));
        }

        if (allSearchModels.Items.OfType<LocationSearchListModel>().Any())
        {
            result.Add(CreateSegmentForType<LocationSearchListModel>(AppResources.Locations));
        }

        return result;
    }

    /// <summary>
    /// The Value holds the model type, which UpdateFilterSegments uses to pick the subset. The
    /// title carries that type's count.
    /// </summary>
    private Segment CreateSegmentForType<T>(string name)
        where T : BaseSearchListModel =>
        new()
        {
            Name = name,
            Title = $"{name} ({allSearchModels.Items.OfType<T>().Count()})",
            Value = typeof(T)
        };

    /// <summary>
    /// Looks up by Name because the Title changes whenever the counts change between searches.
    /// </summary>
    private Segment RestoreSelectedSegment() =>
        ScreenParameter?.SegmentName != null
            ? FilterSegments.Items.FirstOrDefault(it => it.Name == ScreenParameter.SegmentName)
            : null;

    private void UpdateFilterSegments(Segment segment)
    {
        // The All segment has no Value, so the type is null and the else branch shows every
        // result.
        var selectedModelType = (Type)segment?.Value;
        if (selectedModelType == typeof(DeviceSearchListModel))
        {
            searchModels.Set(allSearchModels.Items.OfType<DeviceSearchListModel>());
        }
        else if (selectedModelType == typeof(CaseSearchListModel))
        {
            searchModels.Set(allSearchModels.Items.OfType<CaseSearchListModel>());
        }
        else if (selectedModelType == typeof(WorkTicketSearchListModel))
        {
            searchModels.Set(allSearchModels.Items.OfType<WorkTicketSearchListModel>());
        }
        else if (selectedModelType == typeof(AssetSearchListModel))
        {
            searchModels.Set(allSearchModels.Items.OfType<AssetSearchListModel>());
        }
        else if (selectedModelType == typeof(TaskSearchListModel))
        {
            searchModels.Set(allSearchModels.Items.OfType<TaskSearchListModel>());
        }
        else if (selectedModelType == typeof(DrawingSearchListModel))
        {
            searchModels.Set(allSearchModels.Items.OfType<DrawingSearchListModel>());
        }
        else if (selectedModelType == typeof(DrawingSetSearchListModel))
        {
            searchModels.Set(allSearchModels.Items.OfType<DrawingSetSearchListModel>());
        }
        else if (selectedModelType == typeof(LocationSearchListModel))
        {
            searchModels.Set(allSearchModels.Items.OfType<LocationSearchListModel>());
        }
        else
        {
            searchModels.Set(allSearchModels.Items);
        }
        
        // Setting Loaded allows SaveScreenState to run in UpdateRecentScreenDataAsync and
        // DoShowResultAsync.
        Loaded = true;
    }

    private async Task RunSearchAsync(CancellationToken ct = default)
    {
        var loadedSearchResults = await searchHandler.Search(ScreenParameter.SearchQuery,
            ScreenParameter.DeviceContainer.SystemId, SearchType.Default, ct);

        // A failed search keeps the old results but rebuilds the segments. A successful search
        // rebuilds the segments, keeps the chosen segment where it still exists and refilters.
        if (loadedSearchResults == null)
        {
            filterSegments.Set(GetSegments());
            return;
        }

        allSearchModels.Set(loadedSearchResults);
        filterSegments.Set(GetSegments());
        // The old SelectedSegment is read before it is replaced. Example: when cases were selected
        // and still exist, the new cases segment is chosen; when they are gone, All is chosen.
        SelectedSegment = FilterSegments.Items.FirstOrDefault(it => it.Name == SelectedSegment?.Name)
                          ?? FilterSegments.Items.FirstOrDefault();
        // Called directly because the OnActivated subscription exists only while the view is
        // active.
        UpdateFilterSegments(SelectedSegment);
    }

    public void UpdateScrollPosition(int scrollPosition)
    {
        // Skips the write when the position is unchanged.
        if (ScreenParameter.ScrollPosition == scrollPosition)
        {
            return;
        }

        ScreenParameter.ScrollPosition = scrollPosition;
    }

    /// <summary>
    /// The inverse of RestoreSideBarItemFromParameterAsync. It stores the segment name, then
    /// converts selectedEntity into the id written to SidebarItem through the helper for its type.
    /// </summary>
    protected override async Task UpdateRecentScreenDataAsync(CancellationToken ct)
    {
        ScreenParameter.SegmentName = SelectedSegment?.Name;
        await DataActionExecutor.Run(async (dc, ct) =>
        {
            var sideBarItemType = selectedEntity?.Type;
            long? sideBarItemSyncId = null;

            if (sideBarItemType == typeof(DeviceSearchListModel))
            {
                sideBarItemSyncId = await GetSelectedDeviceSyncId(dc, selectedEntity.Value.Id, ct);
            }
            else if (sideBarItemType == typeof(CaseSearchListModel))
            {
                sideBarItemSyncId = await GetSelectedCaseSyncId(dc, selectedEntity.Value.Id, ct);
            }
            else if (sideBarItemType == typeof(WorkTicketSearchListModel))
            {
                sideBarItemSyncId = await GetSelectedWorkTicketSyncId(dc, selectedEntity.Value.Id, ct);
            }
            else if (sideBarItemType == typeof(AssetSearchListModel))
            {
                sideBarItemSyncId = await GetSelectedAssetSyncId(dc, selectedEntity.Value.Id, ct);
            }
            else if (sideBarItemType == typeof(TaskSearchListModel))
            {
                sideBarItemSyncId = await GetSelectedTaskSyncId(dc, selectedEntity.Value.Id, ct);
            }
            else if (sideBarItemType == typeof(DrawingSearchListModel))
            {
                sideBarItemSyncId = await GetSelectedDrawingSyncId(dc, selectedEntity.Value.Id, ct);
            }
            else if (sideBarItemType == typeof(DrawingSetSearchListModel))
            {
                sideBarItemSyncId = await GetSelectedDrawingSetSyncId(dc, selectedEntity.Value.Id, ct);
            }
            else if (sideBarItemType == typeof(LocationSearchListModel))
            {
                sideBarItemSyncId = await GetSelectedLocationSyncId(dc, selectedEntity.Value.Id, ct);
            }

            // An unknown type, or a helper returning null, stores no sidebar item.
            ScreenParameter.SidebarItem = sideBarItemType != null && sideBarItemSyncId != null
                ? (sideBarItemType, sideBarItemSyncId)
                : null;
        }, ct);

        // Screen state is saved only after the first view creation, after the first filtering, and
        // for parameters that are not transient.
        if (!initialized || !Loaded || ScreenParameter.IsTransientScreenParameter)
        {
            return;
        }

        SaveScreenState();
    }

    protected override void UpdateFilterLocalIds()
    {
    }

    /// <summary>
    /// Example: the query "pump" with the cases segment gives the Search label, then "for pump:",
    /// then that segment's Name. Without a segment, the All label is used.
    /// </summary>
    protected override string GenerateScreenName() =>
        $"{AppResources.Search} for {ScreenParameter.SearchQuery}: {SelectedSegment?.Name ?? AppResources.All}";

    /// <summary>
    /// Compares ids only, not types, so the first item with the selected id counts. Example: ids
    /// [5, 9, 12] with the selected id 9 give 1. An id that is absent gives -1.
    /// </summary>
    protected override int GetSelectedIndex(IEnumerable<IEntityListModel> listModels)
    {
        if (selectedEntity == null)
        {
            return -1;
        }

        var index = 0;
        foreach (var listModel in listModels)
        {
            if (listModel.Id == selectedEntity.Value.Id)
            {
                return index;
            }

            index++;
        }

        return -1;
    }

    private async Task DoShowResultAsync((Type sidebarType, long sidebarId) sidebarItem, CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "SearchResultsViewShowResults", "DoShowResultAsync");

        var (sidebarType, sidebarId) = sidebarItem;

        Logger.LogInformation("{TypeName} display entity details: {EntityType} {EntityId}",
            GetType().Name, sidebarType, sidebarId);

        // Drawings and drawing sets open through the drawing navigator and return early, so
        // selectedEntity is not updated and no state is saved for them.
        if (sidebarType == typeof(DrawingSearchListModel))
        {
            await drawingNavigator.DisplayDrawingViewerAsync(sidebarId, ct: ct);
            return;
        }

        if (sidebarType == typeof(DrawingSetSearchListModel))
        {
            await drawingNavigator.DisplayDrawingSelectorAsync(sidebarId, ToBackStack(), ct: ct);
            return;
        }

        // The sidebar is shown before the details are opened into it.
        EventBus.Post(new DisplaySideBarEvent(true)).RunAndForget();

        // The following checks are independent, but each compares against a distinct type, so at
        // most one of them runs. A type matching none of them still shows the sidebar and is
        // recorded.
        if (sidebarType == typeof(AssetSearchListModel))
        {
            await DoDisplayEntityDetailsAsync<AssetDetailsViewModel, AssetDetailsViewModel.Parameter>(sidebarId, ct);
        }

        if (sidebarType == typeof(CaseSearchListModel))
        {
            await DoDisplayEntityDetailsAsync<CaseDetailsTabContainerViewModel,
                    CaseDetailsTabContainerViewModel.Parameter>(sidebarId,
                ct);
        }

        if (sidebarType == typeof(DeviceSearchListModel))
        {
            await DoDisplayDeviceDetailsAsync(sidebarId, ct);
        }

        if (sidebarType == typeof(PmTaskSearchListModel))
        {
            await DoDisplayEntityDetailsAsync<PmTaskDetailsListViewModel, BaseTaskDetailsListViewModel.Parameter>(
                sidebarId,
                ct);
        }

        if (sidebarType == typeof(DeviceTaskSearchListModel))
        {
            await DoDisplayEntityDetailsAsync<DeviceTaskDetailsListViewModel, BaseTaskDetailsListViewModel.Parameter>(
                sidebarId, ct);
        }

        if (sidebarType == typeof(WorkTicketSearchListModel))
        {
            await DoDisplayEntityDetailsAsync<WorkTicketDetailsTabContainerViewModel,
                    WorkTicketDetailsTabContainerViewModel.Parameter>(sidebarId,
                ct);
        }

        if (sidebarType == typeof(LocationSearchListModel))
        {
            await DoDisplayEntityDetailsAsync<LocationDetailsContainerViewModel,
                LocationDetailsContainerViewModel.Parameter>(sidebarId, ct);
        }

        // Recorded after navigation, so GetSelectedIndex and the saved SidebarItem reflect the
        // result now shown.
        selectedEntity = (sidebarType, sidebarId);

        // Before the first view creation or filtering, the selection is kept but not saved.
        if (!initialized || !Loaded)
        {
            return;
        }

        SaveScreenState();
    }

    /// <summary>
    /// Opens the details in the RightFrame frame, with duplicate view models allowed and the search
    /// history back stack attached. An id of 0 throws.
    /// </summary>
    private Task DoDisplayEntityDetailsAsync<TViewModel, TParameter>(long id, CancellationToken ct)
        where TViewModel : IViewModelWithParameter<TParameter>
        where TParameter : SearchableViewModelBackStackParameter, new() =>
        id != 0
            ? Navigator.Navigate<TViewModel, TParameter>(new TParameter
                {
                    EntityId = id,
                    BackStack = Navigator.GetSearchHistoryBackStack()
                },
                ViewPresenterOptionsProvider.GetOptions("RightFrame", null, DuplicateViewModelPolicy.Allow), ct)
            : throw new ArgumentNullException(nameof(id));

    /// <summary>
    /// An id of 0 throws. Unlike the other details views, this one is opened without a frame tag.
    /// </summary>
    private Task DoDisplayDeviceDetailsAsync(long id, CancellationToken ct)
    {
        if (id == 0)
        {
            throw new ArgumentNullException(nameof(id));
        }

        // When a drawing is open, the details get its ZoomToDevice as the zoom action. Otherwise
        // OnZoomHere stays null.
        var drawingViewModel = drawingNavigator.GetCurrentDrawingViewModel();

        var parameter = new DeviceDetailsContainerViewModel.Parameter
        {
            EntityId = id,
            BackStack = Navigator.GetSearchHistoryBackStack(),
            OnZoomHere = drawingViewModel != null ? drawingViewModel.ZoomToDevice : null
        };

        return Navigator.Navigate<DeviceDetailsContainerViewModel, DeviceDetailsContainerViewModel.Parameter>(
            parameter, ViewPresenterOptionsProvider.GetOptions(null, null, DuplicateViewModelPolicy.Allow), ct);
    }
}
