
/*
 * Supplies data for a hierarchical picker over enabled problem causes, one level at a time under
 * ParentId. The hierarchy is located by materialized path: GetHierarchyQueryAsync turns a parent
 * id into a path-prefix query over enabled rows. That query feeds both the IdTree used to compute
 * each item's selection state and GetSelectionIdsAsync. A list load fetches the current level's
 * enabled rows with their Children, then builds one picker item per row from that row's descendant
 * range. Single items are refreshed the same way. All data access runs through DataActionExecutor
 * with the caller's cancellation token.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;

using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.ViewModels;

public class ProblemCausePickerListViewModel : ItemHierarchicalPickerListViewModel
{
    public ProblemCausePickerListViewModel(IDataActionExecutor dataActionExecutor,
        IViewModelNavigator navigator,
        IAnalyticsManager analyticsManager)
        : base(dataActionExecutor, navigator, analyticsManager)
    {
    }

    protected override Task<string> GetSelectedItemNameAsync(CancellationToken ct)
    {
        // Name of the current parent row, or null when no row has that id.
        return DataActionExecutor.Run(async (dc, ct) => await dc.Set<ProblemCause>()
            .Where(it => it.Id == ParentId)
            .Select(it => it.Name)
            .FirstOrDefaultAsync(ct), ct);
    }

    protected override SelectionSummary GetSelectionSummary(IdTree.DescendantRange range, EntityWithId entityWithId)
    {
        var selectionSummary = base.GetSelectionSummary(range, entityWithId);
        // In single-value mode only an exact id match counts as selected; otherwise a node with an
        // empty descendant range is selected only when its own id is selected.
        return selectionSummary with
        {
            IsSelected = IsSingleValue ? SelectedIds.Contains(entityWithId.Id) : (range.Count == 0 ? SelectedIds.Contains(entityWithId.Id) : selectionSummary.IsSelected),
        };
    }

    /// <summary>
    /// Builds one picker row. Only children passing IsValidItem are counted, and in leaf-only mode
    /// a row with any valid child cannot be selected. For example, a cause with three children, two
    /// of them valid, shows a count of 2 and is not selectable when IsOnlyLeafItemSelectable is
    /// set.
    /// </summary>
    PickerItem GetProblemCausePickerItem(IdTree.DescendantRange descendants, ProblemCause problemCause)
    {
        var selectionSummary = GetSelectionSummary(descendants, problemCause);
        return new PickerItem(
            id: problemCause.Id,
            name: ResolvePickerItemName(problemCause, selectionSummary),
            childrenCount: problemCause.Children.Count(IsValidItem),
            canBeSelected: !IsOnlyLeafItemSelectable || !problemCause.Children.Any(IsValidItem),
            isSelected: selectionSummary.IsSelected,
            isParentOnlySelected: selectionSummary.IsParentOnlySelected,
            isPartialSelected: selectionSummary.IsPartialSelected, IsSingleValue);
    }

    protected override Task<List<PickerItem>> GetPickerItemsAsync(CancellationToken ct)
    {
        return DataActionExecutor.Run(async (dc, ct) =>
        {
            // The tree spans the whole subtree under ParentId, so descendant ranges can be looked
            // up for every row loaded at this level.
            var idTree = await GetIdTreeAsync(dc, ParentId, ct);
            ct.ThrowIfCancellationRequested();
            var its = await dc.Set<ProblemCause>()
                .Where(it => !it.Disabled && it.ParentId == ParentId)
                .OrderBy(it => it.Name)
                .Include(it => it.Children)
                .AsNoTracking()
                .ToListAsync(ct);
            // Rows failing HasFullRecordData are dropped after loading, so the list can be shorter
            // than the query result.
            return its.Where(it => it.HasFullRecordData())
                .Select(it => GetProblemCausePickerItem(idTree.GetDescendantRange(it.Id), it))
                .ToList();
        }, ct);
    }

    protected override Task<PickerItem> GetPickerItemAsync(PickerItem pickerItem, CancellationToken ct)
    {
        return DataActionExecutor.Run(async (dc, ct) =>
        {
            var idTree = await GetIdTreeAsync(dc, ParentId, ct);
            ct.ThrowIfCancellationRequested();
            var problemCause = await dc.Set<ProblemCause>()
                .Include(it => it.Children)
                .AsNoTracking()
                .FirstOrDefaultAsync(it => it.Id == pickerItem.Id, ct);
            // If the row no longer exists, the incoming item is returned unchanged instead of
            // failing.
            return problemCause is null
                ? pickerItem
                : GetProblemCausePickerItem(idTree.GetDescendantRange(problemCause.Id), problemCause);
        }, ct);
    }

    static async Task<IQueryable<ProblemCause>?> GetHierarchyQueryAsync(DbContext dc, long? parentId, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        // A null parentId uses an empty prefix, which StartsWith matches for every path, so all
        // enabled rows qualify. A parentId with no row gives a null path, and the method returns
        // null. The parent's own row matches its own path, so it is included.
        var parentPath = parentId is null
                ? string.Empty
                : await dc.Set<ProblemCause>()
                    .Where(it => it.Id == parentId)
                    .Select(it => it.MaterializedPath.Path)
                    .FirstOrDefaultAsync(ct);
        return parentPath is null
                ? null
                : dc.Set<ProblemCause>()
                    .Where(it => !it.Disabled && it.MaterializedPath.Path.StartsWith(parentPath));
    }

    static async Task<IdTree> GetIdTreeAsync(DbContext dc, long? parentId, CancellationToken ct)
    {
        var query = await GetHierarchyQueryAsync(dc, parentId, ct);
        // A missing parent yields IdTree.Empty instead of an exception.
        return query is null
            ? IdTree.Empty
            : new IdTree((await query
                .Select(it => new IdTree.Entry(it.Id, it.ParentId, it.MaterializedPath.Path)).ToArrayAsync(ct)));
    }

    protected override Task<HashSet<long>> GetSelectionIdsAsync(long? parentId, CancellationToken ct)
    {
        return DataActionExecutor.Run(async (dc, ct) =>
        {
            var query = await GetHierarchyQueryAsync(dc, parentId, ct);
            // The set includes the parent's own id as well as its descendants. A missing parent
            // gives an empty set.
            return query is null
                ? []
                : await query.Select(it => it.Id).ToHashSetAsync(ct);
        }, ct);
    }

    protected override Task<long?> GetParentIdAsync(long? id, CancellationToken ct)
    {
        return base.GetParentIdAsync<ProblemCause>(id, ct);
    }

    protected override Task<bool> CanNavigateToIdAsync(long id, CancellationToken ct)
    {
        // An id can be opened only if it has at least one enabled direct child. Disabled children
        // alone do not count.
        return DataActionExecutor.Run(async (dc, ct) => await dc.Set<ProblemCause>()
            .AnyAsync(it => !it.Disabled && it.ParentId == id, ct), ct);
    }
}
