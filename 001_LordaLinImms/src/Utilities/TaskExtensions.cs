/*
 * Adds fire-and-forget and timeout helpers for tasks. Each exception helper attaches a
 * continuation that passes a faulted task's AggregateException to a handler and returns the
 * original task unchanged, so awaiting that task still throws. The bool overload chooses between
 * the ignore handler and the default unhandled-exception handler.
 */
using LordaLin.Imms.Diagnostics;

namespace LordaLin.Imms.Utilities;

public static class TaskExtensions
{
    public static Task RunAndForget(this Task task, bool ignoreExceptions = false) =>
        task.RunAndForget(ignoreExceptions ? ExceptionHandler.OnIgnoredException : DefaultExceptionHandler);

    /// <summary>
    /// The task is not awaited. Faults go to exceptionHandler; the same task is returned, and
    /// callers discard it.
    /// </summary>
    public static Task RunAndForget(this Task task, Action<Exception> exceptionHandler)
    {
        task.ConfigureAwait(false);
        return task.HandleExceptions(exceptionHandler);
    }

    public static Task IgnoreExceptions(this Task task) =>
        task.HandleExceptions(ExceptionHandler.OnIgnoredException);

    public static Task<T> IgnoreExceptions<T>(this Task<T> task) =>
        task.HandleExceptions(ExceptionHandler.OnIgnoredException);

    public static Task HandleExceptions(this Task task, Action<Exception>? exceptionHandler = null)
    {
        var handler = exceptionHandler ?? DefaultExceptionHandler;

        // The continuation runs whatever the outcome, but a canceled or successful task has no
        // Exception, so the handler is called only for faults.
        _ = task.ContinueWith(t =>
        {
            if (t.Exception is not null)
            {
                handler(t.Exception);
            }
        });

        return task;
    }

    public static Task<T> HandleExceptions<T>(this Task<T> task, Action<Exception>? exceptionHandler = null)
    {
        var handler = exceptionHandler ?? DefaultExceptionHandler;

        _ = task.ContinueWith(t =>
        {
            if (t.Exception is not null)
            {
                handler(t.Exception);
            }
        });

        return task;
    }

    public static async Task<TResult> TimeoutAfter<TResult>(this Task<TResult> task, TimeSpan timeout, string operation)
    {
        using var timeoutCancellationTokenSource = new CancellationTokenSource();

        // On timeout, TimeoutException is thrown while the original task keeps running; the
        // message shows only the minutes and seconds parts, so 90 seconds reads 01:30.
        if (await Task.WhenAny(task, Task.Delay(timeout, timeoutCancellationTokenSource.Token)) != task)
        {
            throw new TimeoutException($"{nameof(TimeoutAfter)}: The operation {operation} has timed out after {timeout:mm\\:ss}");
        }

        // Cancelling stops the pending delay once the task has won; awaiting the finished task
        // then returns its result or rethrows its exception.
        timeoutCancellationTokenSource.Cancel();
        return await task;
    }

    private static readonly Action<Exception> DefaultExceptionHandler = static e => ExceptionHandler.OnUnhandledException(e, false, true);
}
