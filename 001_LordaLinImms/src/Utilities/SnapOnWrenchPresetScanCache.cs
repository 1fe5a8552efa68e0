/*
 * Caches the preset slots read from the connected wrench and shares one running scan among
 * concurrent callers. A connection epoch counter is bumped by every connection change,
 * invalidation and seed. A scan records its starting epoch, and its result is cached only if that
 * epoch is still current. Callers join a live scan of the current epoch as counted waiters; when
 * the last waiter leaves early, the scan is canceled. A finished scan clears itself from inFlight
 * before signaling Terminal, so callers waiting on a stale scan retry.
 */
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Diagnostics;

namespace LordaLin.Imms.Utilities;

public sealed class SnapOnWrenchPresetScanCache : ISnapOnWrenchPresetScanCache, IDisposable
{
    private readonly ISnapOnWrenchDiagnosticsService diagnosticsService;
    private readonly ISnapOnWrenchConnectionStateProvider connectionStateProvider;
    private readonly EventHandler<SnapOnWrenchTaskConnectionChangedEventArgs> connectionStateChangedHandler;
    private readonly ILogger logger = Logging.GetLogger<SnapOnWrenchPresetScanCache>();
    private readonly Lock gate = new();
    /// <summary>
    /// Bumped on every connection change, invalidation and seed; a flight whose Epoch no longer
    /// matches can neither fill the cache nor be joined.
    /// </summary>
    private long connectionEpoch;
    private bool connected;
    private string? connectedAddress;
    /// <summary>
    /// Identity whose slots were seeded; it is cleared with the cache, so after a reconnect a new
    /// identity may seed.
    /// </summary>
    private string? seededConnectionIdentity;
    private IReadOnlyList<SnapOnWrenchPresetSlot>? cachedSlots;
    private SnapOnWrenchOperationResult? cachedResult;
    private bool hasCache;
    private bool disposed;
    /// <summary>
    /// Set by the first provider event, so the constructor's snapshot, read after subscribing,
    /// cannot override a newer event that ran before it took the lock.
    /// </summary>
    private bool observedProviderEvent;
    /// <summary>
    /// At most one scan at a time; the scan clears this itself once it has fully finished.
    /// </summary>
    private ScanFlight? inFlight;

    public SnapOnWrenchPresetScanCache(
        ISnapOnWrenchDiagnosticsService diagnosticsService,
        ISnapOnWrenchConnectionStateProvider connectionStateProvider)
    {
        this.diagnosticsService = diagnosticsService
            ?? throw new ArgumentNullException(nameof(diagnosticsService));
        this.connectionStateProvider = connectionStateProvider
            ?? throw new ArgumentNullException(nameof(connectionStateProvider));
        // Subscribing before reading Current leaves no gap in which a change could be missed; the
        // handler reference is kept so Dispose can unsubscribe it.
        connectionStateChangedHandler = OnConnectionStateChanged;
        connectionStateProvider.ConnectionStateChanged += connectionStateChangedHandler;

        var current = connectionStateProvider.Current;
        lock (gate)
        {
            if (!observedProviderEvent)
            {
                // No flight exists yet, so there is nothing to cancel.
                ApplyConnectionChangedUnlocked(current, cancelFlight: false);
            }
        }
    }

    public void NotifyConnectionChanged(SnapOnWrenchTaskConnectionSnapshot snapshot)
    {
        ApplyConnectionChanged(snapshot, ignoreDisposed: false);
    }

    /// <summary>
    /// Bumping the epoch without canceling lets a running scan finish for its current waiters while
    /// keeping its result out of the cache.
    /// </summary>
    public void Invalidate()
    {
        lock (gate)
        {
            ThrowIfDisposedUnlocked();
            connectionEpoch++;
            ClearCacheUnlocked();
        }
    }

    public void NotifyMutated()
    {
        Invalidate();
    }

    public void Seed(
        IReadOnlyList<SnapOnWrenchPresetSlot> slots,
        string connectionIdentity)
    {
        lock (gate)
        {
            ThrowIfDisposedUnlocked();
            ArgumentNullException.ThrowIfNull(slots);
            // Seeding is ignored while disconnected or when a different non-blank identity has
            // already seeded; the epoch bump stops a scan started earlier from overwriting the
            // seeded slots.
            if (connectedAddress is null ||
                !string.IsNullOrWhiteSpace(seededConnectionIdentity) &&
                !string.Equals(seededConnectionIdentity, connectionIdentity, StringComparison.Ordinal))
            {
                return;
            }

            seededConnectionIdentity = connectionIdentity;
            cachedSlots = slots;
            cachedResult = SnapOnWrenchOperationResult.Success("seeded");
            hasCache = true;
            connectionEpoch++;
        }
    }

