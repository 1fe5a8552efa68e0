namespace LordaLin.Imms.Utilities;

/// <summary>
/// Wrappers for command handlers: keep repeated taps from starting overlapping runs.
/// </summary>
public static class FuncDecorator
{
    /// <summary>
    /// While a run is in progress, a further call returns at once without starting another run.
    /// </summary>
    public static Func<CancellationToken, Task> SynchronizedTaskNoWait(this Func<CancellationToken, Task> func)
    {
        ArgumentNullException.ThrowIfNull(func);
        var running = 0;
        return async ct =>
        {
            if (Interlocked.CompareExchange(ref running, 1, 0) != 0)
                return;
            try
            {
                await func(ct).ConfigureAwait(false);
            }
            finally
            {
                Volatile.Write(ref running, 0);
            }
        };
    }

    /// <inheritdoc cref="SynchronizedTaskNoWait(Func{CancellationToken, Task})"/>
    public static Func<T, CancellationToken, Task> SynchronizedTaskNoWait<T>(this Func<T, CancellationToken, Task> func)
    {
        ArgumentNullException.ThrowIfNull(func);
        var running = 0;
        return async (arg, ct) =>
        {
            if (Interlocked.CompareExchange(ref running, 1, 0) != 0)
                return;
            try
            {
                await func(arg, ct).ConfigureAwait(false);
            }
            finally
            {
                Volatile.Write(ref running, 0);
            }
        };
    }

    /// <summary>
    /// The first call starts the task; later calls get the same task. A task that fails or is
    /// cancelled is forgotten, so the next call starts a new one.
    /// </summary>
    public static Func<CancellationToken, Task<T>> MemoizeTask<T>(this Func<CancellationToken, Task<T>> func)
    {
        ArgumentNullException.ThrowIfNull(func);
        var gate = new object();
        Task<T>? task = null;
        return ct =>
        {
            lock (gate)
            {
                if (task is null || task.IsFaulted || task.IsCanceled)
                    task = func(ct);
                return task;
            }
        };
    }
}
