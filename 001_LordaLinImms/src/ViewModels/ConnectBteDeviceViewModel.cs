/*
 * Runs one picker session for choosing and connecting a torque tool. OnActivated resets the
 * session, subscribes to connection and pending events, seeds the device list from the connection
 * service and starts a scan. Scan results, service events and finished operations are queued onto
 * the UI scheduler. There, the activation, scan and device-information generation counters drop
 * callbacks from a retired session or a superseded scan. Connect and disconnect pause scanning,
 * wait on the shared switcher, then reseed and rescan. After a user-chosen connect, the tool's
 * live calibration date is checked and the user is warned within 30 days; an expired tool is
 * disconnected.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.Extensions.Logging;
using ReactiveUI;

namespace LordaLin.Imms.ViewModels;

/// <summary>Lets the user choose and connect a Bluetooth torque tool.</summary>
public sealed partial class ConnectBteDeviceViewModel : ViewModel, IViewModelWithParameter<ConnectBteDeviceViewModel.Parameter>
{
    private readonly ISnapOnWrenchConnectionService connectionService;
    private readonly SnapOnWrenchConnectionSwitcher connectionSwitcher;
    private readonly IMessagePresenter messagePresenter;
    private readonly IViewModelNavigator? navigator;
    private readonly IScheduler uiScheduler;
    private readonly TimeProvider timeProvider;
    /// <summary>
    /// Keyed by the trimmed address, case-insensitively; filled by UpdateCachedDeviceInformation
    /// and read by GetCompatibility, so range checks only work for addresses looked up in this
    /// session.
    /// </summary>
    private readonly Dictionary<string, BteCachedDeviceInformation> cachedDeviceInformation = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Addresses already looked up this session, so repeated advertisements of one tool do not
    /// query the service again unless the lookup is forced.
    /// </summary>
    private readonly HashSet<string> lookedUpAddresses = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Holds the 3-second timer that clears a "found" status; assigning a new disposable cancels
    /// the previous timer.
    /// </summary>
    private readonly SerialDisposable discoveryStatusClear = new();
    /// <summary>
    /// Linked to DisposeToken; created in OnActivated and cancelled, disposed and nulled in
    /// RetireActivation, so the null-forgiving uses elsewhere assume an active session.
    /// </summary>
    private CancellationTokenSource? activationCancellation;
    /// <summary>
    /// The connection snapshot whose profile read was last started, compared by reference so one
    /// snapshot is read once.
    /// </summary>
    private SnapOnWrenchTaskConnectionSnapshot? profileConnection;
    /// <summary>
    /// The device the user just asked to connect; only a connection matching it gets the live
    /// calibration check, and it is cleared on failure, on retirement and when the check settles.
    /// </summary>
    private SnapOnWrenchDevice? calibrationCheckDevice;
    /// <summary>
    /// Each counter is captured when work starts and compared when its callback runs, so any
    /// increment makes older callbacks no-ops.
    /// </summary>
    private long activationGeneration;
    private long deviceInformationReadGeneration;
    private long scanGeneration;
    /// <summary>
    /// Once set, OnActivated and StartScanIfNeeded do nothing, so a closed picker never starts
    /// another session or scan.
    /// </summary>
    private bool closeRequested;
    /// <summary>
    /// Compared with days left until the calibration due date; negative values, meaning already
    /// expired, also fall under it.
    /// </summary>
    private const int CalibrationWarningDays = 30;

    /// <summary>Gets expected torque used to explain discovered tool ranges.</summary>
    public sealed class Parameter
    {
        /// <summary>Gets the expected torque entry.</summary>
        public required ExpectedTorqueEntry ExpectedTorque { get; init; }
    }

    [Reactive] private SnapOnWrenchConnectionState connectionState;
    [Reactive] private SnapOnWrenchDevice connectedDevice;
    [Reactive] private SnapOnWrenchSnapshot? connectedDeviceSnapshot;
    [Reactive] private bool isReadingDeviceInformation;
    [Reactive] private bool isScanning;
    [Reactive] private string statusMessage;
    [Reactive] private string? discoveryStatus;
    [Reactive] private string? errorMessage;
    [Reactive] private SnapOnWrenchDevice? pendingDevice;
    [Reactive] private bool isOperationPending;
    [Reactive] private bool isPickerActive;
    /// <summary>
    /// Only flipped by SetNeedsUiRefresh to make bound views re-evaluate; its value carries no
    /// meaning.
    /// </summary>
    [Reactive] private bool refreshUiToggle;

    /// <summary>Gets cached device information by advertised BTE address.</summary>
    public IReadOnlyDictionary<string, BteCachedDeviceInformation> CachedDeviceInformation
        => cachedDeviceInformation;

    /// <summary>Gets discovered or active devices. Add and merge on the UI scheduler.</summary>
    public ObservableCollection<SnapOnWrenchDevice> Devices { get; } = [];

    /// <summary>Gets the expected torque entry.</summary>
    public ExpectedTorqueEntry ExpectedTorque { get; private set; } = default!;

    /// <summary>Connects to the selected device with the shared connection coordinator.</summary>
    public ReactiveCommand<SnapOnWrenchDevice, Unit> ConnectCommand { get; }

    /// <summary>Disconnects the active tool; closing the picker does not disconnect.</summary>
    public ReactiveCommand<Unit, Unit> DisconnectCommand { get; }

    /// <summary>Closes the picker without changing the connected tool.</summary>
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    /// <summary>
    /// Without a navigator, Close only retires the session; the scheduler defaults to
    /// RxApp.MainThreadScheduler and time to the system clock.
    /// </summary>
    public ConnectBteDeviceViewModel(ISnapOnWrenchConnectionService connectionService, SnapOnWrenchConnectionSwitcher connectionSwitcher, IMessagePresenter messagePresenter, IViewModelNavigator? navigator = null, IScheduler? uiScheduler = null, TimeProvider? timeProvider = null)
    {
        this.connectionService = connectionService ?? throw new ArgumentNullException(nameof(connectionService));
        this.connectionSwitcher = connectionSwitcher ?? throw new ArgumentNullException(nameof(connectionSwitcher));
        this.messagePresenter = messagePresenter ?? throw new ArgumentNullException(nameof(messagePresenter));
        this.navigator = navigator;
        this.uiScheduler = uiScheduler ?? RxApp.MainThreadScheduler;
        this.timeProvider = timeProvider ?? TimeProvider.System;
        ConnectionState = SnapOnWrenchConnectionState.Disconnected;
        StatusMessage = AppResources.NotConnected;
        // Connect is enabled only while a session is active and the switcher has no operation
        // pending.
        var picking = this.WhenAnyValue(vm => vm.IsPickerActive, vm => vm.IsOperationPending,
            (active, pending) => active && !pending);
        // Disconnect also requires the view model to show a connected tool.
        var disconnecting = this.WhenAnyValue(vm => vm.IsPickerActive, vm => vm.IsOperationPending, vm => vm.ConnectionState,
            (active, pending, state) => active && !pending && state == SnapOnWrenchConnectionState.Connected);
        ConnectCommand = ReactiveCommand.CreateFromTask<SnapOnWrenchDevice>(DoConnectAsync, picking);
        DisconnectCommand = ReactiveCommand.CreateFromTask(DoDisconnectAsync, disconnecting);
        // Close has no guard observable; DoCloseAsync itself ignores repeated calls.
        CloseCommand = ReactiveCommand.CreateFromTask(DoCloseAsync);
    }

    public void SetParameter(Parameter parameter)
    {
        ArgumentNullException.ThrowIfNull(parameter);
        // GetCompatibility reports every device as compatible while this is unset.
        ExpectedTorque = parameter.ExpectedTorque;
    }

    /// <summary>
    /// The active device always counts as compatible. Others need a selected expected torque plus
    /// cached minimum, maximum and a parseable unit for their address; any gap gives Unknown, which
    /// still allows Connect.
    /// </summary>
    public BteDeviceCompatibility GetCompatibility(SnapOnWrenchDevice? device)
    {
        if (ExpectedTorque is null || device?.IsActive == true)
            return BteDeviceCompatibility.Compatible;

        // The selector gets a one-entry array; any kind other than Selected means no single torque
        // can be compared.
        var expectedTorque = SnapOnExpectedTorqueSelector.Select([ExpectedTorque]);
        if (expectedTorque.Kind != SnapOnExpectedTorqueSelectionKind.Selected
            || string.IsNullOrWhiteSpace(device?.Address)
            || !cachedDeviceInformation.TryGetValue(device.Address.Trim(), out var information)
            || information.MinimumTorque is not { } minimum
            || information.MaximumTorque is not { } maximum
            || minimum > maximum
            || !SnapOnTorqueUnitParser.TryParse(information.TorqueUnit, out var deviceUnit))
        {
            return BteDeviceCompatibility.Unknown;
        }

        // The expected torque is converted to the tool's unit and checked against an inclusive
        // range, e.g. 50 against 10–40 fails because 50 > 40, while 40 passes.
        var torque = SnapOnTorqueUnitConverter.Convert(expectedTorque.Value, expectedTorque.Unit, deviceUnit);
        if (torque >= minimum && torque <= maximum)
            return BteDeviceCompatibility.Compatible;

        // An out-of-range tool still gets CanConnect true, with IsIncompatible true and a message;
        // "0.##" prints at most two decimals, so 12.0 shows as "12" and 12.5 as "12.5".
        return new(true, string.Format(CultureInfo.CurrentCulture, AppResources.BteExpectedTorqueOutsideDeviceRangeFormat,
            expectedTorque.Value.ToString("0.##", CultureInfo.CurrentCulture), SnapOnTorqueUnitParser.ToDisplayString(expectedTorque.Unit),
            minimum.ToString("0.##", CultureInfo.CurrentCulture), maximum.ToString("0.##", CultureInfo.CurrentCulture),
            SnapOnTorqueUnitParser.ToDisplayString(deviceUnit)), true);
    }

    /// <summary>Starts a picker session: subscribes to connection changes, seeds the device list and starts scanning.</summary>
    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);
        // A closed or disposed view model is not reactivated.
        if (closeRequested || DisposeToken.IsCancellationRequested)
            return;

        // Bumping the activation generation first makes every callback captured by an earlier
        // session a no-op.
        Interlocked.Increment(ref activationGeneration);
        activationCancellation = CancellationTokenSource.CreateLinkedTokenSource(DisposeToken);
        Devices.Clear();
        cachedDeviceInformation.Clear();
        lookedUpAddresses.Clear();
        profileConnection = null;
        calibrationCheckDevice = null;
        ErrorMessage = null;
        IsPickerActive = true;
        // A switch started elsewhere before activation must disable Connect at once.
        IsOperationPending = connectionSwitcher.IsPending;
        // Both handlers are removed in RetireActivation, which the disposable below runs on
        // deactivation.
        connectionService.ConnectionChanged += OnConnectionChanged;
        connectionSwitcher.PendingChanged += OnPendingChanged;
        Disposable.Create(RetireActivation).DisposeWith(disposables);
        // Command exceptions, including those from awaited switcher calls, surface through
        // OnCommandFailed as ErrorMessage.
        ConnectCommand.ThrownExceptions.Subscribe(OnCommandFailed).DisposeWith(disposables);
        DisconnectCommand.ThrownExceptions.Subscribe(OnCommandFailed).DisposeWith(disposables);
        CloseCommand.ThrownExceptions.Subscribe(OnCommandFailed).DisposeWith(disposables);

        // Seeding comes first so ConnectionState is known before StartScanIfNeeded decides whether
        // the status line may show "Scanning".
        SeedFromConnectionStateProvider();
        StartScanIfNeeded();
    }

    /// <summary>Marks the activation retired so any pending callbacks are ignored.</summary>
    public override void Dispose()
    {
        // Retiring first unsubscribes the handlers and cancels in-flight work; RetireActivation
        // returns early when no session is active.
        RetireActivation();
        base.Dispose();
    }

    /// <summary>Re-seeds the device list and connection status from the connection state provider without disturbing in-flight scan generation.</summary>
    private void SeedFromConnectionStateProvider()
    {
        var activeConnection = connectionService.Current;
        // A different snapshot instance means any running profile read belongs to an old
        // connection, so its generation is bumped and its result will be ignored.
        if (!ReferenceEquals(profileConnection, activeConnection))
        {
            Interlocked.Increment(ref deviceInformationReadGeneration);
            profileConnection = null;
            ConnectedDeviceSnapshot = null;
            IsReadingDeviceInformation = false;
        }

        // Entries are replaced with new records rather than mutated so the ObservableCollection
        // raises a change for each flipped IsActive flag.
        for (var i = 0; i < Devices.Count; i++)
        {
            var isActive = activeConnection?.State == SnapOnWrenchTaskConnectionState.Connected
                           && DevicesMatch(Devices[i], activeConnection.Device);
            if (Devices[i].IsActive != isActive)
                Devices[i] = Devices[i] with { IsActive = isActive };
        }

        if (activeConnection?.State == SnapOnWrenchTaskConnectionState.Connected && activeConnection.Device is not null)
        {
            var activeDevice = activeConnection.Device with { IsActive = true };
            // Passing true clears IsActive on every other entry, so at most one listed device
            // shows as active.
            UpsertDevice(activeDevice, true);
            // First cannot throw here because the matching device was just upserted.
            ConnectedDevice = Devices.First(item => DevicesMatch(item, activeDevice));
            ConnectionState = SnapOnWrenchConnectionState.Connected;
            StatusMessage = GetDeviceDisplayName(ConnectedDevice);
            SetNeedsUiRefresh();
            // The profile is read only when no switch is pending and this snapshot has not been
            // read already.
            if (!connectionSwitcher.IsPending && !ReferenceEquals(profileConnection, activeConnection))
                BeginReadDeviceInformation(activeConnection);
        }
        else
        {
            ConnectedDevice = null;
            ConnectedDeviceSnapshot = null;
            ConnectionState = SnapOnWrenchConnectionState.Disconnected;
            StatusMessage = IsScanning ? AppResources.Scanning : AppResources.NotConnected;
            SetNeedsUiRefresh();
        }
    }

    private void StartScanIfNeeded()
    {
        // No scan runs while retired, closing, already scanning or during a pending switch; the
        // scan is restarted once those clear.
        if (!IsPickerActive || closeRequested || IsScanning || connectionSwitcher.IsPending)
            return;

        // The new scan generation and the current activation are captured so results from this
        // scan can be told apart from later ones.
        var generation = Interlocked.Increment(ref scanGeneration);
        var activation = Volatile.Read(ref activationGeneration);
        try
        {
            DiscoveryStatus = AppResources.Scanning;
            if (ConnectionState == SnapOnWrenchConnectionState.Disconnected)
                StatusMessage = AppResources.Scanning;
            SetIsScanning(true);
            // The service callbacks may arrive on any thread; AddDevice and OnScanFailed queue
            // their work onto the UI scheduler.
            connectionService.StartScan(
                device => AddDevice(activation, generation, device),
                error => OnScanFailed(activation, generation, error));
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to start BTE device scan");
            // A synchronous start failure goes through the same path as a reported scan error, so
            // IsScanning is reset and the error shown.
            OnScanFailed(activation, generation, new SnapOnWrenchError("Scan", ex.Message));
        }
    }

    private void OnScanFailed(long activation, long generation, SnapOnWrenchError? error)
        => ScheduleOnUi(() =>
        {
            // Failures from a retired session or superseded scan are ignored.
            if (!IsCurrentActivation(activation) || generation != Volatile.Read(ref scanGeneration)) return;
            Logger.LogWarning("BTE device scan failed for operation {Operation}: {Message}", error?.Operation, error?.Message);
            // If the scan was already invalidated, for example by a connect, the failure is only
            // logged.
            if (!IsScanning) return;
            // Bumping the scan generation makes any late devices from the failed scan be dropped.
            InvalidateScan();
            ErrorMessage = error?.Message ?? AppResources.Unavailable;
            DiscoveryStatus = AppResources.Unavailable;
            if (ConnectionState == SnapOnWrenchConnectionState.Disconnected)
                StatusMessage = AppResources.NotConnected;
            SetNeedsUiRefresh();
        });

    private async Task DoConnectAsync(SnapOnWrenchDevice device, CancellationToken ct = default)
    {
        if (!IsPickerActive) return;
        // Set before switching so the profile read after this connect performs the live
        // calibration check.
        calibrationCheckDevice = device;
        await RunConnectionOperationAsync(device, token => connectionSwitcher.SelectAsync(device, token), ct);
    }

    private async Task DoDisconnectAsync(CancellationToken ct = default)
    {
        if (!IsPickerActive) return;
        await RunConnectionOperationAsync(null, connectionSwitcher.DisconnectAsync, ct);
    }

    private async Task RunConnectionOperationAsync(SnapOnWrenchDevice? target,
        Func<CancellationToken, Task<SnapOnWrenchSwitchResult>> operation, CancellationToken ct)
    {
        var activation = Volatile.Read(ref activationGeneration);
        // Linking to the session token cancels the switch when the picker retires.
        using var cancellation = CancellationTokenSource.CreateLinkedTokenSource(ct, activationCancellation!.Token);
        ErrorMessage = null;
        IsOperationPending = true;
        PendingDevice = target;
        // Scanning is paused during a switch, and stale scan results are discarded.
        InvalidateScan();
        SetNeedsUiRefresh();
        // Exceptions here skip the UI block and reach ThrownExceptions, leaving IsOperationPending
        // set until OnPendingChanged or another operation updates it.
        var result = await operation(cancellation.Token);
        ScheduleOnUi(() =>
        {
            if (!IsCurrentActivation(activation)) return;
            ErrorMessage = result.Succeeded ? null : result.Message;
            PendingDevice = null;
            // Re-read from the switcher rather than cleared, since another operation may still be
            // pending.
            IsOperationPending = connectionSwitcher.IsPending;
            // Reseeding picks up the new connection, possibly starting the profile read, before
            // scanning restarts.
            SeedFromConnectionStateProvider();
            // A failed connect must not leave a calibration check waiting for a later, unrelated
            // connection.
            if (!result.Succeeded) calibrationCheckDevice = null;
            StartScanIfNeeded();
            SetNeedsUiRefresh();
        });
    }

    private async Task DoCloseAsync(CancellationToken ct = default)
    {
        if (closeRequested) return;
        // Set before retiring so an activation arriving during navigation does not start a new
        // session.
        closeRequested = true;
        RetireActivation();
        if (navigator is not null)
            await navigator.Close(this, ct: ct);
    }

    private void InvalidateScan()
    {
        // Only local state changes here: the generation bump discards pending results and the
        // found-status timer is cancelled.
        Interlocked.Increment(ref scanGeneration);
        discoveryStatusClear.Disposable = null;
        DiscoveryStatus = null;
        SetIsScanning(false);
    }

    private void OnPendingChanged(object? sender, EventArgs args)
    {
        var activation = Volatile.Read(ref activationGeneration);
        ScheduleOnUi(() =>
        {
            if (!IsCurrentActivation(activation)) return;
            IsOperationPending = connectionSwitcher.IsPending;
            if (IsOperationPending) InvalidateScan();
            else { SeedFromConnectionStateProvider(); StartScanIfNeeded(); }
            SetNeedsUiRefresh();
        });
    }

    private void RetireActivation()
    {
        // The IsPickerActive guard makes retirement run once per session even when deactivation,
        // Close and Dispose all call it.
        if (!IsPickerActive) return;
        // Captured before InvalidateScan, which sets IsScanning to false.
        var stopScan = IsScanning || connectionSwitcher.IsPending;
        IsPickerActive = false;
        calibrationCheckDevice = null;
        Interlocked.Increment(ref activationGeneration);
        Interlocked.Increment(ref deviceInformationReadGeneration);
        connectionService.ConnectionChanged -= OnConnectionChanged;
        connectionSwitcher.PendingChanged -= OnPendingChanged;
        InvalidateScan();
        // Cancels the session token, stopping in-flight connect operations and cached profile
        // reads.
        activationCancellation!.Cancel();
        activationCancellation.Dispose();
        activationCancellation = null;
        cachedDeviceInformation.Clear();
        lookedUpAddresses.Clear();
        Devices.Clear();
        ConnectedDeviceSnapshot = null;
        IsReadingDeviceInformation = false;
        // The service scan is stopped in the background; failures are only logged.
        if (stopScan) StopRetiredScanAsync().RunAndForget(ex => Logger.LogWarning(ex, "Error stopping retired BTE discovery"));
    }

    private async Task StopRetiredScanAsync()
    {
        // CancellationToken.None is used because the session token has already been cancelled.
        var result = await connectionSwitcher.StopScanAsync(CancellationToken.None);
        if (!result.Succeeded) Logger.LogWarning("Unable to stop retired BTE discovery: {Message}", result.Message);
    }

    private void OnCommandFailed(Exception exception)
    {
        // Every failure is logged, but the message is shown only if the same session is still
        // active.
        Logger.LogWarning(exception, "BTE picker command failed");
        var activation = Volatile.Read(ref activationGeneration);
        ScheduleOnUi(() =>
        {
            if (!IsCurrentActivation(activation)) return;
            ErrorMessage = exception.Message;
            SetNeedsUiRefresh();
        });
    }

    private void OnConnectionChanged(object? sender, SnapOnWrenchConnectionChangedEventArgs args)
    {
        if (args is null) return;

        var activation = Volatile.Read(ref activationGeneration);
        // Captured when the event is raised; the queued work skips if Current has since been
        // replaced by another snapshot.
        var expected = connectionService.Current;
        ScheduleOnUi(() =>
        {
            if (!IsCurrentActivation(activation) || !ReferenceEquals(expected, connectionService.Current))
                return;
            SeedFromConnectionStateProvider();
            if (args.Error is not null)
            {
                Logger.LogWarning("BTE connection changed with error: {Message}", args.Error.Message);
                ErrorMessage = args.Error.Message;
            }
            StartScanIfNeeded();
            SetNeedsUiRefresh();
        });
    }

    private void BeginReadDeviceInformation(SnapOnWrenchTaskConnectionSnapshot expectedConnection)
    {
        // Recorded first so SeedFromConnectionStateProvider does not start a second read for this
        // snapshot.
        profileConnection = expectedConnection;
        var readGeneration = Interlocked.Increment(ref deviceInformationReadGeneration);
        // Live calibration is read only when the new connection is the device the user just
        // picked.
        var verifyCalibration = calibrationCheckDevice is not null
            && DevicesMatch(calibrationCheckDevice, expectedConnection.Device);
        ConnectedDeviceSnapshot = null;
        IsReadingDeviceInformation = true;
        SetNeedsUiRefresh();
        // Runs in the background; unexpected failures are only logged.
        ReadConnectedDeviceSnapshotAsync(readGeneration, Volatile.Read(ref activationGeneration),
            expectedConnection, verifyCalibration, activationCancellation!.Token)
            .RunAndForget(ex => Logger.LogWarning(ex, "Failed to read BTE device information"));
    }

    private async Task ReadConnectedDeviceSnapshotAsync(long readGeneration, long activation,
        SnapOnWrenchTaskConnectionSnapshot expectedConnection, bool verifyCalibration, CancellationToken ct)
    {
        try
        {
            SnapOnWrenchConnectionProfileReadResult? live = null;
            if (verifyCalibration)
            {
                // The live read uses CancellationToken.None, so retirement does not cancel it; on
                // failure the cached profile is used instead.
                try { live = await connectionService.RefreshProfileAsync(expectedConnection, CancellationToken.None); }
                catch (Exception ex) { Logger.LogWarning(ex, "Failed to read live BTE calibration"); }
            }
            var liveSucceeded = live?.Result?.Succeeded == true;
            var dueDate = liveSucceeded ? live!.Snapshot?.Calibration?.CalibrationDueDate : null;
            // Days are counted between local calendar dates: due on the 10th and today the 1st
            // gives 9, due yesterday gives -1.
            int? daysUntilDue = dueDate.HasValue
                ? (dueDate.Value.Date - timeProvider.GetLocalNow().Date).Days
                : null;
            // A null day count compares as false, so an unknown due date never counts as expired.
            var expired = daysUntilDue < 0;
            // A successful live read is reused as the profile; otherwise the cached profile is
            // fetched with the session token.
            var profile = liveSucceeded
                ? live!
                : await connectionService.GetProfileAsync(expectedConnection, ct);
            ScheduleOnUi(() =>
            {
                // Results are dropped entirely if the connection changed meanwhile.
                if (!ReferenceEquals(expectedConnection, connectionService.Current)) return;
                // UI state is updated only by the latest read, but the calibration verdict below
                // still runs for the same connection.
                if (IsCurrentDeviceInformationRead(readGeneration))
                {
                    if (profile.Result.Succeeded && ConnectionState == SnapOnWrenchConnectionState.Connected)
                    {
                        // Forced because the address was usually looked up already during
                        // scanning, and the profile read may have refreshed the service's cache.
                        UpdateCachedDeviceInformation(expectedConnection.Device, true);
                        // An expired tool's snapshot is not shown, as it is about to be
                        // disconnected.
                        if (!expired) ConnectedDeviceSnapshot = profile.Snapshot;
                    }
                    IsReadingDeviceInformation = false;
                    SetNeedsUiRefresh();
                }
                if (verifyCalibration)
                    SettleCalibrationCheck(activation, expectedConnection, dueDate, daysUntilDue);
            });
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to read BTE device information");
            ScheduleOnUi(() =>
            {
                if (!ReferenceEquals(expectedConnection, connectionService.Current)) return;
                if (IsCurrentDeviceInformationRead(readGeneration))
                {
                    IsReadingDeviceInformation = false;
                    SetNeedsUiRefresh();
                }
                // Passing nulls clears the pending check without issuing any warning.
                if (verifyCalibration)
                    SettleCalibrationCheck(activation, expectedConnection, null, null);
            });
        }
    }

    private void SettleCalibrationCheck(long activation, SnapOnWrenchTaskConnectionSnapshot expectedConnection,
        DateTime? dueDate, int? daysUntilDue)
    {
        // Cleared only for the same session and device, so a newer connect request keeps its own
        // pending check.
        if (IsCurrentActivation(activation) && DevicesMatch(calibrationCheckDevice, expectedConnection.Device))
            calibrationCheckDevice = null;
        // Null days never match; e.g. 30 gives a warning, 31 gives nothing and -2 takes the
        // expired path.
        if (daysUntilDue is <= CalibrationWarningDays)
            ApplyCalibrationVerdictAsync(activation, dueDate!.Value, daysUntilDue.Value)
                .RunAndForget(ex => Logger.LogWarning(ex, "Failed to apply BTE calibration due date"));
    }

    private async Task ApplyCalibrationVerdictAsync(long activation, DateTime dueDate, int daysUntilDue)
    {
        var dueText = dueDate.ToString("d", CultureInfo.CurrentCulture);
        // 0 to 30 days left only shows a warning and keeps the tool connected.
        if (daysUntilDue >= 0)
        {
            await messagePresenter.Present(string.Format(CultureInfo.CurrentCulture,
                AppResources.BteCalibrationExpiringSoonFormat, daysUntilDue, dueText));
            return;
        }

        // An expired tool is not disconnected while another switch is pending, though the expired
        // message is still shown.
        if (connectionSwitcher.IsPending)
        {
            Logger.LogWarning("BTE calibration expired but another connection operation is pending; skipping disconnect");
        }
        else
        {
            var result = await connectionSwitcher.DisconnectAsync(CancellationToken.None);
            if (!result.Succeeded)
            {
                Logger.LogWarning("Unable to disconnect BTE tool with expired calibration: {Message}", result.Message);
                // The disconnect error is shown only if the same session is still active.
                ScheduleOnUi(() =>
                {
                    if (!IsCurrentActivation(activation)) return;
                    ErrorMessage = result.Message;
                    SetNeedsUiRefresh();
                });
            }
        }
        // Shown whether or not the disconnect succeeded.
        await messagePresenter.Present(string.Format(CultureInfo.CurrentCulture,
            AppResources.BteCalibrationExpiredFormat, dueText));
    }

    private bool IsCurrentDeviceInformationRead(long readGeneration)
        => IsPickerActive && !DisposeToken.IsCancellationRequested && Volatile.Read(ref deviceInformationReadGeneration) == readGeneration;

    private bool IsCurrentActivation(long generation)
        => IsPickerActive && !DisposeToken.IsCancellationRequested && generation == Volatile.Read(ref activationGeneration);

    private void AddDevice(long activation, long generation, SnapOnWrenchDevice device)
    {
        // Devices with neither an address nor a non-zero long address cannot be matched and are
        // ignored.
        if (device is null || !HasIdentifier(device)) return;

        ScheduleOnUi(() =>
        {
            // Results from a retired session, an old scan or during a pending switch are dropped.
            if (!IsCurrentActivation(activation) || generation != Volatile.Read(ref scanGeneration) || connectionSwitcher.IsPending)
                return;

            var active = connectionService.Current;
            var isActive = active?.State == SnapOnWrenchTaskConnectionState.Connected
                           && DevicesMatch(device, active.Device);
            // Other entries are marked inactive only when this device is the connected one.
            var upserted = UpsertDevice(device with { IsActive = isActive }, isActive);
            var visibleDevice = Devices.First(item => DevicesMatch(item, device));
            if (visibleDevice.IsActive)
            {
                ConnectedDevice = visibleDevice;
                StatusMessage = GetDeviceDisplayName(visibleDevice);
            }
            // Cache lookups run only for inactive devices and once per address, since the active
            // one is refreshed after its profile read.
            var informationUpdated = !visibleDevice.IsActive && UpdateCachedDeviceInformation(visibleDevice);
            // Nothing new means no "found" message, so repeated advertisements do not keep
            // re-announcing a tool.
            if (!upserted && !informationUpdated) return;

            var foundStatus = string.Format(AppResources.FoundFormat, GetDeviceDisplayName(visibleDevice));
            DiscoveryStatus = foundStatus;
            if (ConnectionState == SnapOnWrenchConnectionState.Disconnected)
                StatusMessage = foundStatus;
            // Clears the found status after 3 seconds unless another status replaced it; a newer
            // found status cancels this timer.
            discoveryStatusClear.Disposable = Scheduler.Schedule(uiScheduler, TimeSpan.FromSeconds(3), () =>
            {
                if (!IsCurrentActivation(activation) || DiscoveryStatus != foundStatus) return;
                DiscoveryStatus = null;
                SetNeedsUiRefresh();
            });
            SetNeedsUiRefresh();
        });
    }

    /// <summary>
    /// Merges every entry that matches the incoming device and reports whether the list changed.
    /// Matching by address or by long address can link several entries, e.g. one with address X and
    /// long 0 and one with no address and long 7 both match an incoming (X, 7) and collapse into
    /// the first.
    /// </summary>
    private bool UpsertDevice(SnapOnWrenchDevice device, bool setOtherDevicesInactive)
    {
        var changed = false;
        List<int> matchingIndices = [];
        for (var i = 0; i < Devices.Count; i++)
        {
            var currentDevice = Devices[i];
            if (DevicesMatch(currentDevice, device))
            {
                matchingIndices.Add(i);
            }
            else if (setOtherDevicesInactive && currentDevice.IsActive)
            {
                Devices[i] = currentDevice with { IsActive = false };
                changed = true;
            }
        }

        // A new device is appended and always counts as a change.
        if (matchingIndices.Count == 0)
        {
            Devices.Add(device);
            return true;
        }

        var merged = device;
        foreach (var index in matchingIndices)
            merged = MergeDevices(Devices[index], merged);
        // IsActive comes from the service's current connection, overriding the flag the caller
        // passed in.
        var active = connectionService.Current;
        merged = merged with
        {
            IsActive = active?.State == SnapOnWrenchTaskConnectionState.Connected
                       && DevicesMatch(merged, active.Device)
        };
        // Index 0 is stable because earlier indices are never removed while later duplicate slots are rewritten/removed.
        if (!Equals(Devices[matchingIndices[0]], merged))
        {
            Devices[matchingIndices[0]] = merged;
            changed = true;
        }

        // Removing from the highest index down keeps the remaining indices valid.
        for (var i = matchingIndices.Count - 1; i > 0; i--)
        {
            Devices.RemoveAt(matchingIndices[i]);
            changed = true;
        }

        return changed;
    }

    private void SetIsScanning(bool value)
    {
        IsScanning = value;
        SetNeedsUiRefresh();
    }

    private bool UpdateCachedDeviceInformation(SnapOnWrenchDevice? device, bool force = false)
    {
        // Returns true only when the cache changed, which lets AddDevice decide whether to
        // announce the device.
        if (string.IsNullOrWhiteSpace(device?.Address)) return false;

        var address = device.Address.Trim();
        // The first lookup per address always runs; later ones run only when forced.
        if (!lookedUpAddresses.Add(address) && !force) return false;
        var information = connectionService.GetCachedDeviceInformation(address);
        // A missing entry removes any stale cached range; the result is true only if something was
        // removed.
        if (information is null)
            return cachedDeviceInformation.Remove(address);
        cachedDeviceInformation[address] = information;
        return true;
    }

    private void SetNeedsUiRefresh() => RefreshUiToggle = !RefreshUiToggle;

    private void ScheduleOnUi(Action action)
        => Scheduler.Schedule(uiScheduler, action);

    private static bool HasIdentifier(SnapOnWrenchDevice device)
        => !string.IsNullOrWhiteSpace(device.Address) || device.AddressLong != 0;

    /// <summary>
    /// Addresses match after trimming, case-insensitively, e.g. " ab " and "AB". Otherwise equal
    /// non-zero long addresses match, even when both string addresses are set but differ.
    /// </summary>
    private static bool DevicesMatch(SnapOnWrenchDevice? first, SnapOnWrenchDevice? second)
    {
        if (first is null || second is null) return false;
        if (!string.IsNullOrWhiteSpace(first.Address) && !string.IsNullOrWhiteSpace(second.Address)
            && string.Equals(first.Address.Trim(), second.Address.Trim(), StringComparison.OrdinalIgnoreCase))
            return true;
        return first.AddressLong != 0 && first.AddressLong == second.AddressLong;
    }

    /// <summary>
    /// The incoming record wins field by field where it has a value; every other property comes
    /// from the incoming device.
    /// </summary>
    private static SnapOnWrenchDevice MergeDevices(SnapOnWrenchDevice currentDevice, SnapOnWrenchDevice incomingDevice)
        => incomingDevice with
        {
            Name = !string.IsNullOrWhiteSpace(incomingDevice.Name) ? incomingDevice.Name : currentDevice.Name,
            Address = !string.IsNullOrWhiteSpace(incomingDevice.Address) ? incomingDevice.Address : currentDevice.Address,
            AddressLong = incomingDevice.AddressLong != 0 ? incomingDevice.AddressLong : currentDevice.AddressLong
        };

    /// <summary>
    /// Falls back from name to address to the long address as text.
    /// </summary>
    private static string GetDeviceDisplayName(SnapOnWrenchDevice device)
        => string.IsNullOrWhiteSpace(device.Name)
            ? string.IsNullOrWhiteSpace(device.Address) ? device.AddressLong.ToString() : device.Address!
            : device.Name!;

    /// <summary>Compatibility for one discovered BTE device.</summary>
    public sealed record BteDeviceCompatibility(bool CanConnect, string? Explanation, bool IsIncompatible)
    {
        /// <summary>Compatible.</summary>
        public static BteDeviceCompatibility Compatible { get; } = new(true, null, false);

        /// <summary>Expected-torque range was unavailable, so Connect is allowed.</summary>
        public static BteDeviceCompatibility Unknown { get; } = new(true, AppResources.BteConnectToCheckSupportedRange, false);
    }
}
