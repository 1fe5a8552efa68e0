using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Services
{
    /// <summary>
    /// Base for FIFO queues that must pause while the connection is not ready, and may reprocess
    /// after a transient connectivity gap.
    /// <para>
    /// Derived queues decide what «connected» means through <see cref="IsConnectionReady"/>.
    /// Suspension is driven by the <see cref="IBackgroundMonitor"/> lifecycle:
    /// while backgrounded, job admission and processing are paused and connectivity-refresh polling stops;
    /// when foregrounded, queued jobs run as soon as jobs and connectivity are both available.
    /// </para>
    /// </summary>
    /// <typeparam name="TJob">Enqueued work descriptor.</typeparam>
    /// <param name="networkStatusMonitor">Connectivity source. Must not be <c>null</c>.</param>
    /// <param name="eventBus">Restart signals. Must not be <c>null</c>.</param>
    /// <param name="backgroundMonitor">Foreground/background lifecycle source. Must not be <c>null</c>.</param>
    /// <param name="maxConcurrentJobs">Maximum parallel job executions.</param>
    public abstract class NetworkQueueService<TJob> : QueueService<TJob>
    {
        protected NetworkQueueService(
            INetworkStatusMonitor networkStatusMonitor,
            IEventBus eventBus,
            IBackgroundMonitor backgroundMonitor,
            int maxConcurrentJobs = 1)
            : base(maxConcurrentJobs)
        {
            NetworkStatusMonitor = networkStatusMonitor ?? throw new ArgumentNullException(nameof(networkStatusMonitor));
            this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
            this.backgroundMonitor = backgroundMonitor ?? throw new ArgumentNullException(nameof(backgroundMonitor));
        }

        /// <summary>
        /// Whether this queue is currently paused because the application is in the background.
        /// </summary>
        protected bool IsNetworkQueueInBackground => isInBackground;

        /// <summary>
        /// Returns <c>true</c> when the connectivity required by this queue is available.
        /// </summary>
        protected abstract bool IsConnectionReady();

        /// <summary>
        /// Handles connectivity changes reported by <see cref="NetworkStatusMonitor"/>.
        /// </summary>
        protected abstract void OnNetworkStatusChanged(object? sender, NetworkStatusEventArgs e);

        /// <inheritdoc />
        protected override async Task DoStart(CancellationToken ct)
        {
            // Handlers are attached before the base starts, so a status change during startup is
            // not missed. If startup fails, they are detached again before the exception is
            // rethrown.
            NetworkStatusMonitor.StatusChanged += OnNetworkStatusChanged;
            eventBusSubscription = eventBus.Subscribe(this);
            backgroundStateSubscription = backgroundMonitor.SubscribeToBackgroundState(OnBackgroundStateChanged);
            try
            {
                await base.DoStart(ct);
            }
            catch
            {
                StopLifecycleMonitoring();
                throw;
            }
        }

        /// <inheritdoc />
        protected override Task DoStop(CancellationToken ct)
        {
            // Monitoring stops before the base stops, so lifecycle or network events cannot
            // restart the queue while it is shutting down.
            StopLifecycleMonitoring();
            return base.DoStop(ct);
        }

        /// <inheritdoc />
        protected override bool CanProcessQueue() => !isInBackground && base.CanProcessQueue() && IsConnectionReady();

        /// <inheritdoc />
        protected override bool TryAdmitJob(TJob job)
        {
            // Admission takes the same lock as the background transition. A job therefore cannot
            // slip in after the flag is set but before the refresh loop is paused.
            using var scope = connectivityRefreshLock.EnterScope();
            return !isInBackground && base.TryAdmitJob(job);
        }

        private void OnBackgroundStateChanged(bool inBackground)
        {
            bool isInitialState;
            using (connectivityRefreshLock.EnterScope())
            {
                // The first report after start only records the current state. Hooks, RunQueue and
                // the refresh loop are skipped because nothing is being resumed.
                isInitialState = !lifecycleStateInitialized;
                lifecycleStateInitialized = true;
                isInBackground = inBackground;
                if (inBackground)
                {
                    // Polling is cancelled inside the lock, so a loop cannot be started between
                    // the flag change and the cancel.
                    PauseConnectivityRefreshLoopLocked();
                }
            }

            // Initial report: no resume work yet.
            // Actual transitions still run lifecycle hooks and queue admission below.
            if (isInitialState)
            {
                return;
            }

            if (inBackground)
            {
                OnNetworkQueueEnteredBackground();
                return;
            }

            OnNetworkQueueEnteredForeground();

            // With no pending work there is nothing to resume and no reason to start polling.
            if (PendingJobsCount == 0)
            {
                return;
            }

            if (IsConnectionReady())
            {
                RunQueue();
            }
            else
            {
                EnsureConnectivityRefreshLoop();
            }
        }

        /// <summary>
        /// Notification that this queue has left the foreground.
        /// Derived queues may override to persist extra state; existing queued jobs remain persisted.
        /// </summary>
        protected virtual void OnNetworkQueueEnteredBackground()
        {
        }

        /// <summary>
        /// Notification that this queue has returned to the foreground.
        /// Called before pending work is resumed.
        /// </summary>
        protected virtual void OnNetworkQueueEnteredForeground()
        {
        }

        /// <summary>
        /// Starts a bounded background loop that refreshes connectivity and drains the queue
        /// when <see cref="IsConnectionReady"/> becomes true. Used while jobs are pending and
        /// the queue is in the foreground but the connection is not yet ready.
        /// </summary>
        /// <param name="pollInterval">
        /// Initial delay between refresh attempts; backs off toward
        /// <see cref="MaxConnectivityRefreshInterval"/>. Defaults to two seconds.
        /// </param>
        protected void EnsureConnectivityRefreshLoop(TimeSpan? pollInterval = null)
        {
            var initialPollInterval = pollInterval ?? TimeSpan.FromSeconds(2);
            CancellationToken token;
            CancellationTokenSource loopCts;

            using (connectivityRefreshLock.EnterScope())
            {
                // At most one loop runs at a time. None starts while the app is in the background
                // or once the queue has stopped.
                if (isInBackground || connectivityRefreshCts != null || StopToken.IsCancellationRequested)
                {
                    return;
                }

                // The loop's token is linked to StopToken, so stopping the queue also cancels the
                // loop.
                loopCts = CancellationTokenSource.CreateLinkedTokenSource(StopToken);
                connectivityRefreshCts = loopCts;
                token = loopCts.Token;
            }

            Task.Run(() => RunConnectivityRefreshLoopAsync(initialPollInterval, token, loopCts))
                .RunAndForget(OnUnhandledException);
        }

        /// <summary>
        /// Stops the connectivity refresh loop while preserving the durable queue.
        /// </summary>
        protected void PauseConnectivityRefreshLoop()
        {
            using (connectivityRefreshLock.EnterScope())
            {
                PauseConnectivityRefreshLoopLocked();
            }
        }

        /// <summary>
        /// Releases lifecycle and connectivity runtime resources without marking durable jobs as finished.
        /// </summary>
        private void StopLifecycleMonitoring()
        {
            NetworkStatusMonitor.StatusChanged -= OnNetworkStatusChanged;
            backgroundStateSubscription?.Dispose();
            backgroundStateSubscription = null;
            eventBusSubscription?.Dispose();
            eventBusSubscription = null;

            using (connectivityRefreshLock.EnterScope())
            {
                lifecycleStateInitialized = false;
                PauseConnectivityRefreshLoopLocked();
            }
        }

        private void PauseConnectivityRefreshLoopLocked()
        {
            var loopCts = connectivityRefreshCts;
            // The field is cleared before the cancel. A loop that then finishes in its finally
            // block sees a different source and does not clear a newer one.
            connectivityRefreshCts = null;
            if (loopCts == null)
            {
                return;
            }

            loopCts.Cancel();
            loopCts.Dispose();
        }

        private async Task RunConnectivityRefreshLoopAsync(
            TimeSpan initialPollInterval,
            CancellationToken loopToken,
            CancellationTokenSource loopCts)
        {
            var pollInterval = initialPollInterval;
            try
            {
                // The loop ends as soon as the queue stops, the pending jobs run out or the
                // connection becomes ready, whichever happens first.
                while (IsRunning && PendingJobsCount > 0 && !IsConnectionReady())
                {
                    loopToken.ThrowIfCancellationRequested();
                    NetworkStatusMonitor.Refresh();
                    await Task.Delay(pollInterval, loopToken);
                    // The delay doubles up to 30 s. With the default start, the delays are 2, 4,
                    // 8, 16 and then 30 s from then on. Once the delay reaches half the maximum,
                    // it jumps straight to the maximum.
                    pollInterval = pollInterval >= MaxConnectivityRefreshInterval / 2d
                        ? MaxConnectivityRefreshInterval
                        : pollInterval * 2d;
                }

                // The condition is checked again after the loop, because the loop also exits when
                // jobs run out or the queue stops.
                if (IsRunning && PendingJobsCount > 0 && IsConnectionReady())
                {
                    RunQueue();
                }
            }
            catch (OperationCanceledException) when (loopToken.IsCancellationRequested)
            {
            }
            finally
            {
                using (connectivityRefreshLock.EnterScope())
                {
                    // A pause may already have cleared this field and another loop may have stored
                    // its own source, so the field is cleared only when it still holds this loop's
                    // source.
                    if (ReferenceEquals(connectivityRefreshCts, loopCts))
                    {
                        connectivityRefreshCts = null;
                    }
                }

                loopCts.Dispose();
            }
        }

        /// <summary>
        /// Returns <c>true</c> when <paramref name="e"/> indicates a transient infrastructure or connectivity problem
        /// for which retrying later is reasonable.
        /// </summary>
        /// <param name="e">Exception from transport, API, or upload execution.</param>
        /// <returns>
        /// <c>true</c> for cancellations, socket/HTTP/IO transport failures, retryable status codes, or recoverable
        /// <see cref="UploadFileFailedException"/>; <c>false</c> otherwise.
        /// </returns>
        protected virtual bool IsRecoverable(Exception? e)
        {
            // The root cause is found and translated before it is classified, so wrapped transport
            // errors still match the cases below.
            var ex = e?.GetExceptionCause().TranslateException();

            switch (ex)
            {
                // An exception that carries a status code is classified by that code. One without
                // a code is treated as recoverable.
                case HttpStatusCodeException { StatusCode: { } statusCode }:
                    return IsRecoverable(statusCode);
                case HttpStatusCodeException:
                case HttpRequestException:
                case IOException:
                case WebException:
                case SocketException:
                case UploadFileFailedException { IsRecoverable: true }:
                // Cancellation counts as recoverable, so a job interrupted by a stop or a pause
                // can be retried.
                case OperationCanceledException:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// HTTP status classification for retryable vs terminal decisions.
        /// </summary>
        /// <param name="code">Status from an <see cref="HttpStatusCodeException"/>.</param>
        /// <returns><c>true</c> when the server or gateway state may change on retry.</returns>
        protected virtual bool IsRecoverable(HttpStatusCode code)
        {
            // 401 and 404 are included alongside the gateway and server errors, so these are
            // retried. Any code not listed is terminal.
            return code switch
            {
                HttpStatusCode.NotFound
                    or HttpStatusCode.BadGateway
                    or HttpStatusCode.GatewayTimeout
                    or HttpStatusCode.InternalServerError
                    or HttpStatusCode.InsufficientStorage
                    or HttpStatusCode.NetworkAuthenticationRequired
                    or HttpStatusCode.RequestTimeout
                    or HttpStatusCode.ServiceUnavailable
                    or HttpStatusCode.Unauthorized => true,
                _ => false
            };
        }

        private static readonly TimeSpan MaxConnectivityRefreshInterval = TimeSpan.FromSeconds(30);

        protected readonly INetworkStatusMonitor NetworkStatusMonitor;
        private readonly IEventBus eventBus;
        private readonly IBackgroundMonitor backgroundMonitor;
        private readonly Lock connectivityRefreshLock = new();
        private CancellationTokenSource? connectivityRefreshCts;
        private volatile bool isInBackground;
        private bool lifecycleStateInitialized;
        private IDisposable? backgroundStateSubscription;
        private IDisposable? eventBusSubscription;
    }

    /// <summary>
    /// Queue that uploads to the application <strong>server</strong> and must wait until the server
    /// connection is ready before running jobs. Consumption pauses while the queue is in the background
    /// (see <see cref="NetworkQueueService{TJob}"/>).
    /// </summary>
    /// <typeparam name="TJob">Enqueued work descriptor.</typeparam>
    /// <param name="networkStatusMonitor">Connectivity source.</param>
    /// <param name="networkActionExecutor">Resilient executor for authenticated API work.</param>
    /// <param name="eventBus">Restart signals.</param>
    /// <param name="backgroundMonitor">Lifecycle source for foreground/background queue workers.</param>
    /// <param name="maxConcurrentJobs">Maximum parallel job executions; default one.</param>
    public abstract class NetworkServerQueueService<TJob> : NetworkQueueService<TJob>
    {
        /// <inheritdoc />
        protected NetworkServerQueueService(
            INetworkStatusMonitor networkStatusMonitor,
            INetworkActionExecutor networkActionExecutor,
            IEventBus eventBus,
            IBackgroundMonitor backgroundMonitor,
            int maxConcurrentJobs = 1)
            : base(networkStatusMonitor, eventBus, backgroundMonitor, maxConcurrentJobs)
        {
            NetworkActionExecutor = networkActionExecutor ?? throw new ArgumentNullException(nameof(networkActionExecutor));
        }

        protected readonly INetworkActionExecutor NetworkActionExecutor;

        /// <inheritdoc />
        protected override bool IsConnectionReady() => NetworkStatusMonitor.IsServerConnectionReady();

        /// <inheritdoc />
        protected override void OnNetworkStatusChanged(object? sender, NetworkStatusEventArgs e)
        {
            // The event's own snapshot decides whether the queue runs. The monitor's current state
            // decides whether to start polling, and polling only happens in the foreground.
            if (e.IsServerConnectionReady() && PendingJobsCount > 0)
            {
                RunQueue();
            }
            else if (!IsNetworkQueueInBackground && PendingJobsCount > 0 && !NetworkStatusMonitor.IsServerConnectionReady())
            {
                EnsureConnectivityRefreshLoop();
            }
        }
    }
}
