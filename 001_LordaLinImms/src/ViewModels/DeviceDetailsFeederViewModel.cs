/*
 * Loads a feeder model for one device and offers six commands over it: four open the details view
 * of the from or to device or termination, and two record an update on a termination transition
 * and then reload. RefreshAsync fills Model through GetDeviceFeederModelAction, but only while a
 * user session is active, so DeviceId must be set before it runs. Each command is enabled only
 * when the shared canExecuteCommands gate is true and its own condition on Model holds;
 * SetCanExecuteCommands lets an outside subject drive that shared gate. BackStack,
 * OnDeviceSynchronized and IsDrawingOwnedDeviceDetails are handed unchanged to every details view
 * opened from here.
 */
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public partial class DeviceDetailsFeederViewModel : ViewModel, IRefreshableViewModel, IDataLoadTimeoutViewModel
{
    private readonly IDataActionExecutor dataActionExecutor;
    private readonly IViewModelNavigator navigator;
    private readonly IDeviceActionManager deviceActionManager;
    private readonly IHasUserSession hasUserSession;
    private readonly IAnalyticsManager analyticsManager;

    /// <summary>
    /// The generated property raises change notifications; no code in this class reads or sets it.
    /// </summary>
    [Reactive]
    public partial bool DataLoadTimedOut { get; set; }

    /// <summary>
    /// Read by RefreshAsync to choose which device's feeder model is loaded.
    /// </summary>
    public long DeviceId { get; set; }
    /// <summary>
    /// These three values are copied into the Parameter that ShowDeviceDetailsAsync passes to each
    /// details view opened from here.
    /// </summary>
    public IImmutableStack<ViewModelBackStackEntry>? BackStack { get; set; }
    public Action<long>? OnDeviceSynchronized { get; set; }
    public bool IsDrawingOwnedDeviceDetails { get; set; }

    /// <summary>
    /// Every command condition watches members of this model, so assigning a new model re-evaluates
    /// whether each command is enabled.
    /// </summary>
    [Reactive]
    public partial DeviceFeederModel Model { get; set; }

    public static string LoadingText => AppResources.LoadingColonTerminationStatus;

    public ReactiveCommand<Unit, Unit> ShowFromDeviceDetailsCommand { get; }
    public ReactiveCommand<Unit, Unit> ShowFromTerminationDetailsCommand { get; }
    public ReactiveCommand<Unit, Unit> ShowToDeviceDetailsCommand { get; }
    public ReactiveCommand<Unit, Unit> ShowToTerminationDetailsCommand { get; }

    public ReactiveCommand<Unit, Unit> PerformFromTerminationTransitionCommand { get; }
    public ReactiveCommand<Unit, Unit> PerformToTerminationTransitionCommand { get; }

    /// <summary>
    /// Held by each command built in the constructor; SetCanExecuteCommands forwards the values of
    /// a later subject into it, so the commands follow that subject.
    /// </summary>
    private BehaviorSubject<bool> canExecuteCommands = new(true);

    /// <summary>
    /// Holds the one forwarding subscription, so a later SetCanExecuteCommands call can end it
    /// before forwarding from a new subject.
    /// </summary>
    private IDisposable? canExecuteCommandsSubscription;

    public DeviceDetailsFeederViewModel(
        IDataActionExecutor dataActionExecutor,
        IViewModelNavigator navigator,
        IDeviceActionManager deviceActionManager,
        IHasUserSession hasUserSession,
        IAnalyticsManager analyticsManager)
    {
        // Each dependency is required; a null argument throws at construction.
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
        this.deviceActionManager = deviceActionManager ?? throw new ArgumentNullException(nameof(deviceActionManager));
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));

        // WhenAny yields an observed change, so the condition reads fromDevice.Value; the command
        // runs only while the gate is true and FromDevice is non-null. ObserveOn moves enablement
        // changes to the UI thread.
        ShowFromDeviceDetailsCommand = LockableReactiveCommand.CreateFromLockableTask(
            ShowFromDeviceDetailsAsync,
            canExecuteCommands,
            this
                .WhenAny(vm => vm.Model.FromDevice, fromDevice => fromDevice.Value is not null)
                .ObserveOn(RxApp.MainThreadScheduler));

        ShowFromTerminationDetailsCommand = LockableReactiveCommand.CreateFromLockableTask(
            ShowFromTerminationDetailsAsync,
            canExecuteCommands,
            this
                .WhenAny(vm => vm.Model.FromTermination, fromTermination => fromTermination.Value is not null)
                .ObserveOn(RxApp.MainThreadScheduler));

        ShowToDeviceDetailsCommand = LockableReactiveCommand.CreateFromLockableTask(
            ShowToDeviceDetailsAsync,
            canExecuteCommands,
            this
                .WhenAny(vm => vm.Model.ToDevice, toDevice => toDevice.Value is not null)
                .ObserveOn(RxApp.MainThreadScheduler));

        ShowToTerminationDetailsCommand = LockableReactiveCommand.CreateFromLockableTask(
            ShowToTerminationDetailsAsync,
            canExecuteCommands,
            this
                .WhenAny(vm => vm.Model.ToTermination, toTermination => toTermination.Value is not null)
                .ObserveOn(RxApp.MainThreadScheduler));

        // All three values must agree: for example, with FromTermination set but
        // FromTerminationTransition null, or CanCreateUpdate false, the command stays disabled.
        PerformFromTerminationTransitionCommand = LockableReactiveCommand.CreateFromLockableTask(
            PerformFromTerminationTransitionAsync,
            canExecuteCommands,
            this.WhenAnyValue(
                vm => vm.Model.FromTermination,
                vm => vm.Model.FromTerminationTransition,
                vm => vm.Model.CanCreateUpdate,
                (fromTermination, fromTerminationTransition, canCreateUpdate) =>
                    fromTermination is not null &&
                    fromTerminationTransition is not null &&
                    canCreateUpdate)
                .ObserveOn(RxApp.MainThreadScheduler));

        PerformToTerminationTransitionCommand = LockableReactiveCommand.CreateFromLockableTask(
            PerformToTerminationTransitionAsync,
            canExecuteCommands,
            this.WhenAnyValue(
                vm => vm.Model.ToTermination,
                vm => vm.Model.ToTerminationTransition,
                vm => vm.Model.CanCreateUpdate,
                (toTermination, toTerminationTransition, canCreateUpdate) =>
                    toTermination is not null &&
                    toTerminationTransition is not null &&
                    canCreateUpdate)
                .ObserveOn(RxApp.MainThreadScheduler));
    }

    public async Task RefreshAsync(DataContext dc, CancellationToken ct = default)
    {
        // Without an active session, Model is left as it was and nothing is loaded.
        if (!hasUserSession.HasActiveUserSession(Logging.GetLogger(GetType())))
        {
            return;
        }

        var action = new GetDeviceFeederModelAction
        {
            HasUserSession = hasUserSession,
            DeviceId = DeviceId,
            UserId = hasUserSession.UserSession!.UserId
        };

        // This assignment re-evaluates every command condition through the Model change
        // notification.
        Model = await action.Execute(dc, ct);
    }

    /// <summary>
    /// The commands keep the subject they were built with and are not rebuilt here; the values of
    /// the supplied subject are forwarded into it instead.
    /// </summary>
    public void SetCanExecuteCommands(BehaviorSubject<bool> canExecute)
    {
        // Ends the previous forwarding first, so two sources never push into the shared gate at
        // once.
        canExecuteCommandsSubscription?.Dispose();
        // A BehaviorSubject replays its current value to a new subscriber, so the gate takes the
        // new subject's value at once.
        canExecuteCommandsSubscription = canExecute.Subscribe(value => canExecuteCommands.OnNext(value));
    }

    private async Task PerformFromTerminationTransitionAsync(CancellationToken ct = default)
    {
        // The analytics event is awaited before the cancellation check, so it is recorded even
        // when the token is already cancelled. The nested WithId calls add the transition's SyncId
        // and then the termination's.
        await analyticsManager.Add(
            GetType(),
            "DeviceDetailsFeederViewPerformFromTerminationTransition",
            nameof(PerformFromTerminationTransitionAsync),
            AnalyticsEventProperties.WithId(
                AnalyticsEventProperties.WithId(Model.FromTerminationTransition?.SyncId, nameof(Model.FromTerminationTransition)), Model.FromTermination?.SyncId, nameof(Model.FromTermination)));

        ct.ThrowIfCancellationRequested();

        // Locals fix which termination and transition are used across the awaits below. The null
        // check repeats the command condition because Model can change between enablement and
        // execution.
        var fromTermination = Model.FromTermination;
        var fromTerminationTransition = Model.FromTerminationTransition;

        if (fromTermination is not null && fromTerminationTransition is not null)
        {
            var updateModel = new DeviceUpdateModel
            {
                DeviceId = fromTermination.Id,
                TransitionId = fromTerminationTransition.Id,
                IsBackdatingEnabled = hasUserSession.IsBackdatingEnabled(),
                EffectiveTime = hasUserSession.GetLastUsedEffectiveTime()
            };

            // DuplicateViewModelPolicy.Allow lets another view model of the same type be presented
            // even if one is already shown.
            var updateOptions = ViewPresenterOptionsProvider.GetOptions(null, null, DuplicateViewModelPolicy.Allow);

            await deviceActionManager.CreateDeviceUpdate(updateModel, null, updateOptions, ct);
            // Reloading after the update brings Model, and so the command conditions, in line with
            // the new state.
            await dataActionExecutor.Run(RefreshAsync, ct);
        }
    }

    private async Task PerformToTerminationTransitionAsync(CancellationToken ct = default)
    {
        await analyticsManager.Add(
            GetType(),
            "DeviceDetailsFeederViewPerformToTerminationTransition",
            nameof(PerformToTerminationTransitionAsync),
            AnalyticsEventProperties.WithId(
                AnalyticsEventProperties.WithId(Model.ToTermination?.SyncId, nameof(Model.ToTermination)),
                Model.ToTerminationTransition?.SyncId, nameof(Model.ToTerminationTransition)));

        ct.ThrowIfCancellationRequested();

        var toTermination = Model.ToTermination;
        var toTerminationTransition = Model.ToTerminationTransition;

        if (toTermination is not null && toTerminationTransition is not null)
        {
            var updateModel = new DeviceUpdateModel
            {
                DeviceId = toTermination.Id,
                TransitionId = toTerminationTransition.Id,
                IsBackdatingEnabled = hasUserSession.IsBackdatingEnabled(),
                EffectiveTime = hasUserSession.GetLastUsedEffectiveTime()
            };

            var updateOptions = ViewPresenterOptionsProvider.GetOptions(null, null, DuplicateViewModelPolicy.Allow);

            await deviceActionManager.CreateDeviceUpdate(updateModel, null, updateOptions, ct);
            // The lambda forwards both arguments, which matches passing the RefreshAsync method
            // group as the from-side method does.
            await dataActionExecutor.Run((dc, token) => RefreshAsync(dc, token), ct);
        }
    }

    private async Task ShowFromDeviceDetailsAsync(CancellationToken ct = default)
    {
        // Model.FromDevice is used without a null check; the command only becomes enabled once it
        // is non-null.
        await analyticsManager.Add(
            GetType(),
            "DeviceDetailsFeederViewShowFromDeviceDetails",
            nameof(ShowFromDeviceDetailsAsync),
            AnalyticsEventProperties.WithId(Model.FromDevice.SyncId, nameof(Model.FromDevice)));

        // Navigation goes through ShowDeviceDetailsAsync with the selected device's Id.
        await ShowDeviceDetailsAsync(Model.FromDevice.Id, ct);
    }

    private async Task ShowFromTerminationDetailsAsync(CancellationToken ct = default)
    {
        await analyticsManager.Add(
            GetType(),
            "DeviceDetailsFeederViewShowFromTerminationDetails",
            nameof(ShowFromTerminationDetailsAsync),
            AnalyticsEventProperties.WithId(Model.FromTermination.SyncId, nameof(Model.FromTermination)));

        // A termination is opened with the same device details view, keyed by its Id.
        await ShowDeviceDetailsAsync(Model.FromTermination.Id, ct);
    }

    private async Task ShowToDeviceDetailsAsync(CancellationToken ct = default)
    {
        await analyticsManager.Add(
            GetType(),
            "DeviceDetailsFeederViewShowToDeviceDetails",
            nameof(ShowToDeviceDetailsAsync),
            AnalyticsEventProperties.WithId(Model.ToDevice.SyncId, nameof(Model.ToDevice)));

        await ShowDeviceDetailsAsync(Model.ToDevice.Id, ct);
    }

    private async Task ShowToTerminationDetailsAsync(CancellationToken ct = default)
    {
        await analyticsManager.Add(
            GetType(),
            "DeviceDetailsFeederViewShowToTerminationDetails",
            nameof(ShowToTerminationDetailsAsync),
            AnalyticsEventProperties.WithId(Model.ToTermination.SyncId, nameof(Model.ToTermination)));

        await ShowDeviceDetailsAsync(Model.ToTermination.Id, ct);
    }

    /// <summary>
    /// Shared by all four Show methods. It returns the navigation task directly, so the caller's
    /// await sees its completion and any exception.
    /// </summary>
    private Task ShowDeviceDetailsAsync(long deviceId, CancellationToken ct)
    {
        // EntityId selects the device to show, while the other members carry this view's
        // navigation context forward.
        var parameter = new DeviceDetailsContainerViewModel.Parameter
        {
            BackStack = BackStack,
            EntityId = deviceId,
            OnDeviceSynchronized = OnDeviceSynchronized,
            IsDrawingOwnedDeviceDetails = IsDrawingOwnedDeviceDetails
        };

        // These options match the ones used for device updates, including
        // DuplicateViewModelPolicy.Allow.
        var options = ViewPresenterOptionsProvider.GetOptions(null, null, DuplicateViewModelPolicy.Allow);

        return navigator.Navigate<DeviceDetailsContainerViewModel, DeviceDetailsContainerViewModel.Parameter>(
            parameter,
            options,
            ct);
    }
}
