/*
 * Runs one connection change at a time: selecting a target device, disconnecting everything, or
 * stopping discovery. Each request becomes an OperationContext held in current. A background run
 * takes it through a stop phase, then a drain phase for selection or disconnection, then a connect
 * phase for selection. The drain disconnects everything and checks for an empty inventory, and
 * each phase gets a new generation number and timer. The caller's task may be answered early by
 * timeout, cancellation, supersession or disposal while the run still drains before retiring the
 * context. A stop request made mid-operation joins that operation's stop phase.
 */
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Single-owner state machine for exclusive BTE target switches.
///
/// Connect, time and lifetime use Microsoft abstractions; CancellationTokenSource is only
/// the SDK cross-platform dispatch fence.
/// Connection events and required phase transitions are serialized under one lock.
///
/// Timeout and disposal return immediately if native work remains blocked. The dispatch
/// cancellation fence prevents future native commands; callback recovery may continue.
/// </summary>
public sealed class SnapOnWrenchConnectionSwitcher : IDisposable
{
    /// <summary>
    /// Kind decides how far RunAsync goes: Stop ends after the stop phase, Disconnect after the
    /// drain, Select after the connect.
    /// </summary>
    private enum OperationKind
    {
        Select,
        Disconnect,
        Stop,
    }

    /// <summary>
    /// OnConnectionChanged and BeginPhase read the phase to decide which events and steps count;
    /// None covers the gap before the first phase begins.
    /// </summary>
    private enum OperationPhase
    {
        None,
        Stop,
        Drain,
        Connect,
    }

    /// <summary>
    /// Failed and Canceled hold the same value and compare equal; code only ever tests Succeeded.
    /// </summary>
    private readonly record struct PhaseResult(bool Succeeded)
    {
        public static PhaseResult Success { get; } = new(true);
        public static PhaseResult Failed { get; } = new(false);
        public static PhaseResult Canceled { get; } = new(false);
    }

    private sealed class OperationContext(
        OperationKind kind,
        SnapOnWrenchDevice? target,
        SnapOnWrenchTaskConnectionSnapshot? initialConnection,
        CancellationToken callerCancellation)
    {
        public OperationKind Kind { get; } = kind;
        public SnapOnWrenchDevice? Target { get; } = target;
        public CancellationToken CallerCancellation { get; } = callerCancellation;
        public TaskCompletionSource<SnapOnWrenchSwitchResult> Caller { get; } =
            new(TaskCreationOptions.RunContinuationsAsynchronously);
        /// <summary>
        /// Turns false once the caller's task has its answer; after that only a drain phase may
        /// still begin.
        /// </summary>
        public bool CallerActive { get; set; } = true;
        public SnapOnWrenchSwitchResult? Result { get; set; }
        public SnapOnWrenchTaskConnectionSnapshot? InitialConnection { get; } = initialConnection;
        /// <summary>
        /// Passed to the native connect call and canceled by CompleteCaller and Dispose; it is
        /// disposed only after that cancellation task settles.
        /// </summary>
        public CancellationTokenSource DispatchCancellation { get; } = new();
        /// <summary>
        /// Created at the first drain and reused by later drains of the same operation; only
        /// Dispose cancels it, so a timeout does not cut a reconciliation short.
        /// </summary>
        public CancellationTokenSource? DrainCancellation { get; set; }
        /// <summary>
        /// Holds the CancelAsync task so DisposeDispatchCancellationAsync does not dispose the
        /// source while its callbacks run.
        /// </summary>
        public Task CancellationSettled { get; set; } = Task.CompletedTask;
        /// <summary>
        /// Completed with the stop phase's outcome, or Canceled if that phase never runs; stop
        /// requests that join this operation await it.
        /// </summary>
        public TaskCompletionSource<PhaseResult> StopCompletion { get; } =
            new(TaskCreationOptions.RunContinuationsAsynchronously);
        public OperationPhase Phase { get; set; } = OperationPhase.None;
        /// <summary>
        /// Incremented by every BeginPhase; timers and event handlers capture it so a late callback
        /// from an earlier phase is ignored. The first phase gets 1, so 0 never names a phase.
        /// </summary>
        public int PhaseGeneration { get; set; }
        /// <summary>
        /// Only the connect phase waits on this; stop and drain just set it.
        /// </summary>
        public TaskCompletionSource<PhaseResult>? Terminal { get; set; }
        public ITimer? PhaseTimer { get; set; }
        public CancellationTokenRegistration CancellationRegistration { get; set; }
    }

