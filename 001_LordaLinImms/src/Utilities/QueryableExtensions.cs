using global::LordaLin.Imms.Data;
using global::LordaLin.Imms.Data.Entities;
using global::LordaLin.Imms.Data.Extensions;
using global::System;
using global::System.Collections.Generic;
using global::System.Linq;
using global::System.Linq.Expressions;
using global::System.Reflection;
using global::System.Reflection.Metadata;
using global::System.Runtime.CompilerServices;
using global::System.Threading;
using global::System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace LordaLin.Imms.Utilities;

public static class QueryableExtensions
{
    /// <summary>
    /// Filters queryable results to a given {@link TEntity} where it {@link DataEntity.SyncStatus} contains;
    /// {@link DataSyncStatus.IsReference}.
    /// </summary>
    public static IQueryable<T> RefOnly<T>(this IQueryable<T> source) where T : DataEntity
    {
        // The predicate is built as an expression tree so that a LINQ provider can translate it
        // instead of running a compiled delegate.
        var parameter = Expression.Parameter(typeof(T), "it");

        // Expression: it.SyncStatus.HasFlag(DataSyncStatus.IsReference)
        var syncStatusProperty = Expression.Property(parameter, typeof(DataEntity).GetMethod("get_SyncStatus", Type.EmptyTypes)!);
        // Enum.HasFlag takes an Enum, so the constant is boxed through a Convert node to match its
        // parameter type.
        var hasFlagCall = Expression.Call(
            syncStatusProperty,
            typeof(Enum).GetMethod(nameof(Enum.HasFlag))!,
            Expression.Convert(Expression.Constant(DataSyncStatus.IsReference), typeof(Enum))
        );

        var lambda = Expression.Lambda<Func<T, bool>>(hasFlagCall, parameter);
        return source.Where(lambda);
    }

    /// <summary>
    /// Filters queryable results to a given {@link TEntity} where it <b>does not</b> {@link DataEntity.SyncStatus} contains;
    /// {@link DataSyncStatus.IsReference}.
    /// </summary>
    /// <param name="source">The source queryable collection of entities.</param>
    /// <typeparam name="T">The type of entity being queried, must derive from <see cref="DataEntity" />.</typeparam>
    /// <returns>A queryable collection of entities where the IsReference flag is unset.</returns>
    public static IQueryable<T> NonRefOnly<T>(this IQueryable<T> source) where T : DataEntity
    {
        // Same tree as RefOnly, wrapped in Not, so the two filters always partition the entities
        // on the IsReference flag.
        var parameter = Expression.Parameter(typeof(T), "it");

        // Expression: !it.SyncStatus.HasFlag(DataSyncStatus.IsReference)
        var syncStatusProperty = Expression.Property(parameter, typeof(DataEntity).GetMethod("get_SyncStatus", Type.EmptyTypes)!);
        var hasFlagCall = Expression.Call(
            syncStatusProperty,
            typeof(Enum).GetMethod(nameof(Enum.HasFlag))!,
            Expression.Convert(Expression.Constant(DataSyncStatus.IsReference), typeof(Enum))
        );

        // Negate the condition - find items where IsReference flag IS NOT set
        var negatedCondition = Expression.Not(hasFlagCall);
        var lambda = Expression.Lambda<Func<T, bool>>(negatedCondition, parameter);

        return source.Where(lambda);
    }

    /// <summary>
    /// Orders the elements of a sequence in ascending or descending order according to a key.
    /// </summary>
    /// <typeparam name="TSource">The type of the elements of <paramref name="source" />.</typeparam>
    /// <typeparam name="TKey">The type of the key returned by <paramref name="keySelector" />.</typeparam>
    /// <param name="source">A sequence of values to order.</param>
    /// <param name="keySelector">Function to extract a key from an element.</param>
    /// <param name="ascending">Indicates the order by ascending or descending.</param>
    /// <returns>An <see cref="IOrderedQueryable{T}" /> whose elements are sorted according to a key.</returns>
    public static IOrderedQueryable<TSource> OrderBy<TSource, TKey>(this IQueryable<TSource> source,
        Expression<Func<TSource, TKey>> keySelector,
        bool ascending)
    {
        // Lets a caller pick the direction with a runtime flag and still get an IOrderedQueryable
        // to chain ThenBy onto.
        return ascending ? source.OrderBy(keySelector) : source.OrderByDescending(keySelector);
    }

