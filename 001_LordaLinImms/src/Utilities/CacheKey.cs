using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Utilities;

/// <summary>
///     Provides methods for various application-wide cache keys.
/// </summary>
public static class CacheKey {
    /// <summary>
    ///     Get a cache key prefix based on the specified target type, and the model's controller, and action names.
    /// </summary>
    /// <param name="type">
    ///     The model type.
    /// </param>
    /// <param name="action">
    ///     The action name.
    /// </param>
    /// <returns>
    ///     The Session Memory Cache key.
    /// </returns>
    public static string For(Type type, string action)
        => $"{type.FullName}:{action}:";

    /// <summary>
    ///     Get a cache key based on the specified target type, and the model's controller, and action names, and the
    ///     specified identifier.
    /// </summary>
    /// <param name="type">
    ///     The model type.
    /// </param>
    /// <param name="action">
    ///     The action name.
    /// </param>
    /// <param name="id">
    ///     The model's identifier.
    /// </param>
    /// <returns>
    ///     The Session Memory Cache key.
    /// </returns>
    public static string For(Type type, string action, long id)
        => $"{type.FullName}:{action}:{id}";

    /// <summary>
    ///     Get a cache key based on the specified target type, and the model's controller, and action names, and the
    ///     specified identifiers.
    /// </summary>
    /// <param name="type">
    ///     The model type.
    /// </param>
    /// <param name="action">
    ///     The action name.
    /// </param>
    /// <param name="args">
    ///     The identifiers.
    /// </param>
    /// <returns>
    ///     The Session Memory Cache key.
    /// </returns>
    public static string For(Type type, string action, params object[] args)
        => $"{type.FullName}:{action}:{string.Join(':', args)}";

    /// <summary>
    ///     Get a cache key based on the specified target type, and the model's controller, and action names.
    /// </summary>
    /// <typeparam name="T">
    ///     The model type.
    /// </typeparam>
    /// <param name="action">
    ///     The action name.
    /// </param>
    /// <returns>
    ///     The Session Memory Cache key.
    /// </returns>
    public static string For<T>(string action)
        => For(typeof(T), action);

    /// <summary>
    ///     Get a cache key based on the specified target type, and the model's controller, and action names, and the
    ///     specified identifier.
    /// </summary>
    /// <typeparam name="T">
    ///     The model type.
    /// </typeparam>
    /// <param name="action">
    ///     The action name.
    /// </param>
    /// <param name="id">
    ///     The model's identifier.
    /// </param>
    /// <returns>
    ///     The Session Memory Cache key.
    /// </returns>
    public static string For<T>(string action, long id)
        => For(typeof(T), action, id);

    /// <summary>
    ///     Get a cache key based on the specified target type, and the model's controller, and action names, and the
    ///     specified identifiers.
    /// </summary>
    /// <typeparam name="T">
    ///     The model type.
    /// </typeparam>
    /// <param name="action">
    ///     The action name.
    /// </param>
    /// <param name="args">
    ///     The identifiers.
    /// </param>
    /// <returns>
    ///     The Session Memory Cache key.
    /// </returns>
    public static string For<T>(string action, params object[] args)
        => For(typeof(T), action, args);

    /// <summary>
    ///     Convert this queryable object to a unique string that can be used as a cache key referencing the result set.
    /// </summary>
    /// <param name="queryable">
    ///     The queryable object.
    /// </param>
    /// <returns>
    ///     A Session Memory Cache key referencing the result set.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    ///     <paramref name="queryable"/> is <see langword="null"/>.
    /// </exception>
    public static string GetCacheKey(this IQueryable queryable) {
        if (queryable is null)
            throw new ArgumentNullException(nameof(queryable));

        // The SQL text is hashed so keys stay short; two queries with identical generated SQL,
        // parameters included, share one key.
        return Convert.ToBase64String(
            SHA1.HashData(
                Encoding.UTF8.GetBytes(
                    queryable.ToQueryString()
                )
            )
        );
    }
}