    /// <summary>
    /// Each phase, and each joined stop wait, gets a one-shot timer of this length; when it fires
    /// the caller gets a timed-out failure.
    /// </summary>
    private static readonly TimeSpan PhaseTimeout = TimeSpan.FromSeconds(30);

    private readonly ISnapOnWrenchConnectionService connectionService;
    private readonly TimeProvider timeProvider;
    private readonly ILogger<SnapOnWrenchConnectionSwitcher> logger;
    private readonly Lock gate = new();
    private OperationContext? current;
    private bool disposed;

    public SnapOnWrenchConnectionSwitcher(
        ISnapOnWrenchConnectionService connectionService,
        TimeProvider? timeProvider = null,
        ILogger<SnapOnWrenchConnectionSwitcher>? logger = null)
    {
        this.connectionService = connectionService ?? throw new ArgumentNullException(nameof(connectionService));
        this.timeProvider = timeProvider ?? TimeProvider.System;
        this.logger = logger ?? Diagnostics.Logging.GetLogger<SnapOnWrenchConnectionSwitcher>();
        // Events arriving while no operation is current are ignored; Dispose removes this
        // subscription.
        connectionService.ConnectionChanged += OnConnectionChanged;
    }

    /// <summary>
    /// True from the moment an operation is stored until Retire clears it, which can be well after
    /// the caller's task completed while a drain still runs.
    /// </summary>
    public bool IsPending
    {
        get
        {
            using var scope = gate.EnterScope();
            return current != null;
        }
    }

    public event EventHandler? PendingChanged;

    public Task<SnapOnWrenchSwitchResult> SelectAsync(SnapOnWrenchDevice target, CancellationToken ct = default)
    {
        // A target with neither an address nor a long address could never pass Matches, so it is
        // refused before taking the operation slot.
        if (!HasIdentity(target))
        {
            logger.LogWarning("Rejected BTE selection with no stable device identifier.");
            return Task.FromResult(SnapOnWrenchSwitchResult.Failure(AppResources.BteDeviceNotSelected));
        }
        return Enter(OperationKind.Select, target, ct);
    }

    public Task<SnapOnWrenchSwitchResult> DisconnectAsync(CancellationToken ct = default) =>
        Enter(OperationKind.Disconnect, null, ct);

    /// <summary>
    /// Stops discovery and returns success only after the native scanner confirms it stopped.
    /// This operation does not reconcile connected peripherals.
    /// </summary>
    public Task<SnapOnWrenchSwitchResult> StopScanAsync(CancellationToken ct = default)
    {
        OperationContext context;
        bool startNow;

        using (gate.EnterScope())
        {
            if (disposed)
                return Task.FromResult(BusyResult());

            // Unlike Enter, a busy switcher does not refuse a stop: if another operation is
            // current, this call shares that operation's stop phase.
            startNow = current == null;
            context = current ?? (current = new OperationContext(
                OperationKind.Stop,
                null,
                connectionService.Current,
                ct));
        }

        // The joined wait has its own cancellation and timer; canceling it does not affect the
        // operation it joined.
        if (!startNow)
            return WaitForStopAsync(context, ct);

        // If ct is already canceled, Register in Start runs the callback at once, so RunAsync
        // finds the caller inactive and retires without sending a stop request.
        Start(context);
        return context.Caller.Task;
    }

