/*
 * Keeps a task details screen and a connected torque wrench in step: it publishes the wrench
 * presentation for the current task model, checks whether the task's preset is already stored on
 * the wrench, writes and activates presets on request, activates a matching preset automatically,
 * and turns captured torque records into graded results and prompts. ObserveActivation connects
 * model changes, connection events and capture events to these paths. Nothing is published until
 * BeginActivation marks the presentation active, and disposing the subscriptions tears that state
 * down again. Long-running work captures a context record plus a generation counter, and after
 * each await an IsCurrent check compares them with the live model and connection and abandons
 * stale work. A single-permit semaphore lets only one manual push or automatic activation talk to
 * the wrench at a time.
 */
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using Microsoft.Extensions.Logging;
using ReactiveUI;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// All state lives on the instance and is mostly touched on the main thread. The event-side Select
/// and Do callbacks in ObserveActivation and the fire-and-forget tasks also touch it, which is why
/// counters use Interlocked and Volatile and three small locks guard the shared sets and queues.
/// </summary>
internal sealed class DeviceTaskWrenchCoordinator
{
    /// <summary>
    /// Supplies the live connection snapshot; many checks compare it by reference, so a new
    /// snapshot object counts as a different connection even for the same device.
    /// </summary>
    private readonly ISnapOnWrenchConnectionService wrenchConnectionService;
    private readonly ISnapOnWrenchDiagnosticsService snapOnWrenchDiagnosticsService;
    /// <summary>
    /// Records which slots this app wrote or activated per wrench serial; its TransactionGate is
    /// held around every scan-then-write sequence.
    /// </summary>
    private readonly ISnapOnWrenchPushHistoryRepository pushHistoryRepository;
    /// <summary>
    /// Cached slot scan used by presence refresh; it is invalidated on a new connection and told
    /// about every delete or write so stale slot lists are not reused.
    /// </summary>
    private readonly ISnapOnWrenchPresetScanCache presetScanCache;
    private readonly ISnapOnTorqueCaptureSession torqueCaptureSession;
    private readonly Func<ILogger> getLogger;
    /// <summary>
    /// Read on every access through the Model property, so two reads in one method can return
    /// different models; methods copy it into a local where the difference matters.
    /// </summary>
    private readonly Func<DeviceTaskDetailsModel> getCurrentModel;
    private readonly Func<CancellationToken> getDisposeToken;
    /// <summary>
    /// Returns whether the publication changed anything; UpdateBtePresentation uses a false result
    /// to skip starting a presence refresh.
    /// </summary>
    private readonly Func<DeviceTaskWrenchPublication, bool> publish;
    private readonly Func<bool> isMessageDialogOpen;
    private readonly Func<bool> isResultSuppressed;
    private readonly Func<CancellationToken, Task> pushToWrench;
    /// <summary>
    /// Guards emittedBteRequests, which TryRequestPresentation and the teardown disposable can
    /// touch from different call paths.
    /// </summary>
    private readonly Lock bteRequestLock = new();
    /// <summary>
    /// Guards activeAutomaticActivation and pendingAutomaticActivation together, so a hand-off from
    /// active to pending is seen as one step.
    /// </summary>
    private readonly Lock automaticActivationLock = new();
    /// <summary>
    /// Guards requestedPresenceRefreshGeneration and pendingPresenceRefreshGeneration so a
    /// finishing refresh and a new request cannot both start a scan.
    /// </summary>
    private readonly Lock presenceRefreshLock = new();
    /// <summary>
    /// Each request type is accepted at most once per activation: HashSet.Add returns false for a
    /// repeat until the teardown disposable clears the set.
    /// </summary>
    private readonly HashSet<BteTaskDetailsPresentationRequestType> emittedBteRequests = [];
    /// <summary>
    /// One permit shared by PushAsync and RunAutomaticActivationAsync; both try WaitAsync(0), so a
    /// busy gate makes them give up at once instead of queuing, and CurrentCount 0 is what
    /// IsPushInProgress reports.
    /// </summary>
    private readonly SemaphoreSlim pushToWrenchGate = new(1, 1);
    private readonly DeviceTaskLastPushedValuePrompter lastPushedValuePrompter;
    private readonly DeviceTaskTorqueResultPrompter torqueResultPrompter;
    /// <summary>
    /// Scope of the torque result prompt now showing, or null; HandleModelChanged cancels the
    /// prompt when the model's scope no longer equals it.
    /// </summary>
    private LastPushedValuePromptScope? torqueResultScope;
    /// <summary>
    /// Generation counters only grow. Async work stores the value it started with and treats any
    /// later increment as a signal to stop, so bumping a counter is how the code cancels work
    /// without tokens.
    /// </summary>
    private long pushToWrenchGeneration;
    private long presenceRefreshGeneration;
    private long activationGeneration;
    /// <summary>
    /// Generation of the presence refresh now running, or 0 when none runs;
    /// StartPendingPresenceRefresh refuses to start another while it is nonzero.
    /// </summary>
    private long pendingPresenceRefreshGeneration;
    /// <summary>
    /// Latest presence refresh asked for but not yet started, or 0; repeated requests overwrite it,
    /// so bursts collapse into one scan.
    /// </summary>
    private long requestedPresenceRefreshGeneration;
    private long toolSnapshotPublicationGeneration;
    /// <summary>
    /// Set by BeginActivation and cleared by the teardown disposable; almost every entry point
    /// returns early while it is false.
    /// </summary>
    private bool isBtePresentationActive;
    /// <summary>
    /// Presence fields fed into every presentation build; ResetPresenceState restores them and
    /// RunPresenceRefreshAsync and ApplyKnownPushPresence fill them.
    /// </summary>
    private BtePresetPresenceState presenceState;
    private string? presenceText;
    private BtePushButtonMode pushButtonMode;
    private string? pushButtonTitle;
    /// <summary>
    /// Slot holding a preset whose name matches the task, set by presence refresh or a successful
    /// push; PushAsync uses it when the button is in SetActive mode.
    /// </summary>
    private int? presenceMatchingSlotId;
    /// <summary>
    /// Trimmed serial of the wrench last read; on disconnect it selects which serial's last
    /// activated slot is cleared in the push history.
    /// </summary>
    private string? lastKnownWrenchSerial;
    /// <summary>
    /// Unit precision from the last push or set-active lookup; GetGradingWrenchRange adds it to a
    /// known range that lacks one.
    /// </summary>
    private SnapOnWrenchUnitPrecision? lastAppliedUnitPrecision;
    /// <summary>
    /// Non-null only while PushAsync runs. It disables clearing captured torque, blocks
    /// last-pushed-value prompts and supplies the device name and expected torque to the push
    /// helpers.
    /// </summary>
    private PushOperationContext? activePushContext;
    /// <summary>
    /// The automatic activation now holding or waiting for the gate; pendingAutomaticActivation
    /// keeps one more to run after it, with a newer context replacing an older one.
    /// </summary>
    private AutomaticActivationContext? activeAutomaticActivation;
    private AutomaticActivationContext? pendingAutomaticActivation;
    /// <summary>
    /// Wrench snapshot for one task and model object on the current connection. It is dropped when
    /// the connection state or address, the model, or the captured data changes, and
    /// GetKnownWrenchRange reads its range first.
    /// </summary>
    private CurrentConnectionToolSnapshot? currentConnectionToolSnapshot;
    /// <summary>
    /// Connection object seen by the last BeginActivation; a different object on the next
    /// activation resets presence so stale slot results are not shown.
    /// </summary>
    private SnapOnWrenchTaskConnectionSnapshot? activationConnectionSnapshot;

    /// <summary>
    /// Checks every service and delegate kept in a field. The two prompters are built here and
    /// share the logger and dispose-token delegates; navigator, completeTask and isResultSuppressed
    /// also go to the torque result prompter.
    /// </summary>
    public DeviceTaskWrenchCoordinator(
        ISnapOnWrenchConnectionService wrenchConnectionService,
        ISnapOnWrenchDiagnosticsService snapOnWrenchDiagnosticsService,
        ISnapOnWrenchPushHistoryRepository pushHistoryRepository,
        ISnapOnWrenchPresetScanCache presetScanCache,
        ISnapOnTorqueCaptureSession torqueCaptureSession,
        IMessagePresenter messagePresenter,
        Func<ILogger> getLogger,
        Func<DeviceTaskDetailsModel> getCurrentModel,
        Func<CancellationToken> getDisposeToken,
        Func<DeviceTaskWrenchPublication, bool> publish,
        Func<bool> isMessageDialogOpen,
        Func<CancellationToken, Task> pushToWrench,
        IViewModelNavigator navigator,
        Func<bool> isResultSuppressed,
        Func<CancellationToken, Task> completeTask)
    {
        this.wrenchConnectionService = wrenchConnectionService ??
                                       throw new ArgumentNullException(nameof(wrenchConnectionService));
        this.snapOnWrenchDiagnosticsService = snapOnWrenchDiagnosticsService ??
                                              throw new ArgumentNullException(nameof(snapOnWrenchDiagnosticsService));
        this.pushHistoryRepository = pushHistoryRepository ??
                                     throw new ArgumentNullException(nameof(pushHistoryRepository));
        this.presetScanCache = presetScanCache ?? throw new ArgumentNullException(nameof(presetScanCache));
        this.torqueCaptureSession = torqueCaptureSession ??
                                    throw new ArgumentNullException(nameof(torqueCaptureSession));
        this.getLogger = getLogger ?? throw new ArgumentNullException(nameof(getLogger));
        this.getCurrentModel = getCurrentModel ?? throw new ArgumentNullException(nameof(getCurrentModel));
        this.getDisposeToken = getDisposeToken ?? throw new ArgumentNullException(nameof(getDisposeToken));
        this.publish = publish ?? throw new ArgumentNullException(nameof(publish));
        this.isMessageDialogOpen = isMessageDialogOpen ?? throw new ArgumentNullException(nameof(isMessageDialogOpen));
        this.isResultSuppressed = isResultSuppressed ?? throw new ArgumentNullException(nameof(isResultSuppressed));
        this.pushToWrench = pushToWrench ?? throw new ArgumentNullException(nameof(pushToWrench));
        lastPushedValuePrompter = new DeviceTaskLastPushedValuePrompter(
            messagePresenter,
            getLogger,
            getDisposeToken);
        torqueResultPrompter = new DeviceTaskTorqueResultPrompter(
            navigator,
            getLogger,
            getDisposeToken,
            isResultSuppressed,
            completeTask);
        MessagePresenter = messagePresenter ?? throw new ArgumentNullException(nameof(messagePresenter));
    }

    private DeviceTaskDetailsModel? Model => getCurrentModel();
    private CancellationToken DisposeToken => getDisposeToken();
    private ILogger Logger => getLogger();
    private IMessagePresenter MessagePresenter { get; }
    public bool IsActive => isBtePresentationActive;
    /// <summary>
    /// True during an automatic activation as well as a manual push, because both hold the same
    /// semaphore permit.
    /// </summary>
    public bool IsPushInProgress => pushToWrenchGate.CurrentCount == 0;

    public bool RequiresManualExpectedTorque => RequiresManualExpectedTorqueFor(Model);

    /// <summary>
    /// True only when BTE torque is enabled and the selector finds no usable expected torque
    /// (Absent); Blocked or Selected entries return false.
    /// </summary>
    private static bool RequiresManualExpectedTorqueFor(DeviceTaskDetailsModel? detailsModel)
    {
        var details = detailsModel?.TorqueManagementDetails;
        return details != null &&
               details.IsBteTorqueEnabled &&
               SnapOnExpectedTorqueSelector.Select(details.ExpectedTorqueEntries).Kind ==
               SnapOnExpectedTorqueSelectionKind.Absent;
    }

    public bool CanEnterExpectedTorque
    {
        get
        {
            var details = Model?.TorqueManagementDetails;
            return details != null &&
                   details.IsBteTorqueEnabled &&
                   SnapOnExpectedTorqueSelector.CanApplyManualExpectedTorque(details);
        }
    }

    /// <summary>
    /// Null when details are missing or BTE torque is off; otherwise the session's manual value,
    /// but only if it still applies to the current details.
    /// </summary>
    private SnapOnManualExpectedTorque? ComputeManualExpectedTorque(DeviceTaskDetailsModel? detailsModel)
    {
        var details = detailsModel?.TorqueManagementDetails;
        return details == null || !details.IsBteTorqueEnabled
            ? null
            : GetApplyingManualExpectedTorque(details, detailsModel!.Id);
    }

    /// <summary>
    /// The manual value must be stored for the task id, the details must still allow manual entry,
    /// and the selector must confirm it applies to these details; failing any one yields null.
    /// </summary>
    private SnapOnManualExpectedTorque? GetApplyingManualExpectedTorque(
        TorqueManagementTaskDetailsModel details,
        long taskId) =>
        SnapOnExpectedTorqueSelector.CanApplyManualExpectedTorque(details)
        && torqueCaptureSession.GetManualExpectedTorque(taskId) is { } manual
        && SnapOnExpectedTorqueSelector.AppliesManualExpectedTorque(details, manual)
            ? manual
            : null;

    /// <summary>
    /// Prefers a manual value that still applies; otherwise converts a Selected expected torque
    /// entry into a manual value, and returns null for Absent or Blocked entries.
    /// </summary>
    public SnapOnManualExpectedTorque? GetExpectedTorqueEntryInitialValue()
    {
        var manual = ComputeManualExpectedTorque(Model);
        if (manual is not null)
            return manual;

        var selection = SnapOnExpectedTorqueSelector.Select(Model?.TorqueManagementDetails?.ExpectedTorqueEntries);
        return selection.Kind != SnapOnExpectedTorqueSelectionKind.Selected
            ? null
            : new SnapOnManualExpectedTorque(selection.Value, selection.Unit);
    }

    /// <summary>
    /// Takes the cached tool snapshot's range first, but only for the same model object and a max
    /// torque above zero. Otherwise it reads cached device information for the connected address,
    /// again requiring a positive max. That fallback range carries no unit precision.
    /// </summary>
    public SnapOnWrenchRangeInfo? GetKnownWrenchRange()
    {
        var cached = currentConnectionToolSnapshot;
        if (cached != null && ReferenceEquals(cached.Model, Model) && cached.Snapshot.Range is { } capturedRange &&
            capturedRange.MaxTorque.GetValueOrDefault() > 0)
            return capturedRange;

        var connection = wrenchConnectionService.Current;
        // A stale address from a disconnected or connecting snapshot is ignored, so no cached
        // device information is looked up then.
        var address = connection?.State == SnapOnWrenchTaskConnectionState.Connected
            ? connection.Device?.Address
            : null;
        if (string.IsNullOrWhiteSpace(address))
            return null;
        var cachedInfo = wrenchConnectionService.GetCachedDeviceInformation(address!);
        if (cachedInfo == null || cachedInfo.MaximumTorque.GetValueOrDefault() <= 0)
            return null;
        return new SnapOnWrenchRangeInfo(
            cachedInfo.MinimumTorque,
            cachedInfo.MaximumTorque,
            cachedInfo.TorqueUnit);
    }

