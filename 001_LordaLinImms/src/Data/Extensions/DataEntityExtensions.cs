namespace LordaLin.Imms.Data.Extensions;

using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;

/// <summary>Provides extensions for querying data entities.</summary>
public static class DataEntityExtensions
{
    /// <summary>Enables change-tracking on all queried data entities.</summary>
    /// <typeparam name="TEntity">The type of entity that the context holds.</typeparam>
    /// <param name="query">The source query.</param>
    /// <param name="type">The type of change-tracking to apply to this query.</param>
    /// <returns>A query sourced from the type entity model and using change-tracking.</returns>
    public static IQueryable<TEntity> WithChangeTrackingEnabled<TEntity>(this IQueryable<TEntity> query, ChangeTrackingType type)
        where TEntity : class
    {
        // Tracking returns the query unchanged, so it follows the context's default tracking
        // behavior rather than forcing tracking on. Enum values outside the three named members,
        // such as a cast integer, throw instead of silently falling back. Identity resolution
        // costs a per-query lookup but gives one instance per key when joins return the same row
        // repeatedly.
        return type switch
        {
            ChangeTrackingType.Tracking => query,
            ChangeTrackingType.NoTracking => query.AsNoTracking(),
            ChangeTrackingType.NoTrackingWithIdentityResolution => query.AsNoTrackingWithIdentityResolution(),
            _ => throw new ArgumentOutOfRangeException(nameof(type), type, null),
        };
    }

    /// <summary>Determines the type of change-tracking behavior a query should have.</summary>
    public enum ChangeTrackingType
    {
        /// <summary>The query will track changes.</summary>
        Tracking = 0,

        /// <summary>The query will not track any changes. Should only be used with query/view workflows.</summary>
        NoTracking,

        /// <summary>The query will not track any changes, but will resolve duplicate entity results.</summary>
        NoTrackingWithIdentityResolution
    }
}