    private Task<SnapOnWrenchSwitchResult> Enter(
        OperationKind kind,
        SnapOnWrenchDevice? target,
        CancellationToken ct)
    {
        OperationContext context;
        using (gate.EnterScope())
        {
            // Only one operation may hold current; a second Select or Disconnect gets a busy
            // result rather than being queued.
            if (disposed || current != null)
                return Task.FromResult(BusyResult());
            if (ct.IsCancellationRequested)
            {
                return Task.FromResult(
                    SnapOnWrenchSwitchResult.Failure(AppResources.BteConnectionOperationCanceled));
            }

            SnapOnWrenchTaskConnectionSnapshot? initialConnection = connectionService.Current;
            // A connected device without an address or long address can never match the initial
            // snapshot, so any later connection event would look like a new connection; the change
            // is refused instead.
            if (initialConnection?.State == SnapOnWrenchTaskConnectionState.Connected &&
                !HasIdentity(initialConnection.Device))
            {
                logger.LogWarning("Rejected BTE connection change with no stable connected-device identifier.");
                return Task.FromResult(
                    SnapOnWrenchSwitchResult.Failure(AppResources.BteDeviceDidNotDisconnect));
            }
            // This snapshot lets OnConnectionChanged ignore a Connected event for the device that
            // was already connected when the operation began.
            current = context = new OperationContext(kind, target, initialConnection, ct);
        }

        Start(context);

        return context.Caller.Task;
    }

    private void Start(OperationContext context)
    {
        CancellationTokenRegistration registration = context.CallerCancellation.Register(
            () => CompleteCaller(
                context,
                SnapOnWrenchSwitchResult.Failure(AppResources.BteConnectionOperationCanceled)));

        bool registered;
        using (gate.EnterScope())
        {
            // Registration happens outside the lock, so it is kept only while this context is
            // still current; otherwise it is disposed and no run starts.
            registered = ReferenceEquals(current, context);
            if (registered)
                context.CancellationRegistration = registration;
        }

        if (!registered)
        {
            registration.Dispose();
            return;
        }

        PendingChanged?.Invoke(this, EventArgs.Empty);
        // The run is not awaited; its outcome reaches the caller only through context.Caller.
        _ = RunAsync(context);
    }