    public async Task<(IReadOnlyList<SnapOnWrenchPresetSlot> Slots, SnapOnWrenchOperationResult Result)> GetSlotsAsync(
        bool forceRefresh = false,
        CancellationToken ct = default)
    {
        ScanFlight flight;
        while (true)
        {
            lock (gate)
            {
                ThrowIfDisposedUnlocked();
            }

            ct.ThrowIfCancellationRequested();
            ScanFlight? flightToStart = null;
            bool joinedFlight;
            lock (gate)
            {
                ThrowIfDisposedUnlocked();
                // forceRefresh only skips the cache; it still joins a live scan of the current
                // epoch rather than starting another.
                if (!forceRefresh && hasCache && cachedResult is not null)
                {
                    return (cachedSlots!, cachedResult);
                }

                // The creator counts itself as the first waiter before releasing the lock, so a
                // joiner leaving early cannot drop the count to zero while the creator still
                // waits.
                if (inFlight is null)
                {
                    flight = new ScanFlight(connectionEpoch);
                    inFlight = flight;
                    flight.Waiters++;
                    joinedFlight = true;
                    flightToStart = flight;
                }
                else if (inFlight.Epoch == connectionEpoch &&
                         !inFlight.Retired &&
                         !inFlight.Result.Task.IsCompleted)
                {
                    flight = inFlight;
                    flight.Waiters++;
                    joinedFlight = true;
                }
                else
                {
                    // A stale, retired or already completed flight cannot be joined; the caller
                    // waits until that flight has left inFlight and then retries.
                    flight = inFlight;
                    joinedFlight = false;
                }
            }

            // The scan starts outside the lock, so the diagnostics call never runs while the gate
            // is held.
            if (flightToStart is not null)
            {
                TaskExtensions.RunAndForget(
                    RunFlightAsync(flightToStart),
                    ex => ObserveFlightFailure(flightToStart, ex, "flight"));
            }

            if (joinedFlight)
            {
                break;
            }

            // Canceling here only stops the wait; this caller was never counted as a waiter, so
            // there is nothing to release.
            await flight.Terminal.Task.WaitAsync(ct).ConfigureAwait(false);
        }

        // The finally releases the waiter even when ct cancels the wait, which cancels the scan if
        // this was its last waiter.
        try
        {
            var completed = await flight.Result.Task.WaitAsync(ct).ConfigureAwait(false);
            return (completed.Slots, completed.Result);
        }
        finally
        {
            ReleaseWaiter(flight);
        }
    }

    public void Dispose()
    {
        ScanFlight? flight;
        lock (gate)
        {
            if (disposed)
            {
                return;
            }

            // Repeated calls return early. Retiring the flight keeps its result out of the cache,
            // while unsubscribing and cancellation run after the lock is released.
            disposed = true;
            flight = inFlight;
            if (flight is not null)
            {
                flight.Retired = true;
            }
        }

        connectionStateProvider.ConnectionStateChanged -= connectionStateChangedHandler;
        BeginFlightCancellation(flight);
    }

    private void OnConnectionStateChanged(object? sender, SnapOnWrenchTaskConnectionChangedEventArgs args)
    {
        ScanFlight? cancellationFlight;
        lock (gate)
        {
            if (disposed)
            {
                return;
            }

            observedProviderEvent = true;
            cancellationFlight = ApplyConnectionChangedUnlocked(args.Snapshot, cancelFlight: true);
        }

        BeginFlightCancellation(cancellationFlight);
    }

    private void ApplyConnectionChanged(SnapOnWrenchTaskConnectionSnapshot snapshot, bool ignoreDisposed)
    {
        ScanFlight? cancellationFlight;
        lock (gate)
        {
            if (disposed)
            {
                if (ignoreDisposed)
                {
                    return;
                }

                ThrowIfDisposedUnlocked();
            }

            cancellationFlight = ApplyConnectionChangedUnlocked(snapshot, cancelFlight: true);
        }

        BeginFlightCancellation(cancellationFlight);
    }

    private ScanFlight? ApplyConnectionChangedUnlocked(
        SnapOnWrenchTaskConnectionSnapshot? snapshot,
        bool cancelFlight)
    {
        // Only a Connected snapshot counts as connected, and the address is kept only then; a null
        // snapshot means disconnected.
        var isConnected = snapshot?.State == SnapOnWrenchTaskConnectionState.Connected;
        var address = isConnected ? snapshot?.Device?.Address : null;
        // An unchanged state and address leaves the cache, the epoch and the running scan
        // untouched.
        if (isConnected == connected && string.Equals(connectedAddress, address, StringComparison.Ordinal))
        {
            return null;
        }

        connected = isConnected;
        connectedAddress = address;
        connectionEpoch++;
        ClearCacheUnlocked();
        // The flight is returned rather than canceled here, so the caller cancels it after leaving
        // the lock.
        return cancelFlight ? inFlight : null;
    }

