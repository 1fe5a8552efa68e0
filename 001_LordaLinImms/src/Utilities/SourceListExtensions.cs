using System.Linq;
using ReactiveUI;

namespace LordaLin.Imms.Utilities;

public static class SourceListExtensions
{
    public static void Set<T>(this SourceList<T> sourceList, IEnumerable<T> items)
    {
        sourceList.Edit(list =>
        {
            list.Clear();
            list.AddRange(items);
        });
    }

    /// <summary>
    /// Edits given to the updater are applied together in one Edit when it is disposed.
    /// </summary>
    public static DisposableTransactionalUpdater<T> CreateDisposableTransactionalUpdater<T>(this SourceList<T> sourceList) =>
        new(sourceList);

    /// <summary>
    /// Syncs from a refreshed query while keeping items already in the source list in place so DataGrid rows do not
    /// reorder on updates. Existing rows are replaced in place; deleted rows are removed.
    /// </summary>
    public static void SetPreservingCurrentOrder<T>(
        this SourceList<T> sourceList,
        IEnumerable<T> refreshedItems,
        ISet<long>? replacementIds = null) where T : IEntityListModel
    {
        ArgumentNullException.ThrowIfNull(sourceList);
        ArgumentNullException.ThrowIfNull(refreshedItems);

        // If the refresh has duplicate ids, only the first item per id is kept.
        var refreshedById = refreshedItems
            .GroupBy(it => it.Id)
            .ToDictionary(group => group.Key, group => group.First());

        // All changes happen in one Edit, so subscribers see a single changeset.
        sourceList.Edit(list =>
        {
            // Iterates backward so RemoveAt does not shift rows that are still to be visited.
            for (var i = list.Count - 1; i >= 0; i--)
            {
                var id = list[i].Id;
                // With no replacementIds, any row missing from the refresh is removed. With a set,
                // only the listed ids may be removed, and other rows stay as they are.
                var shouldRemove = replacementIds is null
                    ? !refreshedById.ContainsKey(id)
                    : replacementIds.Contains(id) && !refreshedById.ContainsKey(id);

                if (shouldRemove)
                    list.RemoveAt(i);
            }

            // Items are replaced in place to keep row positions. New ids in the refresh are never
            // added here.
            for (var i = 0; i < list.Count; i++)
            {
                var id = list[i].Id;

                if (replacementIds is not null && !replacementIds.Contains(id))
                    continue;

                if (refreshedById.TryGetValue(id, out var updated))
                    list[i] = updated;
            }
        });
    }

    /// <summary>
    /// Returns replacement IDs that are in the grid's current source list but missing from the refreshed result.
    /// </summary>
    public static HashSet<long> GetMissingReplacementIds<T>(
        this SourceList<T> sourceList,
        IEnumerable<T> refreshedItems,
        ISet<long> replacementIds) where T : IEntityListModel
    {
        ArgumentNullException.ThrowIfNull(sourceList);
        ArgumentNullException.ThrowIfNull(refreshedItems);

        if (replacementIds is null || replacementIds.Count is 0)
            return [];

        var refreshedIds = refreshedItems.Select(it => it.Id).ToHashSet();
        return sourceList.Items
            .Select(it => it.Id)
            .Where(replacementIds.Contains)
            .Where(id => !refreshedIds.Contains(id))
            .ToHashSet();
    }

    public static void BindOnMainThread<T>(
        this IObservableList<T> source,
        IObservableCollection<T> target,
        CompositeDisposable disposables)
    {
        // Changes are marshalled to the UI thread before Bind, because the bound collection feeds
        // the view.
        source.Connect()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Bind(target)
            .Subscribe()
            .DisposeWith(disposables);
    }
}