    private async Task RunAsync(OperationContext context)
    {
        try
        {
            if (!IsCallerActive(context))
            {
                context.StopCompletion.TrySetResult(PhaseResult.Canceled);
                Retire(context);
                return;
            }

            // Every kind stops discovery first; a failed stop ends the operation without draining,
            // and joined stop requests receive the same outcome.
            PhaseResult stop = await RunStopAsync(context).ConfigureAwait(false);
            if (!stop.Succeeded)
            {
                FinishAfterReconciliation(
                    context,
                    SnapOnWrenchSwitchResult.Failure(AppResources.BteDiscoveryDidNotStop));
                return;
            }

            // The caller was answered during the stop phase; Select and Disconnect still drain so
            // no connection is left behind, and the result recorded earlier is kept.
            if (!IsCallerActive(context))
            {
                if (context.Kind != OperationKind.Stop && !IsDisposed())
                    await RunReconcileAsync(context).ConfigureAwait(false);
                FinishAfterReconciliation(
                    context,
                    context.Result ?? SnapOnWrenchSwitchResult.Failure(AppResources.BteConnectionOperationCanceled));
                return;
            }

            if (context.Kind == OperationKind.Stop)
            {
                FinishAfterReconciliation(context, SnapOnWrenchSwitchResult.Success());
                return;
            }

            // Select may connect only after the drain proves an empty inventory.
            PhaseResult reconciled = await RunReconcileAsync(context).ConfigureAwait(false);

            if (context.Kind == OperationKind.Disconnect)
            {
                FinishAfterReconciliation(
                    context,
                    reconciled.Succeeded
                        ? SnapOnWrenchSwitchResult.Success()
                        : SnapOnWrenchSwitchResult.Failure(AppResources.BteDeviceDidNotDisconnect));
                return;
            }

            // A successful drain with an inactive caller maps to a cancellation, but Result
            // already holds the earlier answer, such as a timeout, and FinishAfterReconciliation
            // keeps it.
            if (!reconciled.Succeeded || !IsCallerActive(context))
            {
                FinishAfterReconciliation(
                    context,
                    reconciled.Succeeded
                        ? SnapOnWrenchSwitchResult.Failure(AppResources.BteConnectionOperationCanceled)
                        : SnapOnWrenchSwitchResult.Failure(AppResources.BteConnectionOperationFailed));
                return;
            }

            PhaseResult connected = await RunConnectAsync(context).ConfigureAwait(false);
            if (connected.Succeeded && IsCallerActive(context))
            {
                FinishAfterReconciliation(context, SnapOnWrenchSwitchResult.Success());
                return;
            }

            // The caller is answered with the connect failure before the second drain, so it does
            // not wait on the native cleanup.
            if (IsCallerActive(context))
            {
                CompleteCaller(
                    context,
                    SnapOnWrenchSwitchResult.Failure(AppResources.BteDeviceDidNotConnect));
            }

            // A failed or interrupted connect may leave the target connected, so the run drains
            // again unless the switcher was disposed.
            if (!IsDisposed())
                await RunReconcileAsync(context).ConfigureAwait(false);

            FinishAfterReconciliation(
                context,
                context.Result ?? SnapOnWrenchSwitchResult.Failure(AppResources.BteDeviceDidNotConnect));
        }
        catch (Exception ex)
        {
            // An unexpected exception still answers the caller and retires the context; no drain
            // is attempted on this path.
            logger.LogError(ex, "Unexpected BTE connection operation failure.");
            if (IsCallerActive(context))
            {
                CompleteCaller(
                    context,
                    SnapOnWrenchSwitchResult.Failure(AppResources.BteConnectionOperationFailed));
            }

            FinishAfterReconciliation(
                context,
                context.Result ?? SnapOnWrenchSwitchResult.Failure(AppResources.BteConnectionOperationFailed));
        }
        finally
        {
            // Retire is a no-op if an earlier step already cleared current, so calling it here
            // covers any path that left the context in place.
            DisposeDrainCancellation(context);
            Retire(context);
        }
    }

    private async Task<PhaseResult> RunReconcileAsync(OperationContext context)
    {
        // Drain is the only phase allowed after the caller is answered; a refusal here means the
        // switcher was disposed or the context retired.
        if (!BeginPhase(context, OperationPhase.Drain, out var terminal))
            return PhaseResult.Canceled;

        CancellationToken drainCancellation;
        using (gate.EnterScope())
            drainCancellation = context.DrainCancellation!.Token;

        Task<SnapOnWrenchReconciliationResult> nativeRequest;
        try
        {
            nativeRequest = connectionService.ReconcileDisconnectedAsync(drainCancellation);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "BTE wrench reconciliation request threw.");
            terminal.TrySetResult(PhaseResult.Failed);
            return PhaseResult.Failed;
        }