    private async Task RunFlightAsync(ScanFlight flight)
    {
        try
        {
            var completed = await diagnosticsService
                .ReadAllPresetSlotsAsync(flight.Cancellation.Token)
                .ConfigureAwait(false);
            var slots = completed.Slots;
            var result = completed.Result;
            lock (gate)
            {
                // Failed or slot-less results still reach the waiters but are never cached, and
                // neither is a scan made stale by a newer epoch, retirement or disposal.
                if (!disposed &&
                    !flight.Retired &&
                    flight.Epoch == connectionEpoch &&
                    result is not null &&
                    result.Succeeded &&
                    slots is not null)
                {
                    cachedSlots = slots;
                    cachedResult = result;
                    hasCache = true;
                }
            }

            flight.Result.TrySetResult((slots!, result!));
        }
        catch (Exception exception)
        {
            flight.Result.TrySetException(exception);
            ObserveFlightFailure(flight, exception, "scan");
        }
        finally
        {
            // Marking the flight as finishing stops any later cancellation from touching the token
            // source, and awaiting a cancellation already under way lets it end before the source
            // is disposed.
            var cancellationCompletion = flight.BeginFinishing();
            try
            {
                await cancellationCompletion.ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                ObserveFlightFailure(flight, exception, "cancellation callback");
            }

            // Terminal is signaled only after inFlight is cleared, so callers waiting on a stale
            // flight find it gone when they retry.
            lock (gate)
            {
                if (ReferenceEquals(inFlight, flight))
                {
                    inFlight = null;
                }
            }

            flight.Terminal.TrySetResult(true);
            flight.Cancellation.Dispose();
        }
    }

    private void ReleaseWaiter(ScanFlight flight)
    {
        var cancellationNeeded = false;
        lock (gate)
        {
            // The guard keeps the count from going negative.
            if (flight.Waiters > 0)
            {
                flight.Waiters--;
            }

            // Leaving after the result is set never cancels, and a flight is retired and canceled
            // at most once.
            if (flight.Waiters == 0 && !flight.Result.Task.IsCompleted && !flight.Retired)
            {
                flight.Retired = true;
                cancellationNeeded = true;
            }
        }

        if (cancellationNeeded)
        {
            BeginFlightCancellation(flight);
        }
    }

    private static void BeginFlightCancellation(ScanFlight? flight)
    {
        flight?.BeginCancellation();
    }

    private void ObserveFlightFailure(ScanFlight flight, Exception exception, string stage)
    {
        // Reading Exception marks a faulted Result as observed, so a fault that no caller awaited
        // is not reported as unobserved.
        _ = flight.Result.Task.Exception;
        // Cancellations are logged only at debug level and never as errors.
        if (exception is OperationCanceledException)
        {
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug(
                    "BTE preset scan {Stage} canceled for epoch {Epoch}",
                    stage,
                    flight.Epoch);
            }

            return;
        }

        logger.LogError(
            exception,
            "BTE preset scan {Stage} failed for epoch {Epoch}",
            stage,
            flight.Epoch);
    }

    private void ThrowIfDisposedUnlocked()
    {
        ObjectDisposedException.ThrowIf(disposed, this);
    }

    private void ClearCacheUnlocked()
    {
        hasCache = false;
        cachedSlots = null;
        cachedResult = null;
        seededConnectionIdentity = null;
    }

    private sealed class ScanFlight
    {
        private readonly Lock cancellationGate = new();
        private Task? cancellationCompletion;
        private bool finishing;

        public ScanFlight(long epoch)
        {
            Epoch = epoch;
            Cancellation = new CancellationTokenSource();
            // Continuations run asynchronously, so awaiting callers do not run inline inside
            // RunFlightAsync while it completes these tasks.
            Result = new TaskCompletionSource<(IReadOnlyList<SnapOnWrenchPresetSlot> Slots, SnapOnWrenchOperationResult Result)>(
                TaskCreationOptions.RunContinuationsAsynchronously);
            Terminal = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        public long Epoch { get; }

        public CancellationTokenSource Cancellation { get; }

        public TaskCompletionSource<(IReadOnlyList<SnapOnWrenchPresetSlot> Slots, SnapOnWrenchOperationResult Result)> Result { get; }

        public TaskCompletionSource<bool> Terminal { get; }

        /// <summary>
        /// Waiters and Retired are read and written only under the cache's gate.
        /// </summary>
        public int Waiters { get; set; }

        public bool Retired { get; set; }

        public void BeginCancellation()
        {
            lock (cancellationGate)
            {
                if (finishing)
                {
                    return;
                }

                // CancelAsync starts at most once per flight, and never after BeginFinishing, when
                // the token source is about to be disposed.
                cancellationCompletion ??= Cancellation.CancelAsync();
            }
        }

        public Task BeginFinishing()
        {
            lock (cancellationGate)
            {
                finishing = true;
                return cancellationCompletion ?? Task.CompletedTask;
            }
        }
    }
}
