/*
 * Builds the entries of a hierarchical location picker from EF Core queries run through
 * DataActionExecutor. Each listing first builds an IdTree of the locations under the current
 * parent that pass the disabled, reference-sync, category and contract filters, matched by
 * materialized path prefix. That tree then sets each shown item's child count and selection state.
 * Without search text the picker lists the direct children of ParentId. With search text it lists
 * matching descendants anywhere under ParentId, each carrying its full path name.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.ViewModels;

public sealed class LocationPickerListViewModel(IDataActionExecutor dataActionExecutor, IViewModelNavigator navigator, IAnalyticsManager analyticsManager)
    : ItemHierarchicalPickerListViewModel(dataActionExecutor, navigator, analyticsManager)
{
    /// <summary>
    /// Null when Context is not a LocationPickerContext, which turns off both the category and the
    /// contract filter below.
    /// </summary>
    private LocationPickerContext? LocationContext => Context as LocationPickerContext;

    private bool IsLocationCategorySet => LocationContext?.Category != null;

    /// <summary>
    /// A null or empty ContractIds list counts as unset, so no contract filter applies.
    /// </summary>
    private bool IsContractIdSet => (LocationContext?.ContractIds?.Count ?? 0) > 0;

    public override bool ShowSearch => true;

    /// <summary>
    /// Yields null when no location has the id ParentId.
    /// </summary>
    protected override async Task<string?> GetSelectedItemNameAsync(CancellationToken ct)
    {
        return await DataActionExecutor
            .Run(async (dc, ct) =>
            {
                return await dc.Set<Location>()
                    .Where(it => it.Id == ParentId)
                    .Select(it => it.Name)
                    .FirstOrDefaultAsync(ct);
            }, ct);
    }

    protected override SelectionSummary GetSelectionSummary(IdTree.DescendantRange range, EntityWithId entityWithId)
    {
        SelectionSummary summary = base.GetSelectionSummary(range, entityWithId);
        // In single-value mode an item is selected only if its own id is in SelectedIds. Otherwise
        // an item with no entries in the filtered tree (Count 0) counts as selected, and any other
        // item keeps the base result.
        summary = summary with { IsSelected = IsSingleValue ? SelectedIds.Contains(entityWithId.Id) : range.Count == 0 || summary.IsSelected };
        return summary;
    }

    protected override async Task<List<PickerItem>> GetPickerItemsAsync(CancellationToken ct)
    {
        return await DataActionExecutor
            .Run(async (dc, ct) =>
            {
                // The tree is built before the search branch, so both paths use the same filtered
                // hierarchy.
                IdTree idTree = await GetIdTreeAsync(dc, ParentId, ct);
                ct.ThrowIfCancellationRequested();

                if (!string.IsNullOrWhiteSpace(SearchText))
                    return await GetPickerItemsForSearchAsync(dc, idTree, ct);

                // These filters repeat those in GetHierarchyQueryAsync, so listed children agree
                // with the tree. In All mode every contract of a location must be in ContractIds,
                // so a location with no contracts passes. In Any mode at least one must be.
                var it = await dc.Set<Location>()
                    .AsNoTracking()
                    .Include(it => it.Children)
                    .Where(it => !it.Disabled)
                    .Where(it => !it.SyncStatus.HasFlag(DataSyncStatus.IsReference))
                    .Where(it => it.ParentId == ParentId)
                    .Where(it => !IsLocationCategorySet || it.Category == LocationContext!.Category)
                    .Where(it => !IsContractIdSet || (LocationContext!.LocationContractMustBeInAllContracts
                        ? it.Contracts.All(locationContract => LocationContext.ContractIds!.Contains(locationContract.ContractId))
                        : it.Contracts.Any(locationContract => LocationContext.ContractIds!.Contains(locationContract.ContractId))))
                    .OrderBy(it => it.Name)
                    .ToListAsync(ct);

                List<PickerItem> pickerItems = new List<PickerItem>(it.Count);

                foreach (Location location in it)
                {
                    ct.ThrowIfCancellationRequested();

                    var descendants = idTree.GetDescendantRange(location.Id);
                    PickerItem pickerItem = GetLocationPickerItem(descendants, location);
                    pickerItems.Add(pickerItem);

                    // A single-value parent that has children is followed by the extra item
                    // ItemForSubItems returns.
                    if (IsSingleValue && pickerItem.ChildrenCount > 0)
                        pickerItems.Add(pickerItem.ItemForSubItems());
                }

                return pickerItems;
            }, ct);
    }

    /// <summary>
    /// Rebuilds one item from fresh data. The input is returned unchanged when the location no
    /// longer exists. It is also returned unchanged when a search is active and the location has no
    /// tree entries and no name starting with SearchText.
    /// </summary>
    protected override async Task<PickerItem> GetPickerItemAsync(PickerItem pickerItem, CancellationToken ct)
    {
        return await DataActionExecutor
            .Run(async (dc, ct) =>
            {
                IdTree idTree = await GetIdTreeAsync(dc, ParentId, ct);
                ct.ThrowIfCancellationRequested();

                Location? location = await dc.Set<Location>()
                    .AsNoTracking()
                    .Include(it => it.Children)
                    .FirstOrDefaultAsync(it => it.Id == pickerItem.Id, ct);
                if (location == null)
                    return pickerItem;

                var descendants = idTree.GetDescendantRange(location.Id);
                if (string.IsNullOrEmpty(SearchText) || descendants.Count > 0 || (location.Name?.StartsWith(SearchText) ?? false))
                    return GetLocationPickerItem(descendants, location);

                return pickerItem;
            }, ct);
    }

    protected override Task<long?> GetParentIdAsync(long? id, CancellationToken ct)
    {
        return GetParentIdAsync<Location>(id, ct);
    }

    /// <summary>
    /// Only Disabled is checked here; the category and contract filters do not affect whether
    /// navigation is allowed.
    /// </summary>
    protected override async Task<bool> CanNavigateToIdAsync(long id, CancellationToken ct)
    {
        return await DataActionExecutor
            .Run((dc, ct) => dc.Set<Location>().AnyAsync(it => !it.Disabled && it.ParentId == id, ct), ct);
    }

    /// <summary>
    /// Returns null when parentId names no location, because the path lookup then yields null. A
    /// null parentId uses an empty prefix, which every path starts with. The parent passes its own
    /// prefix test, so it belongs to the result whenever it meets the other filters.
    /// </summary>
    private async Task<IQueryable<Location>?> GetHierarchyQueryAsync(DbContext dc, long? parentId, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var parentPath = parentId.HasValue
            ? await dc.Set<Location>()
                .Where(it => it.Id == parentId)
                .Select(it => it.MaterializedPath.Path)
                .FirstOrDefaultAsync(ct)
            : String.Empty;

        if (parentPath is null)
            return null;

        return dc.Set<Location>()
            .Where(it => !it.Disabled)
            .Where(it => !it.SyncStatus.HasFlag(DataSyncStatus.IsReference))
            .Where(it => it.MaterializedPath.Path.StartsWith(parentPath))
            .Where(it => !IsLocationCategorySet || it.Category == LocationContext!.Category)
            .Where(it => !IsContractIdSet || (LocationContext!.LocationContractMustBeInAllContracts
                ? it.Contracts.All(locationContract => LocationContext.ContractIds!.Contains(locationContract.ContractId))
                : it.Contracts.Any(locationContract => LocationContext.ContractIds!.Contains(locationContract.ContractId))));
    }

    /// <summary>
    /// An unknown parent gives IdTree.Empty, so every descendant range from it is empty.
    /// </summary>
    private async Task<IdTree> GetIdTreeAsync(DbContext dc, long? parentId, CancellationToken ct)
    {
        IQueryable<Location>? hierarchyQuery = await GetHierarchyQueryAsync(dc, parentId, ct);
        if (hierarchyQuery is null)
            return IdTree.Empty;

        var entries = await hierarchyQuery
            .Select(it => new IdTree.Entry(it.Id, it.ParentId, it.MaterializedPath.Path))
            .ToArrayAsync(ct);

        return new IdTree(entries);
    }

    /// <summary>
    /// Returns every filtered id under parentId, the parent included, or an empty set when the
    /// parent does not exist.
    /// </summary>
    protected override async Task<HashSet<long>?> GetSelectionIdsAsync(long? parentId, CancellationToken ct)
    {
        return await DataActionExecutor
            .Run(async (dc, ct) =>
            {
                IQueryable<Location>? hierarchyQuery = await GetHierarchyQueryAsync(dc, parentId, ct);
                if (hierarchyQuery is null)
                    return [];
                return await hierarchyQuery
                    .Select(it => it.Id)
                    .ToHashSetAsync(ct);
            }, ct);

    }

    private PickerItem GetLocationPickerItem(IdTree.DescendantRange descendants, Location location, bool forSearch = false)
    {
        SelectionSummary selectionSummary = GetSelectionSummary(descendants, location);
        // While searching, only children that appear in the filtered tree are counted.
        IEnumerable<Location> children = !string.IsNullOrWhiteSpace(SearchText) ? location.Children!.Where(it => descendants.Contains(it.Id)) : location.Children!;
        // The range appears to include the location itself. A range of 1 holding only its own id
        // gives 0, and a range of 4 gives 3.
        var childrenCount = descendants.Count == 1 && descendants.Contains(location.Id) ? 0 : descendants.Count - 1;

        // In search mode the child count and leaf test come from the tree count. Otherwise they
        // come from the direct Children filtered by IsValidItem. When IsOnlyLeafItemSelectable is
        // false, every item is selectable.
        return new PickerItem(
            location.Id,
            ResolvePickerItemName(location, selectionSummary, childrenCount),
            forSearch ? childrenCount : children.Count(IsValidItem),
            !IsOnlyLeafItemSelectable || (forSearch ? childrenCount == 0 : !location.Children!.Any(IsValidItem)),
            selectionSummary.IsSelected,
            selectionSummary.IsParentOnlySelected,
            selectionSummary.IsPartialSelected,
            IsSingleValue,
            false,
            forSearch ? location.FullPathName : null);
    }

    private async Task<List<PickerItem>> GetPickerItemsForSearchAsync(DataContext dc, IdTree? idTree, CancellationToken ct)
    {
        // Null when there is no ParentId; the path filter below then short-circuits and never
        // reads it.
        var parentPath = ParentId.HasValue ? await dc.Set<Location>()
            .Where(it => it.Id == ParentId)
            .Select(it => it.MaterializedPath.Path)
            .FirstOrDefaultAsync(ct) : null;

        // Searches the whole subtree except the parent itself, using a LIKE pattern that matches
        // SearchText anywhere in the name.
        var query = dc.Set<Location>()
            .AsNoTracking()
            .Include(it => it.Children)
            .Where(it => !it.Disabled)
            .Where(it => !it.SyncStatus.HasFlag(DataSyncStatus.IsReference))
            .Where(it => !ParentId.HasValue || (it.Id != ParentId.Value && it.MaterializedPath.Path.StartsWith(parentPath!)))
            .Where(it => !IsLocationCategorySet || it.Category == LocationContext!.Category)
            .Where(it => !IsContractIdSet || (LocationContext!.LocationContractMustBeInAllContracts
                ? it.Contracts.All(locationContract => LocationContext.ContractIds!.Contains(locationContract.ContractId))
                : it.Contracts.Any(locationContract => LocationContext.ContractIds!.Contains(locationContract.ContractId))))
            .Where(it => EF.Functions.Like(it.Name, string.Format("%{0}%", SearchText)))
            .OrderBy(it => it.Name);

        var it = await query.ToListAsync(ct);
        List<PickerItem> pickerItems = new List<PickerItem>();

        foreach (Location location in it)
        {
            // A null tree or an id outside it gives an empty range, and that location is dropped
            // from the results.
            var descendants = idTree?.GetDescendantRange(location.Id) ?? default;
            if (descendants.Count == 0)
                continue;

            // Replaces a null Children collection with an empty one, because GetLocationPickerItem
            // dereferences Children with the null-forgiving operator.
            if (location.Children == null)
                location.Children = [];

            var pickerItem = GetLocationPickerItem(descendants, location, true);

            pickerItems.Add(pickerItem);

            if (IsSingleValue && pickerItem.ChildrenCount > 0)
                pickerItems.Add(pickerItem.ItemForSubItems());
        }

        return pickerItems;
    }
}