        PhaseResult nativeResult = await ObserveNativeAsync(
            nativeRequest,
            "BTE wrench reconciliation request failed.").ConfigureAwait(false);
        SnapOnWrenchReconciliationResult? result = null;
        // ObserveNativeAsync has already awaited the task, so this await returns at once with its
        // result.
        if (nativeResult.Succeeded)
        {
            try
            {
                result = await nativeRequest.ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "BTE wrench reconciliation request failed.");
                nativeResult = PhaseResult.Failed;
            }
        }

        // Both the native call and the result must succeed with zero observed addresses; Succeeded
        // with two observed addresses, or a null address list, counts as failure.
        bool verified = nativeResult.Succeeded &&
            result is { Succeeded: true, ObservedAddresses.Count: 0 };

        if (!verified)
        {
            logger.LogWarning(
                "BTE wrench reconciliation did not prove an empty inventory. Observed={Count}",
                result?.ObservedAddresses?.Count ?? 0);
            terminal.TrySetResult(PhaseResult.Failed);
            return PhaseResult.Failed;
        }

        terminal.TrySetResult(PhaseResult.Success);
        return PhaseResult.Success;
    }

    private void DisposeDrainCancellation(OperationContext context)
    {
        CancellationTokenSource? drainCancellation;
        // Detached under the lock and disposed outside it, so a second call finds null and does
        // nothing.
        using (gate.EnterScope())
        {
            drainCancellation = context.DrainCancellation;
            context.DrainCancellation = null;
        }

        drainCancellation?.Dispose();
    }

    private async Task<PhaseResult> RunStopAsync(OperationContext context)
    {
        if (!BeginPhase(context, OperationPhase.Stop, out var phase))
        {
            context.StopCompletion.TrySetResult(PhaseResult.Canceled);
            return PhaseResult.Canceled;
        }

        Task stopRequest;
        try
        {
            // The stop request gets no token, so neither the dispatch fence nor the caller's
            // cancellation interrupts it.
            stopRequest = connectionService.StopScanAsync(CancellationToken.None);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "BTE discovery stop request threw.");
            phase.TrySetResult(PhaseResult.Failed);
            context.StopCompletion.TrySetResult(PhaseResult.Failed);
            return PhaseResult.Failed;
        }

        PhaseResult result = await ObserveNativeAsync(
            stopRequest,
            "BTE discovery stop request failed.").ConfigureAwait(false);
        phase.TrySetResult(result);
        context.StopCompletion.TrySetResult(result);
        return result;
    }

    private async Task<PhaseResult> RunConnectAsync(OperationContext context)
    {
        if (!BeginPhase(context, OperationPhase.Connect, out var terminal))
            return PhaseResult.Canceled;

        Task nativeRequest;
        try
        {
            nativeRequest = connectionService.ConnectAsync(
                context.Target!,
                context.DispatchCancellation.Token);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "BTE connect dispatch threw.");
            terminal.TrySetResult(PhaseResult.Failed);
            return PhaseResult.Failed;
        }

        PhaseResult nativeResult = await ObserveNativeAsync(
            nativeRequest,
            "BTE connect dispatch failed.").ConfigureAwait(false);
        // A failed dispatch fails the terminal directly, since no callback may ever arrive to
        // complete it.
        if (!nativeResult.Succeeded)
            terminal.TrySetResult(PhaseResult.Failed);
        // OnConnectionChanged, CompleteCaller during this phase (timeout, cancellation,
        // supersession) or Dispose completes the terminal, so the phase timer bounds this wait.
        PhaseResult result = await terminal.Task.ConfigureAwait(false);

        // A callback reporting Connected is not trusted alone; the service's current snapshot must
        // also show the target connected.
        return nativeResult.Succeeded && result.Succeeded &&
            IsConnectedTo(connectionService.Current, context.Target!)
                ? PhaseResult.Success
                : PhaseResult.Failed;
    }

    private async Task<PhaseResult> ObserveNativeAsync(Task native, string failureMessage)
    {
        try
        {
            // Cancellation and faults alike become Failed after logging.
            await native.ConfigureAwait(false);
            return PhaseResult.Success;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "{FailureMessage}", failureMessage);
            return PhaseResult.Failed;
        }
    }

    private bool BeginPhase(
        OperationContext context,
        OperationPhase phase,
        out TaskCompletionSource<PhaseResult> terminal)
    {
        int generation;
        ITimer? previousTimer;
        using (gate.EnterScope())
        {
            // Drain is exempt from the CallerActive check so cleanup can run after the caller has
            // its answer.
            if (disposed || !ReferenceEquals(current, context) ||
                (!context.CallerActive && phase != OperationPhase.Drain))
            {
                terminal = null!;
                return false;
            }

            if (phase == OperationPhase.Drain)
                context.DrainCancellation ??= new CancellationTokenSource();

            previousTimer = context.PhaseTimer;
            context.Phase = phase;
            // Example: stop is phase 1, drain 2, connect 3; a stop timer firing during connect
            // passes 1 and CompleteCaller ignores it.
            context.PhaseGeneration++;
            context.Terminal = terminal =
                new TaskCompletionSource<PhaseResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            generation = context.PhaseGeneration;
            // One-shot timer with an infinite period; it fails only the caller, and the native
            // call in progress keeps running.
            context.PhaseTimer = timeProvider.CreateTimer(
                _ => CompleteCaller(
                    context,
                    SnapOnWrenchSwitchResult.Failure(AppResources.BteConnectionTimedOut),
                    generation),
                null,
                PhaseTimeout,
                Timeout.InfiniteTimeSpan);
        }

        previousTimer?.Dispose();
        return true;
    }

    private void OnConnectionChanged(object? sender, SnapOnWrenchConnectionChangedEventArgs args)
    {
        if (args is null)
            return;

        OperationContext? context;
        OperationPhase phase;
        int generation;
        using (gate.EnterScope())
        {
            context = current;
            phase = context?.Phase ?? OperationPhase.None;
            generation = context?.PhaseGeneration ?? 0;
        }

        // Drain events are ignored because the drain's own result decides that phase, as are
        // events before the first phase begins.
        if (context is null || phase == OperationPhase.Drain)
            return;

        // During the stop phase of Select or Disconnect, a confirmed new connection to a device
        // not connected at the start means another connection took over.
        if (phase == OperationPhase.Stop && context.Kind != OperationKind.Stop &&
            args.State == SnapOnWrenchConnectionState.Connected &&
            args.Error is null &&
            IsConnectedTo(connectionService.Current, args.Device) &&
            !IsConnectedTo(context.InitialConnection, args.Device))
        {
            CompleteCaller(
                context,
                SnapOnWrenchSwitchResult.Failure(AppResources.BteConnectionSuperseded),
                generation);
            return;
        }

        // In the connect phase, a confirmed connection to any device other than the target
        // supersedes this operation; all other non-target events are dropped.
        if (phase != OperationPhase.Connect || !Matches(args.Device, context.Target))
        {
            if (phase == OperationPhase.Connect &&
                args.State == SnapOnWrenchConnectionState.Connected &&
                args.Error is null &&
                IsConnectedTo(connectionService.Current, args.Device))
            {
                CompleteCaller(
                    context,
                    SnapOnWrenchSwitchResult.Failure(AppResources.BteConnectionSuperseded),
                    generation);
            }
            return;
        }

        // The terminal is signaled separately because CompleteCaller does nothing once the caller
        // is inactive.
        if (args.Error is not null || args.State == SnapOnWrenchConnectionState.Disconnected)
        {
            if (args.Error is not null)
                logger.LogWarning("BTE connect callback failed: {Message}", args.Error.Message);

            CompleteCaller(
                context,
                SnapOnWrenchSwitchResult.Failure(AppResources.BteDeviceDidNotConnect),
                generation);
            SignalTerminal(context, generation, PhaseResult.Failed);
            return;
        }

        // Success signals only the terminal; RunAsync answers the caller after its own snapshot
        // recheck. Events for the target with any other state are ignored.
        if (args.State == SnapOnWrenchConnectionState.Connected)
        {
            if (IsConnectedTo(connectionService.Current, context.Target!))
            {
                SignalTerminal(context, generation, PhaseResult.Success);
                return;
            }

            // Callback and snapshot disagree; since the phase is Connect, CompleteCaller also
            // fails the terminal.
            CompleteCaller(
                context,
                SnapOnWrenchSwitchResult.Failure(AppResources.BteDeviceDidNotConnect),
                generation);
        }
    }

    private void SignalTerminal(OperationContext context, int generation, PhaseResult result)
    {
        TaskCompletionSource<PhaseResult>? terminal;
        using (gate.EnterScope())
        {
            // Signals from an earlier phase or a retired context are dropped.
            if (!ReferenceEquals(current, context) || context.PhaseGeneration != generation)
                return;
            terminal = context.Terminal;
        }

        terminal?.TrySetResult(result);
    }

    private Task<SnapOnWrenchSwitchResult> WaitForStopAsync(
        OperationContext context,
        CancellationToken ct)
    {
        var caller = new TaskCompletionSource<SnapOnWrenchSwitchResult>(
            TaskCreationOptions.RunContinuationsAsynchronously);
        CancellationTokenRegistration registration = ct.Register(() =>
            caller.TrySetResult(SnapOnWrenchSwitchResult.Failure(
                AppResources.BteConnectionOperationCanceled)));
        // The wait is bounded by this timer even if the joined operation's stop never reports.
        ITimer timer = timeProvider.CreateTimer(_ => caller.TrySetResult(
            SnapOnWrenchSwitchResult.Failure(AppResources.BteConnectionTimedOut)),
            null,
            PhaseTimeout,
            Timeout.InfiniteTimeSpan);

        _ = CompleteStopWaiterAsync(context, caller, registration, timer);

        return caller.Task;
    }

    private static async Task CompleteStopWaiterAsync(
        OperationContext context,
        TaskCompletionSource<SnapOnWrenchSwitchResult> caller,
        CancellationTokenRegistration registration,
        ITimer timer)
    {
        try
        {
            // Canceled and Failed both map to the did-not-stop failure, for example when the
            // joined operation was canceled before its stop began.
            PhaseResult stop = await context.StopCompletion.Task.ConfigureAwait(false);
            caller.TrySetResult(stop.Succeeded
                ? SnapOnWrenchSwitchResult.Success()
                : SnapOnWrenchSwitchResult.Failure(AppResources.BteDiscoveryDidNotStop));
        }
        finally
        {
            await registration.DisposeAsync().ConfigureAwait(false);
            timer.Dispose();
        }
    }

    private void FinishAfterReconciliation(OperationContext context, SnapOnWrenchSwitchResult result)
    {
        using (gate.EnterScope())
        {
            // The first stored result wins: an early timeout or cancellation is not replaced by
            // the run's later outcome.
            context.Result ??= result;
            context.CallerActive = false;
        }

        // Retire runs before the caller is completed, so code resuming after the await already
        // sees IsPending false and can start a new operation.
        Retire(context);
        context.Caller.TrySetResult(context.Result);
    }

    private void CompleteCaller(
        OperationContext context,
        SnapOnWrenchSwitchResult result,
        int phaseGeneration = 0)
    {
        ITimer? timer;
        using (gate.EnterScope())
        {
            // Only the first answer for the current context counts, and a nonzero generation must
            // match the current phase; caller cancellation and the exception path pass 0 and skip
            // that check.
            if (!ReferenceEquals(current, context) || !context.CallerActive ||
                (phaseGeneration != 0 && phaseGeneration != context.PhaseGeneration))
            {
                return;
            }

            context.CallerActive = false;
            context.Result = result;
            // Failing the connect terminal releases RunConnectAsync, which would otherwise keep
            // waiting for a callback.
            if (context.Phase == OperationPhase.Connect)
                context.Terminal?.TrySetResult(PhaseResult.Failed);
            // Cancels the dispatch fence without waiting; the task is kept for
            // DisposeDispatchCancellationAsync.
            context.CancellationSettled = context.DispatchCancellation.CancelAsync();
            timer = context.PhaseTimer;
            context.PhaseTimer = null;
        }

        timer?.Dispose();
        // The context stays current, so new operations stay busy until the run retires it.
        context.Caller.TrySetResult(result);
    }

    private void Retire(OperationContext context)
    {
        ITimer? timer;
        CancellationTokenRegistration registration;
        using (gate.EnterScope())
        {
            // A context is retired once; later calls find current changed and return.
            if (!ReferenceEquals(current, context))
                return;

            current = null;
            timer = context.PhaseTimer;
            registration = context.CancellationRegistration;
            context.PhaseTimer = null;
        }

        timer?.Dispose();
        registration.Dispose();
        PendingChanged?.Invoke(this, EventArgs.Empty);
        // Not awaited: the source is disposed after any pending cancellation finishes.
        _ = DisposeDispatchCancellationAsync(context);
    }

    private async Task DisposeDispatchCancellationAsync(OperationContext context)
    {
        try
        {
            // Exceptions from callbacks registered on the dispatch token surface through the
            // CancelAsync task and are logged, not rethrown.
            await context.CancellationSettled.ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "BTE dispatch cancellation callback failed.");
        }
        finally
        {
            context.DispatchCancellation.Dispose();
        }
    }

    private bool IsCallerActive(OperationContext context)
    {
        using (gate.EnterScope())
            return ReferenceEquals(current, context) && context.CallerActive;
    }

    private bool IsDisposed()
    {
        using (gate.EnterScope())
            return disposed;
    }

    private static bool IsConnectedTo(
        SnapOnWrenchTaskConnectionSnapshot? snapshot,
        SnapOnWrenchDevice device) =>
        snapshot?.State == SnapOnWrenchTaskConnectionState.Connected &&
        Matches(snapshot.Device, device);

    /// <summary>
    /// Address first, trimmed and case-insensitive, so " ab " matches "AB"; only first's address
    /// must be nonblank, so argument order matters when just the second has one.
    /// </summary>
    private static bool Matches(SnapOnWrenchDevice? first, SnapOnWrenchDevice? second)
    {
        if (first is null || second is null) return false;
        if (!string.IsNullOrWhiteSpace(first.Address) &&
            string.Equals(
                first.Address.Trim(),
                second.Address?.Trim(),
                StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }
        // Also reached when both addresses are set but differ, so equal nonzero long addresses,
        // such as 5 and 5, still match.
        return first.AddressLong != 0 && first.AddressLong == second.AddressLong;
    }

    /// <summary>
    /// Uses the same two fields as Matches, so a device passing here always matches itself.
    /// </summary>
    private static bool HasIdentity(SnapOnWrenchDevice? device) =>
        device is not null && (!string.IsNullOrWhiteSpace(device.Address) || device.AddressLong != 0);

    private static SnapOnWrenchSwitchResult BusyResult() =>
        SnapOnWrenchSwitchResult.Failure(AppResources.BteConnectionOperationInProgress);

    public void Dispose()
    {
        // Answers the caller and releases waiting phases but leaves current set; BeginPhase
        // refuses further phases and the run retires the context once its native awaits return.
        OperationContext? context;
        ITimer? timer = null;
        using (gate.EnterScope())
        {
            if (disposed)
                return;
            disposed = true;

            context = current;
            if (context is not null)
            {
                if (context.CallerActive)
                {
                    context.CallerActive = false;
                    // A result already stored, such as a timeout, is kept.
                    context.Result = SnapOnWrenchSwitchResult.Failure(
                        AppResources.BteConnectionOperationCanceled);
                }
                timer = context.PhaseTimer;
                context.PhaseTimer = null;
                context.CancellationSettled = context.DispatchCancellation.CancelAsync();
            }
        }

        timer?.Dispose();
        if (context is not null)
        {
            context.Caller.TrySetResult(
                context.Result ??
                SnapOnWrenchSwitchResult.Failure(AppResources.BteConnectionOperationCanceled));
            // Releases the connect wait and any stop joiners with Canceled; a stop request already
            // in flight keeps running.
            context.Terminal?.TrySetResult(PhaseResult.Canceled);
            context.StopCompletion.TrySetResult(PhaseResult.Canceled);
            // The drain token is canceled only here, so a running reconciliation can end early on
            // disposal.
            context.DrainCancellation?.Cancel();
        }
        // Events arriving before this line still reach OnConnectionChanged but find the caller and
        // terminal already completed.
        connectionService.ConnectionChanged -= OnConnectionChanged;
    }
}
