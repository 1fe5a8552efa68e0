using LordaLin.Imms.Client;
using LordaLin.Imms.Data;

namespace LordaLin.Imms.Utilities;

/// <summary>
///     Set of extensions for <see cref="IEnumerable{T}" />
/// </summary>
public static class EnumerableExtensions
{
    /// <summary>
    ///     Executes an action on each item in the IEnumerable.
    /// </summary>
    /// <typeparam name="T">The type of object to execute the specified action on it.</typeparam>
    /// <param name="items">The IEnumerable instance of items.</param>
    /// <param name="action">The action to be executed on each item.</param>
    /// <exception cref="ArgumentNullException">Thrown when <paramref name="items" /> or <paramref name="action" /> is <see langword="null" />.</exception>
    public static void ForAll<T>(this IEnumerable<T> items, Action<T> action)
    {
        // Arguments are checked eagerly, so a null throws even when the sequence would never be
        // enumerated.
        if (items == null)
            throw new ArgumentNullException(nameof(items));

        if (action == null)
            throw new ArgumentNullException(nameof(action));

        // Items are processed in enumeration order; an exception from the action stops the loop
        // and leaves later items untouched.
        foreach (var item in items)
            action(item);
    }

    /// <summary>
    ///     Gets the ids of the IModelId object in the IEnumerable of IModelId objects.
    /// </summary>
    /// <param name="models">The IEnumerable instance of IModelId objects.</param>
    /// <returns>The ids of the models.</returns>
    /// <exception cref="ArgumentNullException">Thrown when <paramref name="models" /> is <see langword="null" />.</exception>
    public static IEnumerable<long> GetIds(this IEnumerable<IModelId> models)
    {
        // The null check runs at call time, but the projection is deferred, so the ids are read
        // only when the result is enumerated.
        if (models == null)
            throw new ArgumentNullException(nameof(models));

        // Duplicate ids are kept; use GetIdsSet to remove them.
        return models.Select(it => it.Id);
    }

    /// <summary>
    ///     Gets the ids of the DataEntity objects in the IEnumerable of DataEntity objects.
    /// </summary>
    /// <param name="dataEntities">The IEnumerable instance of DataEntity objects.</param>
    /// <returns>The ids of the data entities.</returns>
    /// <exception cref="ArgumentNullException">Thrown when <paramref name="dataEntities" /> is <see langword="null" />.</exception>
    public static IEnumerable<long> GetIds(this IEnumerable<DataEntity> dataEntities)
    {
        if (dataEntities == null)
            throw new ArgumentNullException(nameof(dataEntities));

        // Deferred like the model overload: entities are read only when the result is enumerated,
        // so changes made before then are reflected.
        return dataEntities.Select(it => it.Id);
    }


    /// <summary>
    ///     Gets a <see cref="HashSet{T}" /> of ids from the provided <see cref="IEnumerable{T}" />.
    /// </summary>
    /// <param name="models">The IEnumerable instance of IModelId objects.</param>
    /// <returns>A set of the ids of the models.</returns>
    public static HashSet<long> GetIdsSet(this IEnumerable<IModelId> models)
    {
        // Duplicates collapse, so the set's count can be smaller than the input count.
        return models.GetIds().ToHashSet();
    }


    /// <summary>
    ///     Gets a <see cref="HashSet{T}" /> of ids from the provided <see cref="IEnumerable{T}" />.
    /// </summary>
    /// <param name="dataEntities">The IEnumerable instance of DataEntity objects.</param>
    /// <returns>A set of the ids of the data entities.</returns>
    public static HashSet<long> GetIdsSet(this IEnumerable<DataEntity> dataEntities)
    {
        return dataEntities.GetIds().ToHashSet();
    }

