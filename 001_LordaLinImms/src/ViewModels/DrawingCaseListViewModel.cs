using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.Serialization;
using Microsoft.Maui.ApplicationModel;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using SkiaSharp;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using DynamicData;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Represents the view model for displaying cases based on a selected area in the drawing.
/// </summary>
public partial class DrawingCaseListViewModel : BasePerCategoryCaseListViewModel<DrawingCaseListViewModel.Parameter>, IRightFrameLocallySearchableListViewModel
{
    private readonly IHasUserSession hasUserSession;
    private long selectedStatusId;
    private HashSet<long>? selectedSymptomIds;
    private Action<long, DrawingObjectType>? onItemSelected;


    [Reactive]
    private Segment? selectedSegment;

    private readonly SourceList<Segment> segments = new();
    public IObservableList<Segment> FilterSegments { get { return segments; } }
    public ReactiveCommand<string, Unit> SegmentFilterCommand { get; }

    // ReSharper disable NullableWarningSuppressionIsUsed
    /// <summary>
    /// Initializes a new instance of the DrawingCaseListViewModel class, which manages the display and filtering of case
    /// information associated with the Map drawing.
    /// </summary>
    /// <param name="hasUserSession">Provides access to the current user session for authentication and user-specific operations. Cannot be null.</param>
    /// <param name="dataActionExecutor">Executes data actions related to case management and retrieval. Cannot be null.</param>
    /// <param name="navigator">Handles navigation between views within the application. Cannot be null.</param>
    /// <param name="eventBus">Manages subscription and publishing of application events. Cannot be null.</param>
    /// <param name="recentScreenManager">Tracks recently accessed screens to support quick navigation. Cannot be null.</param>
    /// <param name="favoriteScreenManager">Manages user-favorited screens for quick access. Cannot be null.</param>
    /// <param name="timeZoneOffsetProvider">Supplies the current time zone offset for date and time calculations. Cannot be null.</param>
    /// <param name="drawingSnapshotProvider">Provides drawing snapshots associated with cases. Cannot be null.</param>
    /// <param name="dataLoadExecutor">Executes data loading operations for case data and related entities. Cannot be null.</param>
    /// <param name="objectSelectionManager">Tracks the identifiers of objects that this view model should mark as selected.</param>
    public DrawingCaseListViewModel(IHasUserSession hasUserSession,
                                    IDataActionExecutor dataActionExecutor,
                                    IViewModelNavigator navigator,
                                    IEventBus eventBus,
                                    IRecentScreenManager recentScreenManager,
                                    IFavoriteScreenManager favoriteScreenManager,
                                    ITimeZoneOffsetProvider timeZoneOffsetProvider,
                                    IDrawingSnapshotProvider drawingSnapshotProvider,
                                    IDataLoadExecutor dataLoadExecutor,
                                    IObjectSelectionManager objectSelectionManager,
                                    IVersionTracking versionTracking)
        : base(hasUserSession, dataActionExecutor, navigator, eventBus, recentScreenManager, favoriteScreenManager, timeZoneOffsetProvider, drawingSnapshotProvider, dataLoadExecutor, objectSelectionManager, versionTracking)
    {
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));

        SegmentFilterCommand = ReactiveCommand.Create<string>(UpdateFilter);
        Grouping = EntityGrouping.All;
    }

    #region Public Overrides

    protected override HashSet<MaintenanceCategoryType> CategoryTypes => [];

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);
        DrawingModel = parameter.DrawingModel;
        onItemSelected = parameter.OnItemSelected;

        // The viewport is stored as a plain tuple so that it can be persisted with the parameter,
        // and it is rebuilt as an SKRect here.
        if (parameter.LastViewport is (var left, var top, var right, var bottom))
            LastViewport = new SKRect(left, top, right, bottom);
    }

    protected override async Task InitializeViewModelAsync(DataContext dc, CancellationToken ct = default)
    {
        await base.InitializeViewModelAsync(dc, ct);

        // Ensure the ViewModel has a Selected Segment
        var selectedSegment = RestoreSelectedSegment() ?? FilterSegments.Items.FirstOrDefault();
        // Assigned only when it differs, so an unchanged selection raises no change notification.
        if (selectedSegment != null && selectedSegment != SelectedSegment)
            SelectedSegment = selectedSegment;
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        // Debounce the number of time we need to do the process to find cases in the new area the user selected.
        this.WhenAnyValue(vm => vm.LastViewport)
            .Throttle(TimeSpan.FromMilliseconds(50))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(UpdateVisibleCaseList)
            .DisposeWith(disposables);
    }

    protected override async Task<CaseListDataModel> LoadCaseListAsync(DataContext dc, int page, ExportConfiguration? config, CancellationToken ct)
    {
        // The state and symptom filters are re-read from the session store on every load. A value
        // set by OnCaseFilterDisplayEvent is therefore replaced by whatever is stored under these
        // keys. A state id of 0 means no state filter.
        selectedStatusId = hasUserSession.UserSession.Store.Get(key: "SelectedCaseFilterStateId", 0L);
        // A missing symptom entry becomes an empty set, so later code never sees null here and an
        // empty set means no symptom filter.
        selectedSymptomIds = hasUserSession.UserSession.Store.Get<HashSet<long>>("SelectedCaseFilterSymptomIds", null) ?? [];

        IsLoadingMore = true;

        try
        {
            var caseListModels =
                await CreateDrawingCaseListModelsAction(page, config).Execute(dc, ct);
            if (page < 0) return caseListModels;

            CurrentPage = page;
            // A full page of exactly 100 is taken to mean more may follow, so a final page of
            // exactly 100 leads to one more request that returns nothing. This 100 must stay equal
            // to PageSize in CreateDrawingCaseListModelsAction.
            CanLoadMore = caseListModels.Models.Count == PageSize;

            return caseListModels;
        }
        finally
        {
            IsLoadingMore = false;
        }
    }

    protected override async Task<ICollection<CaseListModel>> LoadCaseListModelsByIdsAsync(DataContext dc, ISet<long> caseIds, CancellationToken ct)
    {
        // Uses the same store keys and defaults as LoadCaseListAsync, so a refresh by ids filters
        // the same way as a paged load.
        selectedStatusId = hasUserSession.UserSession.Store.Get(key: "SelectedCaseFilterStateId", 0L);
        selectedSymptomIds = hasUserSession.UserSession.Store.Get<HashSet<long>>("SelectedCaseFilterSymptomIds", null) ?? [];

        // Page -1 together with an id set fetches those cases directly instead of a page.
        var caseListModels =
            await CreateDrawingCaseListModelsAction(-1, null, caseIds: caseIds).Execute(dc, ct);
        return caseListModels?.Models
               ?? ArraySegment<CaseListModel>.Empty;
    }

    private GetDrawingCaseListModelsAction CreateDrawingCaseListModelsAction(int page, ExportConfiguration? config, ISet<long>? caseIds = null)
    {
        return new GetDrawingCaseListModelsAction(TimeZoneOffsetProvider, Logging.GetLogger<GetDrawingCaseListModelsAction>())
                     {
                         DrawingModel = DrawingModel,
                         Page = page,
                         PageSize = PageSize,
                         CalculateSegments = !IsSecondaryView || !LastViewport.HasValue,
                         SegmentName = ScreenParameter?.SegmentName,
                         SelectedStatusId = selectedStatusId,
                         SelectedSymptomIds = selectedSymptomIds,
                         SearchQuery = SearchQuery,
                         CaseIds = caseIds?.ToHashSet() ?? [],
                         ExportConfig = config
                     };
    }

    protected override async Task<CaseListDataModel> DoFilterListAsync(DataContext dc, CancellationToken ct = default)
    {
        var result = await base.DoFilterListAsync(dc, ct);

        // When pins inside the viewport supplied the counts, the server segments are not applied,
        // so they do not overwrite the viewport counts.
        if (UpdateSegmentsForPinsInViewport()) return result;

        segments.Set(result?.Segments ?? []);
        SelectedSegment = RestoreSelectedSegment();

        return result;
    }

    protected override void UpdateVisibleCaseList(SKRect? viewport = null)
    {
        base.UpdateVisibleCaseList(viewport);
        UpdateSegmentsForPinsInViewport();
    }

    protected override async Task UpdateRecentScreenDataAsync(CancellationToken ct)
    {
        await base.UpdateRecentScreenDataAsync(ct);

        // The screen parameter is written only after initialization and loading, so an incomplete
        // state is not stored as recent.
        if (!Initialized || !Loaded) return;

        ScreenParameter.SegmentName = SelectedSegment?.Name;

        if (LastViewport is {} viewport)
            ScreenParameter.LastViewport = (viewport.Left, viewport.Top, viewport.Right, viewport.Bottom);
    }

    [Subscribe(EventHandlerType.Default)]
    private void OnCaseFilterDisplayEvent(CaseFilterDisplayEvent @event)
    {
        selectedStatusId = @event.CaseFilterListModel.SelectedStatusId;
        selectedSymptomIds = @event.CaseFilterListModel.SelectedSymptomIds;
        // The refresh is fire-and-forget and is cancelled through DisposeToken when the view model
        // is disposed.
        DataActionExecutor.Run(RefreshAsync, DisposeToken).RunAndForget(false);
    }

    protected override void OnCurrentEntityDetailsShown(long entityId)
    {
        // Reports the shown case back to the drawing. If no callback was passed, nothing happens.
        onItemSelected?.Invoke(entityId, DrawingObjectType.Case);
    }

    #endregion

    /// <summary>
    /// Restore the selected segment from the recently used screen parameter
    /// </summary>
    private Segment? RestoreSelectedSegment()
    {
        // A remembered name that no longer exists falls back to the first segment. With no
        // segments this returns null.
        return ScreenParameter?.SegmentName is not null
            ? FilterSegments.Items.FirstOrDefault(it => it.Name == ScreenParameter.SegmentName)
              ?? FilterSegments.Items.FirstOrDefault()
            : FilterSegments.Items.FirstOrDefault();
    }

    #region Segment - Tabs

    /// <summary>
    /// Filters the displayed segments based on the specified tab title and selects the corresponding segment if it
    /// exists.
    /// </summary>
    /// <param name="tabTitle">The title of the segment to select and display. Only segments whose titles match this value will be shown; if
    /// no match is found, no segment is selected.</param>
    private void UpdateFilter(string tabTitle)
    {
        // Tabs are matched by Title, which includes the current count, for example "Open (3)". A
        // title from before the last recount therefore finds no segment and clears the selection.
        var segment = FilterSegments.Items.FirstOrDefault(it => it.Title == tabTitle);

        // Selecting the tab that is already selected skips the refilter.
        if (segment == SelectedSegment)
            return;

        SelectedSegment = segment;

        if (ScreenParameter != null)
        {
            ScreenParameter.SegmentName = SelectedSegment?.Name;
        }

        FilterByCategory();
    }

    /// <summary>
    /// Determines whether any drawing pins are visible within the current viewport and updates the segment collection
    /// to reflect the count of open and closed cases.
    /// </summary>
    /// <returns>True if the segments were updated based on visible drawing pins within the viewport; otherwise, false.</returns>
    private bool UpdateSegmentsForPinsInViewport()
    {
        if (!IsSecondaryView) return false;

        if (DrawingModel?.DrawingPins is null) return false;
        if (LastViewport is not {} viewport) return false;

        var itemsInViewport =
            DrawingModel
                .DrawingPins
                .OfType<CaseDrawingPinModel>()
                .Where(it => viewport.Contains(new SKPoint(it.X, it.Y)));

        // 0 means any state. Pins without a state are dropped only when a specific state is
        // chosen.
        if (selectedStatusId != 0)
            itemsInViewport =
                itemsInViewport.Where(it => it.State != null && it.State.Id == selectedStatusId);

        // A pin passes when it shares at least one symptom with the selection. Pins with no
        // symptom list are excluded whenever any symptom is selected.
        if (selectedSymptomIds is {Count: > 0})
            itemsInViewport =
                itemsInViewport
                    .Where(it => it.SrSymptomIds != null && it.SrSymptomIds.Overlaps(selectedSymptomIds));

        // Materialized once so the filter chain is not evaluated again for each count.
        var itemsInViewportList = itemsInViewport.ToList();
        var openCount = itemsInViewportList.Count(it => it.IsOpen);

        // Closed is derived as total minus open, so 10 pins with 4 open show All (10), Open (4),
        // Closed (6). Name is what is persisted and matched on restore, while Title carries the
        // count shown.
        segments.Set([
            new Segment { Name = AppResources.All, Title = $"{AppResources.All} ({itemsInViewportList.Count})" },
            new Segment { Name = "Open", Title = $"{AppResources.Open} ({openCount})" },
            new Segment { Name = "Closed", Title = $"{AppResources.Closed} ({itemsInViewportList.Count - openCount})" }
        ]);

        // The segment list was just replaced, so the selection is re-resolved by name to keep the
        // same tab after a recount.
        SelectedSegment = RestoreSelectedSegment();
        return true;
    }

    #endregion

    public class Parameter : BaseCaseListParameter
    {
        /// <summary>
        /// The drawing and the callback exist only at runtime and are not serialized. A parameter
        /// restored from storage has them as null until SetParameter supplies new ones.
        /// </summary>
        [IgnoreDataMember]
        [System.Text.Json.Serialization.JsonIgnore]
        public DrawingModel? DrawingModel { get; set; }

        [IgnoreDataMember]
        [System.Text.Json.Serialization.JsonIgnore]
        public Action<long, DrawingObjectType>? OnItemSelected { get; set; }

        /// <summary>
        /// Only the viewport bounds are persisted, as left, top, right and bottom.
        /// </summary>
        [DataMember]
        public (float left, float top, float right, float bottom)? LastViewport { get; set; }
    }
}
