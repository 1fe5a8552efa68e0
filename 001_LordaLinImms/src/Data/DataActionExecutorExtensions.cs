using LordaLin.Imms.Utilities;
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Data;

/// <summary>
/// Provides extension methods for the <see cref="IDataActionExecutor"/> interface.
/// </summary>
public static class DataActionExecutorExtensions
{
    /// <summary>
    /// Executes an <see cref="IDataAction"/> asynchronously.
    /// </summary>
    /// <param name="executor">The data action executor.</param>
    /// <param name="action">The data action to execute.</param>
    /// <param name="ct">A cancellation token to cancel the operation.</param>
    /// <param name="filePath">The caller file path (provided by compiler).</param>
    /// <param name="lineNumber">The caller line number (provided by compiler).</param>
    public static Task Run(
        this IDataActionExecutor executor,
        IDataAction action,
        CancellationToken ct = default,
        [CallerFilePath] string filePath = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (executor is null) throw new ArgumentNullException(nameof(executor));
        if (action is null) throw new ArgumentNullException(nameof(action));
        return executor.Run(action.Execute, ct, filePath, lineNumber);
    }

    /// <summary>
    /// Executes an <see cref="IDataAction{TResult}"/> asynchronously.
    /// </summary>
    /// <typeparam name="TResult">The type of the result returned by the action.</typeparam>
    /// <param name="executor">The data action executor.</param>
    /// <param name="action">The data action to execute.</param>
    /// <param name="ct">A cancellation token to cancel the operation.</param>
    /// <param name="filePath">The caller file path (provided by compiler).</param>
    /// <param name="lineNumber">The caller line number (provided by compiler).</param>
    public static Task<TResult> Run<TResult>(
        this IDataActionExecutor executor,
        IDataAction<TResult> action,
        CancellationToken ct = default,
        [CallerFilePath] string filePath = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (executor is null) throw new ArgumentNullException(nameof(executor));
        if (action is null) throw new ArgumentNullException(nameof(action));
        return executor.Run(action.Execute, ct, filePath, lineNumber);
    }

    /// <summary>
    /// Cached variant of Run for a delegate. A later caller with the same key gets the cached task
    /// even if it passed a different action.
    /// </summary>
    public static Task<TResult> Run<TResult>(
        this IDataActionExecutor executor,
        Func<DataContext, CancellationToken, Task<TResult>> action,
        CacheSpec cacheSpec,
        CancellationToken ct = default,
        [CallerFilePath] string filePath = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (executor is null) throw new ArgumentNullException(nameof(executor));
        if (action is null) throw new ArgumentNullException(nameof(action));
        if (cacheSpec is null) throw new ArgumentNullException(nameof(cacheSpec));

        // The cache holds the task rather than the result, so concurrent callers with the same key
        // share one execution instead of each running the action. The token, file path and line
        // number come from whichever caller creates the entry.
        return cacheSpec.Cache.GetOrCreateAsyncLazy<TResult>(cacheSpec.Key,
        factory: entry =>
        {
            // Options are applied to the entry before the factory is returned, so expiry and size
            // rules are in place when the first run starts.
            cacheSpec.Options?.Invoke(entry);
            return () => executor.Run(action, ct, filePath, lineNumber);
        });
    }

    /// <summary>
    /// Cached variant of Run for an action object. The key alone decides reuse, so two different
    /// actions under one key share a result.
    /// </summary>
    public static Task<TResult> Run<TResult>(
        this IDataActionExecutor executor,
        IDataAction<TResult> action,
        CacheSpec cacheSpec,
        CancellationToken ct = default,
        [CallerFilePath] string filePath = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (executor is null) throw new ArgumentNullException(nameof(executor));
        if (action is null) throw new ArgumentNullException(nameof(action));
        if (cacheSpec is null) throw new ArgumentNullException(nameof(cacheSpec));

        return cacheSpec.Cache.GetOrCreateAsyncLazy<TResult>(cacheSpec.Key,
        factory: entry =>
        {
            cacheSpec.Options?.Invoke(entry);
            return () => executor.Run(action.Execute, ct, filePath, lineNumber);
        });
    }
}