    /// <summary>
    /// Orders the elements of a sequence in ascending or descending order according to a key.
    /// </summary>
    /// <typeparam name="TSource">The type of the elements of <paramref name="source" />.</typeparam>
    /// <typeparam name="TKey">The type of the key returned by <paramref name="keySelector" />.</typeparam>
    /// <param name="source">A sequence of values to order.</param>
    /// <param name="keySelector">Function to extract a key from an element.</param>
    /// <param name="comparer">Comparer instance used to define the comparison logic between two KeySelector instance.</param>
    /// <param name="ascending">Indicates the order by ascending or descending.</param>
    /// <returns>An <see cref="IOrderedQueryable{T}" /> whose elements are sorted according to a key.</returns>
    public static IOrderedQueryable<TSource> OrderBy<TSource, TKey>(this IQueryable<TSource> source,
        Expression<Func<TSource, TKey>> keySelector,
        IComparer<TKey> comparer,
        bool ascending)
    {
        return ascending ? source.OrderBy(keySelector, comparer) : source.OrderByDescending(keySelector, comparer);
    }

    /// <summary>
    /// Performs a subsequent ordering of the elements in a sequence in ascending or descending order according to a key.
    /// </summary>
    /// <typeparam name="TSource">The type of the elements of <paramref name="source" />.</typeparam>
    /// <typeparam name="TKey">The type of the key returned by <paramref name="keySelector" />.</typeparam>
    /// <param name="source">A sequence of values to order.</param>
    /// <param name="keySelector">Function to extract a key from an element.</param>
    /// <param name="ascending">Indicates the order by ascending or descending.</param>
    /// <returns>An <see cref="IOrderedQueryable{T}" /> whose elements are sorted according to a key.</returns>
    public static IOrderedQueryable<TSource> ThenBy<TSource, TKey>(this IOrderedQueryable<TSource> source,
        Expression<Func<TSource, TKey>> keySelector,
        bool ascending)
    {
        return ascending ? source.ThenBy(keySelector) : source.ThenByDescending(keySelector);
    }

    /// <summary>
    /// Performs a subsequent ordering of the elements in a sequence in ascending or descending order according to a key.
    /// </summary>
    /// <typeparam name="TSource">The type of the elements of <paramref name="source" />.</typeparam>
    /// <typeparam name="TKey">The type of the key returned by <paramref name="keySelector" />.</typeparam>
    /// <param name="source">A sequence of values to order.</param>
    /// <param name="keySelector">Function to extract a key from an element.</param>
    /// <param name="comparer">Comparer instance used to define the comparison logic between two KeySelector instance.</param>
    /// <param name="ascending">Indicates the order by ascending or descending.</param>
    /// <returns>An <see cref="IOrderedQueryable{T}" /> whose elements are sorted according to a key.</returns>
    public static IOrderedQueryable<TSource> ThenBy<TSource, TKey>(this IOrderedQueryable<TSource> source,
        Expression<Func<TSource, TKey>> keySelector,
        IComparer<TKey> comparer,
        bool ascending)
    {
        return ascending ? source.ThenBy(keySelector, comparer) : source.ThenByDescending(keySelector, comparer);
    }

    public static async Task<ObservableHashSet<T>> ToObservableHashSetAsync<T>(this IQueryable<T> source,
        CancellationToken ct = default)
    {
        // The whole query is materialized as a list before the set is built, so all rows are
        // loaded into memory at once.
        var result = await source.ToListAsync(ct).ConfigureAwait(false);
        return result.ToObservableHashSet();
    }

    public static async Task<ObservableHashSet<T>> ToObservableHashSetAsync<T>(this IQueryable<T> source,
        IEqualityComparer<T> equalityComparer,
        CancellationToken ct = default)
    {
        var result = await source.ToListAsync(ct).ConfigureAwait(false);
        return result.ToObservableHashSet(equalityComparer);
    }
}
