/*
 * Lists maintenance cases in the Configuration category on top of the shared per-category case
 * list base. Before listing, it works out two sets of category ids: service request categories to
 * exclude, taken from the LOTO query, and manual case categories the current user may use under
 * visible contracts. The base reads both sets through the overridden properties. Created-date,
 * updated-date and grouping choices are stored in the user session under plans-and-permit keys.
 * States come from the selected category alone, or from the whole category scope when none is
 * chosen.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Maui.ApplicationModel;

namespace LordaLin.Imms.ViewModels;

public class PlansAndPermitsListViewModel(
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
    IVersionTracking versionTracking)
    : BasePerCategoryCaseListViewModel<PlansAndPermitsListViewModel.Parameter>(hasUserSession, dataActionExecutor, navigator, eventBus, recentScreenManager, favoriteScreenManager, timeZoneOffsetProvider, drawingSnapshotProvider, dataLoadExecutor, objectSelectionManager, versionTracking)
{
    /// <summary>
    /// A new set is built on every read, so callers that change it do not affect later reads.
    /// </summary>
    protected override HashSet<MaintenanceCategoryType> CategoryTypes => new() { MaintenanceCategoryType.Configuration };
    /// <summary>
    /// Both sets start empty and stay empty until ResolveCaseCategoryScopeAsync replaces them.
    /// </summary>
    private HashSet<long> excludedLotoSrCategoryIds = [];
    private HashSet<long> allowedManualCaseCategoryIds = [];

    protected override HashSet<long> ExcludedSrCategoryIds => excludedLotoSrCategoryIds;
    protected override ICollection<long> AllowedManualCaseCategoryIds => allowedManualCaseCategoryIds;

    public override Task Initialize(CancellationToken ct = default)
    {
        // Set before base initialization runs, so the base already sees the category list as
        // available.
        IsCategoryListAvailable = true;

        return base.Initialize(ct);
    }

    protected override async Task ResolveCaseCategoryScopeAsync(DataContext dc, CancellationToken ct)
    {
        // Fetched before the user check, so the exclusion holds even without a user and can also
        // be passed to the availability query below.
        excludedLotoSrCategoryIds = await GetLotoSrCategoryIdsAsync(dc, ct);

        var user = await UserQueries.GetUserAsync(dc, HasUserSession, ct);

        // Without a user, the allowed manual categories keep their previous value, which is empty
        // on the first run.
        if (user is null)
        {
            return;
        }

        var visibleContractIds = await ContractQueries.GetVisibleContractIdsAsync(dc, ct);

        allowedManualCaseCategoryIds = await CaseCategoryAvailabilityQuery.GetAvailableManualCaseCategoryIdsAsync(
            dc,
            user,
            visibleContractIds,
            CategoryTypes,
            null,
            excludedLotoSrCategoryIds,
            ct);
    }

    /// <summary>
    /// The base screen name is appended to the localized plans-and-permits title.
    /// </summary>
    protected override string GenerateScreenName() => AppResources.PlansAndPermits + base.GenerateScreenName();

    protected override void RestoreCustomCreatedDate() => CreatedDaysCustomDate = HasUserSession.GetPlansAndPermitListingCreatedCustomDateValue();

    protected override void SaveCustomCreatedDate(DateTime? customCreatedDate) => HasUserSession.SetPlansAndPermitListingCustomCreatedDateValue(customCreatedDate);

    protected override void RestoreCustomUpdatedOnDate() => UpdatedDaysCustomDate = HasUserSession.GetPlansAndPermitListingUpdatedCustomDateValue();

    protected override void SaveCustomUpdatedOnDate(DateTime? customUpdatedOnDate) => HasUserSession.SetPlansAndPermitListingCustomUpdatedDateValue(customUpdatedOnDate);

    protected override void RestoreGrouping() => Grouping = HasUserSession.GetPlansAndPermitListingGroupingValue();

    protected override void SaveGrouping(EntityGrouping grouping) => HasUserSession.SetPlansAndPermitListingGroupingValue(grouping);

    protected override bool IsGroupingSet() => HasUserSession.IsPlansAndPermitListingGroupingValueSet();

    protected override Task<IList<SRState>> GetStatesAsync(DataContext dc, CancellationToken ct)
    {
        // A selected category whose Id is 0 goes to the scope-wide query, the same as having no
        // selection.
        if (SelectedCategory is not null && SelectedCategory.Id != 0)
        {
            return CaseQueries.GetSrStatesAsync(
                dc,
                ContractIds,
                new HashSet<long> { SelectedCategory.Id },
                ct);
        }

        return QueryStatesAsync(
            dc,
            ContractIds,
            CategoryTypes,
            IncludedSrCategoryIds,
            ExcludedSrCategoryIds,
            ct);
    }

    public class Parameter : BaseCaseListParameter
    {
        /// <summary>
        /// Only another Parameter can be equal; the base then compares the shared fields and
        /// filters.
        /// </summary>
        public override bool IsEqual(BaseScreenParameter other, bool includeFilters = true, bool useLocalFilters = false) =>
            other is Parameter && base.IsEqual(other, includeFilters, useLocalFilters);
    }
}
