/*
 * A case list screen built on BaseCaseListViewModel that adds an exclusion of certain service
 * request categories and runs its queries through GetCaseListModelsAction.
 * ResolveCaseCategoryScopeAsync stores the ids from GetLotoSrCategoryIdsAsync, which
 * ExcludedSrCategoryIds then exposes. Queries built after that step leave those categories out;
 * before it, the set is empty. Paged loads and loads by id both use CreateCaseListModelsAction,
 * which copies the current filter, sort and search state into a new action.
 */
using System.Text;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.Maui.ApplicationModel;

namespace LordaLin.Imms.ViewModels;

public class CaseListViewModel(
    IHasUserSession hasUserSession,
    IDataActionExecutor dataActionExecutor,
    IViewModelNavigator navigator,
    IEventBus eventBus,
    IRecentScreenManager recentScreenManager,
    IFavoriteScreenManager favoriteScreenManager,
    ITimeZoneOffsetProvider timeZoneOffsetProvider,
    IDrawingSnapshotProvider drawingSnapshotProvider,
    IDataLoadExecutor dataLoadExecutor,
    IObjectSelectionManager objectSelectionManager,
    IVersionTracking versionTracking
) : BaseCaseListViewModel<CaseListViewModel.Parameter>(
    hasUserSession,
    dataActionExecutor,
    navigator,
    eventBus,
    recentScreenManager,
    favoriteScreenManager,
    timeZoneOffsetProvider,
    drawingSnapshotProvider,
    dataLoadExecutor,
    objectSelectionManager,
    versionTracking
)
{
    /// <summary>
    /// The collection expression builds a new empty set on each read, so this list sets no
    /// maintenance category types.
    /// </summary>
    protected override HashSet<MaintenanceCategoryType> CategoryTypes => [];
    /// <summary>
    /// Starts empty, so nothing is excluded until ResolveCaseCategoryScopeAsync runs.
    /// </summary>
    private HashSet<long> excludedLotoSrCategoryIds = [];

    protected override HashSet<long>? ExcludedSrCategoryIds => excludedLotoSrCategoryIds;

    protected override async Task ResolveCaseCategoryScopeAsync(DataContext dc, CancellationToken ct)
    {
        // Replaces the whole set rather than merging, so ids dropped from the source no longer
        // stay excluded.
        excludedLotoSrCategoryIds = await GetLotoSrCategoryIdsAsync(dc, ct);
    }

    protected override async Task<CaseListDataModel?> LoadCaseListAsync(DataContext dc, int page, ExportConfiguration? config, CancellationToken ct)
    {
        // The finally block resets this flag even when Execute throws or is cancelled, so the
        // loading state cannot stay stuck on.
        IsLoadingMore = true;
        try
        {
            var result = await CreateCaseListModelsAction(page, config).Execute(dc, ct);
            // A negative page returns the result without touching CurrentPage or CanLoadMore, so
            // it does not disturb the list's paging state.
            if (page < 0) return result;
            CurrentPage = page;
            // More pages are offered only when a full page came back. With PageSize 50, 50 rows
            // give true and 37 rows give false. A null result compares null to 50, which gives
            // false.
            CanLoadMore = result?.Models.Count == PageSize;
            return result;
        }
        finally
        {
            IsLoadingMore = false;
        }
    }

    protected override async Task<ICollection<CaseListModel>> LoadCaseListModelsByIdsAsync(DataContext dc, ISet<long> caseIds, CancellationToken ct)
    {
        // Page -1 and no export config, with the wanted ids copied into a new set. A null result
        // becomes an empty collection.
        var result = await CreateCaseListModelsAction(-1, null, caseIds).Execute(dc, ct);
        return result?.Models ?? [];
    }

    /// <summary>
    /// A secondary view always queries EntityGrouping.All and ignores the chosen grouping. Without
    /// a ScreenParameter, FilterByCurrentUserUpdates is false, and a null caseIds becomes an empty
    /// set.
    /// </summary>
    private GetCaseListModelsAction CreateCaseListModelsAction(int page, ExportConfiguration? config, ISet<long>? caseIds = null) => new(TimeZoneOffsetProvider, Logging.GetLogger<GetCaseListModelsAction>())
    {
        HasUserSession = HasUserSession,
        Grouping = IsSecondaryView ? EntityGrouping.All : Grouping,
        ContractIds = GetEffectiveContractIds(),
        ProductionCellTaskTemplateIds = ProductionCellTaskTemplateIds,
        SystemIds = SystemIds,
        LocationIds = LocationIds,
        SrCategoryIds = SrCategoryIds,
        ExcludedSrCategoryIds = ExcludedSrCategoryIds,
        SymptomIds = SymptomIds,
        CreatedDays = CreatedDays,
        CreatedDaysCustomDate = CreatedDaysCustomDate,
        UpdatedOnDays = UpdatedOnDays,
        UpdatedOnDaysCustomDate = UpdatedDaysCustomDate,
        SrStateIds = SrStateIds,
        PriorityIds = PriorityIds,
        AssigneeIds = AssigneeIds,
        DueDate = DueDate,
        SortItem = SortItem,
        SortAscending = SortAscending,
        SearchQuery = SearchQuery,
        Page = page,
        PageSize = PageSize,
        ExportConfig = config,
        FilterByCurrentUserUpdates = ScreenParameter?.FilterByCurrentUserUpdates ?? false,
        CaseIds = caseIds == null ? [] : new HashSet<long>(caseIds)
    };

    protected override string GenerateScreenName()
    {
        // The localized Cases text comes first, and the base name is appended directly with no
        // separator added here.
        var stringBuilder = new StringBuilder(AppResources.Cases);
        stringBuilder.Append(base.GenerateScreenName());
        return stringBuilder.ToString();
    }

    public class Parameter : BaseCaseListParameter
    {
        /// <summary>
        /// Equality also requires the other parameter to be this Parameter type, so a different
        /// BaseCaseListParameter subclass with the same filters is not equal.
        /// </summary>
        public override bool IsEqual(BaseScreenParameter? other, bool includeFilters = true, bool useLocalFilters = false) =>
            other is Parameter && base.IsEqual(other, includeFilters, useLocalFilters);
    }
}
