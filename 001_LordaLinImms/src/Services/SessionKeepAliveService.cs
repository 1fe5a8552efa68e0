/*
 * Keeps the user's session alive by testing authentication every ten minutes while the service
 * runs and the app is in the foreground. DoStart subscribes to the event bus and starts the timed
 * loop, background and foreground events stop and restart that loop, and DoStop undoes both.
 * executionCts, guarded by executionLock, marks the one active loop and is linked to StopToken, so
 * stopping the service also ends it. A failed test showing that the user must authenticate again
 * stops the service.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Services;

public class SessionKeepAliveService : BackgroundService, ISessionKeepAliveService
{
    private const NetworkActionType ActionType = NetworkActionType.NonInteractive;
    /// <summary>
    /// Matched without regard to case against the flattened exception message.
    /// </summary>
    private const string UserAuthenticationRequiredError = "401 Unauthorized";

    private readonly INetworkActionExecutor networkActionExecutor;
    private readonly IEventBus eventBus;
    private readonly IBackgroundMonitor backgroundMonitor;
    private readonly TimeProvider timeProvider;
    private readonly TimeSpan sessionKeepAliveTriggerTimeout;
    private readonly Lock executionLock;
    private CancellationTokenSource? executionCts;
    private IDisposable? eventBusSubscription;

    public SessionKeepAliveService(
        INetworkActionExecutor networkActionExecutor,
        IEventBus eventBus,
        IBackgroundMonitor backgroundMonitor,
        TimeProvider? timeProvider = null)
    {
        this.networkActionExecutor = networkActionExecutor ?? throw new ArgumentNullException(nameof(networkActionExecutor));
        this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
        this.backgroundMonitor = backgroundMonitor ?? throw new ArgumentNullException(nameof(backgroundMonitor));
        this.timeProvider = timeProvider ?? TimeProvider.System;

        sessionKeepAliveTriggerTimeout = TimeSpan.FromMinutes(10);
        executionLock = new Lock();
    }

    protected override Task DoStart(CancellationToken ct)
    {
        // The subscription routes background and foreground events to the handlers below.
        eventBusSubscription = eventBus.Subscribe(this);
        StartExecutionLoop();

        return Task.CompletedTask;
    }

    protected override Task DoStop(CancellationToken ct)
    {
        eventBusSubscription?.Dispose();
        eventBusSubscription = null;
        StopExecutionLoop();

        return Task.CompletedTask;
    }

    private async Task Execute(CancellationToken ct)
    {
        try
        {
            while (!ct.IsCancellationRequested)
            {
                // Waits first, so the first test runs a full interval after the loop starts; the
                // delay runs on timeProvider, which defaults to the system clock.
                await Task.Delay(sessionKeepAliveTriggerTimeout, timeProvider, ct);

                // Checked again after the wait, because the service may have stopped or the app
                // may have gone to the background meanwhile.
                if (IsRunning && !backgroundMonitor.IsInBackground())
                    await DoAttemptUserSessionKeepAliveAsync(ct);
            }
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // Expected during stop.
        }
    }

    private async Task DoAttemptUserSessionKeepAliveAsync(CancellationToken ct)
    {
        try
        {
            await networkActionExecutor.Run(static (_, client, ct) => client.Authentication.Test(ct), ActionType, ct);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // Expected during stop.
        }
        catch (Exception e)
        {
            string? errorMessage = e.FlattenException().Message;

            // The executor turns a 401 into UnauthorizedOperationCanceledException; the match is also
            // made on the flattened message text. An authentication failure stops the whole service,
            // and other errors are ignored so the loop continues.
            if (e is UnauthorizedOperationCanceledException || !string.IsNullOrWhiteSpace(errorMessage)
                    && errorMessage.Contains(UserAuthenticationRequiredError, StringComparison.InvariantCultureIgnoreCase))
                _ = Stop().RunAndForget(false);
        }
    }

    [Subscribe(EventHandlerType.Default)]
    private void OnEnterBackground(EnterBackgroundEvent @event)
    {
        Logger.LogInformation("App entered background - pausing session keep alive");
        StopExecutionLoop();
    }

    [Subscribe(EventHandlerType.Default)]
    private void OnEnterForeground(EnterForegroundEvent @event)
    {
        Logger.LogInformation("App entered foreground - resuming session keep alive");
        // The event itself says the app is in the foreground, so the monitor is not asked.
        StartExecutionLoop(true);
    }

    private void StartExecutionLoop(bool assumeForeground = false)
    {
        CancellationToken cancellationToken;

        using (executionLock.EnterScope())
        {
            // Only start if not in background
            if (!assumeForeground && backgroundMonitor.IsInBackground())
                return;

            // A token that is not cancelled means a loop is already running, so a second one is
            // not started.
            if (executionCts is { IsCancellationRequested: false })
                return;

            // A cancelled source left from before is disposed before it is replaced.
            executionCts?.Dispose();
            executionCts = CancellationTokenSource.CreateLinkedTokenSource(StopToken);
            cancellationToken = executionCts.Token;
        }

        _ = Execute(cancellationToken).RunAndForget(OnUnhandledException);
    }

    private void StopExecutionLoop()
    {
        CancellationTokenSource? cancellationTokenSource;

        // The source is taken out under the lock and cancelled outside it, so token callbacks
        // never run while the lock is held.
        using (executionLock.EnterScope())
        {
            cancellationTokenSource = executionCts;
            executionCts = null;
        }

        if (cancellationTokenSource == null)
            return;

        cancellationTokenSource.Cancel();
        cancellationTokenSource.Dispose();
    }
}
