/*
 * Runs database work on the thread pool against a fresh data context, with at most three top-level
 * actions active at once. Both Run overloads wrap the caller's delegate in a closure. The closure
 * raises the starting and finished events, opens and disposes the context, and turns SQLite
 * corruption into a recovery prompt followed by DatabaseCorruptionException. RunDataAction applies
 * the gate. An async-local depth counter marks code already inside an action, so a nested Run
 * skips the gate instead of waiting for a slot its own caller holds.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Diagnostics;
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Data;

public sealed class AsyncDataActionExecutor : IDataActionExecutor
{
    /// <summary>
    /// Size of the semaphore. While three outer actions are running, a fourth waits in WaitAsync
    /// until one of them finishes.
    /// </summary>
    private const int MaxConcurrentDataActions = 3;

    private readonly IDataContextFactory contextFactory;
    private readonly SemaphoreSlim dataActionGate = new(MaxConcurrentDataActions, MaxConcurrentDataActions);
    /// <summary>
    /// Static and async-local, so each logical call flow has its own depth, shared across executor
    /// instances. Zero means the caller is not inside any data action.
    /// </summary>
    private static readonly AsyncLocal<int> DataActionDepth = new();

    public AsyncDataActionExecutor(IDataContextFactory contextFactory)
    {
        this.contextFactory = contextFactory ?? throw new ArgumentNullException(nameof(contextFactory));
    }

    public Task Run(Func<DataContext, CancellationToken, Task> action, CancellationToken ct = default(CancellationToken), [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
    {
        if (action == null) throw new ArgumentNullException(nameof(action));

        return RunDataAction(
            async () =>
            {
                string? connectionString = null;
                try
                {
                    // Raised inside the try, so DataActionFinished still fires if a handler or
                    // context creation throws.
                    DataActionStarting?.Invoke(this, new DataActionStartingEventArgs(action, filePath, lineNumber));
                    await using var dc = await contextFactory.NewDataContext(ct);
                    // Captured before the action runs so the corruption handler can hand it to the
                    // recovery presenter. It is still null if creating the context failed.
                    connectionString = dc.Database.GetDbConnection().ConnectionString;
                    await action(dc, ct);
                }
                catch (SqliteException ex) when (ex.SqliteErrorCode == SQLitePCL.raw.SQLITE_CORRUPT)
                {
                    // Only SQLITE_CORRUPT reaches this block, and other SqliteException codes pass
                    // through unchanged. The recovery UI is awaited before the wrapping exception
                    // is thrown.
                    var logger = Logging.GetLogger<AsyncDataActionExecutor>();
                    logger.LogCritical(ex, "Database corruption detected during action execution");

                    await DatabaseRecoveryPresenter.ShowAsync(connectionString, logger, ct);

                    throw new DatabaseCorruptionException("Database corruption detected", ex);
                }
                catch (SqliteException ex) when (ex.SqliteErrorCode == SQLitePCL.raw.SQLITE_BUSY)
                {
                    // Logged and rethrown with its original stack; this method does not retry.
                    Logging.GetLogger<AsyncDataActionExecutor>().LogWarning(ex, "Database busy, operation may need retry");
                    throw;
                }
                finally
                {
                    DataActionFinished?.Invoke(this, new DataActionFinishedEventArgs(action, null, filePath, lineNumber));
                }
            },
            ct);
    }

    public Task<TResult> Run<TResult>(Func<DataContext, CancellationToken, Task<TResult>> action, CancellationToken ct = default(CancellationToken), [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
    {
        if (action == null) throw new ArgumentNullException(nameof(action));

        return RunWithResult();

        async Task<TResult> RunWithResult()
        {
            // Stays default when the action throws, so DataActionFinished then receives default.
            TResult result = default!;

            await RunDataAction(
                async () =>
                {
                    string? connectionString = null;
                    try
                    {
                        DataActionStarting?.Invoke(this, new DataActionStartingEventArgs(action, filePath, lineNumber));
                        await using var dc = await contextFactory.NewDataContext(ct);
                        connectionString = dc.Database.GetDbConnection().ConnectionString;
                        result = await action(dc, ct);
                    }
                    catch (SqliteException ex) when (ex.SqliteErrorCode == SQLitePCL.raw.SQLITE_CORRUPT)
                    {
                        var logger = Logging.GetLogger<AsyncDataActionExecutor>();
                        logger.LogCritical(ex, "Database corruption detected during action execution");

                        await DatabaseRecoveryPresenter.ShowAsync(connectionString, logger, ct);

                        throw new DatabaseCorruptionException("Database corruption detected", ex);
                    }
                    catch (SqliteException ex) when (ex.SqliteErrorCode == SQLitePCL.raw.SQLITE_BUSY)
                    {
                        Logging.GetLogger<AsyncDataActionExecutor>().LogWarning(ex, "Database busy, operation may need retry");
                        throw;
                    }
                    finally
                    {
                        DataActionFinished?.Invoke(this, new DataActionFinishedEventArgs(action, result, filePath, lineNumber));
                    }
                },
                ct);

            return result;
        }
    }

    public event EventHandler<DataActionStartingEventArgs>? DataActionStarting;
    public event EventHandler<DataActionFinishedEventArgs>? DataActionFinished;

    private async Task RunDataAction(Func<Task> action, CancellationToken ct)
    {
        // Read on the caller's flow before Task.Run. A Run issued from inside an action sees a
        // depth of 1 or more and skips the semaphore. Otherwise, three callers holding every slot
        // while awaiting nested actions would wait forever.
        var shouldGate = DataActionDepth.Value == 0;
        if (shouldGate)
        {
            // Kept outside the try, so a wait that is canceled does not release a slot it never
            // acquired.
            await dataActionGate.WaitAsync(ct);
        }

        try
        {
            await Task.Run(async () =>
            {
                // Task.Run skips the delegate if ct is already canceled when the task is
                // scheduled. This check covers cancellation between scheduling and start.
                ct.ThrowIfCancellationRequested();
                var previousDepth = DataActionDepth.Value;
                // Set inside the pooled task so the value flows into the action's awaits, without
                // flowing back out to the caller. Example: the outer call raises the depth from 0
                // to 1, a nested call sees 1 and raises it to 2, then restores 1.
                DataActionDepth.Value = previousDepth + 1;
                try
                {
                    await action();
                }
                finally
                {
                    DataActionDepth.Value = previousDepth;
                }
            }, ct);
        }
        finally
        {
            if (shouldGate)
            {
                dataActionGate.Release();
            }
        }
    }
}
