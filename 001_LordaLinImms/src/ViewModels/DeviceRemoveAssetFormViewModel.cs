/*
 * Backs a form for removing an asset from a device. SetParameter takes the device id, the removal
 * model and an owning removal view model, starts change monitoring on the model and registers this
 * form with the owner. The display and clear commands share one enabled flag and log an analytics
 * event. They then either pass the model to the owner's list methods through the data action
 * executor or clear a field. Save validates, stops when the model is invalid or unmodified,
 * removes the asset through the device action manager, and then asks the owner to close.
 */
using System.Reactive;
using System.Reactive.Subjects;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public sealed partial class DeviceRemoveAssetFormViewModel : LockableSaveButtonViewModelWithBackStack<DeviceRemoveAssetFormViewModel.Parameter>
{
    /// <summary>
    /// Enabled state shared by the four lockable commands; it starts true.
    /// </summary>
    readonly BehaviorSubject<bool> canExecuteCommands = new(true);
    private readonly IAnalyticsManager analyticsManager;
    private readonly IDataActionExecutor dataActionExecutor;
    private readonly IDeviceActionManager deviceActionManager;

    /// <summary>
    /// Assigned only in SetParameter, so SetParameter must run before any command that uses the
    /// owner.
    /// </summary>
    DeviceRemoveAssetViewModel deviceRemoveAssetViewModel;
    long deviceId;

    [Reactive]
    DeviceAssetRemoveModel model;

    [Reactive]
    string title;

    public ReactiveCommand<Unit, Unit> DisplayWarehousesCommand { get; }
    public ReactiveCommand<Unit, Unit> DisplayTransitionsCommand { get; }
    public ReactiveCommand<Unit, Unit> DisplayConditionCodesCommand { get; }
    public ReactiveCommand<Unit, Unit> DeleteUnInstallTimeCommand { get; }
    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<Unit, Unit> TryCloseCommand { get; }

    public DeviceRemoveAssetFormViewModel(
        IViewModelNavigator navigator,
        IEventBus eventBus,
        IAnalyticsManager analyticsManager,
        IDataActionExecutor dataActionExecutor,
        IDeviceActionManager deviceActionManager)
        : base(navigator, eventBus)
    {
        this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.deviceActionManager = deviceActionManager ?? throw new ArgumentNullException(nameof(deviceActionManager));

        DisplayWarehousesCommand = LockableReactiveCommand.CreateFromLockableTask(DoDisplayWarehousesAsync, canExecuteCommands);
        DisplayTransitionsCommand = LockableReactiveCommand.CreateFromLockableTask(DoDisplayTransitionsAsync, canExecuteCommands);
        DisplayConditionCodesCommand = LockableReactiveCommand.CreateFromLockableTask(DoDisplayConditionCodesAsync, canExecuteCommands);
        DeleteUnInstallTimeCommand = LockableReactiveCommand.CreateFromLockableTask(DoDeleteUnInstallTimeAsync, canExecuteCommands);

        // Save and close use the synchronizing decorator rather than canExecuteCommands, so the
        // shared flag does not gate them.
        SaveCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(DoSaveAsync));
        TryCloseCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(DoTryCloseAsync));
    }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);

        deviceId = parameter.DeviceId;
        Model = parameter.Model;
        // Monitoring begins once the model is assigned; DoSaveAsync later writes nothing when
        // Model.IsModified is false.
        Model.StartChangeMonitoring();
        deviceRemoveAssetViewModel = parameter.DeviceRemoveAssetViewModel;
        // Back-reference so the owner can reach this form.
        deviceRemoveAssetViewModel.DeviceRemoveAssetFormViewModel = this;
        Title = Model.ResolveTitle();
    }

    async Task DoSaveAsync(CancellationToken ct = default)
    {
        await analyticsManager.Add(
            type: GetType(),
            eventName: "AssetUpdateFormViewSave",
            methodName: nameof(DoSaveAsync),
            eventProperties: AnalyticsEventProperties.WithId(Model.Asset?.SyncId, "SyncId"));

        // Errors are cleared before validating, so only current problems remain. Any validation
        // error, or an unmodified model, ends the save with no removal and no close request.
        Model.ResetErrors();
        if (Model.ValidateModel().Any() || !Model.IsModified)
        {
            return;
        }

        // The device id comes from SetParameter, and the model carries the user's edits.
        await deviceActionManager.RemoveAsset(deviceId, Model, ct);

        // Passes overrideCheck true after a successful removal, whereas DoTryCloseAsync passes
        // false and leaves the dirty decision to the owner.
        await CloseIfNotDirty(overrideCheck: true, ct);
    }

    Task DoTryCloseAsync(CancellationToken ct = default) 
        => CloseIfNotDirty(overrideCheck: false, ct);

    async Task DoDisplayWarehousesAsync(CancellationToken ct = default)
    {
        await analyticsManager.Add(
            type: GetType(),
            eventName: "DeviceRemoveAssetFormViewShowWarehouses",
            eventProperties: AnalyticsEventProperties.WithId(Model.Asset?.SyncId, "SyncId"));

        // The executor supplies the data context dc and its own token ct2 to the lambda; ct goes
        // only to Run. The owner receives the form's Model.
        await dataActionExecutor.Run((dc, ct2) => deviceRemoveAssetViewModel.ShowWarehousesListAsync(dc, Model, ct2), ct);
    }

    async Task DoDisplayTransitionsAsync(CancellationToken ct = default)
    {
        await analyticsManager.Add(
            type: GetType(),
            eventName: "DeviceRemoveAssetFormViewShowTransitions");

        await dataActionExecutor.Run((dc, ct2) => deviceRemoveAssetViewModel.ShowTransitionsListAsync(dc, Model, ct2), ct);
    }

    async Task DoDisplayConditionCodesAsync(CancellationToken ct = default)
    {
        await analyticsManager.Add(
            type: GetType(),
            eventName: "DeviceRemoveAssetFormViewShowConditionCodes");

        await dataActionExecutor.Run((dc, ct2) => deviceRemoveAssetViewModel.ShowAssetConditionCodesListAsync(dc, Model, ct2), ct);
    }

    async Task DoDeleteUnInstallTimeAsync(CancellationToken ct = default)
    {
        await analyticsManager.Add(
            type: GetType(),
            eventName: "DeviceRemoveAssetFormViewDeleteUnInstallTime");

        // Only the field is cleared here; nothing is stored until SaveCommand runs.
        Model.UnInstallTime = null;
    }

    async Task CloseIfNotDirty(bool overrideCheck, CancellationToken ct)
    {
        await analyticsManager.Add(
            type: GetType(),
            eventName: "DeviceRemoveAssetFormViewTryClose");

        // Both save and close end here, so the owner decides whether the form actually closes.
        await deviceRemoveAssetViewModel.CloseIfNotDirty(overrideCheck: overrideCheck, ct: ct);
    }

    public sealed class Parameter : ViewModelBackStackParameter
    {
        public long DeviceId { get; set; }

        /// <summary>
        /// Init-only, like DeviceRemoveAssetViewModel, while DeviceId stays settable.
        /// </summary>
        public DeviceAssetRemoveModel Model { get; init; }

        public DeviceRemoveAssetViewModel DeviceRemoveAssetViewModel { get; init; }
    }
}