    /// <summary>
    ///     Orders an IEnumerable sequence of values based on a specified key selector and a sorting direction,
    ///     and returns an IOrderedEnumerable collection.
    /// </summary>
    /// <param name="source">The IEnumerable sequence to be sorted.</param>
    /// <param name="keySelector">A function to extract the key for each element.</param>
    /// <param name="ascending">A boolean value indicating whether to sort in ascending order or descending order.</param>
    /// <typeparam name="T">The type of the elements in the source IEnumerable sequence.</typeparam>
    /// <typeparam name="TKey">The type of the key that represents the sorting criteria for each element.</typeparam>
    /// <returns>An IOrderedEnumerable collection containing the sorted elements.</returns>
    public static IOrderedEnumerable<T> OrderBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector, bool ascending)
    {
        // Passing a null comparer makes LINQ use Comparer<TKey>.Default.
        return source.OrderBy(keySelector, null, ascending);
    }


    /// <summary>
    ///     Orders the elements of an <see cref="IEnumerable{T}" /> in either ascending or descending order,
    ///     as specified, based on a provided key selector function and an optional key comparer.
    /// </summary>
    /// <param name="source">The source <see cref="IEnumerable{T}" /> to be ordered.</param>
    /// <param name="keySelector">The function to extract the key for each element.</param>
    /// <param name="comparer">The <see cref="IComparer{T}" /> to compare keys. If null, the default comparer is used.</param>
    /// <param name="ascending">A Boolean value that determines whether the ordering will be ascending (true) or descending (false).</param>
    /// <typeparam name="T">The type of the elements of the source collection.</typeparam>
    /// <typeparam name="TKey">The type of the keys used to order the elements.</typeparam>
    /// <exception cref="ArgumentNullException">
    ///     Thrown when <paramref name="source" /> or <paramref name="keySelector" /> is
    ///     <see langword="null" />.
    /// </exception>
    /// <returns>An IOrderedEnumerable instance that represents the ordered sequence.</returns>
    public static IOrderedEnumerable<T> OrderBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector, IComparer<TKey> comparer, bool ascending)
    {
        if (source == null)
            throw new ArgumentNullException(nameof(source));

        if (keySelector == null)
            throw new ArgumentNullException(nameof(keySelector));

        // Descending order is a separate LINQ call, not reversed keys, so the sort stays stable
        // within equal keys in either direction.
        return !ascending ? source.OrderByDescending(keySelector, comparer) : source.OrderBy(keySelector, comparer);
    }


    /// <summary>
    ///     Performs a subsequent ordering of the elements in a sequence based on a given key selector function and sorting
    ///     direction.
    /// </summary>
    /// <param name="source">The sequence of elements that have already been ordered.</param>
    /// <param name="keySelector">The function to extract the key for each element.</param>
    /// <param name="ascending">A Boolean value indicating whether the sort order is ascending.</param>
    /// <typeparam name="T">The type of the elements in the source sequence.</typeparam>
    /// <typeparam name="TKey">The type of the key returned by the key selector function.</typeparam>
    /// <returns>An IOrderedEnumerable representing the ordered sequence.</returns>
    public static IOrderedEnumerable<T> ThenBy<T, TKey>(this IOrderedEnumerable<T> source, Func<T, TKey> keySelector, bool ascending)
    {
        // A null comparer falls back to the default comparer for TKey.
        return source.ThenBy(keySelector, null, ascending);
    }


    /// <summary>
    ///     Performs an ordered enumeration of the elements in an <see cref="IEnumerable{T}" /> based on a specified key
    ///     selector, key comparer, and sort direction.
    /// </summary>
    /// <param name="source">The source sequence to perform ordering on.</param>
    /// <param name="keySelector">A function to extract the key for each element in the sequence.</param>
    /// <param name="comparer">An <see cref="IComparer{TKey}" /> to compare keys. If null, the default comparer for the key type is used.</param>
    /// <param name="ascending">A Boolean value indicating whether the sort order is ascending. If false, the sort order will be descending.</param>
    /// <typeparam name="T">The type of the elements in the source sequence.</typeparam>
    /// <typeparam name="TKey">The type of the key returned by the key selector.</typeparam>
    /// <returns>An ordered sequence of elements based on the specified key selector and sort direction.</returns>
    /// <exception cref="ArgumentNullException">
    ///     Thrown if the source sequence or key selector function is <see langword="null" />
    ///     .
    /// </exception>
    public static IOrderedEnumerable<T> ThenBy<T, TKey>(this IOrderedEnumerable<T> source, Func<T, TKey> keySelector, IComparer<TKey> comparer, bool ascending)
    {
        if (source == null)
            throw new ArgumentNullException(nameof(source));

        if (keySelector == null)
            throw new ArgumentNullException(nameof(keySelector));

        // This adds a secondary key to the existing ordering; earlier keys still take precedence
        // over this one.
        return !ascending ? source.ThenByDescending(keySelector, comparer) : source.ThenBy(keySelector, comparer);
    }
}
