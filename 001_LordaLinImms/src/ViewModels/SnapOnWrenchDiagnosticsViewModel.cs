/*
 * Runs a diagnostics screen for a wrench. It scans for devices, connects and disconnects through
 * an optional connection switcher, collects live and offline torque records and errors, writes a
 * preset and reads it back, and reads a wrench snapshot. Service callbacks and events can arrive
 * on any thread, so every change to the collections and most status changes go through
 * ScheduleOnUi, which drops the work once the view model is disposed. Can-execute streams built
 * from IsScanning, ConnectionState and the three busy flags keep conflicting commands from running
 * together. Dispose unsubscribes from the service events, then either disconnects or stops
 * scanning with a synchronous wait bounded by a timeout.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Text.RegularExpressions;

namespace LordaLin.Imms.ViewModels;

public sealed partial class SnapOnWrenchDiagnosticsViewModel : ViewModel
{
    /// <summary>
    /// Required; the constructor throws on null. It supplies scanning, offline fetch, preset and
    /// snapshot operations, plus the connection and live-record events this class subscribes to.
    /// </summary>
    private readonly ISnapOnWrenchDiagnosticsService diagnosticsService;
    /// <summary>
    /// Optional. When it is null, connecting throws inside DoConnectAsync and is reported as a
    /// Connect error, and DisconnectViaSwitcherAsync throws too. Its IsPending flag also makes
    /// NeedsDisconnect true.
    /// </summary>
    private readonly SnapOnWrenchConnectionSwitcher? connectionSwitcher;
    /// <summary>
    /// Target for every ScheduleOnUi call. It defaults to RxApp.MainThreadScheduler.
    /// </summary>
    private readonly IScheduler uiScheduler;
    /// <summary>
    /// Runs the offline-fetch inactivity timer. It defaults to RxApp.TaskpoolScheduler.
    /// </summary>
    private readonly IScheduler timeoutScheduler;
    private readonly IViewModelNavigator? navigator;
    private readonly IConfirmationPresenter? confirmationPresenter;
    /// <summary>
    /// Defaults to 10 seconds. StartOfflineFetchTimeout restarts it on every offline record, so it
    /// limits the gap between records, not the whole fetch.
    /// </summary>
    private readonly TimeSpan offlineFetchTimeout;
    private readonly Lock deviceKeysLock = new();
    /// <summary>
    /// Keys of devices already seen, compared case-insensitively. AddDevice checks it on the
    /// callback thread before scheduling UI work, so access is guarded by deviceKeysLock.
    /// </summary>
    private readonly HashSet<string> deviceKeys = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Set to zero when a fetch starts and incremented for each offline record. When the timer
    /// fires, it decides which final status message is shown.
    /// </summary>
    private int offlineRecordsReceived;
    /// <summary>
    /// The pending inactivity timer, or Disposable.Empty when no timer is running.
    /// </summary>
    private IDisposable offlineFetchTimeoutSubscription = Disposable.Empty;
    /// <summary>
    /// Re-entrancy guard shared by DisconnectWrenchAsync and DisconnectDuringDispose. A second
    /// disconnect is refused while one is in progress.
    /// </summary>
    private bool disconnectRequested;

    /// <summary>
    /// Matches a parenthesised number followed by an uppercase unit. For "Minimum torque is (15.5
    /// NM)" it captures minimum "15.5" and unit "NM". A lowercase unit or missing parentheses gives
    /// no match.
    /// </summary>
    [GeneratedRegex(@"\((?<minimum>\d+(?:\.\d+)?)\s*(?<unit>[A-Z]+)\)", RegexOptions.Compiled)]
    private static partial Regex MinimumTorqueRegex();

    private static readonly Regex MinimumTorqueLimitRegex = MinimumTorqueRegex();
    /// <summary>
    /// Upper bound for each blocking wait that Dispose performs.
    /// </summary>
    private static readonly TimeSpan DisposeBleWaitTimeout = TimeSpan.FromSeconds(3);

    /// <summary>
    /// Fields marked Reactive become generated properties that raise change notifications; the code
    /// reads and writes them through those PascalCase properties.
    /// </summary>
    [Reactive]
    private string apiVersion;

    [Reactive]
    private SnapOnWrenchConnectionState connectionState;

    [Reactive]
    private bool isScanning;

    [Reactive]
    private bool autoStopScanAfterFirstWrench = true;

    [Reactive]
    private SnapOnWrenchDevice? selectedDevice;

    [Reactive]
    private string statusMessage;

    /// <summary>
    /// Its value carries no meaning. SetNeedsUiRefresh flips it so that bindings watching it
    /// re-evaluate.
    /// </summary>
    [Reactive]
    private bool refreshUiToggle;

    [Reactive]
    private bool isFetchingOfflineRecords;

    [Reactive]
    private bool isWritingPreset;

    [Reactive]
    private bool isReadingWrenchSnapshot;

    [Reactive]
    private SnapOnWrenchPresetWriteState presetWriteState;

    [Reactive]
    private string presetWriteStatusMessage;

    [Reactive]
    private SnapOnTorqueRecord? selectedTorqueRecord;

    /// <summary>
    /// Each preset value comes in two forms: a committed field and a string Draft bound to input.
    /// TryCreatePresetWriteRequest parses the drafts and copies the parsed values into the
    /// committed fields only after every check passes.
    /// </summary>
    [Reactive]
    private int presetId = 1;

    [Reactive]
    private string presetIdDraft = "1";

    [Reactive]
    private string presetName = "ZenviVan";

    [Reactive]
    private string presetNameDraft = "ZenviVan";

    [Reactive]
    private decimal presetMinTorque = 12.5M;

    [Reactive]
    private string presetMinTorqueDraft = "12.5";

    [Reactive]
    private decimal presetTargetTorque = 25M;

    [Reactive]
    private string presetTargetTorqueDraft = "25";

    [Reactive]
    private decimal presetMaxTorque = 30M;

    [Reactive]
    private string presetMaxTorqueDraft = "30";

    /// <summary>
    /// Starts at the enum's default value. It is sent with every write request and shown in the
    /// adjusted-minimum message.
    /// </summary>
    [Reactive]
    private SnapOnTorqueUnit presetTorqueUnit;

    [Reactive]
    private SnapOnWrenchSnapshot? wrenchSnapshot;

    /// <summary>
    /// Filled by the read-back that follows a successful preset write.
    /// </summary>
    [Reactive]
    private SnapOnWrenchPresetWriteRequest? lastReadPreset;

    /// <summary>
    /// Changed only through UpsertDevice on the UI scheduler; one entry per device key.
    /// </summary>
    public ObservableCollection<SnapOnWrenchDevice> Devices { get; } = [];

    /// <summary>
    /// Newest first, because records are inserted at index 0.
    /// </summary>
    public ObservableCollection<SnapOnTorqueRecord> TorqueRecords { get; } = [];

    /// <summary>
    /// Newest first, like TorqueRecords.
    /// </summary>
    public ObservableCollection<SnapOnWrenchError> Errors { get; } = [];

    [Reactive]
    private bool isPresetWriteExpanded;

    public ReactiveCommand<Unit, Unit> StartScanCommand { get; }

    public ReactiveCommand<Unit, Unit> StopScanCommand { get; }

    public ReactiveCommand<Unit, Unit> ScanToggleCommand { get; }

    public ReactiveCommand<SnapOnWrenchDevice, Unit> ConnectCommand { get; }

    public ReactiveCommand<Unit, Unit> ClearLogCommand { get; }

    public ReactiveCommand<Unit, Unit> FetchOfflineTorqueRecordsCommand { get; }

    public ReactiveCommand<Unit, Unit> WritePresetCommand { get; }

    public ReactiveCommand<Unit, Unit> TogglePresetWriteExpandedCommand { get; }

    public ReactiveCommand<Unit, Unit> ReadWrenchSnapshotCommand { get; }

    public ReactiveCommand<SnapOnTorqueRecord, Unit> SelectTorqueRecordCommand { get; }

    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    /// <summary>
    /// Computed from IsScanning. SetIsScanning raises its change notification by hand.
    /// </summary>
    public string ScanToggleButtonTitle => IsScanning
        ? AppResources.Stop
        : AppResources.Start;

    public string OfflineTorqueRecordsDescription => AppResources.OfflineTorqueRecordsDescription;

    public SnapOnWrenchDiagnosticsViewModel(
        ISnapOnWrenchDiagnosticsService diagnosticsService,
        IViewModelNavigator? navigator = null,
        IConfirmationPresenter? confirmationPresenter = null,
        IScheduler? uiScheduler = null,
        IScheduler? timeoutScheduler = null,
        TimeSpan? offlineFetchTimeout = null,
        SnapOnWrenchConnectionSwitcher? connectionSwitcher = null)
    {
        this.diagnosticsService = diagnosticsService ?? throw new ArgumentNullException(nameof(diagnosticsService));
        this.connectionSwitcher = connectionSwitcher;
        this.uiScheduler = uiScheduler ?? RxApp.MainThreadScheduler;
        this.timeoutScheduler = timeoutScheduler ?? RxApp.TaskpoolScheduler;
        this.navigator = navigator;
        this.confirmationPresenter = confirmationPresenter;
        this.offlineFetchTimeout = offlineFetchTimeout ?? TimeSpan.FromSeconds(10);

        // Runs before the event subscriptions. If the service throws, the error is queued through
        // AddError and the text "Unavailable" is shown instead.
        ApiVersion = GetApiVersion();
        ConnectionState = SnapOnWrenchConnectionState.Disconnected;
        StatusMessage = AppResources.Ready;

        // Both handlers are removed in Dispose before any blocking wait.
        diagnosticsService.ConnectionChanged += OnConnectionChanged;
        diagnosticsService.LiveTorqueRecordReceived += OnLiveTorqueRecordReceived;

        var canStartScan = this.WhenAnyValue(vm => vm.IsScanning)
            .Select(isAppScanning => !isAppScanning);
        var canStopScan = this.WhenAnyValue(vm => vm.IsScanning);
        var isDisconnected = this.WhenAnyValue(vm => vm.ConnectionState)
            .Select(state => state == SnapOnWrenchConnectionState.Disconnected);

        // One gate shared by fetch, preset write and snapshot read. It needs a Connected state and
        // none of the three busy flags set, so these operations exclude each other.
        var canFetchOfflineRecords = this.WhenAnyValue(
            vm => vm.ConnectionState,
            vm => vm.IsFetchingOfflineRecords,
            vm => vm.IsWritingPreset,
            vm => vm.IsReadingWrenchSnapshot,
            (state, isFetching, isWriting, isReading) =>
                state == SnapOnWrenchConnectionState.Connected &&
                !isFetching &&
                !isWriting &&
                !isReading);

        StartScanCommand = ReactiveCommand.CreateFromTask(DoStartScanAsync, canStartScan);
        StopScanCommand = ReactiveCommand.CreateFromTask(DoStopScanAsync, canStopScan);
        // Has no can-execute stream; DoToggleScanAsync picks start or stop from the current
        // IsScanning value.
        ScanToggleCommand = ReactiveCommand.CreateFromTask(DoToggleScanAsync);
        // Enabled only while Disconnected. Setting Connecting in DoConnectAsync disables it at
        // once, and the method checks the state again itself.
        ConnectCommand = ReactiveCommand.CreateFromTask<SnapOnWrenchDevice>(DoConnectAsync, isDisconnected);
        ClearLogCommand = ReactiveCommand.CreateFromTask(DoClearLogAsync);
        FetchOfflineTorqueRecordsCommand = ReactiveCommand.CreateFromTask(DoFetchOfflineTorqueRecordsAsync, canFetchOfflineRecords);
        WritePresetCommand = ReactiveCommand.CreateFromTask(DoWritePresetAsync, canFetchOfflineRecords);
        TogglePresetWriteExpandedCommand = ReactiveCommand.Create(() =>
        {
            IsPresetWriteExpanded = !IsPresetWriteExpanded;
            SetNeedsUiRefresh();
        });
        ReadWrenchSnapshotCommand = ReactiveCommand.CreateFromTask(DoReadWrenchSnapshotAsync, canFetchOfflineRecords);
        SelectTorqueRecordCommand = ReactiveCommand.Create<SnapOnTorqueRecord>(record =>
        {
            SelectedTorqueRecord = record;
            SetNeedsUiRefresh();
        });
        CloseCommand = ReactiveCommand.CreateFromTask(DoCloseAsync);
    }

    /// <summary>
    /// StartScan returns immediately; devices and errors arrive later through the AddDevice and
    /// AddError callbacks. If StartScan throws, the error is recorded and IsScanning is forced
    /// false.
    /// </summary>
    private Task DoStartScanAsync(CancellationToken ct = default)
    {
        try
        {
            diagnosticsService.StartScan(AddDevice, AddError);
            SetIsScanning(true);
            StatusMessage = AppResources.Scanning;
            SetNeedsUiRefresh();
        }
        catch (Exception ex)
        {
            AddError(new SnapOnWrenchError("Scan", ex.Message));
            SetIsScanning(false);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// The finally block clears IsScanning even when stopping fails, so the toggle button never
    /// stays on Stop after a failed stop.
    /// </summary>
    private async Task DoStopScanAsync(CancellationToken ct = default)
    {
        try
        {
            await diagnosticsService.StopScanAsync(ct);
            StatusMessage = AppResources.ScanStopped;
        }
        catch (Exception ex)
        {
            AddError(new SnapOnWrenchError("StopScan", ex.Message));
        }
        finally
        {
            SetIsScanning(false);
        }
    }

    private Task DoToggleScanAsync(CancellationToken ct = default)
    {
        return IsScanning
            ? DoStopScanAsync(ct)
            : DoStartScanAsync(ct);
    }

    private async Task DoConnectAsync(SnapOnWrenchDevice device, CancellationToken ct = default)
    {
        // Read once so that the checks after the await can see a disposal that happened meanwhile.
        var lifetimeToken = DisposeToken;
        if (device is null || ConnectionState != SnapOnWrenchConnectionState.Disconnected || lifetimeToken.IsCancellationRequested)
        {
            return;
        }

        try
        {
            // Linked, so either a command cancellation or disposal aborts the switcher call.
            using var cancellation = CancellationTokenSource.CreateLinkedTokenSource(ct, lifetimeToken);
            SelectedDevice = device;
            ConnectionState = SnapOnWrenchConnectionState.Connecting;
            StatusMessage = string.Format(AppResources.ConnectingToFormat, GetDeviceDisplayName(device));
            SetNeedsUiRefresh();

            if (connectionSwitcher is null)
            {
                throw new InvalidOperationException("Snap-on wrench connection switcher is not available.");
            }

            // A successful result does not set Connected here; that state comes from
            // OnConnectionChanged. Because of ConfigureAwait(false), the continuation may run off
            // the UI thread, so the failure paths reset the state through ScheduleOnUi.
            var result = await connectionSwitcher
                .SelectAsync(device, cancellation.Token)
                .ConfigureAwait(false);
            // If the view model was disposed during the await, it returns without touching UI
            // state.
            if (lifetimeToken.IsCancellationRequested)
            {
                return;
            }
            if (!result.Succeeded)
            {
                ScheduleOnUi(() => ConnectionState = SnapOnWrenchConnectionState.Disconnected);
                AddError(new SnapOnWrenchError("Connect", result.Message));
            }
        }
        catch (Exception ex)
        {
            // After disposal the failure is only logged, because ScheduleOnUi would drop a UI
            // update anyway.
            if (lifetimeToken.IsCancellationRequested)
            {
                Logger.LogWarning(ex, "Error connecting SnapOn wrench after diagnostics disposal");
                return;
            }

            ScheduleOnUi(() => ConnectionState = SnapOnWrenchConnectionState.Disconnected);
            AddError(new SnapOnWrenchError("Connect", ex.Message));
        }
    }

    /// <summary>
    /// The fetch has no completion signal of its own. It ends when the inactivity timer fires or
    /// when AddOfflineFetchError reports an error, and a failed start ends it at once.
    /// </summary>
    private Task DoFetchOfflineTorqueRecordsAsync(CancellationToken ct = default)
    {
        try
        {
            IsFetchingOfflineRecords = true;
            offlineRecordsReceived = 0;
            // Started before the service call, so a fetch that never delivers a record still ends
            // after offlineFetchTimeout.
            StartOfflineFetchTimeout();
            diagnosticsService.FetchOfflineTorqueRecords(AddOfflineTorqueRecord, AddOfflineFetchError);
            StatusMessage = AppResources.FetchingOfflineRecords;
            SetNeedsUiRefresh();
        }
        catch (Exception ex)
        {
            CompleteOfflineFetch();
            AddError(new SnapOnWrenchError("OfflineFetch", ex.Message));
        }

        return Task.CompletedTask;
    }

    private async Task DoCloseAsync(CancellationToken ct = default)
    {
        // Scanning is stopped separately only when no disconnect is needed, because a successful
        // disconnect also clears IsScanning.
        if (IsScanning && !NeedsDisconnect)
        {
            await DoStopScanAsync(ct);
        }

        // A false result means disposal happened, a disconnect was already running, or the
        // disconnect failed. In each case the screen stays open.
        if (!await DisconnectWrenchAsync(ct))
        {
            return;
        }

        if (navigator is not null)
        {
            await navigator.Close(this, ct: ct);
        }
    }

    private async Task DoClearLogAsync(CancellationToken ct = default)
    {
        // With no presenter, the log is cleared without asking.
        if (confirmationPresenter is not null &&
            !await confirmationPresenter.Confirm(
                AppResources.ClearDiagnosticDataTitle,
                AppResources.ClearDiagnosticDataMessage,
                confirmText: AppResources.Clear,
                cancelText: AppResources.Cancel,
                ct: ct))
        {
            return;
        }

        TorqueRecords.Clear();
        Errors.Clear();
        SelectedTorqueRecord = null;
        StatusMessage = AppResources.LogCleared;
        SetNeedsUiRefresh();
    }

    private async Task DoWritePresetAsync(CancellationToken ct = default)
    {
        // Invalid input is reported through SetPresetWriteFailure without contacting the wrench.
        if (!TryCreatePresetWriteRequest(out var request, out var validationError))
        {
            SetPresetWriteFailure(validationError);
            return;
        }

        try
        {
            IsWritingPreset = true;
            PresetWriteState = SnapOnWrenchPresetWriteState.Writing;
            PresetWriteStatusMessage = "Writing preset to connected wrench...";
            SetNeedsUiRefresh();

            var result = await diagnosticsService.WritePresetAsync(request, ct);
            if (result.Succeeded)
            {
                // Runs before the success state is set. A failed read-back adds a ReadPreset
                // error, but the write is still shown as Succeeded.
                await ReadPresetAfterSuccessfulWriteAsync(request.PresetId, ct);

                var message = string.IsNullOrWhiteSpace(result.Message)
                    ? AppResources.PresetWritten
                    : result.Message;
                StatusMessage = message;
                PresetWriteState = SnapOnWrenchPresetWriteState.Succeeded;
                PresetWriteStatusMessage = message;
                SetNeedsUiRefresh();
                return;
            }

            // A failure message may adjust the committed and draft minimum torque; see
            // TryApplyMinimumTorqueLimit.
            SetPresetWriteFailure(GetPresetWriteFailureMessage(result.Message));
        }
        catch (Exception ex)
        {
            SetPresetWriteFailure(ex.Message);
        }
        finally
        {
            IsWritingPreset = false;
            SetNeedsUiRefresh();
        }
    }

    private async Task DoReadWrenchSnapshotAsync(CancellationToken ct = default)
    {
        try
        {
            IsReadingWrenchSnapshot = true;
            StatusMessage = "Reading wrench information...";
            SetNeedsUiRefresh();

            // WrenchSnapshot is replaced only on success; on failure the previous snapshot stays.
            var (snapshot, result) = await diagnosticsService.ReadWrenchSnapshotAsync(ct);
            if (result.Succeeded)
            {
                WrenchSnapshot = snapshot;
                StatusMessage = string.IsNullOrWhiteSpace(result.Message)
                    ? "Wrench information read"
                    : result.Message;
                SetNeedsUiRefresh();
                return;
            }

            AddError(new SnapOnWrenchError("ReadWrenchInfo", result.Message));
        }
        catch (Exception ex)
        {
            AddError(new SnapOnWrenchError("ReadWrenchInfo", ex.Message));
        }
        finally
        {
            IsReadingWrenchSnapshot = false;
            SetNeedsUiRefresh();
        }
    }

    private async Task ReadPresetAfterSuccessfulWriteAsync(int requestedPresetId, CancellationToken ct)
    {
        // Reads back the preset ID that was just written, so LastReadPreset shows what the wrench
        // actually stored.
        var (readBack, result) = await diagnosticsService.ReadPresetAsync(requestedPresetId, ct);
        if (result.Succeeded)
        {
            LastReadPreset = readBack;
        }
        else
        {
            AddError(new SnapOnWrenchError("ReadPreset", result.Message));
        }
    }

    private string GetApiVersion()
    {
        try
        {
            return diagnosticsService.GetApiVersion();
        }
        catch (Exception ex)
        {
            AddError(new SnapOnWrenchError("Version", ex.Message));
            return "Unavailable";
        }
    }

    /// <summary>
    /// The whole update runs on the UI scheduler. A device in the event is marked active only for
    /// the Connected state, and when it is active UpsertDevice marks every other device inactive.
    /// </summary>
    private void OnConnectionChanged(object? sender, SnapOnWrenchConnectionChangedEventArgs? args)
    {
        if (args is null)
        {
            return;
        }

        ScheduleOnUi(() =>
        {
            if (args.Device is not null)
            {
                var isActive = args.State == SnapOnWrenchConnectionState.Connected;
                var deviceChanges = args.Device with { IsActive = isActive };
                UpsertDevice(deviceChanges, isActive);
                SelectedDevice = deviceChanges;
            }
            ConnectionState = args.State;
            if (args.Error is not null)
            {
                Errors.Insert(0, args.Error);
            }

            // For example, state Connected with a device named W1 gives "Connected - W1". With no
            // device, only the state name is shown.
            StatusMessage = $"{args.State}{(args.Device is not null ? " - " + GetDeviceDisplayName(args.Device) : string.Empty)}";
            // Scanning is stopped once a connection is made. Failures of that fire-and-forget stop
            // become StopScan errors.
            if (args.State == SnapOnWrenchConnectionState.Connected && IsScanning)
            {
                StopScanAfterConnectionAsync().RunAndForget(ex =>
                    AddError(new SnapOnWrenchError("StopScan", ex.Message)));
            }
            SetNeedsUiRefresh();
        });
    }

    /// <summary>
    /// One event can carry both a record and an error; each is handled independently and marshalled
    /// by the Add methods.
    /// </summary>
    private void OnLiveTorqueRecordReceived(object? sender, SnapOnTorqueRecordEventArgs? args)
    {
        if (args is null)
        {
            return;
        }

        if (args.Record is not null)
        {
            AddTorqueRecord(args.Record);
        }

        if (args.Error is not null)
        {
            AddError(args.Error);
        }
    }

    private void AddDevice(SnapOnWrenchDevice device)
    {
        if (device is null)
        {
            return;
        }

        // Claims the key under the lock before scheduling, so repeated sightings of the same
        // device schedule no further UI work.
        var key = GetDeviceKey(device);
        using (deviceKeysLock.EnterScope())
        {
            if (!deviceKeys.Add(key))
            {
                return;
            }
        }

        ScheduleOnUi(() =>
        {
            UpsertDevice(device);
            StatusMessage = string.Format(AppResources.FoundFormat, GetDeviceDisplayName(device));
            // Runs only for a key not seen before, so with auto-stop on, the first new device
            // stops the scan.
            if (AutoStopScanAfterFirstWrench && IsScanning)
            {
                StopScanAfterFirstDeviceAsync().RunAndForget(ex =>
                    AddError(new SnapOnWrenchError("StopScan", ex.Message)));
            }
            SetNeedsUiRefresh();
        });
    }

    private void AddTorqueRecord(SnapOnTorqueRecord record)
    {
        if (record is null)
        {
            return;
        }

        ScheduleOnUi(() =>
        {
            TorqueRecords.Insert(0, record);
            // While an offline fetch is running, its status message is kept instead of being
            // replaced by the live-record message.
            if (!IsFetchingOfflineRecords)
            {
                StatusMessage = AppResources.TorqueRecordReceived;
            }
            SetNeedsUiRefresh();
        });
    }

    private void AddOfflineTorqueRecord(SnapOnTorqueRecord record)
    {
        if (record is null)
        {
            return;
        }

        ScheduleOnUi(() =>
        {
            // Each offline record increments the count and restarts the inactivity timer, which
            // extends the fetch.
            offlineRecordsReceived++;
            TorqueRecords.Insert(0, record);
            StatusMessage = AppResources.FetchingOfflineRecords;
            StartOfflineFetchTimeout();
            SetNeedsUiRefresh();
        });
    }

    private void AddOfflineFetchError(SnapOnWrenchError error)
    {
        if (error is null)
        {
            return;
        }

        ScheduleOnUi(() =>
        {
            // An error ends the fetch immediately instead of waiting for the timer.
            CompleteOfflineFetch();
            Errors.Insert(0, error);
            StatusMessage = error.Operation + ": " + error.Message;
            SetNeedsUiRefresh();
        });
    }

    /// <summary>
    /// Safe to call from any thread; the insert and the status change happen on the UI scheduler.
    /// </summary>
    private void AddError(SnapOnWrenchError error)
    {
        if (error is null)
        {
            return;
        }

        ScheduleOnUi(() =>
        {
            Errors.Insert(0, error);
            StatusMessage = error.Operation + ": " + error.Message;
            SetNeedsUiRefresh();
        });
    }

    /// <summary>
    /// Checks run in this order: preset ID parse, the three torque parses, ID range, positive
    /// torques, then min ≤ target ≤ max. The first failure sets validationError and returns false,
    /// with request left null. For drafts "10", "25", "30" the request is built; for "30", "25",
    /// "30" the ordering check fails.
    /// </summary>
    private bool TryCreatePresetWriteRequest(
        out SnapOnWrenchPresetWriteRequest request,
        out string validationError)
    {
        request = null!;
        validationError = null!;

        if (!TryParsePresetId(PresetIdDraft, out var parsedPresetId))
        {
            validationError = "Preset ID must be a whole number between 0 and 49.";
            return false;
        }

        if (!TryParsePresetTorque(PresetMinTorqueDraft, out var parsedMinTorque))
        {
            validationError = "Min torque must be a valid number.";
            return false;
        }

        if (!TryParsePresetTorque(PresetTargetTorqueDraft, out var parsedTargetTorque))
        {
            validationError = "Target torque must be a valid number.";
            return false;
        }

        if (!TryParsePresetTorque(PresetMaxTorqueDraft, out var parsedMaxTorque))
        {
            validationError = "Max torque must be a valid number.";
            return false;
        }

        if (parsedPresetId is < 0 or > 49)
        {
            validationError = "Preset ID must be between 0 and 49.";
            return false;
        }

        if (parsedMinTorque <= 0 || parsedTargetTorque <= 0 || parsedMaxTorque <= 0)
        {
            validationError = "Min, target, and max torque must be greater than zero.";
            return false;
        }

        if (parsedMinTorque > parsedTargetTorque || parsedTargetTorque > parsedMaxTorque)
        {
            validationError = "Min torque must be less than or equal to target torque, and target torque must be less than or equal to max torque.";
            return false;
        }

        // Reads the name draft field directly; a null draft becomes an empty name.
        var presetName = presetNameDraft ?? string.Empty;

        // Besides the parsed values, the name and the torque unit, every other argument is a fixed
        // constant.
        request = new SnapOnWrenchPresetWriteRequest(
            parsedPresetId,
            presetName,
            SnapOnWrenchPresetType.Torque,
            PresetTorqueUnit,
            parsedMinTorque,
            parsedTargetTorque,
            parsedMaxTorque,
            0,
            0,
            0,
            1,
            SnapOnWrenchPresetDirectionAndLock.ClockwiseLockDisabled,
            false);

        // The committed fields change only here, after all checks pass, so they always hold the
        // last valid request.
        PresetId = request.PresetId;
        PresetName = request.Name;
        PresetMinTorque = request.MinTorque;
        PresetTargetTorque = request.TargetTorque;
        PresetMaxTorque = request.MaxTorque;
        return true;
    }

    /// <summary>
    /// Returns true when nothing needs disconnecting or the disconnect succeeded. Returns false
    /// after disposal, while another disconnect is running, or on failure, which is reported as a
    /// Disconnect error unless disposal occurred.
    /// </summary>
    private async Task<bool> DisconnectWrenchAsync(CancellationToken ct = default)
    {
        var lifetimeToken = DisposeToken;
        if (lifetimeToken.IsCancellationRequested)
        {
            return false;
        }

        if (!NeedsDisconnect)
        {
            return true;
        }

        if (disconnectRequested)
        {
            return false;
        }

        disconnectRequested = true;
        try
        {
            using var cancellation = CancellationTokenSource.CreateLinkedTokenSource(ct, lifetimeToken);
            await DisconnectViaSwitcherAsync(cancellation.Token);
            if (lifetimeToken.IsCancellationRequested)
            {
                return false;
            }

            SetIsScanning(false);
            SetDisconnectedState();
            return true;
        }
        catch (Exception ex)
        {
            if (lifetimeToken.IsCancellationRequested)
            {
                Logger.LogWarning(ex, "Error disconnecting SnapOn wrench after diagnostics disposal");
            }
            else
            {
                AddError(new SnapOnWrenchError("Disconnect", ex.Message));
            }

            return false;
        }
        finally
        {
            // Cleared on every path, so a failed attempt does not block later disconnects.
            disconnectRequested = false;
        }
    }

    public override void Dispose()
    {
        // Disposed first so the inactivity timer cannot fire during teardown. The events are
        // removed before the blocking waits so no handler runs during them.
        offlineFetchTimeoutSubscription.Dispose();
        diagnosticsService.ConnectionChanged -= OnConnectionChanged;
        diagnosticsService.LiveTorqueRecordReceived -= OnLiveTorqueRecordReceived;

        // Disconnecting also clears IsScanning, so only one of the two operations is attempted.
        if (NeedsDisconnect)
        {
            DisconnectDuringDispose(DisposeBleWaitTimeout);
        }
        else
        {
            StopScanDuringDispose(DisposeBleWaitTimeout);
        }

        base.Dispose();
    }

    /// <summary>
    /// Blocks for at most the timeout. On a timeout it returns with IsScanning unchanged; on an
    /// exception it logs and still clears IsScanning.
    /// </summary>
    private void StopScanDuringDispose(TimeSpan timeout)
    {
        if (!IsScanning)
        {
            return;
        }

        try
        {
            if (!WaitForDisposeOperation(
                    diagnosticsService.StopScanAsync,
                    timeout,
                    Logger,
                    "stopping SnapOn wrench scan"))
            {
                return;
            }
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Error stopping SnapOn wrench scan during disposal");
        }

        SetIsScanning(false);
    }

    /// <summary>
    /// Returns early while a disconnect is already running. On a timeout the state is left as it
    /// was, and a failed disconnect is only logged.
    /// </summary>
    private void DisconnectDuringDispose(TimeSpan timeout)
    {
        if (disconnectRequested || !NeedsDisconnect)
        {
            return;
        }

        disconnectRequested = true;
        try
        {
            if (!WaitForDisposeOperation(
                    DisconnectViaSwitcherAsync,
                    timeout,
                    Logger,
                    "disconnecting SnapOn wrench"))
            {
                return;
            }

            SetIsScanning(false);
            SetDisconnectedState();
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Error disconnecting SnapOn wrench during disposal");
        }
        finally
        {
            disconnectRequested = false;
        }
    }

    /// <summary>
    /// True while the state is not Disconnected, or while the switcher reports a pending operation
    /// even if the state already reads Disconnected.
    /// </summary>
    private bool NeedsDisconnect => ConnectionState != SnapOnWrenchConnectionState.Disconnected ||
        (connectionSwitcher?.IsPending ?? false);

    /// <summary>
    /// Turns an unsuccessful switcher result into an exception, so callers handle both kinds of
    /// failure in the same catch block.
    /// </summary>
    private async Task DisconnectViaSwitcherAsync(CancellationToken ct)
    {
        if (connectionSwitcher is null)
        {
            throw new InvalidOperationException("Snap-on wrench connection switcher is not available.");
        }

        var result = await connectionSwitcher
            .DisconnectAsync(ct)
            .ConfigureAwait(false);
        if (!result.Succeeded)
        {
            throw new InvalidOperationException(result.Message);
        }
    }

    /// <summary>
    /// Blocks the calling thread until the operation completes or the timeout passes. Returns true
    /// only when the operation finished within the timeout. An operation fault is rethrown to the
    /// caller. For example, with a 3 s timeout and a start that takes 0.5 s, the delay gets 2.5 s,
    /// and an operation finishing at 1 s returns true. A zero timeout gives up as soon as the
    /// operation has started.
    /// </summary>
    private static bool WaitForDisposeOperation(
        Func<CancellationToken, Task> startOperation,
        TimeSpan timeout,
        ILogger logger,
        string operationName)
    {
        var startedAt = Stopwatch.GetTimestamp();
        using var cancellation = new CancellationTokenSource();
        if (timeout > TimeSpan.Zero)
        {
            cancellation.CancelAfter(timeout);
        }

        try
        {
            var operation = startOperation(cancellation.Token);
            // The time spent inside startOperation counts against the timeout.
            var remaining = timeout - Stopwatch.GetElapsedTime(startedAt);
            if (remaining <= TimeSpan.Zero)
            {
                cancellation.Cancel();
                LogDisposeTimeout(logger, operationName);
                ObserveLateFault(operation, logger, operationName);
                return false;
            }

            var delay = Task.Delay(remaining, cancellation.Token);
            var completed = Task.WhenAny(operation, delay).GetAwaiter().GetResult();
            // A timeout is declared if the token fired, the delay won, or the elapsed time reached
            // the timeout, even when the operation completed right at the limit.
            if (cancellation.IsCancellationRequested || completed != operation || Stopwatch.GetElapsedTime(startedAt) >= timeout)
            {
                LogDisposeTimeout(logger, operationName);
                ObserveLateFault(operation, logger, operationName);
                return false;
            }

            // Observes the result, so a fault inside the operation surfaces here as an exception.
            operation.GetAwaiter().GetResult();
            return true;
        }
        finally
        {
            // Cancelling on every exit stops the pending delay and tells an unfinished operation
            // to stop.
            if (!cancellation.IsCancellationRequested)
            {
                cancellation.Cancel();
            }
        }
    }

    /// <summary>
    /// Any failure from the logger is swallowed, so logging cannot break disposal.
    /// </summary>
    private static void LogDisposeTimeout(ILogger logger, string operationName)
    {
        try
        {
            logger.LogWarning("Timed out while {Operation} during disposal", operationName);
        }
        catch
        {
        }
    }

    private static void ObserveLateFault(Task operation, ILogger logger, string operationName)
    {
        // The continuation runs only if the operation faults later. It observes and logs that
        // exception after the wait has returned false.
        _ = operation.ContinueWith(task =>
        {
            try
            {
                logger.LogWarning(
                    task.Exception,
                    "Late fault while {Operation} during disposal",
                    operationName);
            }
            catch
            {
            }
        }, CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.Default);
    }

    /// <summary>
    /// Marks the selected device inactive in Devices as well, so the list and SelectedDevice stay
    /// in step.
    /// </summary>
    private void SetDisconnectedState()
    {
        ConnectionState = SnapOnWrenchConnectionState.Disconnected;

        if (SelectedDevice is not null)
        {
            var disconnectedDevice = SelectedDevice with { IsActive = false };
            UpsertDevice(disconnectedDevice);
            SelectedDevice = disconnectedDevice;
        }

        SetNeedsUiRefresh();
    }

    /// <summary>
    /// If the message carries a minimum limit, the drafts are corrected and the user is asked to
    /// write again. For example, a limit of 15 gives "Adjusted minimum torque to 15 …" followed by
    /// the original message. Otherwise the message is returned unchanged.
    /// </summary>
    private string GetPresetWriteFailureMessage(string message)
    {
        if (!TryApplyMinimumTorqueLimit(message, out var adjustedMinimum))
        {
            return message;
        }

        return $"Adjusted minimum torque to {adjustedMinimum:0.##} {PresetTorqueUnit}. Tap Write preset again to send the corrected range. Vendor message: {message}";
    }

    /// <summary>
    /// An empty or blank message becomes "Preset write failed.". The same text is also added to
    /// Errors.
    /// </summary>
    private void SetPresetWriteFailure(string? message)
    {
        PresetWriteState = SnapOnWrenchPresetWriteState.Failed;
        PresetWriteStatusMessage = string.IsNullOrWhiteSpace(message)
            ? "Preset write failed."
            : message;
        AddError(new SnapOnWrenchError("WritePreset", PresetWriteStatusMessage));
        SetNeedsUiRefresh();
    }

    /// <summary>
    /// Works only when the message mentions "Minimum torque" (any case) and the regex finds a
    /// parsable number. The captured unit is not used. With min 12.5, target 25, max 30 and a limit
    /// of 27.5, the result is min 27.5, target 27.5 (raised), and max 30 (kept, since 30 ≥ 27.5).
    /// The committed values and drafts change, but nothing is written.
    /// </summary>
    private bool TryApplyMinimumTorqueLimit(string message, out decimal minimumTorque)
    {
        minimumTorque = default;
        if (string.IsNullOrWhiteSpace(message) ||
            !message.Contains("Minimum torque", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        var match = MinimumTorqueLimitRegex.Match(message);
        if (!match.Success ||
            !decimal.TryParse(
                match.Groups["minimum"].Value,
                System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture,
                out minimumTorque))
        {
            return false;
        }

        PresetMinTorque = minimumTorque;
        PresetMinTorqueDraft = FormatPresetDraft(PresetMinTorque);
        if (PresetTargetTorque < minimumTorque)
        {
            PresetTargetTorque = minimumTorque;
            PresetTargetTorqueDraft = FormatPresetDraft(PresetTargetTorque);
        }

        if (PresetMaxTorque < PresetTargetTorque)
        {
            PresetMaxTorque = PresetTargetTorque;
            PresetMaxTorqueDraft = FormatPresetDraft(PresetMaxTorque);
        }

        return true;
    }

    /// <summary>
    /// Tries the current culture first, then the invariant culture.
    /// </summary>
    private static bool TryParsePresetId(string value, out int parsedPresetId)
    {
        return int.TryParse(value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.CurrentCulture, out parsedPresetId) ||
            int.TryParse(value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out parsedPresetId);
    }

    /// <summary>
    /// Blank input and unfinished drafts are rejected before parsing. Parsing then tries the
    /// current culture and falls back to the invariant culture.
    /// </summary>
    private static bool TryParsePresetTorque(string value, out decimal torque)
    {
        torque = default;
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        var trimmedValue = value.Trim();
        // Rejects text the user is still typing, such as "+", "-" or "12." (and "12," in a culture
        // whose decimal separator is a comma), so it is not read as a complete number.
        if (IsPartialDecimalDraft(trimmedValue, System.Globalization.CultureInfo.CurrentCulture) ||
            IsPartialDecimalDraft(trimmedValue, System.Globalization.CultureInfo.InvariantCulture))
        {
            return false;
        }

        return decimal.TryParse(
                trimmedValue,
                System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.CurrentCulture,
                out torque)
            || decimal.TryParse(
                trimmedValue,
                System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture,
                out torque);
    }

    private static bool IsPartialDecimalDraft(string value, System.Globalization.CultureInfo culture)
    {
        var decimalSeparator = culture.NumberFormat.NumberDecimalSeparator;
        return value == "+" ||
            value == "-" ||
            value.EndsWith(decimalSeparator, StringComparison.Ordinal);
    }

    /// <summary>
    /// Uses the invariant culture with at most two decimals, so 12.50 becomes "12.5" and 15 becomes
    /// "15".
    /// </summary>
    private static string FormatPresetDraft(decimal value)
    {
        return value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
    }

    private void StartOfflineFetchTimeout()
    {
        offlineFetchTimeoutSubscription.Dispose();
        // Replaces any pending timer. When it fires, it hops to the UI scheduler and checks
        // IsFetchingOfflineRecords, so a timer firing after the fetch has ended changes nothing.
        offlineFetchTimeoutSubscription = timeoutScheduler.Schedule(Unit.Default, offlineFetchTimeout, (_, _) =>
        {
            ScheduleOnUi(() =>
            {
                if (!IsFetchingOfflineRecords)
                {
                    return;
                }

                CompleteOfflineFetch();
                // If any record arrived, the status shows a received message; otherwise it shows a
                // no-records message.
                StatusMessage = offlineRecordsReceived > 0
                    ? AppResources.TorqueRecordReceived
                    : AppResources.NoOfflineTorqueRecordsReceived;
                SetNeedsUiRefresh();
            });
            return Disposable.Empty;
        });
    }

    /// <summary>
    /// Called from the start failure, the error callback and the timer. Running it twice is
    /// harmless.
    /// </summary>
    private void CompleteOfflineFetch()
    {
        offlineFetchTimeoutSubscription.Dispose();
        offlineFetchTimeoutSubscription = Disposable.Empty;
        IsFetchingOfflineRecords = false;
    }

    private void ScheduleOnUi(Action action)
    {
        // Captured when scheduling, so an action queued before disposal but run after it is
        // skipped.
        var lifetimeToken = DisposeToken;
        uiScheduler.Schedule(() =>
        {
            if (!lifetimeToken.IsCancellationRequested)
            {
                action();
            }
        });
    }

    private async Task StopScanAfterFirstDeviceAsync()
    {
        await DoStopScanAsync();
    }

    /// <summary>
    /// Calls the service directly with no cancellation token and no status message. IsScanning is
    /// cleared even if stopping fails.
    /// </summary>
    private async Task StopScanAfterConnectionAsync()
    {
        try
        {
            await diagnosticsService.StopScanAsync(CancellationToken.None);
        }
        finally
        {
            SetIsScanning(false);
        }
    }

    /// <summary>
    /// Replaces every entry whose key matches (case-insensitive) in place, or appends the device if
    /// none match. With setOtherDevicesInactive, every other active entry is replaced by an
    /// inactive copy. It also records the key, so a later discovery of this device is ignored.
    /// </summary>
    private void UpsertDevice(SnapOnWrenchDevice device, bool setOtherDevicesInactive = false)
    {
        var key = GetDeviceKey(device);
        var updated = false;
        using (deviceKeysLock.EnterScope())
        {
            deviceKeys.Add(key);
        }

        for (var i = 0; i < Devices.Count; i++)
        {
            var existingDevice = Devices[i];
            if (string.Equals(GetDeviceKey(existingDevice), key, StringComparison.OrdinalIgnoreCase))
            {
                updated = true;
                Devices[i] = device;
            }
            else if (setOtherDevicesInactive && existingDevice.IsActive)
            {
                Devices[i] = existingDevice with { IsActive = false };
            }
        }

        if (!updated)
        {
            Devices.Add(device);
        }
    }

    private void SetIsScanning(bool value)
    {
        // The toggle button title depends on IsScanning, so its change notification is raised here
        // as well.
        IsScanning = value;
        this.RaisePropertyChanged(nameof(ScanToggleButtonTitle));
        SetNeedsUiRefresh();
    }

    private void SetNeedsUiRefresh()
    {
        RefreshUiToggle = !RefreshUiToggle;
    }

    private static string GetDeviceKey(SnapOnWrenchDevice device)
    {
        // Uses the text address when present; otherwise AddressLong as a string.
        return string.IsNullOrWhiteSpace(device.Address)
            ? device.AddressLong.ToString()
            : device.Address;
    }

    private static string GetDeviceDisplayName(SnapOnWrenchDevice device)
    {
        // Falls back to the device key when the name is blank.
        return string.IsNullOrWhiteSpace(device.Name)
            ? GetDeviceKey(device)
            : device.Name;
    }
}