    /// <summary>
    /// Resets the last-pushed prompter and bumps the activation generation, which makes automatic
    /// activations and prompts from an earlier activation fail their checks. Presence is reset only
    /// when the connection object changed, so reactivating on the same connection keeps the last
    /// known result until a refresh replaces it.
    /// </summary>
    public void BeginActivation()
    {
        lastPushedValuePrompter.Reset();
        Interlocked.Increment(ref activationGeneration);
        var current = wrenchConnectionService.Current;
        if (!ReferenceEquals(activationConnectionSnapshot, current))
            ResetPresenceState();
        activationConnectionSnapshot = current;
        isBtePresentationActive = true;
    }

    /// <summary>
    /// Eligibility is read from the presentation last published on the model: Connect needs a
    /// disconnected state with the connect control shown and enabled, Push a connected state with
    /// push shown and enabled; other request types are never eligible.
    /// </summary>
    public bool IsRequestEligible(BteTaskDetailsPresentationRequestType requestType) =>
        requestType switch
        {
            BteTaskDetailsPresentationRequestType.Connect =>
                Model?.BtePresentation is { State: BteTaskDetailsPresentationState.Disconnected, ShowConnect: true, IsConnectEnabled: true },
            BteTaskDetailsPresentationRequestType.Push =>
                Model?.BtePresentation is { State: BteTaskDetailsPresentationState.Connected, ShowPush: true, IsPushEnabled: true },
            _ => false
        };

    /// <summary>
    /// Returns true the first time a request type passes the checks in this activation; a second
    /// call returns false even when eligible, because the set already holds it.
    /// </summary>
    public bool TryRequestPresentation(BteTaskDetailsPresentationRequestType requestType)
    {
        if (DisposeToken.IsCancellationRequested || !isBtePresentationActive || !IsRequestEligible(requestType))
            return false;
        lock (bteRequestLock)
            return emittedBteRequests.Add(requestType);
    }

    public void ObserveActivation(
        IObservable<DeviceTaskDetailsModel> models,
        System.Reactive.Disposables.CompositeDisposable disposables)
    {
        // The first model emission may arrive before any change worth publishing. It forces a
        // presence refresh on an unchanged publication only when connected and a refresh is
        // pending or presence still shows Checking; later emissions always allow it.
        var hasObservedInitialModel = false;
        models.ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
            .Subscribe(detailsModel =>
            {
                // Since && binds tighter than ||, this reads as: already observed, or connected
                // and (a refresh pending or presence Checking).
                var refreshPresenceWhenUnchanged =
                    hasObservedInitialModel ||
                    detailsModel?.BtePresentation.State == BteTaskDetailsPresentationState.Connected &&
                    (Volatile.Read(in pendingPresenceRefreshGeneration) != 0 ||
                     presenceState == BtePresetPresenceState.Checking);
                HandleModelChanged(detailsModel, refreshPresenceWhenUnchanged);
                hasObservedInitialModel = true;
            })
            .DisposeWith(disposables);

        // Baselines are taken when observing starts, so the first connection event is compared
        // with the connection present at that moment rather than with null.
        SnapOnWrenchTaskConnectionState? lastToolSnapshotConnectionState = wrenchConnectionService.Current?.State;
        string? lastToolSnapshotConnectionIdentity = wrenchConnectionService.Current?.Device?.Address;
        var lastPresenceRefreshConnectionSnapshot = wrenchConnectionService.Current;
        Observable.FromEventPattern<SnapOnWrenchTaskConnectionChangedEventArgs>(
                eventHandler => wrenchConnectionService.ConnectionStateChanged += eventHandler,
                eventHandler => wrenchConnectionService.ConnectionStateChanged -= eventHandler)
            .Select(pattern =>
            {
                // This Select runs on the thread raising the event. Counters are bumped and caches
                // dropped here, before the hop to the main thread, so async work that is already
                // running fails its checks as early as possible.
                var snapshot = pattern.EventArgs.Snapshot;
                // A new snapshot object means a new connection: any presence scan in flight
                // becomes stale and the slot cache is invalidated.
                var connectionChanged = !ReferenceEquals(lastPresenceRefreshConnectionSnapshot, snapshot);
                if (connectionChanged)
                {
                    lastPresenceRefreshConnectionSnapshot = snapshot;
                    Interlocked.Increment(ref presenceRefreshGeneration);
                    presetScanCache.Invalidate();
                }
                // A changed connection state or tool identity drops the session-scoped
                // snapshot so a new presentation reads before exposing tool-dependent controls.
                var connectionStateChanged = lastToolSnapshotConnectionState != snapshot?.State ||
                                            !IsSameConnectionIdentity(
                                                lastToolSnapshotConnectionIdentity,
                                                snapshot?.Device?.Address);
                if (connectionStateChanged)
                {
                    lastToolSnapshotConnectionState = snapshot?.State;
                    lastToolSnapshotConnectionIdentity = snapshot?.Device?.Address;
                    Interlocked.Increment(ref toolSnapshotPublicationGeneration);
                    Interlocked.Exchange(ref currentConnectionToolSnapshot, null);
                }
                // ConnectionChanged carries the state-or-address change, while
                // PresenceRefreshRequired carries the new-object change; the two can differ, for
                // example a new object with the same state and address.
                return (Snapshot: snapshot, ConnectionChanged: connectionStateChanged,
                    PresenceRefreshRequired: connectionChanged);
            })
            .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
            .Subscribe(connectionUpdate =>
            {
                var (snapshot, connectionChanged, presenceRefreshRequired) = connectionUpdate;
                // Events that a newer snapshot has overtaken are dropped, so only the latest
                // connection drives presentation and cleanup.
                if (!ReferenceEquals(snapshot, wrenchConnectionService.Current))
                    return;

                if (presenceRefreshRequired)
                    lastPushedValuePrompter.Cancel();
                // Any state other than Connected invalidates the running push and presence
                // refresh, clears the remembered serial and its last activated slot in history,
                // and drops the queued automatic activation.
                if (snapshot?.State != SnapOnWrenchTaskConnectionState.Connected)
                {
                    Interlocked.Increment(ref pushToWrenchGeneration);
                    Interlocked.Increment(ref presenceRefreshGeneration);
                    ResetPresenceState();
                    var disconnectedSerial = lastKnownWrenchSerial;
                    lastKnownWrenchSerial = null;
                    lastAppliedUnitPrecision = null;
                    if (!string.IsNullOrWhiteSpace(disconnectedSerial))
                        pushHistoryRepository.ClearLastActivatedSlot(disconnectedSerial!);
                    lock (automaticActivationLock)
                        pendingAutomaticActivation = null;
                }
                // Either kind of change forces a presence refresh even when the published
                // presentation is unchanged.
                UpdateBtePresentation(Model, connectionChanged || presenceRefreshRequired);
            })
            .DisposeWith(disposables);

        Observable.FromEventPattern<SnapOnTorqueCaptureChangedEventArgs>(
                eventHandler => torqueCaptureSession.CaptureChanged += eventHandler,
                eventHandler => torqueCaptureSession.CaptureChanged -= eventHandler)
            .Do(pattern =>
            {
                if (Model?.Id == pattern.EventArgs.TaskId &&
                    !torqueCaptureSession.HasCapturedData(pattern.EventArgs.TaskId))
                {
                    currentConnectionToolSnapshot = null;
                    Interlocked.Increment(ref toolSnapshotPublicationGeneration);
                }
            })
            .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
            .Where(pattern => Model != null && pattern.EventArgs.TaskId == Model.Id)
            .Subscribe(pattern => ApplyCapturedTorqueChange(pattern.EventArgs))
            .DisposeWith(disposables);

        // Teardown marks the presentation inactive, cancels both prompters and bumps every
        // generation, so all async work fails its next check; the capture session for the current
        // task is then closed.
        System.Reactive.Disposables.Disposable.Create(() =>
        {
            isBtePresentationActive = false;
            lastPushedValuePrompter.Cancel();
            torqueResultPrompter.Cancel();
            torqueResultScope = null;
            Interlocked.Increment(ref activationGeneration);
            Interlocked.Increment(ref pushToWrenchGeneration);
            Interlocked.Increment(ref presenceRefreshGeneration);
            Interlocked.Increment(ref toolSnapshotPublicationGeneration);
            lock (presenceRefreshLock)
                requestedPresenceRefreshGeneration = 0;
            lock (bteRequestLock)
                emittedBteRequests.Clear();
            lock (automaticActivationLock)
                pendingAutomaticActivation = null;
            if (Model?.Id is { } detailsId)
                torqueCaptureSession.Close(detailsId);
        }).DisposeWith(disposables);
    }

    /// <summary>
    /// Every publication passes through the busy restriction, so push and clear controls reflect
    /// running automatic activations and pushes whichever path built the presentation.
    /// </summary>
    private bool Publish(
        DeviceTaskDetailsModel? detailsModel,
        BteTaskDetailsPresentation presentation,
        bool forceRefresh = false) =>
        publish(new DeviceTaskWrenchPublication(
            detailsModel,
            ApplyAutomaticBusyRestriction(presentation),
            forceRefresh));

    /// <summary>
    /// Push is disabled while an automatic activation holds or awaits the gate, and clearing
    /// captured torque is disabled while a manual push runs; both can apply at once.
    /// </summary>
    private BteTaskDetailsPresentation ApplyAutomaticBusyRestriction(
        BteTaskDetailsPresentation presentation)
    {
        var restricted = HasAutomaticActivationInProgress
            ? presentation with { IsPushEnabled = false }
            : presentation;
        return activePushContext == null
            ? restricted
            : restricted with { IsClearCapturedTorqueEnabled = false };
    }

    private bool HasAutomaticActivationInProgress
    {
        get
        {
            lock (automaticActivationLock)
                return activeAutomaticActivation != null;
        }
    }

    /// <summary>
    /// Returns unless the presentation is active and the given model is still the live one by
    /// reference, so a stale emission cannot overwrite newer state.
    /// </summary>
    private void UpdateBtePresentation(
        DeviceTaskDetailsModel? detailsModel,
        bool refreshPresenceWhenUnchanged = false)
    {
        if (!isBtePresentationActive || detailsModel == null || !ReferenceEquals(Model, detailsModel))
            return;

        // Opening the capture session here means records start collecting as soon as an incomplete
        // BTE task is shown.
        if (detailsModel.TorqueManagementDetails?.IsBteTorqueEnabled == true &&
            detailsModel.Status.IsIncomplete())
        {
            torqueCaptureSession.Open(detailsModel.Id);
        }

        var capturedTorqueText = ComputeCapturedTorqueText(detailsModel);
        var presentation = DeviceTaskWrenchPresentationFactory.Create(
            detailsModel,
            wrenchConnectionService.IsAvailable,
            wrenchConnectionService.Current,
            presenceState,
            presenceText,
            pushButtonMode,
            pushButtonTitle,
            capturedTorqueText,
            wrenchConnectionService.AreSdkCommandsSuspended,
            ComputeLastTorque(detailsModel),
            ComputeManualExpectedTorque(detailsModel));
        // An unchanged publication normally skips the presence refresh; only a caller that asked
        // for it and a connected state start one.
        if (!Publish(detailsModel, presentation))
        {
            if (refreshPresenceWhenUnchanged &&
                presentation.State == BteTaskDetailsPresentationState.Connected)
                TaskExtensions.RunAndForget(RefreshPresenceAsync(), false);
            return;
        }

        // A changed connected presentation always starts a refresh, while any other state clears
        // presence so old slot results are not shown after reconnecting.
        if (presentation.State == BteTaskDetailsPresentationState.Connected)
            TaskExtensions.RunAndForget(RefreshPresenceAsync(), false);
        else
            ResetPresenceState();
    }

    /// <summary>
    /// Cancels prompts whose scope (id, sync id, expected torque entries, device name) no longer
    /// matches, then bumps presence and snapshot generations so in-flight scans and reports for the
    /// old model stop.
    /// </summary>
    private void HandleModelChanged(
        DeviceTaskDetailsModel? detailsModel,
        bool refreshPresenceWhenUnchanged)
    {
        lastPushedValuePrompter.CancelIfScopeChanged(LastPushedValuePromptScopeOf(detailsModel));
        if (torqueResultScope != null && !torqueResultScope.Equals(LastPushedValuePromptScopeOf(detailsModel)))
        {
            torqueResultPrompter.Cancel();
            torqueResultScope = null;
        }
        Interlocked.Increment(ref presenceRefreshGeneration);
        Interlocked.Increment(ref toolSnapshotPublicationGeneration);
        var cachedSnapshot = currentConnectionToolSnapshot;
        // The cached snapshot survives only when it belongs to this exact model object and task
        // id.
        if (cachedSnapshot is not null && (!ReferenceEquals(cachedSnapshot.Model, detailsModel) ||
                                           cachedSnapshot.TaskId != detailsModel?.Id))
        {
            currentConnectionToolSnapshot = null;
        }
        UpdateBtePresentation(detailsModel, refreshPresenceWhenUnchanged);
    }

    /// <summary>
    /// Returns presence to its idle values: no state, no text, plain Push button and no matching
    /// slot.
    /// </summary>
    private void ResetPresenceState()
    {
        presenceState = BtePresetPresenceState.None;
        presenceText = null;
        pushButtonMode = BtePushButtonMode.Push;
        pushButtonTitle = AppResources.PushToWrench;
        presenceMatchingSlotId = null;
    }

    /// <summary>
    /// Blank serials are ignored, so a failed read never erases the last known serial.
    /// </summary>
    private void RememberWrenchSerial(string? serialNumber)
    {
        if (string.IsNullOrWhiteSpace(serialNumber))
            return;
        lastKnownWrenchSerial = serialNumber!.Trim();
    }

