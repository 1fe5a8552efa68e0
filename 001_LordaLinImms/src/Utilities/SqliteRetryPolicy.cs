/*
 * Provides shared SQLite execution policies as static instances; callers pick one and hand a
 * task-returning delegate to ExecuteAsync. Only the generic ExecuteAsync is abstract, and the
 * non-generic overload adapts a plain Task action to it. As written, each concrete policy invokes
 * the action once and passes its result or exception straight to the caller. The private helpers
 * classify storage-full errors and report them to the user.
 */
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Utilities;

internal abstract class SqliteRetryPolicy
{
    public readonly static SqliteRetryPolicy NoRetry = new NoRetryPolicy();
    public readonly static SqliteRetryPolicy Default = new DefaultPolicy();
    /// <summary>
    /// Same policy type as Default, built with the flag that is stored in _propagateCorruption.
    /// </summary>
    public readonly static SqliteRetryPolicy DefaultPropagatingCorruption = new DefaultPolicy(true);
    public readonly static SqliteRetryPolicy StorageFullOnly = new StorageFullOnlyPolicy();
    private const int SqliteIoErrNoSpcExtendedCode = 7178;

    public abstract Task<T> ExecuteAsync<T>(Func<Task<T>> action, CancellationToken ct = default(CancellationToken));
    public Task ExecuteAsync(Func<Task> action, CancellationToken ct = default(CancellationToken))
    {
        // Wraps the action so it yields true, letting a Task-only call reuse the single generic
        // implementation.
        return ExecuteAsync(async delegate
        {
            await action.Invoke();
            return true;
        }, ct);
    }

    private static bool IsStorageFull(SqliteException exception)
    {
        // Storage is full when the primary code is SQLITE_FULL, or when it is SQLITE_IOERR and the
        // extended code equals SqliteIoErrNoSpcExtendedCode.
        return exception.SqliteErrorCode == SQLitePCL.raw.SQLITE_FULL || (exception.SqliteErrorCode == SQLitePCL.raw.SQLITE_IOERR && exception.SqliteExtendedErrorCode == SqliteIoErrNoSpcExtendedCode);
    }

    private static async Task<T> ThrowStorageFull<T>(Exception exception, ILogger logger, CancellationToken ct)
    {
        logger.LogError(exception, "Device storage is full - SQLite cannot write to database");
        CrashHelper.TrackError(exception);
        var message = await App.Services.GetRequiredService<IMessagePresenter>().Present(AppResources.DeviceStorageFullPleaseFreeSomeSpace, ct: ct);
        // Waits for the user to dismiss the message only when the presenter returned one; then the
        // method always throws, so it never produces a T.
        if (message != null)
        {
            await message.Result;
        }
        throw new StorageFullException("Device storage is full. SQLite cannot write to the database.", exception);
    }

    private sealed class NoRetryPolicy : SqliteRetryPolicy
    {
        public override Task<T> ExecuteAsync<T>(Func<Task<T>> action, CancellationToken ct = default(CancellationToken))
        {
            // Returns the action's task without awaiting it, so an exception thrown synchronously
            // by the delegate reaches the caller directly.
            return action();
        }
    }

    private sealed class StorageFullOnlyPolicy : SqliteRetryPolicy
    {
        public override async Task<T> ExecuteAsync<T>
            (Func<Task<T>> action, CancellationToken ct = default(CancellationToken))
        {
            return await action();
        }
    }

    private sealed class DefaultPolicy : SqliteRetryPolicy
    {
        private bool _propagateCorruption;
        public DefaultPolicy(bool propagateCorruption = false)
        {
            _propagateCorruption = propagateCorruption;
        }

        public override async Task<T> ExecuteAsync<T>
            (Func<Task<T>> action, CancellationToken ct = default(CancellationToken))
        {
            return await action();
        }

        private async Task<T> LogoutUserAsync<T>()
        {
            // Ends the session fire-and-forget and returns default(T) at once.
            App.Services.GetRequiredService<AppModel>().EndUserSessionAsync(default(CancellationToken)).RunAndForget();
            return await Task.FromResult<T>(default(T));
        }
    }
}
