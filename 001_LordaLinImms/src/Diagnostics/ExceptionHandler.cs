/*
 * Handles unhandled and ignored exceptions in one place. Install hooks the AppDomain and
 * unobserved-task events. Each report first goes to HandleException subscribers, which may mark it
 * handled. Otherwise it is logged as critical and passed to UnhandledException subscribers, and
 * the process ends unless the runtime is already terminating. The last report is kept so that the
 * same exception, or another with the same cause, is not processed twice.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.ExceptionServices;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Diagnostics;

public class ExceptionEventArgs : EventArgs {
    public Exception Exception { get; }

    public ExceptionEventArgs(Exception exception) {
        Exception = exception;
    }
}

public sealed class UnhandledExceptionEventArgs : ExceptionEventArgs {
    public bool Terminating { get; }
    public bool CanBeHandled { get; }
    public bool Handled { get; private set; }

    public UnhandledExceptionEventArgs(Exception exception, bool terminating, bool canBeHandled) : base(exception) {
        Terminating = terminating;
        CanBeHandled = canBeHandled;
    }

    /// <summary>
    /// Handled can be set only when CanBeHandled is true, and it is never cleared. The return value
    /// says whether the args are now handled.
    /// </summary>
    public bool TrySetHandled() {
        if (CanBeHandled) {
            Handled = true;
        }
        return Handled;
    }
}

public static class ExceptionHandler {
    public static event EventHandler<UnhandledExceptionEventArgs>? HandleException;
    public static event EventHandler<ExceptionEventArgs>? UnhandledException;
    public static event EventHandler<ExceptionEventArgs>? IgnoredException;

    /// <summary>
    /// Shared across threads, hence volatile. It is compared by reference to recognize repeated
    /// reports.
    /// </summary>
    private static volatile UnhandledExceptionEventArgs? lastUnhandledException;
    private static ILogger? log;
    /// <summary>
    /// Created on first use. If the logging factory throws or returns null, a debug-output logger
    /// is used instead and the failure is logged to it.
    /// </summary>
    private static ILogger Log => LazyInitializer.EnsureInitialized(ref log, () => {
        try {
            return (Logging.GetLogger(typeof(ExceptionHandler))) ??
                   throw new InvalidOperationException("Logger is null");
        }
        // To please static analyzer.
        // ReSharper disable once CatchAllClause
        catch (Exception ex) {
            var debugLogger = new Microsoft.Extensions.Logging.Debug.DebugLoggerProvider()
                .CreateLogger(typeof(ExceptionHandler).FullName ?? "ExceptionHandler");
            debugLogger.LogError(ex, "{Message}", ex.Message);
            return debugLogger;
        }
    });
    
    /// <summary>
    /// Suppress ignorable exceptions and does not throw for these exceptions to the unhandled exception handler.
    /// <para />
    /// Logs all exceptions as errors. 
    /// </summary>
    public static bool SuppressAllIgnorableExceptions { get; set; }

    public static void Install() {
        AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
        TaskScheduler.UnobservedTaskException += OnTaskException;
    }
    
    public static void Uninstall() {
        TaskScheduler.UnobservedTaskException -= OnTaskException;
        AppDomain.CurrentDomain.UnhandledException -= OnUnhandledException;
    }

    private static void OnUnhandledException(object? sender, System.UnhandledExceptionEventArgs args) {
        // Runtime-level exceptions are reported as not handleable, so HandleException subscribers
        // are skipped for them.
        OnUnhandledException((Exception)args.ExceptionObject, args.IsTerminating, false);
    }
    
    private static void OnTaskException(object? sender, UnobservedTaskExceptionEventArgs args) {
        if (!args.Observed) {
            // The exception is marked observed only when the report came back handled or
            // ignorable.
            if (OnUnhandledException(args.Exception, false)) {
                args.SetObserved();
            }
        }
    }

    public static bool OnUnhandledException(Exception e, bool terminating = false, bool canBeHandled = true) => 
        OnUnhandledException(new UnhandledExceptionEventArgs(e, terminating, canBeHandled));

    private static bool OnUnhandledException(UnhandledExceptionEventArgs args) {
        if (args.Exception == null) {
            return false;
        }
        var previous = lastUnhandledException;
        // A repeat of the exact same object takes over the earlier handled state and calls no
        // subscribers. When installed, this is also what happens when FailFast's rethrow comes
        // back through the AppDomain hook.
        if (previous != null && previous.Exception == args.Exception) {
            if (previous.Handled) {
                args.TrySetHandled();
            }
            return args.Handled;
        }
        lastUnhandledException = args;
        if (args.CanBeHandled) {
            try {
                HandleException?.Invoke(null, args);
                if (args.Handled) {
                    OnIgnoredException(args.Exception);
                    return true;
                }
            }
            // To please static analyzer.
            // ReSharper disable once CatchAllClause
            catch (Exception ex) {
                Log.LogError(ex, "{Message}", ex.Message);
            }
        }
        var cause = args.Exception.GetExceptionCause();
        // With SuppressAllIgnorableExceptions on, a handleable exception that no subscriber
        // handled is still logged as critical, but the method returns true instead of ending the
        // process.
        var isIgnorable = args.CanBeHandled && SuppressAllIgnorableExceptions; 
        // A different exception object with the same cause as the previous report is not logged or
        // passed on again.
        if (previous != null && previous.Exception.GetExceptionCause() == cause) {
            return isIgnorable;
        }
        Log.LogCritical(cause, "[Unhandled Exception] {Message}", cause.Message);
        if (isIgnorable) {
            return true;
        }
        try {
            UnhandledException?.Invoke(null, args);
        }
        // To please static analyzer.
        // ReSharper disable once CatchAllClause
        catch (Exception ex) {
            Log.LogError(ex, "{Message}", ex.Message);
        }
        // When the runtime is already terminating, the process is left to end on its own;
        // otherwise FailFast does not return.
        if (!args.Terminating) {
            FailFast(args.Exception);
        }
        return false;
    }

    public static void OnIgnoredException(this Exception e) {
        if (e is null) {
            return;
        }
        try {
            IgnoredException?.Invoke(null, new ExceptionEventArgs(e));
        }
        // To please static analyzer.
        // ReSharper disable once CatchAllClause
        catch (Exception ex) {
            Log.LogError(ex, "{Message}", ex.Message);
        }
        var cause = e.GetExceptionCause();
        Log.LogDebug(cause, "[Ignored Exception] {Message}", cause.Message);
    }
    
    /// <summary>
    /// Rethrows on a new thread with the original stack trace, so the exception surfaces as an
    /// unhandled thread exception. If that attempt throws here, logs are flushed again and
    /// Environment.FailFast ends the process.
    /// </summary>
    [DoesNotReturn]
    private static void FailFast(Exception e) {
        FlushLogs();
        try {
            var thread = new Thread((_) => {
                ExceptionDispatchInfo.Throw(e);
            });
            thread.Start();
            thread.Join();
        }
        catch {
            FlushLogs();
            Environment.FailFast(e.Message, e);
        }
    }
    
    /// <summary>
    /// Stops the registered Serilog sink, if any, then closes and flushes the global Serilog
    /// logger. A failure in either step is ignored so shutdown continues.
    /// </summary>
    private static void FlushLogs() {
        try {
            App.Services.GetService<ISerilogSink>()?.Stop();
        }
        catch {
            // ignored
        }
        try {
            Serilog.Log.CloseAndFlush();
        }
        catch {
            // ignored
        }
    }

    public static void SuppressOperationCanceledException() {
        // Each call adds another subscription; the Handled check makes the extra ones harmless.
        HandleException += (_, args) => {
            if (!args.Handled && args.Exception.GetExceptionCause() is OperationCanceledException) {
                args.TrySetHandled();
            }
        };
    }

    public static void Catch(Action action, Action<Exception>? handle = null) {
        handle ??= OnIgnoredException;
        try {
            action.Invoke();
        }
        catch (Exception ex) {
            handle.Invoke(ex);
        }
    }
}