    /// <summary>
    /// Does nothing unless the presentation is active and the task is an incomplete BTE task, then
    /// asks for confirmation.
    /// </summary>
    public async Task ClearCapturedTorqueAsync(CancellationToken ct = default)
    {
        var model = Model;
        if (DisposeToken.IsCancellationRequested || !isBtePresentationActive || model == null ||
            model.TorqueManagementDetails?.IsBteTorqueEnabled != true ||
            !model.Status.IsIncomplete())
        {
            return;
        }
        var taskId = model.Id;
        var interaction = await MessagePresenter.Present(
            AppResources.BteCapturedTorqueDeleteConfirmMessage,
            true,
            AppResources.Delete,
            AppResources.Cancel,
            ct: ct);
        var confirmed = interaction != null && await interaction.Result;
        // The dialog can stay open while the model or activation changes, so every precondition is
        // checked again, and the model must be the same object with the same id.
        if (!confirmed || DisposeToken.IsCancellationRequested || !isBtePresentationActive ||
            !ReferenceEquals(Model, model) || Model?.Id != taskId ||
            Model.TorqueManagementDetails?.IsBteTorqueEnabled != true ||
            !Model.Status.IsIncomplete())
        {
            return;
        }
        // Tool information is read before clearing so it can decide whether the cached snapshot
        // still belongs to the connected tool and may be reported again after the clear.
        var toolInformation = torqueCaptureSession.GetToolInformation(taskId);
        var cachedSnapshot = currentConnectionToolSnapshot;
        currentConnectionToolSnapshot = null;
        Interlocked.Increment(ref toolSnapshotPublicationGeneration);
        torqueCaptureSession.Clear(taskId);
        if (CanRestoreCurrentToolSnapshot(cachedSnapshot, toolInformation, model))
            ReportToolSnapshot(CaptureToolSnapshotReportContext(), cachedSnapshot!.Snapshot);
    }

    public Task PushAsync(CancellationToken ct = default) => PushAsync(null, ct);

    /// <summary>
    /// Resolves which expected torque to push, takes the gate, runs either set-active or the full
    /// push flow, then updates presence and shows any message; a busy gate makes the call return
    /// without doing anything.
    /// </summary>
    public async Task PushAsync(SnapOnManualExpectedTorque? manualExpectedTorque, CancellationToken ct = default)
    {
        if (DisposeToken.IsCancellationRequested || !isBtePresentationActive || !IsPushEligible())
            return;

        // Deterministic set active always applies the then-current entry.
        var setActiveSlotId = manualExpectedTorque is null &&
                              pushButtonMode == BtePushButtonMode.SetActive
            ? presenceMatchingSlotId
            : null;
        // Example: with no manual argument and entries present, RequiresManualExpectedTorque is
        // false, so autoManual is the stored manual value when it still applies; with no entries
        // and no SetActive slot, autoManual stays null and the caller's value is used.
        var autoManual = manualExpectedTorque is null && (setActiveSlotId != null || !RequiresManualExpectedTorque)
            ? ComputeManualExpectedTorque(Model)
            : null;
        // When manual entry is not possible at all, no manual value is pushed; otherwise the
        // stored value wins over the caller's, which is stamped with the entry prefix.
        var pushManualExpectedTorque = CanEnterExpectedTorque
            ? autoManual ?? StampEntryPair(manualExpectedTorque)
            : null;

        // The context is captured before taking the gate, so it reflects the model and connection
        // at the moment of the request.
        var pushContext = CapturePushOperationContext(pushManualExpectedTorque);
        if (!await pushToWrenchGate.WaitAsync(0, ct))
            return;

        // A fresh generation makes any earlier push that is still finishing fail IsCurrentPush.
        var pushGeneration = Interlocked.Increment(ref pushToWrenchGeneration);
        activePushContext = pushContext;
        // A queued automatic activation for the same model and task is superseded by this push.
        ClearPendingAutomaticActivationFor(pushContext);
        try
        {
            var connectedAddressAtPushStart = pushContext.ConnectionAddress;
            var flowResult = PushFlowResult.None;
            try
            {
                // Republishing now applies the busy restriction, so clearing captured torque is
                // disabled while the push runs.
                ApplyPresenceToModel();
                if (!IsCurrentPush(pushGeneration))
                    return;
                if (!IsPushEligible())
                {
                    flowResult = PushFlowResult.Failed(AppResources.BtePushNotConnected);
                }
                else if (setActiveSlotId is { } selectedSlot)
                {
                    flowResult = await RunSetActiveAsync(pushGeneration, selectedSlot, ct);
                }
                else
                {
                    flowResult = await RunPushStateMachineAsync(pushGeneration, ct);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancelling a push that is already stale produces no result and therefore no
                // message.
                if (IsCurrentPush(pushGeneration))
                    flowResult = PushFlowResult.Failed(AppResources.BtePushCancelled);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Failed to push preset to BTE wrench");
                if (IsCurrentPush(pushGeneration))
                {
                    flowResult = PushFlowResult.Failed(
                        string.IsNullOrWhiteSpace(ex.Message) ? AppResources.BtePushFailed : ex.Message);
                }
            }
            finally
            {
                // The gate is released before starting a pending automatic activation, because
                // that activation needs the same permit.
                ClearPendingAutomaticActivationFor(pushContext);
                pushToWrenchGate.Release();
                StartPendingAutomaticActivation();
            }

            // A push that turned stale or an activation that ended publishes nothing further; the
            // outer finally still clears the context.
            if (!IsCurrentPush(pushGeneration) || DisposeToken.IsCancellationRequested || !isBtePresentationActive)
                return;

            if (flowResult.Succeeded)
            {
                // Success messages are shown only when a notice is required, so a plain successful
                // write updates presence without a dialog.
                ApplyKnownPushPresence(flowResult, connectedAddressAtPushStart);
                if (flowResult.RequiresNotice && !string.IsNullOrWhiteSpace(flowResult.Message) &&
                    IsCurrentPush(pushGeneration))
                {
                    await MessagePresenter.Present(
                        flowResult.Message!,
                        ct: DisposeToken.IsCancellationRequested ? CancellationToken.None : ct);
                }
                return;
            }

            // An empty message marks a silent outcome such as a declined eviction or a stale
            // attempt.
            if (string.IsNullOrWhiteSpace(flowResult.Message))
                return;
            ApplyPresenceToModel();
            await MessagePresenter.Present(
                flowResult.Message!,
                ct: DisposeToken.IsCancellationRequested ? CancellationToken.None : ct);
        }
        finally
        {
            // Only the push that still owns the context clears it and republishes, so a newer
            // push's context is left in place.
            if (ReferenceEquals(activePushContext, pushContext))
            {
                activePushContext = null;
                ApplyPresenceToModel();
            }
        }
    }

    /// <summary>
    /// Runs one attempt with a token linked to the dispose token. If the wrench is full and an
    /// eviction candidate exists, the user is asked and the attempt is repeated once with the
    /// approved eviction, reusing the snapshot and preset name; the repeat goes to the eviction
    /// branch, so it cannot offer again.
    /// </summary>
    private async Task<PushFlowResult> RunPushStateMachineAsync(
        long pushGeneration,
        CancellationToken ct,
        SnapOnWrenchEvictionCandidate? approvedEviction = null,
        SnapOnWrenchSnapshot? existingSnapshot = null,
        string? existingPresetName = null)
    {
        PushAttemptResult attempt;
        using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct, DisposeToken))
            attempt = await ExecutePushAttemptAsync(pushGeneration, linkedCts.Token, approvedEviction, existingSnapshot, existingPresetName);

        if (!IsCurrentPush(pushGeneration))
            return PushFlowResult.None;

        if (attempt.Kind == PushAttemptKind.EvictionOffer)
        {
            // Declining, turning stale or losing push eligibility during the dialog ends the flow
            // with no message.
            if (!await PresentEvictionOfferAsync(attempt.EvictionOffer!, ct) || !IsCurrentPush(pushGeneration) ||
                !IsPushEligible())
            {
                return PushFlowResult.None;
            }
            return await RunPushStateMachineAsync(
                pushGeneration, ct, attempt.EvictionOffer, attempt.Snapshot, attempt.PresetName);
        }

