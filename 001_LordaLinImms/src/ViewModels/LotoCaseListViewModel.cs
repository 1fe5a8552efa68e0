using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

/// <inheritdoc />
/// <summary>
/// Lista zgłoszeń ograniczona do kategorii LOTO.
/// </summary>
public partial class LotoCaseListViewModel
        : BasePerCategoryCaseListViewModel<LotoCaseListViewModel.Parameter>
{
    /// <summary>
    ///     Sztywno ustalony tytuł tego widoku.
    /// </summary>
    public const string Title = "LOTO";

    private HashSet<long> lotoSrCategoryIds = new();
    /// <summary>
    /// Fallback category scope holding only -1, used by IncludedSrCategoryIds while
    /// lotoSrCategoryIds is empty.
    /// </summary>
    private HashSet<long> placeholderCategoryIds = new() { -1 };

    public LotoCaseListViewModel(IHasUserSession hasUserSession,
        IDataActionExecutor dataActionExecutor,
        IViewModelNavigator navigator,
        IEventBus eventBus,
        IRecentScreenManager recentScreenManager,
        IFavoriteScreenManager favoriteScreenManager,
        ITimeZoneOffsetProvider timeZoneOffsetProvider,
        IDrawingSnapshotProvider drawingSnapshotProvider,
        IDataLoadExecutor dataLoadExecutor,
        IObjectSelectionManager objectSelectionManager,
        Microsoft.Maui.ApplicationModel.IVersionTracking versionTracking)
        : base(hasUserSession,
            dataActionExecutor,
            navigator,
            eventBus,
            recentScreenManager,
            favoriteScreenManager,
            timeZoneOffsetProvider,
            drawingSnapshotProvider,
            dataLoadExecutor,
            objectSelectionManager,
            versionTracking)
    {
    }

    protected override HashSet<MaintenanceCategoryType>
        CategoryTypes =>
        [MaintenanceCategoryType.Configuration];

    /// <summary>
    /// When no LOTO categories were resolved, the placeholder set holding -1 is used instead of an
    /// empty set, so an empty scope is never passed on as the category filter.
    /// </summary>
    protected override HashSet<long> IncludedSrCategoryIds =>
        lotoSrCategoryIds.Count == 0 ? placeholderCategoryIds : lotoSrCategoryIds;

    /// <summary>
    /// Without a screen parameter, ownership defaults to created, assigned or watched cases.
    /// </summary>
    protected override LotoMyCaseOwnershipMode LotoMyCaseOwnership =>
        ScreenParameter?.MyCaseOwnershipMode ?? LotoMyCaseOwnershipMode.CreatedAssignedOrWatched;

    protected override ICollection<long> AllowedManualCaseCategoryIds => lotoSrCategoryIds;

    public override bool ShowCategoryFilter => true;

    protected override async Task ResolveCaseCategoryScopeAsync(
        DataContext dc,
        CancellationToken ct)
        => lotoSrCategoryIds = await GetLotoSrCategoryIdsAsync(dc, ct);

    /// <summary>
    /// The All ownership mode groups everything by default; any other mode starts on My.
    /// </summary>
    protected override EntityGrouping GetDefaultGrouping(User user)
        => LotoMyCaseOwnership == LotoMyCaseOwnershipMode.CreatedAssignedOrWatched
            ? EntityGrouping.All
            : EntityGrouping.My;

    protected override string GenerateScreenName()
    {
        // The screen name is the title followed by the base name.
        var name = new System.Text.StringBuilder(Title);
        name.Append(base.GenerateScreenName());

        return name.ToString();
    }

    protected override void RestoreCustomCreatedDate() =>
        CreatedDaysCustomDate = HasUserSession.GetLotoCaseListingCreatedCustomDateValue();

    protected override void SaveCustomCreatedDate(DateTime? customCreatedDate) =>
        HasUserSession.SetLotoCaseListingCustomCreatedDateValue(customCreatedDate);

    protected override void RestoreCustomUpdatedOnDate() =>
        UpdatedDaysCustomDate = HasUserSession.GetLotoCaseListingUpdatedCustomDateValue();

    protected override void SaveCustomUpdatedOnDate(DateTime? customUpdatedOnDate) =>
        HasUserSession.SetLotoCaseListingCustomUpdatedDateValue(customUpdatedOnDate);

    protected override void RestoreGrouping() =>
        Grouping = HasUserSession.GetLotoCaseListingGroupingValue();

    protected override void SaveGrouping(EntityGrouping grouping) =>
        HasUserSession.SetLotoCaseListingGroupingValue(grouping);

    protected override bool IsGroupingSet() => HasUserSession.IsLotoCaseListingGroupingValueSet();

    protected override async Task RestoreFiltersFromParameterAsync(
        DataContext dc,
        CancellationToken ct)
    {
        await base.RestoreFiltersFromParameterAsync(dc, ct);

        // Restored filters may hold categories outside the LOTO scope; they are dropped here, and
        // a parameter category outside the scope is cleared.
        SrCategoryIds.IntersectWith(lotoSrCategoryIds);
        if (ScreenParameter.CategoryId.HasValue
            && !lotoSrCategoryIds.Contains(ScreenParameter.CategoryId.Value))
        {
            ScreenParameter.CategoryId = null;
        }

        // Trimming runs before the buttons are refreshed, so the buttons reflect only the trimmed
        // filters.
        await TrimRestoredFiltersToLotoScopeAsync(dc, ct);
        await UpdateAllButtonsAsync(dc, ct);
    }

    protected override async Task<HashSet<long>> GetCaseListContractIdsAsync(
        DataContext dc,
        CancellationToken ct)
    {
        // Jeżeli nie wybrano kontraktów, pobierz wszystkie widoczne kontrakty.
        var contractIds = GetEffectiveContractIds();

        // An empty contract selection means all visible contracts.
        return contractIds.Count == 0
            ? await ContractQueries.GetVisibleContractIdsAsync(dc, ct)
            : contractIds;
    }

    /// <summary>
    /// True when the parameter has no contract filter, the filter is empty, or no contracts are
    /// selected.
    /// </summary>
    protected override bool ScopeTotalCountToCaseListContractIds =>
        ScreenParameter?.Filters.TryGetValue(nameof(Contract), out var contractFilter) != true
        || contractFilter.Count == 0
        || ContractIds.Count == 0;

    private async Task TrimRestoredFiltersToLotoScopeAsync(
        DataContext dc,
        CancellationToken ct)
    {
        // Keeps only states, priorities and assignees the LOTO-scoped pickers can offer, using the
        // effective contract ids.
        SrStateIds.IntersectWith((await GetStatesAsync(dc, ct)).Select(state => state.Id));

        PriorityIds.IntersectWith((await GetPrioritiesAsync(dc, GetEffectiveContractIds(), ct))
            .Select(priority => priority.Id));

        AssigneeIds.IntersectWith(
            (await GetAssigneePickerItemsAsync(dc, GetEffectiveContractIds(), ct))
            .Select(assignee => assignee.Id));
    }

    protected override async Task<List<ItemPickerListViewModel.PickerItem>>
        GetSrCategoryPickerItemsAsync(DataContext dc, CancellationToken ct = default)
    {
        var categoryChunks = new List<HashSet<long>>();
        var categoryIds = lotoSrCategoryIds;

        // Splits the ids into chunks of at most 1000 per query, e.g. 2500 ids give chunks of 1000,
        // 1000 and 500.
        for (var i = 0; i < categoryIds.Count; i += 1000)
        {
            categoryChunks.Add(categoryIds.Skip(i).Take(1000).ToHashSet());
        }

        var allCategories = new Dictionary<long, (string Name, int? Order)>();
        foreach (var categoryChunk in categoryChunks)
        {
            var categories = await dc.SrCategories.AsNoTrackingWithIdentityResolution()
                .Where(category => categoryChunk.Any(
                    categoryId => categoryId == category.Id))
                .Select(category => new
                {
                    category.Id,
                    category.Name,
                    category.Order
                })
                .ToListAsync(ct);

            foreach (var category in categories)
            {
                // Keyed by id, so a category returned by more than one chunk appears once in the
                // picker.
                allCategories[category.Id] = (category.Name, category.Order);
            }
        }

        return allCategories
            .Select(pair => new
            {
                Id = pair.Key,
                pair.Value.Name,
                pair.Value.Order
            })
            .OrderBy(category => category.Order)
            .ThenBy(category => category.Name)
            .Select(category => new ItemPickerListViewModel.PickerItem(category.Id, category.Name))
            .ToList();
    }

    protected override async Task<IList<SRState>> GetStatesAsync(
        DataContext dc,
        CancellationToken ct = default)
    {
        return await CaseQueries.GetSrStatesAsync(
            dc,
            GetEffectiveContractIds(),
            IncludedSrCategoryIds,
            ct);
    }

#if LOTO_ASSIGNEE_COPY // other version: CaseAccess, safety restrictions, case leaders and Deleted users are in no entity here; the base class's assignee picker serves this list
    protected override async Task<List<ItemPickerListViewModel.PickerItem>>
        GetAssigneePickerItemsAsync(
            DbContext dc,
            ICollection<long> contractIds,
            CancellationToken ct = default)
    {
        var categoryChunks = new List<HashSet<long>>();

        // Chunks IncludedSrCategoryIds rather than lotoSrCategoryIds, so with an empty LOTO scope
        // the query still runs once with the -1 placeholder.
        for (var i = 0; i < IncludedSrCategoryIds.Count; i += 1000)
        {
            categoryChunks.Add(IncludedSrCategoryIds.Skip(i).Take(1000).ToHashSet());
        }

        var matchingUserIds = new HashSet<long>();
        foreach (var categoryChunk in categoryChunks)
        {
            var categoryUserIds = await dc
                .Set<CaseAccess>()
                .Where(access => access.Deleted == null)
                .Where(access => access.Entity == CaseAccessEntityType.Contract)
                .Where(access => (access.Flags & CaseAccess.FlagNotifiedBySecurityDesk) == 0)
                .Where(access => contractIds.Contains(access.EntityId))
                .SelectMany(access => access.SafetyRestriction
                    .SrCategories
                    .Where(category => category.Deleted == null)
                    .Where(category => categoryChunk.Any(
                        categoryId => categoryId == category.Id))
                    .Where(category
                        => !category.NotifyBySecurityDeskUponCaseCreation
                           && !category.NotifyBySecurityDeskUponCaseUpdate)
                    .SelectMany(category => category.CaseLeaders)
                    .Where(leader => leader.Deleted == null)
                    .Where(leader => leader.LeaderPersonId == access.PersonId
                                     || leader.LeaderTeamId == access.PersonId
                                     || leader.LeaderGroupId == access.PersonId)
                    .Select(leader => leader.LeaderPersonId))
                .ToListAsync(ct);

            matchingUserIds.UnionWith(categoryUserIds);
        }

        var users = await dc.Set<User>().AsNoTrackingWithIdentityResolution()
            .Include(user => user.Permissions)
            .Where(user => user.Deleted == null)
            .OrderBy(user => user.FirstName).ThenBy(user => user.LastName)
            .ThenBy(user => user.Deleted == null).ThenBy(user => user.Id)
            .ToListAsync(ct);

        // Users are loaded and sorted first, then filtered in memory to the matching ids and to
        // the assignable permission for the given contracts.
        return users
            .Where(user => matchingUserIds.Contains(user.Id))
            .Where(user => user.Permissions.Any(
                UserExtensions.GetHasPermissionPredicate(
                    PermissionTypes.CaseCanBeAssigned,
                    PermissionMode.Read,
                    contractIds)))
            .Select(user => new ItemPickerListViewModel.PickerItem(user.Id, user.FullName))
            .ToList();
    }
#endif

    public partial class Parameter : BaseCaseListParameter
    {
        [Reactive]
        [DataMember]
        private LotoMyCaseOwnershipMode myCaseOwnershipMode =
            LotoMyCaseOwnershipMode.CreatedAssignedOrWatched;

        public override bool IsEqual(
            BaseScreenParameter other,
            bool includeFilters = true,
            bool useLocalFilters = false)
        {
            if (!base.IsEqual(other, includeFilters, useLocalFilters))
            {
                return false;
            }

            // Ownership mode takes part in equality only after the base comparison succeeds, and
            // only against another Parameter.
            return other is Parameter parameter
                   && MyCaseOwnershipMode == parameter.MyCaseOwnershipMode;
        }
    }
}
