/*
 * Provides an abstract start/stop lifecycle for background services. Subclasses supply DoStart and
 * DoStop, and every state change raises StateChanged with a ServiceStateEventArgs. Start and Stop
 * are serialized by a one-slot semaphore. State itself is kept in a long and accessed through
 * Interlocked, so it can be read without holding the semaphore. Each Start makes a fresh stop
 * token linked to a dispose token: Stop cancels the first, and Dispose cancels both. After
 * Dispose, Start and Stop throw ObjectDisposedException.
 */
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Services
{
    public sealed class ServiceStateEventArgs : System.EventArgs
    {
        public ServiceState State { get; }

        public ServiceStateEventArgs(ServiceState state)
        {
            State = state;
        }
    }

    public abstract class BackgroundService : IBackgroundService, System.IDisposable
    {
        private readonly System.Threading.SemaphoreSlim stateSemaphore = new System.Threading.SemaphoreSlim(1, 1);
        /// <summary>
        /// Stored as a long so Interlocked.Read, Exchange and CompareExchange can hold a
        /// ServiceState value.
        /// </summary>
        private long state;
        /// <summary>
        /// Null before the first Start and after Dispose; StopToken then hands out an
        /// already-cancelled token.
        /// </summary>
        private System.Threading.CancellationTokenSource? stopCts;
        /// <summary>
        /// Parent of every stopCts and linked into each Start and Stop call, so Dispose aborts
        /// their semaphore waits and the work they run.
        /// </summary>
        private System.Threading.CancellationTokenSource? disposeCts = new System.Threading.CancellationTokenSource();

        public event System.EventHandler<ServiceStateEventArgs>? StateChanged;

        public ServiceState State
        {
            get => (ServiceState)System.Threading.Interlocked.Read(ref state);
            private set
            {
                var old = System.Threading.Interlocked.Exchange(ref state, (long)value);
                // Exchange followed by a compare means setting the current state again raises
                // neither the hook nor the event.
                if (old == (long)value) return;

                OnServiceStateChanged(value);
                // The hook runs before the event, both on the thread that changed the state.
                StateChanged?.Invoke(this, new ServiceStateEventArgs(value));
            }
        }

        protected Microsoft.Extensions.Logging.ILogger Logger { get; }
        protected System.Threading.CancellationToken StopToken => stopCts?.Token ?? new System.Threading.CancellationToken(true);
        protected bool IsRunning => State == ServiceState.Running && !StopToken.IsCancellationRequested;
        protected bool IsStopping => State == ServiceState.Disposed || StopToken.IsCancellationRequested;

        protected abstract System.Threading.Tasks.Task DoStart(System.Threading.CancellationToken ct);
        protected abstract System.Threading.Tasks.Task DoStop(System.Threading.CancellationToken ct);

        protected BackgroundService()
        {
            Logger = LordaLin.Imms.Diagnostics.Logging.GetLogger(GetType());
        }

        public virtual void Dispose()
        {
            // Exchange lets only the first Dispose call continue. It writes Disposed directly,
            // bypassing the State setter, so no StateChanged event is raised.
            if (System.Threading.Interlocked.Exchange(ref state, (long)ServiceState.Disposed) == (long)ServiceState.Disposed) return;

            if (stopCts != null) { stopCts.Cancel(); stopCts.Dispose(); stopCts = null; }
            if (disposeCts != null) { disposeCts.Cancel(); disposeCts.Dispose(); disposeCts = null; }
            stateSemaphore.Dispose();
        }

        protected virtual void OnServiceStateChanged(ServiceState newState) { }

        public async System.Threading.Tasks.Task Start(System.Threading.CancellationToken ct = default)
        {
            EnsureNotDisposed();
            using var cts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(ct, disposeCts!.Token);
            await stateSemaphore.WaitAsync(cts.Token);
            try
            {
                // Only Running short-circuits. From Created, Stopped or Failed the service starts
                // again.
                if (State == ServiceState.Running) return;

                try
                {
                    var sw = System.Diagnostics.Stopwatch.StartNew();
                    State = ServiceState.Starting;
                    Logger.LogInformation("Starting ...");

                    if (stopCts != null) { stopCts.Cancel(); stopCts.Dispose(); }
                    // Linked to the dispose token only, not to the caller's ct, so cancelling the
                    // Start call later does not stop a service that has already started.
                    stopCts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(disposeCts.Token);

                    await DoStart(cts.Token);
                    // A Dispose during DoStart ends the start here, so Running never replaces Disposed.
                    EnsureNotDisposed();
                    State = ServiceState.Running;
                    Logger.LogInformation("Started [{ElapsedMilliseconds}ms]", sw.ElapsedMilliseconds);
                }
                catch
                {
                    // Any failure, cancellation included, leaves the state Failed (unless Dispose
                    // has run meanwhile) before the exception is rethrown.
                    var current = System.Threading.Interlocked.Read(ref state);
                    // Reading the state and then calling CompareExchange with that value means a
                    // Dispose that lands between the two keeps Disposed in place.
                    if (current != (long)ServiceState.Disposed && System.Threading.Interlocked.CompareExchange(ref state, (long)ServiceState.Failed, current) == current)
                    {
                        OnServiceStateChanged(ServiceState.Failed);
                        StateChanged?.Invoke(this, new ServiceStateEventArgs(ServiceState.Failed));
                    }
                    Logger.LogError("Failed");
                    throw;
                }
            }
            finally
            {
                // Dispose may already have disposed the semaphore during DoStart, so a failing
                // Release is ignored here.
                try { stateSemaphore.Release(); }
                catch (System.ObjectDisposedException) { }
            }
        }

        public async System.Threading.Tasks.Task Stop(System.Threading.CancellationToken ct = default)
        {
            EnsureNotDisposed();
            using var cts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(ct, disposeCts!.Token);
            await stateSemaphore.WaitAsync(cts.Token);
            try
            {
                // Stopping a service that never ran or is already stopping or stopped does
                // nothing.
                if (State is ServiceState.Created or ServiceState.Stopped or ServiceState.Stopping) return;

                try
                {
                    var sw = System.Diagnostics.Stopwatch.StartNew();
                    State = ServiceState.Stopping;
                    Logger.LogInformation("Stopping ...");

                    // The stop token is cancelled before DoStop, so work watching StopToken winds
                    // down while DoStop runs.
                    stopCts!.Cancel();

                    await DoStop(cts.Token);
                    State = ServiceState.Stopped;
                    Logger.LogInformation("Stopped [{ElapsedMilliseconds}ms]", sw.ElapsedMilliseconds);
                }
                catch
                {
                    State = ServiceState.Failed;
                    Logger.LogError("Failed");
                    throw;
                }
            }
            finally
            {
                stateSemaphore.Release();
            }
        }

        protected virtual void OnUnhandledException(System.Exception e)
        {
            // The pattern binds as e is (ObjectDisposedException or OperationCanceledException).
            // Such exceptions are dropped only while stopping or disposed, and everything else is
            // forwarded.
            if (IsStopping && e is System.ObjectDisposedException or System.OperationCanceledException) return;
            LordaLin.Imms.Diagnostics.ExceptionHandler.OnUnhandledException(e, false, true);
        }

        protected void EnsureNotDisposed()
        {
            System.ObjectDisposedException.ThrowIf(State == ServiceState.Disposed, GetType());
        }
    }
}