        return attempt.ToFlowResult();
    }

    /// <summary>
    /// Tries to reactivate the matching preset; a null result falls back to a full write and
    /// activation in the same generation.
    /// </summary>
    private async Task<PushFlowResult> RunSetActiveAsync(
        long pushGeneration, int slotId, CancellationToken ct)
    {
        var activated = await TryActivateMatchingPresetAsync(pushGeneration, slotId, ct);
        if (!IsCurrentPush(pushGeneration))
            return PushFlowResult.None;
        return activated ?? await RunPushStateMachineAsync(pushGeneration, ct);
    }

    // Returns a terminal flow result, or null to fall back to writing and activating the preset.
    private async Task<PushFlowResult?> TryActivateMatchingPresetAsync(
        long pushGeneration, int slotId, CancellationToken ct)
    {
        // The context is copied first so the expected torque recorded after activation belongs to
        // this push even if the field changes.
        var pushContext = activePushContext;
        using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct, DisposeToken);
        var pushCt = linkedCts.Token;
        var presetName = SnapOnWrenchPresetName.Build(activePushContext?.DeviceName);
        if (string.IsNullOrWhiteSpace(presetName))
            return null;

        var reportContext = CaptureToolSnapshotReportContext();
        var (snapshot, snapshotResult) =
            await snapOnWrenchDiagnosticsService.ReadWrenchProgrammingSnapshotAsync(pushCt);
        if (!IsCurrentPush(pushGeneration))
            return PushFlowResult.None;
        // Any incomplete snapshot or firmware without preset activation returns null, which sends
        // the flow to the full push rather than failing.
        if (!snapshotResult.Succeeded || snapshot?.Identity == null || snapshot.Range == null ||
            string.IsNullOrWhiteSpace(snapshot.Identity.SerialNumber) ||
            !SupportsPresetActivation(snapshot.Identity.Category, snapshot.Identity.FirmwareVersion))
        {
            return null;
        }

        ReportToolSnapshot(reportContext, snapshot);
        var serial = snapshot.Identity.SerialNumber;
        RememberWrenchSerial(serial);
        // The cached unit precision replaces the snapshot's precision before building the desired
        // preset, so the comparison with the stored preset uses the same rounding as a write
        // would.
        lastAppliedUnitPrecision = ResolveCachedUnitPrecision(serial);
        var cachedUnit = lastAppliedUnitPrecision;
        if (cachedUnit != null)
            snapshot = snapshot with { Range = snapshot.Range with { UnitPrecision = cachedUnit } };
        var desired = TryBuildDesiredPreset(snapshot, presetName).Preset;
        if (desired == null)
            return null;
        // The history transaction gate is held from the ownership check through activation, so
        // history records for this wrench cannot change between reading and acting on them.
        await pushHistoryRepository.TransactionGate.WaitAsync(pushCt);
        try
        {
            if (!IsCurrentPush(pushGeneration))
                return PushFlowResult.None;
            // Only a slot recorded as written by this app under this name is reactivated; an
            // unrecorded match is rewritten by the full push.
            if (!pushHistoryRepository.IsRecordedOwnPreset(serial, slotId, presetName))
                return null;
            var (writtenPreset, readResult) =
                await snapOnWrenchDiagnosticsService.ReadPresetAsync(slotId, pushCt);
            if (!IsCurrentPush(pushGeneration))
                return PushFlowResult.None;
            // The stored preset is read back and must still carry the name and match the desired
            // values on the tool; otherwise the flow falls back to writing it again.
            if (!readResult.Succeeded || writtenPreset == null ||
                !string.Equals(writtenPreset.Name?.Trim(), presetName,
                    StringComparison.OrdinalIgnoreCase) ||
                !SnapOnDesiredPresetBuilder.MatchesOnTool(desired, writtenPreset))
            {
                Logger.LogInformation(
                    "BTE set active falling back to push: preset changed serial={Serial} slot={Slot}",
                    serial, slotId);
                return null;
            }

            var activation = await snapOnWrenchDiagnosticsService.SetActivePresetAsync(slotId, pushCt);
            // The last pushed torque is recorded and the stamped entry dropped as soon as the
            // wrench accepts, even if the push turns stale immediately after; the activated slot
            // itself is recorded only after the generation check.
            if (activation.Succeeded)
            {
                RecordLastPushedExpectedTorque(serial, ResolvePushExpectedTorqueEntries(pushContext));
                DropEntryNoLongerApplied(pushContext);
            }
            if (!IsCurrentPush(pushGeneration))
                return PushFlowResult.None;
            if (!activation.Succeeded)
            {
                Logger.LogWarning(
                    "BTE set active failed serial={Serial} slot={Slot} message={Message}",
                    serial, slotId, activation.Message);
                return PushFlowResult.Failed(string.IsNullOrWhiteSpace(activation.Message)
                    ? AppResources.BteSetActiveFailed
                    : activation.Message);
            }
            pushHistoryRepository.RecordSuccessfulActivation(serial, slotId, activePushContext!.ConnectionSnapshot);
            Logger.LogInformation("BTE set active success serial={Serial} slot={Slot}", serial, slotId);
            // No slot list is returned, so ApplyKnownPushPresence does not seed the scan cache but
            // still marks the written slot as present.
            return PushFlowResult.Completed(
                null,
                true,
                snapshot,
                presetName,
                slotId,
                null,
                false);
        }
        finally
        {
            pushHistoryRepository.TransactionGate.Release();
        }
    }

    /// <summary>
    /// A null interaction counts as declined. The dispose token replaces nothing here: once
    /// disposal is requested the dialog runs with CancellationToken.None.
    /// </summary>
    private async Task<bool> PresentEvictionOfferAsync(
        SnapOnWrenchEvictionCandidate offer, CancellationToken ct)
    {
        var message = string.Format(AppResources.BtePushEvictionConfirmFormat, offer.PresetName,
            offer.PushedAtUtc.LocalDateTime);
        var interaction = await MessagePresenter.Present(
            message,
            true,
            AppResources.BtePushEvictionConfirmButton,
            AppResources.Cancel,
            ct: DisposeToken.IsCancellationRequested ? CancellationToken.None : ct);
        return interaction != null && await interaction.Result;
    }

    /// <summary>
    /// Cancellation propagates, but any other failure falls back to the wrench's default precision
    /// by returning null.
    /// </summary>
    private SnapOnWrenchUnitPrecision? ResolveCachedUnitPrecision(string? serialNumber)
    {
        try
        {
            return wrenchConnectionService.GetCachedUnitPrecision(activePushContext?.ConnectionSnapshot, serialNumber);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Logger.LogWarning(ex, "BTE push unit precision unavailable; using default precision");
            return null;
        }
    }

    /// <summary>
    /// One pass of the push: read or reuse the snapshot, build the desired preset, scan slots,
    /// choose a target slot (approved eviction, matching name, free slot, or an eviction offer),
    /// write, configure alerts and activate. Each await is followed by a generation check that
    /// returns Discarded when the push turned stale.
    /// </summary>
    private async Task<PushAttemptResult> ExecutePushAttemptAsync(
        long pushGeneration,
        CancellationToken pushCt,
        SnapOnWrenchEvictionCandidate? approvedEviction,
        SnapOnWrenchSnapshot? existingSnapshot = null,
        string? existingPresetName = null)
    {
        SnapOnWrenchSnapshot snapshot;
        // Only the first attempt reads the wrench; the repeat after an approved eviction reuses
        // that snapshot.
        if (existingSnapshot == null)
        {
            var reportContext = CaptureToolSnapshotReportContext();
            var (capturedSnapshot, snapshotResult) = await snapOnWrenchDiagnosticsService.ReadWrenchProgrammingSnapshotAsync(pushCt);
            if (!IsCurrentPush(pushGeneration))
                return PushAttemptResult.Discarded;
            // A successful read is reported to the capture session even if it then fails
            // validation, so the tool can still be recognised.
            if (snapshotResult.Succeeded && capturedSnapshot != null)
                ReportToolSnapshot(reportContext, capturedSnapshot);
            // Serial, category, firmware, a positive maximum torque and a native unit are all
            // required; missing any yields the incomplete-snapshot message.
            if (!snapshotResult.Succeeded || capturedSnapshot?.Identity == null || capturedSnapshot.Range == null ||
                string.IsNullOrWhiteSpace(capturedSnapshot.Identity.SerialNumber) ||
                string.IsNullOrWhiteSpace(capturedSnapshot.Identity.Category) ||
                string.IsNullOrWhiteSpace(capturedSnapshot.Identity.FirmwareVersion) ||
                capturedSnapshot.Range.MaxTorque.GetValueOrDefault() <= 0 ||
                string.IsNullOrWhiteSpace(capturedSnapshot.Range.NativeUnit))
            {
                Logger.LogWarning(
                    "BTE push incomplete snapshot ({Message})",
                    snapshotResult.Message);
                return PushAttemptResult.Message(AppResources.BtePushIncompleteSnapshot);
            }

            var serial = capturedSnapshot.Identity.SerialNumber!;
            var unitPrecision = ResolveCachedUnitPrecision(serial);
            lastAppliedUnitPrecision = unitPrecision;
            if (unitPrecision != null)
                capturedSnapshot = capturedSnapshot with
                {
                    Range = capturedSnapshot.Range with { UnitPrecision = unitPrecision }
                };
            snapshot = capturedSnapshot;
        }
        else
        {
            snapshot = existingSnapshot;
        }
        RememberWrenchSerial(snapshot.Identity?.SerialNumber);
        // A missing device name fails before the name builder runs; a built name that comes out
        // blank fails the same way.
        if (existingPresetName == null && string.IsNullOrWhiteSpace(activePushContext?.DeviceName))
            return PushAttemptResult.Message(AppResources.BtePushPresetNameInvalid, snapshot);
        var presetName = existingPresetName ?? SnapOnWrenchPresetName.Build(activePushContext?.DeviceName);
        if (string.IsNullOrWhiteSpace(presetName))
            return PushAttemptResult.Message(AppResources.BtePushPresetNameInvalid, snapshot, presetName);

        var (failure, desired) = TryBuildDesiredPreset(snapshot, presetName);
        if (failure != null)
            return failure;
        // Track mode is chosen only for an Absent expected torque on a CTECHB tool, and it later
        // skips alert configuration.
        var isTrackMode = desired!.PresetType == SnapOnWrenchPresetType.TrackMode;

        if (!IsCurrentPush(pushGeneration))
            return PushAttemptResult.Discarded;
        // Held across scan, delete and write, and released in finally so a failing wrench call
        // cannot leave the history locked.
        await pushHistoryRepository.TransactionGate.WaitAsync(pushCt);
        try
        {
            if (!IsCurrentPush(pushGeneration))
                return PushAttemptResult.Discarded;
            var (slots, scanResult) = await snapOnWrenchDiagnosticsService.ReadAllPresetSlotsAsync(pushCt);
            if (!IsCurrentPush(pushGeneration))
                return PushAttemptResult.Discarded;
            if (!scanResult.Succeeded || slots == null)
            {
                Logger.LogWarning(
                    "BTE preset scan failed serial={Serial} message={Message}",
                    snapshot.Identity?.SerialNumber, scanResult.Message);
                return PushAttemptResult.Message(
                    string.IsNullOrWhiteSpace(scanResult.Message)
                        ? AppResources.BtePushScanFailed
                        : scanResult.Message,
                    snapshot,
                    presetName);
            }
            var occupiedCount = slots.Count(it => it.IsOccupied);
            var freeCount = slots.Count(it => !it.IsOccupied);
            Logger.LogInformation(
                "BTE preset scan serial={Serial} occupied={Occupied} free={Free}",
                snapshot.Identity?.SerialNumber, occupiedCount, freeCount);
            // History is reconciled with the real slot contents before choosing a target, so
            // records for slots overwritten elsewhere do not steer eviction.
            pushHistoryRepository.HealFromScan(snapshot.Identity?.SerialNumber, slots);

            // Names match after trimming and ignoring case; the first occupied match wins, as does
            // the first free slot.
            var matchingSlot = slots.FirstOrDefault(slot =>
                slot.IsOccupied && string.Equals(slot.Name?.Trim(), presetName, StringComparison.OrdinalIgnoreCase));
            var freeSlot = slots.FirstOrDefault(slot => !slot.IsOccupied);
            int? targetSlotId = null;

            if (approvedEviction != null)
            {
                // The approved slot must still hold the same preset name; if it changed while the
                // dialog was open, nothing is deleted and the push reports no free slot.
                var freshCandidate = slots.FirstOrDefault(slot => slot.PresetId == approvedEviction.SlotId &&
                                                                  slot.IsOccupied &&
                                                                  string.Equals(slot.Name?.Trim(),
                                                                      approvedEviction.PresetName,
                                                                      StringComparison.OrdinalIgnoreCase));
                if (freshCandidate == null)
                {
                    Logger.LogWarning(
                        "BTE eviction candidate changed before delete serial={Serial} slot={Slot} name={Name}",
                        snapshot.Identity.SerialNumber, approvedEviction.SlotId, approvedEviction.PresetName);
                    return PushAttemptResult.Message(AppResources.BtePushNoFreePresetSlot, snapshot, presetName);
                }
                var evictionDelete = await snapOnWrenchDiagnosticsService.DeletePresetAsync(approvedEviction.SlotId, pushCt);
                if (!IsCurrentPush(pushGeneration))
                    return PushAttemptResult.Discarded;
                if (!evictionDelete.Succeeded)
                {
                    Logger.LogWarning(
                        "BTE eviction delete failed serial={Serial} slot={Slot} message={Message}",
                        snapshot.Identity.SerialNumber, approvedEviction.SlotId, evictionDelete.Message);
                    return PushAttemptResult.Message( string.IsNullOrWhiteSpace(evictionDelete.Message)
                            ? AppResources.BtePushDeleteFailed
                            : evictionDelete.Message, snapshot, presetName);
                }
                pushHistoryRepository.RemoveSlot(snapshot.Identity.SerialNumber!, approvedEviction.SlotId);
                Logger.LogInformation(
                    "BTE eviction deleted serial={Serial} slot={Slot} oldName={Name}",
                    snapshot.Identity.SerialNumber, approvedEviction.SlotId, approvedEviction.PresetName);
                presetScanCache.NotifyMutated();
                targetSlotId = approvedEviction.SlotId;
            }
            else if (matchingSlot != null)
            {
                // An unrecorded slot with the same name is only logged; it is still deleted and
                // rewritten.
                if (!pushHistoryRepository.IsRecordedOwnPreset(
                        snapshot.Identity.SerialNumber, matchingSlot.PresetId, presetName))
                {
                    Logger.LogInformation(
                        "BTE push taking over unrecorded matching preset serial={Serial} slot={Slot} name={Name}",
                        snapshot.Identity.SerialNumber, matchingSlot.PresetId, matchingSlot.Name);
                }
                // The matching preset is deleted first and the same slot id is then written, so
                // the task keeps one slot per name.
                var deleteResult = await snapOnWrenchDiagnosticsService.DeletePresetAsync(matchingSlot.PresetId, pushCt);
                if (!IsCurrentPush(pushGeneration))
                    return PushAttemptResult.Discarded;
                if (!deleteResult.Succeeded)
                {
                    Logger.LogWarning(
                        "BTE delete failed serial={Serial} slot={Slot} message={Message}",
                        snapshot.Identity.SerialNumber, matchingSlot.PresetId, deleteResult.Message);
                    return PushAttemptResult.Message( string.IsNullOrWhiteSpace(deleteResult.Message)
                            ? AppResources.BtePushDeleteFailed
                            : deleteResult.Message, snapshot, presetName);
                }
                pushHistoryRepository.RemoveSlot(snapshot.Identity.SerialNumber!, matchingSlot.PresetId);
                Logger.LogInformation(
                    "BTE deleted matching preset serial={Serial} slot={Slot} name={Name}",
                    snapshot.Identity.SerialNumber, matchingSlot.PresetId, matchingSlot.Name);
                presetScanCache.NotifyMutated();
                targetSlotId = matchingSlot.PresetId;
            }
            else if (freeSlot != null)
            {
                targetSlotId = freeSlot.PresetId;
            }
            else
            {
                // Without a serial no history exists to pick from, so a full wrench with no
                // trusted candidate reports no free slot.
                var evictionCandidate = string.IsNullOrWhiteSpace(snapshot.Identity?.SerialNumber)
                    ? null
                    : pushHistoryRepository.TryPickEvictionCandidate(snapshot.Identity!.SerialNumber!, slots);
                if (evictionCandidate == null)
                {
                    Logger.LogInformation(
                        "BTE tool full with no trustworthy eviction candidate serial={Serial}",
                        snapshot.Identity?.SerialNumber);
                    return PushAttemptResult.Message(AppResources.BtePushNoFreePresetSlot, snapshot, presetName);
                }
                Logger.LogInformation(
                    "BTE eviction offer serial={Serial} slot={Slot} name={Name} pushedAt={PushedAt}",
                    snapshot.Identity?.SerialNumber, evictionCandidate.SlotId,
                    evictionCandidate.PresetName, evictionCandidate.PushedAtUtc);
                return PushAttemptResult.Eviction(evictionCandidate, snapshot, presetName);
            }

            // targetSlotId is null only if none of the branches set it.
            if (targetSlotId == null || !IsCurrentPush(pushGeneration))
                return PushAttemptResult.Discarded;
            var slotId = targetSlotId.Value;

            var writeRequest = SnapOnDesiredPresetBuilder.ToWriteRequest(desired, slotId);
            var writeResult = await snapOnWrenchDiagnosticsService.WritePresetAsync(writeRequest, pushCt);
            // Cache, manual stamp and history are updated as soon as the write succeeds, before
            // the generation check, so a stale push still leaves the records matching the tool.
            if (writeResult.Succeeded)
            {
                presetScanCache.NotifyMutated();
                // A pushed manual value gets its push time stamped; without one, any stamped entry
                // left from an earlier push is dropped.
                if (activePushContext?.ManualExpectedTorque is { } manualExpectedTorque)
                    torqueCaptureSession.SetManualExpectedTorque(
                        activePushContext.TaskId,
                        manualExpectedTorque with { PushedAtUtc = DateTimeOffset.UtcNow });
                else
                    DropEntryNoLongerApplied(activePushContext);
                pushHistoryRepository.RecordSuccessfulWrite(
                    snapshot.Identity!.SerialNumber!, slotId, presetName,
                    activePushContext?.SyncId, DateTimeOffset.UtcNow);
                RecordLastPushedExpectedTorque(
                    snapshot.Identity!.SerialNumber,
                    ResolvePushExpectedTorqueEntries(activePushContext));
                Logger.LogInformation(
                    "BTE write success serial={Serial} slot={Slot} name={Name} type={Type} unit={Unit} min={Min} target={Target} max={Max}",
                    snapshot.Identity!.SerialNumber, slotId, presetName, desired.PresetType, desired.Unit,
                    desired.MinTorque, desired.TargetTorque, desired.MaxTorque);
            }
            if (!IsCurrentPush(pushGeneration))
                return PushAttemptResult.Discarded;
            if (!writeResult.Succeeded)
            {
                Logger.LogWarning(
                    "BTE write failed serial={Serial} slot={Slot} message={Message}",
                    snapshot.Identity!.SerialNumber, slotId, writeResult.Message);
                return PushAttemptResult.Message( string.IsNullOrWhiteSpace(writeResult.Message)
                        ? AppResources.BtePushWriteFailed
                        : writeResult.Message, snapshot, presetName);
            }

            SnapOnTorqueAlertConfigurationResult? alertResult = null;
            if (!isTrackMode)
            {
                alertResult = await snapOnWrenchDiagnosticsService.ConfigureTorqueAlertsAsync(pushCt);
                if (!IsCurrentPush(pushGeneration))
                    return PushAttemptResult.Discarded;
                // A written preset with failed alert setup still counts as success, but with a
                // notice and without activation; the returned slot list already shows the new name
                // in the written slot.
                if (alertResult == null || alertResult.Status == SnapOnTorqueAlertConfigurationStatus.Failed)
                {
                    Logger.LogWarning(
                        "BTE alert configuration failed serial={Serial} slot={Slot} message={Message}",
                        snapshot.Identity!.SerialNumber, slotId, alertResult?.Message);
                    return PushAttemptResult.Success(
                        string.Format(
                            AppResources.BtePushAlertSetupFailedAfterWriteFormat,
                            alertResult?.Message ?? AppResources.BtePushFailed),
                        snapshot,
                        presetName,
                        slotId,
                        slots.Select(slot =>
                            slot.PresetId == slotId ? new SnapOnWrenchPresetSlot(slotId, presetName) : slot).ToList(),
                        true,
                        null);
                }
            }

            // Firmware below the supported version skips activation and returns a not-activated
            // notice instead.
            var firmwareSkipped = !SupportsPresetActivation(
                snapshot.Identity!.Category, snapshot.Identity.FirmwareVersion);
            if (!firmwareSkipped)
            {
                var activateResult = await snapOnWrenchDiagnosticsService.SetActivePresetAsync(slotId, pushCt);
                if (!IsCurrentPush(pushGeneration))
                    return PushAttemptResult.Discarded;
                // An activation failure after a good write is reported as success with a
                // not-activated notice, since the preset is on the tool.
                if (!activateResult.Succeeded)
                {
                    Logger.LogWarning(
                        "BTE activate failed serial={Serial} slot={Slot} message={Message}",
                        snapshot.Identity!.SerialNumber, slotId, activateResult.Message);
                    return PushAttemptResult.Success(GetActivationNotice(alertResult),
                        snapshot,
                        presetName,
                        slotId,
                        slots.Select(slot =>
                            slot.PresetId == slotId ? new SnapOnWrenchPresetSlot(slotId, presetName) : slot).ToList(),
                        true,
                        null);
                }
                pushHistoryRepository.RecordSuccessfulActivation(
                    snapshot.Identity!.SerialNumber!, slotId, activePushContext!.ConnectionSnapshot);
                Logger.LogInformation(
                    "BTE activate success serial={Serial} slot={Slot}",
                    snapshot.Identity!.SerialNumber, slotId);
            }
            else
            {
                Logger.LogInformation(
                    "BTE activation skipped (firmware) serial={Serial} firmware={Firmware}",
                    snapshot.Identity!.SerialNumber, snapshot.Identity.FirmwareVersion);
            }

            if (!IsCurrentPush(pushGeneration))
                return PushAttemptResult.Discarded;
            var resultSlots = slots
                .Select(slot => slot.PresetId == slotId ? new SnapOnWrenchPresetSlot(slotId, presetName) : slot)
                .ToList();
            // Track mode never carries an alert notice; otherwise a partly unsupported alert setup
            // produces the list of unsupported settings.
            var noticePrefix = isTrackMode
                ? null
                : alertResult?.Status == SnapOnTorqueAlertConfigurationStatus.PartialUnsupported
                    ? GetPartialAlertNotice(alertResult)
                    : null;
            if (firmwareSkipped)
                return PushAttemptResult.Success(GetActivationNotice(alertResult),
                    snapshot, presetName, slotId, resultSlots, true,
                    null);
            // When a notice exists, Completed puts it in place of the success text and marks it
            // required, so the user sees only the alert warning; without it nothing is shown.
            return PushAttemptResult.Success(isTrackMode ? AppResources.BtePushTrackModeSuccess : AppResources.BtePushSuccess,
                snapshot, presetName, slotId, resultSlots, !string.IsNullOrWhiteSpace(noticePrefix),
                noticePrefix);
        }
        finally
        {
            pushHistoryRepository.TransactionGate.Release();
        }
    }

    /// <summary>
    /// Entry priority: explicit entries from the caller, then the push's manual value as a single
    /// entry, then the push's captured entries. Explicit entries ignore the manual value.
    /// </summary>
    private (PushAttemptResult? Failure, SnapOnDesiredPreset? Preset) TryBuildDesiredPreset(
        SnapOnWrenchSnapshot snapshot,
        string presetName,
        IReadOnlyList<ExpectedTorqueEntry>? expectedTorqueEntries = null)
    {
        var manualExpectedTorque = expectedTorqueEntries == null
            ? activePushContext?.ManualExpectedTorque
            : null;
        var selectionEntries = expectedTorqueEntries
                               ?? (manualExpectedTorque != null
                                   ? new[] { manualExpectedTorque.ToExpectedTorqueEntry() }
                                   : activePushContext?.ExpectedTorqueEntries);
        var selection = SnapOnExpectedTorqueSelector.Select(selectionEntries);
        switch (selection.Kind)
        {
            case SnapOnExpectedTorqueSelectionKind.Absent:
                // Absent torque becomes a track-mode preset only for a CTECHB category; other
                // tools get a track-mode-unsupported message.
                if (!IsCtechbCategory(snapshot.Identity.Category))
                {
                    return (
                        PushAttemptResult.Message(AppResources.BtePushTrackModeUnsupported, snapshot, presetName),
                        null);
                }
                return (null, SnapOnDesiredPresetBuilder.TrackMode(presetName));
            case SnapOnExpectedTorqueSelectionKind.Blocked:
                return (
                    PushAttemptResult.Message(AppResources.BtePushExpectedTorqueUnmappable, snapshot, presetName),
                    null);
        }

        // Reached only for a Selected expected torque; the band is built from the selected value
        // and unit against the wrench's range.
        var bandResult = SnapOnWrenchPresetBand.BuildTorqueBand(
            selection.Value, selection.Unit, snapshot.Range);
        switch (bandResult.Kind)
        {
            case SnapOnWrenchPresetBandKind.OutOfRange:
                // A manual value out of range names the entered value and the wrench limits; a
                // value from the task's entries gets the generic unsupported-target message.
                return (
                    PushAttemptResult.Message(manualExpectedTorque != null
                            ? FormatManualTorqueOutsideToolRange(bandResult)
                            : AppResources.BtePushTargetTorqueUnsupported,
                        snapshot, presetName),
                    null);
            case SnapOnWrenchPresetBandKind.Invalid:
                return (
                    PushAttemptResult.Message(
                        bandResult.FailureMessage ?? AppResources.BtePushExpectedTorqueOutsideWrenchRange,
                        snapshot, presetName),
                    null);
        }

        return (null, SnapOnDesiredPresetBuilder.FromSuccessfulBand(presetName, bandResult));
    }

    /// <summary>
    /// Skips a rescan when the same connection is still up: it seeds the scan cache with the
    /// returned slots and sets presence from the written slot. A changed address, lost connection
    /// or missing serial instead marks the cache mutated and starts a refresh.
    /// </summary>
    private void ApplyKnownPushPresence(PushFlowResult flowResult, string? connectedAddressAtPushStart)
    {
        if (!flowResult.Succeeded)
            return;

        var current = wrenchConnectionService.Current;
        var currentAddress = current?.Device?.Address;
        var serialNumber = flowResult.Snapshot?.Identity?.SerialNumber;
        if (current == null || current.State != SnapOnWrenchTaskConnectionState.Connected ||
            string.IsNullOrWhiteSpace(serialNumber) ||
            string.IsNullOrWhiteSpace(connectedAddressAtPushStart) ||
            !string.Equals(currentAddress, connectedAddressAtPushStart, StringComparison.Ordinal))
        {
            presetScanCache.NotifyMutated();
            TaskExtensions.RunAndForget(RefreshPresenceAsync(), false);
            return;
        }

        if (flowResult.Slots != null && !string.IsNullOrWhiteSpace(serialNumber))
        {
            presetScanCache.Seed(flowResult.Slots, serialNumber!);
            pushHistoryRepository.HealFromScan(serialNumber!, flowResult.Slots);
        }
        if (flowResult.WrittenSlotId is not { } writtenSlotId)
        {
            presetScanCache.NotifyMutated();
            TaskExtensions.RunAndForget(RefreshPresenceAsync(), false);
            return;
        }

        // Bumping the presence generation stops any refresh already running from overwriting this
        // known result.
        Interlocked.Increment(ref presenceRefreshGeneration);
        RememberWrenchSerial(serialNumber);
        presenceMatchingSlotId = writtenSlotId;
        var isLastActive = !string.IsNullOrWhiteSpace(serialNumber) &&
                           pushHistoryRepository.GetLastActivatedSlot(serialNumber!, wrenchConnectionService.Current) ==
                           writtenSlotId;
        presenceState = isLastActive
            ? BtePresetPresenceState.OnWrenchActive
            : BtePresetPresenceState.OnWrench;
        presenceText = isLastActive
            ? AppResources.BtePresetPresenceOnWrenchActive
            : AppResources.BtePresetPresenceOnWrench;
        var flowIdentity = flowResult.Snapshot?.Identity;
        // Example: a CTECHB tool on firmware 2.3.1 gets SetActive, so the next press only
        // reactivates; on 2.3.0 it gets Rewrite.
        SetPushButtonMode(flowIdentity != null && SupportsPresetActivation(flowIdentity.Category, flowIdentity.FirmwareVersion)
            ? BtePushButtonMode.SetActive
            : BtePushButtonMode.Rewrite);
        ApplyPresenceToModel();
    }

    /// <summary>
    /// The title is the same for every mode; only the mode changes what PushAsync does.
    /// </summary>
    private void SetPushButtonMode(BtePushButtonMode mode)
    {
        pushButtonMode = mode;
        pushButtonTitle = AppResources.PushToWrench;
    }

    /// <summary>
    /// Does not run the scan itself; it records a request with a fresh generation, which also makes
    /// any running refresh stale, and lets StartPendingPresenceRefresh decide when to begin. The
    /// returned task is always completed.
    /// </summary>
    private Task RefreshPresenceAsync()
    {
        if (!isBtePresentationActive || DisposeToken.IsCancellationRequested)
            return Task.CompletedTask;

        var connection = wrenchConnectionService.Current;
        if (connection?.State != SnapOnWrenchTaskConnectionState.Connected)
            return Task.CompletedTask;

        var detailsModel = Model;
        if (detailsModel?.TorqueManagementDetails?.IsBteTorqueEnabled != true ||
            !detailsModel.Status.IsIncomplete())
        {
            return Task.CompletedTask;
        }

        lock (presenceRefreshLock)
        {
            var generation = Interlocked.Increment(ref presenceRefreshGeneration);
            requestedPresenceRefreshGeneration = generation;
        }
        StartPendingPresenceRefresh();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Coalesces refreshes. Example: refresh 5 is running and requests 6 and 7 arrive; requested
    /// ends at 7 and refresh 5 turns stale. When 5 finishes, its finally clears pending and starts
    /// 7, provided no newer generation has appeared.
    /// </summary>
    private void StartPendingPresenceRefresh()
    {
        long generation;
        lock (presenceRefreshLock)
        {
            if (pendingPresenceRefreshGeneration != 0)
                return;

            generation = requestedPresenceRefreshGeneration;
            if (generation == 0)
                return;

            // A request overtaken by a later generation bump (a model or connection change without
            // a new request) is discarded rather than run.
            if (generation != Volatile.Read(in presenceRefreshGeneration))
            {
                requestedPresenceRefreshGeneration = 0;
                return;
            }

            requestedPresenceRefreshGeneration = 0;
            pendingPresenceRefreshGeneration = generation;
        }

        TaskExtensions.RunAndForget(
            RunPresenceRefreshAsync(generation),
            ex => Logger.LogWarning(ex, "BTE presence refresh failed"));
    }

    /// <summary>
    /// Scans slots, looks for a preset named after the device, reads the wrench profile and decides
    /// presence, the button mode, and whether to queue an automatic activation or check the last
    /// pushed value. Every await is followed by IsCurrentPresence, which drops the result if the
    /// generation, model or connection changed.
    /// </summary>
    private async Task RunPresenceRefreshAsync(long generation)
    {
        AutomaticActivationContext? automaticActivationContext = null;
        var disposeToken = DisposeToken;
        SnapOnWrenchOperationResult scanResult;
        try
        {
            // Serial and slot are unknown yet, so null and -1 are placeholders until a match fills
            // them in.
            automaticActivationContext = CaptureAutomaticActivationContext(generation, null, -1);
            if (!IsCurrentPresence(automaticActivationContext))
                return;
            // Checking is published before the scan so the user sees progress; it also makes the
            // first model emission force a refresh.
            presenceState = BtePresetPresenceState.Checking;
            presenceText = AppResources.BtePresetPresenceChecking;
            pushButtonMode = BtePushButtonMode.Push;
            pushButtonTitle = AppResources.PushToWrench;
            presenceMatchingSlotId = null;
            ApplyPresenceToModel();
            if (!IsCurrentPresence(automaticActivationContext))
                return;
            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(disposeToken);
            var (slots, scanResultCapture) =
                await presetScanCache.GetSlotsAsync(false, linkedCts.Token);
            scanResult = scanResultCapture;
            if (!IsCurrentPresence(automaticActivationContext))
                return;
            if (!scanResult.Succeeded || slots == null)
            {
                Logger.LogWarning(
                    "BTE presence refresh scan failed succeeded={Succeeded} message={Message}",
                    scanResult.Succeeded, scanResult.Message);
                presenceState = BtePresetPresenceState.Error;
                presenceText = AppResources.BtePresetPresenceError;
                ApplyPresenceToModel();
                return;
            }

            if (string.IsNullOrWhiteSpace(Model?.DeviceName))
            {
                presenceState = BtePresetPresenceState.NotOnWrench;
                presenceText = AppResources.BtePresetPresenceNotOnWrench;
                pushButtonMode = BtePushButtonMode.Push;
                pushButtonTitle = AppResources.PushToWrench;
                presenceMatchingSlotId = null;
                ApplyPresenceToModel();
                return;
            }

            // The name is built from the captured device name, not the live model, so it matches
            // the context the checks compare against.
            var presetName = SnapOnWrenchPresetName.Build(automaticActivationContext.DeviceName);
            var match = slots.FirstOrDefault(slot =>
                slot.IsOccupied && string.Equals(slot.Name?.Trim(), presetName, StringComparison.OrdinalIgnoreCase));
            if (match == null)
            {
                presenceState = BtePresetPresenceState.NotOnWrench;
                presenceText = AppResources.BtePresetPresenceNotOnWrench;
                pushButtonMode = BtePushButtonMode.Push;
                pushButtonTitle = AppResources.PushToWrench;
                presenceMatchingSlotId = null;
                ApplyPresenceToModel();
                var unmatchedReportContext = CaptureToolSnapshotReportContext();
                if (!IsCurrentPresence(automaticActivationContext))
                    return;
                // Without a match the profile is still read, so the tool snapshot is reported and
                // the last pushed value can be compared.
                var (unmatchedSnapshot, unmatchedSnapshotResult, _) =
                    await ReadConnectionProfileAsync(automaticActivationContext.ConnectionSnapshot,
                        linkedCts.Token);
                if (!IsCurrentPresence(automaticActivationContext))
                    return;
                if (!unmatchedSnapshotResult.Succeeded)
                    Logger.LogWarning(
                        "BTE presence refresh snapshot read failed (no preset match) message={Message}",
                        unmatchedSnapshotResult.Message);
                else if (unmatchedSnapshot != null)
                    ReportToolSnapshot(unmatchedReportContext, unmatchedSnapshot);
                EvaluateLastPushedValue(
                    automaticActivationContext,
                    unmatchedSnapshotResult.Succeeded ? unmatchedSnapshot?.Identity?.SerialNumber : null,
                    IsCurrentPresence);
                return;
            }

            presenceMatchingSlotId = match.PresetId;

            var reportContext = CaptureToolSnapshotReportContext();
            if (!IsCurrentPresence(automaticActivationContext))
                return;
            var (snapshot, snapshotResult, _) =
                await ReadConnectionProfileAsync(automaticActivationContext.ConnectionSnapshot, linkedCts.Token);
            if (!IsCurrentPresence(automaticActivationContext))
                return;
            // A serial is used only from a successful read, so history healing and last-active
            // lookup are skipped after a failed read.
            var serial = snapshotResult.Succeeded ? snapshot?.Identity?.SerialNumber : null;
            if (!snapshotResult.Succeeded)
                Logger.LogWarning(
                    "BTE presence refresh snapshot read failed message={Message}", snapshotResult.Message);
            else if (snapshot != null)
                ReportToolSnapshot(reportContext, snapshot);
            if (!IsCurrentPresence(automaticActivationContext))
                return;
            if (!string.IsNullOrWhiteSpace(serial))
                pushHistoryRepository.HealFromScan(serial!, slots);
            if (!IsCurrentPresence(automaticActivationContext))
                return;
            var connectedDevice = wrenchConnectionService.Current;
            var isLastActive = !string.IsNullOrWhiteSpace(serial) &&
                               pushHistoryRepository.GetLastActivatedSlot(serial!, connectedDevice) ==
                               match.PresetId;
            presenceState = isLastActive
                ? BtePresetPresenceState.OnWrenchActive
                : BtePresetPresenceState.OnWrench;
            presenceText = isLastActive
                ? AppResources.BtePresetPresenceOnWrenchActive
                : AppResources.BtePresetPresenceOnWrench;

            var supportsActivation = snapshotResult.Succeeded &&
                                     snapshot?.Identity != null &&
                                     SupportsPresetActivation(
                                         snapshot.Identity.Category, snapshot.Identity.FirmwareVersion);
            var recordedOwn = !string.IsNullOrWhiteSpace(serial) &&
                              pushHistoryRepository.IsRecordedOwnPreset(serial!, match.PresetId, presetName);
            var queuedAutomaticActivation = false;
            // Reading the stored preset is attempted only for firmware that can activate presets
            // and a slot recorded as written by this app; otherwise the button offers Rewrite.
            if (supportsActivation && recordedOwn)
            {
                var (writtenPreset, readResult) =
                    await snapOnWrenchDiagnosticsService.ReadPresetAsync(match.PresetId, linkedCts.Token);
                if (!IsCurrentPresence(automaticActivationContext))
                    return;
                var desiredBuild = TryBuildDesiredPreset(
                    snapshot!, presetName, ResolvePresenceExpectedTorqueEntries(automaticActivationContext));
                var matches = desiredBuild.Preset != null &&
                              readResult.Succeeded &&
                              writtenPreset != null &&
                              SnapOnDesiredPresetBuilder.MatchesOnTool(desiredBuild.Preset, writtenPreset);
                SetPushButtonMode(matches ? BtePushButtonMode.SetActive : BtePushButtonMode.Rewrite);
                // A matching preset that is not the last activated one is activated automatically;
                // the last-pushed-value check is skipped then, since activation runs its own check
                // on failure.
                if (matches && !isLastActive)
                {
                    QueueAutomaticActivation(automaticActivationContext with
                    {
                        SerialNumber = serial,
                        SlotId = match.PresetId
                    });
                    queuedAutomaticActivation = true;
                }
            }
            else
            {
                pushButtonMode = BtePushButtonMode.Rewrite;
                pushButtonTitle = AppResources.PushToWrench;
            }
            if (!IsCurrentPresence(automaticActivationContext))
                return;
            ApplyPresenceToModel();
            if (!queuedAutomaticActivation)
                EvaluateLastPushedValue(automaticActivationContext, serial, IsCurrentPresence);
        }
        catch (OperationCanceledException) when (disposeToken.IsCancellationRequested ||
                                                  !IsCurrentPresence(automaticActivationContext))
        {
            return;
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "BTE presence refresh failed");
            if (!IsCurrentPresence(automaticActivationContext))
                return;
            presenceState = BtePresetPresenceState.Error;
            presenceText = AppResources.BtePresetPresenceError;
            pushButtonMode = BtePushButtonMode.Push;
            pushButtonTitle = AppResources.PushToWrench;
            ApplyPresenceToModel();
        }
        finally
        {
            // Only the refresh still registered as pending clears the slot and starts the next
            // queued request.
            var shouldStartNext = false;
            lock (presenceRefreshLock)
            {
                if (pendingPresenceRefreshGeneration == generation)
                {
                    pendingPresenceRefreshGeneration = 0;
                    shouldStartNext = true;
                }
            }

            if (shouldStartNext)
                StartPendingPresenceRefresh();
        }
    }

    private Task<SnapOnWrenchConnectionProfileReadResult> ReadConnectionProfileAsync(
        SnapOnWrenchTaskConnectionSnapshot expectedConnection, CancellationToken ct) =>
        wrenchConnectionService.GetProfileAsync(expectedConnection, ct);

    /// <summary>
    /// One automatic activation runs at a time. If another is active, a context with a different
    /// owner replaces the pending one, so only the latest waits; a context with the same owner is a
    /// duplicate and is dropped.
    /// </summary>
    private void QueueAutomaticActivation(AutomaticActivationContext context)
    {
        if (!IsCurrentAutomaticActivation(context))
            return;

        lock (automaticActivationLock)
        {
            if (activeAutomaticActivation is not null)
            {
                if (!SameAutomaticOwner(activeAutomaticActivation, context))
                    pendingAutomaticActivation = context;
                return;
            }
            activeAutomaticActivation = context;
        }
        // Republishing before starting disables push for the duration of the activation.
        ApplyPresenceToModel();
        TaskExtensions.RunAndForget(
            RunAutomaticActivationAsync(context),
            ex => Logger.LogWarning(ex, "BTE automatic preset activation failed"));
    }

    private async Task RunAutomaticActivationAsync(AutomaticActivationContext context)
    {
        var acquiredGate = false;
        try
        {
            // If a manual push holds the gate, the context is moved back to pending; the push's
            // finally then starts it through StartPendingAutomaticActivation.
            if (!await pushToWrenchGate.WaitAsync(0, DisposeToken))
            {
                lock (automaticActivationLock)
                    if (ReferenceEquals(activeAutomaticActivation, context))
                    {
                        activeAutomaticActivation = null;
                        pendingAutomaticActivation = context;
                    }
                return;
            }
            acquiredGate = true;

            // The predicate lets the activation call check currency itself, so it can stop if the
            // context turns stale while waiting on the wrench.
            var result = await snapOnWrenchDiagnosticsService.SetActivePresetAsync(
                context.SlotId,
                () => IsCurrentAutomaticActivation(context),
                DisposeToken);
            if (result == null || !result.Succeeded)
            {
                Logger.LogWarning(
                    "BTE automatic activate failed serial={Serial} slot={Slot} message={Message}",
                    context.SerialNumber, context.SlotId, result?.Message);
                if (IsCurrentAutomaticActivation(context))
                    EvaluateLastPushedValue(context, context.SerialNumber, IsCurrentAutomaticActivation);
                return;
            }

            // The pushed torque is recorded as soon as activation succeeds; a stamped entry is
            // dropped only when no manual value still applies.
            RecordLastPushedExpectedTorque(
                context.SerialNumber,
                ResolvePresenceExpectedTorqueEntries(context));
            if (GetApplyingManualExpectedTorque(context) is null)
                DropStampedEntry(context.TaskId);
            if (!IsCurrentAutomaticActivation(context))
                return;
            // Presence fields are set without publishing here; the finally publishes when no next
            // activation takes over.
            pushHistoryRepository.RecordSuccessfulActivation(
                context.SerialNumber, context.SlotId, context.ConnectionSnapshot);
            presenceState = BtePresetPresenceState.OnWrenchActive;
            presenceText = AppResources.BtePresetPresenceOnWrenchActive;
            presenceMatchingSlotId = context.SlotId;
        }
        catch (OperationCanceledException)
        {
            return;
        }
        finally
        {
            // The gate is released before handing off, so a queued activation or waiting push can
            // take it.
            if (acquiredGate)
                pushToWrenchGate.Release();
            AutomaticActivationContext? nextContext = null;
            var ownsActivation = false;
            lock (automaticActivationLock)
            {
                ownsActivation = ReferenceEquals(activeAutomaticActivation, context);
                if (ownsActivation)
                {
                    activeAutomaticActivation = null;
                    nextContext = pendingAutomaticActivation;
                    pendingAutomaticActivation = null;
                }
            }

            if (ownsActivation)
            {
                if (nextContext is not null && IsCurrentAutomaticActivation(nextContext))
                    QueueAutomaticActivation(nextContext);
                else if (IsCurrentAutomaticActivation(context))
                    ApplyPresenceToModel();
            }
        }
    }

    /// <summary>
    /// Moves the pending context to active unless another activation is running; called after a
    /// manual push releases the gate.
    /// </summary>
    private void StartPendingAutomaticActivation()
    {
        AutomaticActivationContext? pending;
        lock (automaticActivationLock)
        {
            if (activeAutomaticActivation is not null || pendingAutomaticActivation is null)
                return;
            pending = pendingAutomaticActivation;
            pendingAutomaticActivation = null;
        }
        QueueAutomaticActivation(pending!);
    }

    /// <summary>
    /// Only a pending activation for the same model object and task id is dropped.
    /// </summary>
    private void ClearPendingAutomaticActivationFor(PushOperationContext pushContext)
    {
        lock (automaticActivationLock)
        {
            var pending = pendingAutomaticActivation;
            if (pending is not null && ReferenceEquals(pending.Model, pushContext.Model) &&
                pending.TaskId == pushContext.TaskId)
                pendingAutomaticActivation = null;
        }
    }

    /// <summary>
    /// Entries are copied into an array so later checks compare contents with SequenceEqual rather
    /// than a list that might change.
    /// </summary>
    private AutomaticActivationContext CaptureAutomaticActivationContext(
        long presenceGeneration,
        string? serialNumber,
        int slotId)
    {
        var model = Model;
        return new AutomaticActivationContext(
            model,
            model?.Id ?? 0,
            model?.SyncId,
            model?.TorqueManagementDetails?.ExpectedTorqueEntries?.ToArray() ?? Array.Empty<ExpectedTorqueEntry>(),
            model?.DeviceName,
            wrenchConnectionService.Current,
            serialNumber,
            slotId,
            presenceGeneration,
            Volatile.Read(in activationGeneration));
    }

    /// <summary>
    /// Unlike IsCurrentPresence, this ignores the presence generation, so a newer refresh does not
    /// cancel a running activation; suspended wrench commands and a new activation generation do.
    /// </summary>
    private bool IsCurrentAutomaticActivation(AutomaticActivationContext context)
    {
        var connection = wrenchConnectionService.Current;
        return context != null &&
               Volatile.Read(in activationGeneration) == context.ActivationGeneration &&
               ReferenceEquals(Model, context.Model) &&
               Model?.Id == context.TaskId &&
               Model?.SyncId == context.SyncId &&
               (Model?.TorqueManagementDetails?.ExpectedTorqueEntries?.SequenceEqual(
                  context.ExpectedTorqueEntries) ?? context.ExpectedTorqueEntries.Count == 0) &&
               string.Equals(Model?.DeviceName, context.DeviceName, StringComparison.Ordinal) &&
               ReferenceEquals(connection, context.ConnectionSnapshot) &&
               connection?.State == SnapOnWrenchTaskConnectionState.Connected &&
               !wrenchConnectionService.AreSdkCommandsSuspended &&
               Model?.TorqueManagementDetails?.IsBteTorqueEnabled == true &&
               Model.Status.IsIncomplete() &&
               isBtePresentationActive &&
               !DisposeToken.IsCancellationRequested;
    }

    /// <summary>
    /// Owner identity leaves out serial and presence generation, so a second refresh finding the
    /// same slot on the same connection counts as a duplicate.
    /// </summary>
    private static bool SameAutomaticOwner(AutomaticActivationContext left, AutomaticActivationContext right) =>
        left.ActivationGeneration == right.ActivationGeneration &&
        ReferenceEquals(left.Model, right.Model) &&
        left.TaskId == right.TaskId &&
        ReferenceEquals(left.ConnectionSnapshot, right.ConnectionSnapshot) &&
        left.SlotId == right.SlotId &&
        left.ExpectedTorqueEntries.SequenceEqual(right.ExpectedTorqueEntries) &&
        string.Equals(left.DeviceName, right.DeviceName, StringComparison.Ordinal);

    /// <summary>
    /// Always forces a refresh, so state changes that keep the presentation equal are still pushed
    /// to the view.
    /// </summary>
    private void ApplyPresenceToModel()
    {
        if (!isBtePresentationActive || Model == null)
            return;

        var capturedTorqueText = ComputeCapturedTorqueText(Model);
        var presentation = DeviceTaskWrenchPresentationFactory.Create(
            Model,
            wrenchConnectionService.IsAvailable,
            wrenchConnectionService.Current,
            presenceState,
            presenceText,
            pushButtonMode,
            pushButtonTitle,
            capturedTorqueText,
            wrenchConnectionService.AreSdkCommandsSuspended,
            ComputeLastTorque(Model),
            ComputeManualExpectedTorque(Model));
        Publish(Model, presentation, forceRefresh: true);
    }

    /// <summary>
    /// Recomputes the graded last torque, publishes it, and shows a result prompt only for a newly
    /// added record that is now the last and has a peak torque.
    /// </summary>
    private void ApplyCapturedTorqueChange(SnapOnTorqueCaptureChangedEventArgs change)
    {
        if (!isBtePresentationActive || Model == null)
            return;

        var detailsModel = Model;
        var records = torqueCaptureSession.GetRecords(detailsModel.Id)
                      ?? Array.Empty<SnapOnTorqueRecord>();
        var target = ResolveGradingTarget(detailsModel);
        var lastTorque = BteLastTorqueEvaluator.Evaluate(
            records,
            target,
            GetGradingWrenchRange());
        var capturedTorqueText = ComputeCapturedTorqueText(Model);
        var presentation = DeviceTaskWrenchPresentationFactory.Create(
            Model,
            wrenchConnectionService.IsAvailable,
            wrenchConnectionService.Current,
            presenceState,
            presenceText,
            pushButtonMode,
            pushButtonTitle,
            capturedTorqueText,
            wrenchConnectionService.AreSdkCommandsSuspended,
            lastTorque,
            ComputeManualExpectedTorque(Model));
        Publish(Model, presentation);
        // No records, or a last record without a peak, leaves nothing to grade, so any open result
        // prompt is closed.
        if (records.Count == 0 || records[^1].PeakTorque == null)
        {
            torqueResultPrompter.Cancel();
            return;
        }
        // Changes that do not add the last record, such as removals, keep any existing prompt
        // open.
        if (change.AddedRecord == null || change.AddedRecord.RecordId != records[^1].RecordId)
            return;
        torqueResultPrompter.Cancel();
        // A completed task, an ungraded result (None or null status) or suppressed results close
        // the old prompt without opening a new one.
        if (!detailsModel.Status.IsIncomplete() || lastTorque?.Status is null or BteLastTorqueStatus.None ||
            isResultSuppressed())
        {
            return;
        }
        var recordId = records[^1].RecordId;
        var scope = LastPushedValuePromptScopeOf(detailsModel);
        torqueResultScope = scope;
        TaskExtensions.RunAndForget(torqueResultPrompter.ShowAsync(new TorqueResultPromptRequest(
            lastTorque!,
            () =>
            {
                // The prompt is still valid only while the same task, scope, last record id and
                // grading target (kind, value and unit) hold; any change makes the prompter drop
                // it.
                if (!isBtePresentationActive || DisposeToken.IsCancellationRequested ||
                    Model?.Id != detailsModel.Id || !Model.Status.IsIncomplete() ||
                    !scope.Equals(LastPushedValuePromptScopeOf(Model)))
                    return false;
                var latestRecords = torqueCaptureSession.GetRecords(detailsModel.Id);
                var latestTarget = ResolveGradingTarget(Model);
                return latestRecords is { Count: > 0 } &&
                       latestRecords[^1].RecordId == recordId &&
                       latestTarget.Kind == target.Kind &&
                       latestTarget.Value == target.Value &&
                       latestTarget.Unit == target.Unit;
            })), ex => Logger.LogWarning(ex, "BTE torque result prompt failed"));
    }

    private string? ComputeCapturedTorqueText(DeviceTaskDetailsModel? detailsModel)
    {
        if (detailsModel == null)
            return null;
        var records = torqueCaptureSession.GetRecords(detailsModel.Id) ?? Array.Empty<SnapOnTorqueRecord>();
        return DeviceTaskWrenchPresentationFactory.FormatCapturedTorque(records);
    }

    private BteLastTorqueEvaluation? ComputeLastTorque(DeviceTaskDetailsModel? detailsModel)
    {
        if (detailsModel == null)
            return null;
        var records = torqueCaptureSession.GetRecords(detailsModel.Id) ?? Array.Empty<SnapOnTorqueRecord>();
        return BteLastTorqueEvaluator.Evaluate(
            records,
            ResolveGradingTarget(detailsModel),
            GetGradingWrenchRange());
    }

    /// <summary>
    /// Expects torque details to exist. An applying manual value replaces the task's entries as a
    /// single entry, so grading uses what was pushed.
    /// </summary>
    private SnapOnExpectedTorqueSelection ResolveGradingTarget(DeviceTaskDetailsModel detailsModel)
    {
        var details = detailsModel.TorqueManagementDetails;
        var manual = GetApplyingManualExpectedTorque(details!, detailsModel.Id);
        var entries = manual == null
            ? details?.ExpectedTorqueEntries
            : new System.Collections.Generic.List<ExpectedTorqueEntry> { manual.ToExpectedTorqueEntry() };
        return SnapOnExpectedTorqueSelector.Select(entries);
    }

    // Capture and grading share a single resolved range. A cached precision is
    // reapplied only where the known range omits it.
    private SnapOnWrenchRangeInfo? GetGradingWrenchRange()
    {
        var range = GetKnownWrenchRange();
        return range == null || range.UnitPrecision != null || lastAppliedUnitPrecision == null
            ? range
            : range with { UnitPrecision = lastAppliedUnitPrecision };
    }

    /// <summary>
    /// Uses the captured entries unless a manual value still applies, in which case that value
    /// becomes the only entry.
    /// </summary>
    private IReadOnlyList<ExpectedTorqueEntry> ResolvePresenceExpectedTorqueEntries(
        AutomaticActivationContext context)
    {
        var manual = GetApplyingManualExpectedTorque(context);
        return manual is null
            ? context.ExpectedTorqueEntries
            : new[] { manual.ToExpectedTorqueEntry() };
    }

    private SnapOnManualExpectedTorque? GetApplyingManualExpectedTorque(AutomaticActivationContext context)
    {
        // When the context's model has no torque details, a temporary details object carrying only
        // the captured entries is built, so the manual checks still run.
        var details = context.Model?.TorqueManagementDetails ?? new TorqueManagementTaskDetailsModel
        {
            ExpectedTorqueEntries = context.ExpectedTorqueEntries
        };
        return GetApplyingManualExpectedTorque(details, context.TaskId);
    }

    /// <summary>
    /// Only a push made without a manual value drops the stamped entry.
    /// </summary>
    private void DropEntryNoLongerApplied(PushOperationContext? pushContext)
    {
        if (pushContext != null && pushContext.ManualExpectedTorque == null)
            DropStampedEntry(pushContext.TaskId);
    }

    /// <summary>
    /// Only manual values stamped with an entry prefix are removed; a value without a prefix is
    /// kept.
    /// </summary>
    private void DropStampedEntry(long taskId)
    {
        var manual = torqueCaptureSession.GetManualExpectedTorque(taskId);
        if (manual is { ExpectedPrefix: not null })
            torqueCaptureSession.SetManualExpectedTorque(taskId, null);
    }

    // Stamps the entry prefix only while the expected torque is still editable.
    private SnapOnManualExpectedTorque? StampEntryPair(SnapOnManualExpectedTorque? manualExpectedTorque) =>
        manualExpectedTorque is null
            ? null
            : manualExpectedTorque with
            {
                ExpectedPrefix = Model!.TorqueManagementDetails is { IsExpectedTorqueEditable: true }
                    ? Model.TorqueManagementDetails.ExpectedTorqueEntryPrefix
                    : null
            };

    /// <summary>
    /// A manual value overrides the captured entries as a single entry.
    /// </summary>
    private static IReadOnlyList<ExpectedTorqueEntry>? ResolvePushExpectedTorqueEntries(
        PushOperationContext? pushContext)
    {
        if (pushContext?.ManualExpectedTorque is not { } manual)
            return pushContext?.ExpectedTorqueEntries;
        return new[] { manual.ToExpectedTorqueEntry() };
    }

    /// <summary>
    /// Only a Selected expected torque is recorded; Absent or Blocked record null for the serial.
    /// </summary>
    private void RecordLastPushedExpectedTorque(
        string? serialNumber,
        IReadOnlyList<ExpectedTorqueEntry>? expectedTorqueEntries)
    {
        var selection = SnapOnExpectedTorqueSelector.Select(expectedTorqueEntries);
        pushHistoryRepository.RecordLastPushedExpectedTorque(
            serialNumber,
            selection.Kind == SnapOnExpectedTorqueSelectionKind.Selected
                ? new SnapOnWrenchPushedExpectedTorqueRecord
                {
                    Value = selection.Value,
                    Unit = selection.Unit
                }
                : null);
    }

    /// <summary>
    /// Prompts when the wrench's last pushed expected torque differs from the task's, offering to
    /// push again. It stays silent without a serial, during a push, while wrench commands are
    /// suspended, or while another dialog is open.
    /// </summary>
    private void EvaluateLastPushedValue(
        AutomaticActivationContext presenceContext,
        string? serialNumber,
        Func<AutomaticActivationContext, bool> isContextCurrent)
    {
        if (string.IsNullOrWhiteSpace(serialNumber) || !isContextCurrent(presenceContext) ||
            wrenchConnectionService.AreSdkCommandsSuspended ||
            activePushContext is not null)
        {
            return;
        }
        // A manual override supersedes detection, so never prompt on mismatch.
        if (GetApplyingManualExpectedTorque(presenceContext) is not null)
            return;

        var selection = SnapOnExpectedTorqueSelector.Select(
            presenceContext.ExpectedTorqueEntries);
        if (selection.Kind != SnapOnExpectedTorqueSelectionKind.Selected)
            return;
        var last = pushHistoryRepository.GetLastPushedExpectedTorque(serialNumber!);
        // Example: last pushed 25 in one unit and a task expecting 25 in the same unit returns; 25
        // against 30, or the same number in another unit, continues.
        if (last == null ||
            last.Value == selection.Value &&
            last.Unit == selection.Unit)
        {
            return;
        }
        if (isMessageDialogOpen())
            return;

        var promptScope = LastPushedValuePromptScopeOf(presenceContext.Model);
        // The key trims and upper-cases the serial so the prompter sees one wrench as the same
        // whatever case the read returned.
        var promptRequest = new LastPushedValuePromptRequest(
            new LastPushedValuePromptKey(
                presenceContext.TaskId,
                serialNumber!.Trim().ToUpperInvariant(),
                selection.Value,
                selection.Unit,
                last.Value,
                last.Unit),
            promptScope,
            () => IsCurrentLastPushedValuePrompt(
                promptScope,
                presenceContext.ConnectionSnapshot,
                presenceContext.ActivationGeneration),
            pushToWrench,
            () => TaskExtensions.RunAndForget(RefreshPresenceAsync(), false));
        TaskExtensions.RunAndForget(
            lastPushedValuePrompter.ShowAsync(promptRequest),
            ex => Logger.LogWarning(ex, "BTE last pushed value prompt failed"));
    }

    /// <summary>
    /// The prompt stays valid only with the same scope, the same connection object still connected,
    /// the same activation and commands not suspended.
    /// </summary>
    private bool IsCurrentLastPushedValuePrompt(
        LastPushedValuePromptScope scope,
        SnapOnWrenchTaskConnectionSnapshot connectionSnapshot,
        long promptActivationGeneration)
    {
        var current = wrenchConnectionService.Current;
        return scope.Equals(LastPushedValuePromptScopeOf(Model)) &&
               ReferenceEquals(current, connectionSnapshot) &&
               current?.State == SnapOnWrenchTaskConnectionState.Connected &&
               Volatile.Read(in activationGeneration) == promptActivationGeneration &&
               isBtePresentationActive &&
               !DisposeToken.IsCancellationRequested &&
               !wrenchConnectionService.AreSdkCommandsSuspended;
    }

    /// <summary>
    /// The scope copies entries into an array so Equals can compare a later model's entries by
    /// value through the record type.
    /// </summary>
    private static LastPushedValuePromptScope? LastPushedValuePromptScopeOf(DeviceTaskDetailsModel? detailsModel) =>
        detailsModel is null
            ? null
            : new LastPushedValuePromptScope(
                detailsModel.Id,
                detailsModel.SyncId,
                detailsModel.TorqueManagementDetails?.ExpectedTorqueEntries?.ToArray() ?? Array.Empty<ExpectedTorqueEntry>(),
                detailsModel.DeviceName);

    private static string FormatManualTorqueOutsideToolRange(SnapOnWrenchPresetBandResult band) =>
        string.Format(
            AppResources.BteManualTorqueOutsideToolRangeFormat,
            FormatTorqueDisplayValue(band.OriginalTarget),
            SnapOnTorqueUnitParser.ToDisplayString(band.Unit),
            FormatTorqueDisplayValue(band.WrenchMin),
            FormatTorqueDisplayValue(band.WrenchMax),
            SnapOnTorqueUnitParser.ToDisplayString(band.Unit));

    /// <summary>
    /// Captures the task, model, address and publication generation at read start;
    /// ReportToolSnapshot accepts the read only if all still hold.
    /// </summary>
    private ToolSnapshotReportContext CaptureToolSnapshotReportContext() =>
        new(
            Model?.Id ?? 0,
            Model,
            wrenchConnectionService.Current?.Device?.Address,
            Volatile.Read(in toolSnapshotPublicationGeneration));

    /// <summary>
    /// Hands the snapshot to the capture session, which may keep a different tool's data. If the
    /// accepted tool differs, the cached snapshot for this task is dropped; otherwise it is merged
    /// with the cached one for the same tool or replaces it.
    /// </summary>
    private void ReportToolSnapshot(
        ToolSnapshotReportContext reportContext,
        SnapOnWrenchSnapshot? snapshot)
    {
        if (snapshot == null || !IsCurrentToolSnapshotReport(reportContext))
            return;

        torqueCaptureSession.ReportToolSnapshot(
            reportContext.TaskId,
            reportContext.ConnectionIdentity,
            snapshot);
        var acceptedToolInformation = torqueCaptureSession.GetToolInformation(reportContext.TaskId);
        if (!IsSameToolSnapshot(
                reportContext.ConnectionIdentity,
                snapshot.Identity?.SerialNumber,
                acceptedToolInformation?.ConnectionIdentity,
                acceptedToolInformation?.SerialNumber))
        {
            var cached = currentConnectionToolSnapshot;
            if (cached?.TaskId == reportContext.TaskId &&
                ReferenceEquals(cached.Model, reportContext.Model))
                currentConnectionToolSnapshot = null;
            return;
        }
        RememberWrenchSerial(snapshot.Identity?.SerialNumber);

        var previous = currentConnectionToolSnapshot;
        var current = previous?.TaskId == reportContext.TaskId &&
                      ReferenceEquals(previous.Model, reportContext.Model) &&
                      IsSameToolSnapshot(
                          previous.ConnectionIdentity,
                          previous.Snapshot.Identity?.SerialNumber,
                          reportContext.ConnectionIdentity,
                          snapshot.Identity?.SerialNumber)
            ? DeviceTaskWrenchSnapshotMerger.Merge(previous.Snapshot, snapshot)
            : snapshot;
        currentConnectionToolSnapshot = new CurrentConnectionToolSnapshot(
            reportContext.TaskId,
            reportContext.Model,
            reportContext.ConnectionIdentity,
            current);
    }

    /// <summary>
    /// Requires the same publication generation, model object and id, an incomplete BTE task, and a
    /// connected device whose trimmed address matches case-insensitively.
    /// </summary>
    private bool IsCurrentToolSnapshotReport(ToolSnapshotReportContext reportContext)
    {
        var connection = wrenchConnectionService.Current;
        return Volatile.Read(in toolSnapshotPublicationGeneration) == reportContext.PublicationGeneration &&
               isBtePresentationActive &&
               !DisposeToken.IsCancellationRequested &&
               ReferenceEquals(Model, reportContext.Model) &&
               Model?.Id == reportContext.TaskId &&
               Model?.TorqueManagementDetails?.IsBteTorqueEnabled == true &&
               Model.Status.IsIncomplete() &&
               connection?.State == SnapOnWrenchTaskConnectionState.Connected &&
               IsSameConnectionIdentity(connection.Device?.Address, reportContext.ConnectionIdentity);
    }

    /// <summary>
    /// A cleared capture may report the cached snapshot again only when it is for the same task and
    /// model, the same address is still connected, and the session's tool information names the
    /// same tool.
    /// </summary>
    private bool CanRestoreCurrentToolSnapshot(
        CurrentConnectionToolSnapshot? cachedSnapshot,
        SnapOnCapturedToolInformation? acceptedToolInformation,
        DeviceTaskDetailsModel? detailsModel)
    {
        var connection = wrenchConnectionService.Current;
        return cachedSnapshot is not null &&
               acceptedToolInformation is not null &&
               cachedSnapshot.TaskId == detailsModel?.Id &&
               ReferenceEquals(cachedSnapshot.Model, detailsModel) &&
               connection?.State == SnapOnWrenchTaskConnectionState.Connected &&
               IsSameConnectionIdentity(cachedSnapshot.ConnectionIdentity, connection.Device?.Address) &&
               IsSameToolSnapshot(
                   cachedSnapshot.ConnectionIdentity,
                   cachedSnapshot.Snapshot.Identity?.SerialNumber,
                   acceptedToolInformation.ConnectionIdentity,
                   acceptedToolInformation.SerialNumber);
    }

    /// <summary>
    /// Two tools are the same when neither the addresses nor the serials conflict and at least one
    /// of them is known on both sides and equal. Example: address A on both sides with serials X
    /// and Y is false; missing address on one side with serials X and x is true.
    /// </summary>
    private static bool IsSameToolSnapshot(
        string? firstConnectionIdentity,
        string? firstSerialNumber,
        string? secondConnectionIdentity,
        string? secondSerialNumber) =>
        !HasConflictingKnownToolIdentity(firstConnectionIdentity, secondConnectionIdentity) &&
        !HasConflictingKnownToolIdentity(firstSerialNumber, secondSerialNumber) &&
        (IsSameKnownToolIdentity(firstConnectionIdentity, secondConnectionIdentity) ||
         IsSameKnownToolIdentity(firstSerialNumber, secondSerialNumber));

    private static bool IsSameKnownToolIdentity(string? first, string? second)
    {
        var normalizedFirst = NormalizeToolIdentity(first);
        var normalizedSecond = NormalizeToolIdentity(second);
        return normalizedFirst is not null && normalizedSecond is not null &&
               string.Equals(normalizedFirst, normalizedSecond, StringComparison.OrdinalIgnoreCase);
    }

    private static bool HasConflictingKnownToolIdentity(string? first, string? second)
    {
        var normalizedFirst = NormalizeToolIdentity(first);
        var normalizedSecond = NormalizeToolIdentity(second);
        return normalizedFirst is not null && normalizedSecond is not null &&
               !string.Equals(normalizedFirst, normalizedSecond, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Blank identities both normalise to null and compare equal, so two unknown addresses count as
    /// the same connection.
    /// </summary>
    private static bool IsSameConnectionIdentity(string? first, string? second) =>
        string.Equals(
            NormalizeToolIdentity(first),
            NormalizeToolIdentity(second),
            StringComparison.OrdinalIgnoreCase);

    private static string? NormalizeToolIdentity(string? identity) =>
        string.IsNullOrWhiteSpace(identity) ? null : identity!.Trim();

    /// <summary>
    /// The presence refresh's check: same presence generation, model object, id, sync id, entries
    /// and device name, the same connection object still connected, and an incomplete BTE task.
    /// </summary>
    private bool IsCurrentPresence(AutomaticActivationContext context)
    {
        var connection = wrenchConnectionService.Current;
        return context != null &&
               Volatile.Read(in presenceRefreshGeneration) == context.PresenceGeneration &&
               isBtePresentationActive &&
               !DisposeToken.IsCancellationRequested &&
               ReferenceEquals(Model, context.Model) &&
               Model?.Id == context.TaskId &&
               Model?.SyncId == context.SyncId &&
               (Model?.TorqueManagementDetails?.ExpectedTorqueEntries?.SequenceEqual(
                  context.ExpectedTorqueEntries) ?? context.ExpectedTorqueEntries.Count == 0) &&
               string.Equals(Model?.DeviceName, context.DeviceName, StringComparison.Ordinal) &&
               ReferenceEquals(connection, context.ConnectionSnapshot) &&
               connection?.State == SnapOnWrenchTaskConnectionState.Connected &&
               Model?.TorqueManagementDetails?.IsBteTorqueEnabled == true &&
               Model.Status.IsIncomplete();
    }

    private static string FormatTorqueDisplayValue(decimal value) => SnapOnWrenchTorqueQuantizer.Format(value);

    /// <summary>
    /// Names each unsupported setting, using the enum name for settings without a resource; a null
    /// settings list yields an empty name list.
    /// </summary>
    private static string GetPartialAlertNotice(SnapOnTorqueAlertConfigurationResult alertResult)
    {
        var unsupportedSettings = alertResult.Settings?
            .Where(setting => setting.Status == SnapOnTorqueAlertSettingStatus.Unsupported)
            .Select(setting => setting.Setting switch
            {
                SnapOnTorqueAlertSetting.GreenLed => AppResources.BteAlertSettingGreenLed,
                SnapOnTorqueAlertSetting.TargetBeep => AppResources.BteAlertSettingTargetBeep,
                SnapOnTorqueAlertSetting.Vibration => AppResources.BteAlertSettingVibration,
                _ => setting.Setting.ToString()
            })
            .ToList();
        var unsupported = unsupportedSettings ?? [];
        return string.Format(
            AppResources.BtePushAlertsPartiallyUnsupportedFormat,
            string.Join(", ", unsupported));
    }

    /// <summary>
    /// A partial alert notice is appended to the not-activated text, separated by a space.
    /// </summary>
    private static string GetActivationNotice(
        SnapOnTorqueAlertConfigurationResult? alertResult,
        bool existingPreset = false)
    {
        var partialAlertNotice = alertResult?.Status == SnapOnTorqueAlertConfigurationStatus.PartialUnsupported
            ? GetPartialAlertNotice(alertResult)
            : null;
        if (!string.IsNullOrWhiteSpace(partialAlertNotice))
        {
            return string.Join(" ",
                existingPreset
                    ? AppResources.BteExistingPresetNotActivated
                    : AppResources.BtePushSuccessNotActivated,
                partialAlertNotice);
        }
        return existingPreset
            ? AppResources.BteExistingPresetNotActivated
            : AppResources.BtePushSuccessNotActivated;
    }

    /// <summary>
    /// Requires the published presentation to be connected with push shown and enabled, plus an
    /// incomplete BTE task.
    /// </summary>
    private bool IsPushEligible()
    {
        var detailsModel = Model;
        return detailsModel?.BtePresentation is
            { State: BteTaskDetailsPresentationState.Connected, ShowPush: true, IsPushEnabled: true } &&
            detailsModel.TorqueManagementDetails is { IsBteTorqueEnabled: true } &&
            Model!.Status.IsIncomplete();
    }

    /// <summary>
    /// Copies the entries and address fields so IsCurrentPush can detect any change since the push
    /// started.
    /// </summary>
    private PushOperationContext CapturePushOperationContext(SnapOnManualExpectedTorque? manualExpectedTorque)
    {
        var detailsModel = Model;
        var connection = wrenchConnectionService.Current;
        var device = connection?.Device;
        return new PushOperationContext(
            detailsModel,
            detailsModel?.Id ?? 0,
            detailsModel?.SyncId,
            detailsModel?.TorqueManagementDetails?.ExpectedTorqueEntries?.ToArray() ?? Array.Empty<ExpectedTorqueEntry>(),
            detailsModel?.DeviceName,
            device?.Address,
            device?.AddressLong ?? 0,
            connection,
            manualExpectedTorque);
    }

    /// <summary>
    /// Snapshot of what a push was started for; IsCurrentPush compares it field by field with the
    /// live model and connection.
    /// </summary>
    private sealed record PushOperationContext(
        DeviceTaskDetailsModel? Model,
        long TaskId,
        long? SyncId,
        IReadOnlyList<ExpectedTorqueEntry> ExpectedTorqueEntries,
        string? DeviceName,
        string? ConnectionAddress,
        ulong ConnectionAddressLong,
        SnapOnWrenchTaskConnectionSnapshot? ConnectionSnapshot,
        SnapOnManualExpectedTorque? ManualExpectedTorque);

    /// <summary>
    /// Snapshot of what a presence refresh or automatic activation was started for; SerialNumber
    /// and SlotId are filled in only once a match is found.
    /// </summary>
    private sealed record AutomaticActivationContext(
        DeviceTaskDetailsModel? Model,
        long TaskId,
        long? SyncId,
        IReadOnlyList<ExpectedTorqueEntry> ExpectedTorqueEntries,
        string? DeviceName,
        SnapOnWrenchTaskConnectionSnapshot? ConnectionSnapshot,
        string? SerialNumber,
        int SlotId,
        long PresenceGeneration,
        long ActivationGeneration);

    /// <summary>
    /// A push stays current only with the same generation and its context, the same model object,
    /// id, sync id, entries and device name, the same connected connection object and device
    /// address, and an active presentation not being disposed.
    /// </summary>
    private bool IsCurrentPush(long pushGeneration)
    {
        var detailsModel = Model;
        var connection = wrenchConnectionService.Current;
        var device = connection?.Device;
        var pushContext = activePushContext;
        return Volatile.Read(in pushToWrenchGeneration) == pushGeneration &&
               pushContext != null &&
               ReferenceEquals(detailsModel, pushContext.Model) &&
               detailsModel?.Id == pushContext.TaskId &&
               detailsModel.SyncId == pushContext.SyncId &&
               (detailsModel.TorqueManagementDetails?.ExpectedTorqueEntries?.SequenceEqual(
                    pushContext.ExpectedTorqueEntries) ?? pushContext.ExpectedTorqueEntries.Count == 0) &&
               string.Equals(detailsModel.DeviceName, pushContext.DeviceName, StringComparison.Ordinal) &&
               ReferenceEquals(connection, pushContext.ConnectionSnapshot) &&
               connection?.State == SnapOnWrenchTaskConnectionState.Connected &&
               string.Equals(device?.Address, pushContext.ConnectionAddress, StringComparison.Ordinal) &&
               device?.AddressLong == pushContext.ConnectionAddressLong &&
               isBtePresentationActive &&
               !DisposeToken.IsCancellationRequested;
    }

    /// <summary>
    /// Matches by suffix, ignoring case.
    /// </summary>
    private static bool IsCtechbCategory(string? category) =>
        !string.IsNullOrWhiteSpace(category) &&
        category!.EndsWith("CTECHB", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Unparsable firmware never supports activation. Thresholds are 2.3.1 for CTECHB tools and
    /// 2.2.0 for others; a two-part version such as 2.3 compares below 2.3.1 because its missing
    /// build part counts as lower.
    /// </summary>
    private static bool SupportsPresetActivation(string? category, string? firmwareVersion)
    {
        if (!TryParseFirmwareVersion(firmwareVersion, out var version))
            return false;
        return IsCtechbCategory(category)
            ? version >= new Version(2, 3, 1)
            : version >= new Version(2, 2, 0);
    }

    /// <summary>
    /// Takes the first run of digits and dots, skipping leading letters, then trims dots and adds
    /// ".0" to a lone number. Example: "V2.3.1b" gives "2.3.1"; "R3" gives "3.0"; "1..2" fails to
    /// parse.
    /// </summary>
    private static bool TryParseFirmwareVersion(string? firmwareVersion, out Version? version)
    {
        version = null;
        if (string.IsNullOrWhiteSpace(firmwareVersion))
            return false;
        var raw = firmwareVersion!.Trim();
        var numericPrefix = new System.Text.StringBuilder(raw.Length);
        foreach (var character in raw)
        {
            if (char.IsDigit(character) || character == '.')
                numericPrefix.Append(character);
            else if (numericPrefix.Length > 0)
                break;
        }
        var candidate = numericPrefix.ToString().Trim('.');
        if (string.IsNullOrWhiteSpace(candidate))
            return false;
        if (candidate.All(it => it != '.'))
            candidate += ".0";
        return Version.TryParse(candidate, out version);
    }

    private sealed record ToolSnapshotReportContext(
        long TaskId,
        DeviceTaskDetailsModel? Model,
        string? ConnectionIdentity,
        long PublicationGeneration);

    /// <summary>
    /// Model, address and snapshot are all required here, unlike the report context.
    /// </summary>
    private sealed record CurrentConnectionToolSnapshot(
        long TaskId,
        DeviceTaskDetailsModel Model,
        string ConnectionIdentity,
        SnapOnWrenchSnapshot Snapshot);

    /// <summary>
    /// Success and failure both use Message; the Succeeded flag on the result tells them apart.
    /// </summary>
    private enum PushAttemptKind
    {
        Discarded,
        Message,
        EvictionOffer
    }

    /// <summary>
    /// Factory methods fix the shapes: Discarded carries nothing, Message a failure text, Success
    /// the written slot and updated slot list, Eviction the candidate to offer.
    /// </summary>
    private sealed record PushAttemptResult(
        PushAttemptKind Kind,
        string? ResultMessage,
        SnapOnWrenchEvictionCandidate? EvictionOffer,
        SnapOnWrenchSnapshot? Snapshot,
        string? PresetName,
        bool Succeeded = false,
        int? WrittenSlotId = null,
        IReadOnlyList<SnapOnWrenchPresetSlot>? Slots = null,
        bool RequiresNotice = false,
        string? Notice = null)
    {
        public static PushAttemptResult Discarded { get; } = new(PushAttemptKind.Discarded, null, null, null, null);

        public static PushAttemptResult Message(
            string message,
            SnapOnWrenchSnapshot? snapshot = null,
            string? presetName = null) =>
            new(PushAttemptKind.Message, message, null, snapshot, presetName);

        public static PushAttemptResult Success(
            string message,
            SnapOnWrenchSnapshot? snapshot = null,
            string? presetName = null,
            int? writtenSlotId = null,
            IReadOnlyList<SnapOnWrenchPresetSlot>? slots = null,
            bool requiresNotice = false,
            string? notice = null) =>
            new(PushAttemptKind.Message, message, null, snapshot, presetName,
                true, writtenSlotId, slots, requiresNotice, notice);

        public static PushAttemptResult Eviction(
            SnapOnWrenchEvictionCandidate offer, SnapOnWrenchSnapshot snapshot, string presetName) =>
            new(PushAttemptKind.EvictionOffer, null, offer, snapshot, presetName);

        /// <summary>
        /// EvictionOffer maps to None because RunPushStateMachineAsync handles it before
        /// converting.
        /// </summary>
        public PushFlowResult ToFlowResult() => Kind switch
        {
            PushAttemptKind.Discarded => PushFlowResult.None,
            PushAttemptKind.Message => PushFlowResult.Completed(
                ResultMessage,
                Succeeded,
                Snapshot,
                PresetName,
                WrittenSlotId,
                Slots,
                RequiresNotice,
                Notice),
            _ => PushFlowResult.None
        };
    }

    /// <summary>
    /// The outcome PushAsync acts on; a notice passed to Completed replaces the message, so only
    /// one text is ever shown.
    /// </summary>
    private readonly record struct PushFlowResult(
        string? Message,
        bool Succeeded,
        SnapOnWrenchSnapshot? Snapshot = null,
        string? PresetName = null,
        int? WrittenSlotId = null,
        IReadOnlyList<SnapOnWrenchPresetSlot>? Slots = null,
        bool RequiresNotice = false)
    {
        /// <summary>
        /// No message and not succeeded, so PushAsync finishes silently.
        /// </summary>
        public static PushFlowResult None { get; } = new(null, false, null, null, null);

        public static PushFlowResult Failed(string? message) =>
            new(message, false, null, null, null);

        public static PushFlowResult Completed(
            string? message,
            bool succeeded,
            SnapOnWrenchSnapshot? snapshot = null,
            string? presetName = null,
            int? writtenSlotId = null,
            IReadOnlyList<SnapOnWrenchPresetSlot>? slots = null,
            bool requiresNotice = false,
            string? notice = null) =>
            new(notice ?? message, succeeded, snapshot, presetName, writtenSlotId, slots, requiresNotice);
    }
}
