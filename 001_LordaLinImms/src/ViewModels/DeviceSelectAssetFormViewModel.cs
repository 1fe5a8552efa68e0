/*
 * Drives a form for choosing an asset to install on a device. SetParameter supplies a
 * change-monitored model and a parent selection view model, and the form registers itself on that
 * parent. The asset and transition list commands run through the data action executor and hand the
 * work to the parent. Saving validates the model and checks for device-bound attribute values that
 * installing the asset would overwrite. It asks the user whether to continue, then selects the
 * asset through the device action manager and asks the parent to close. Every command first
 * records an analytics event, and SetParameter must run before any command because they
 * dereference the parent with the null-forgiving operator.
 */
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.ViewModels;

public partial class DeviceSelectAssetFormViewModel : LockableSaveButtonViewModelWithBackStack<DeviceSelectAssetFormViewModel.Parameter>
{
    private readonly IAnalyticsManager analyticsManager;
    private readonly IDataActionExecutor dataActionExecutor;
    private readonly IDeviceActionManager deviceActionManager;

    /// <summary>
    /// One subject serves as the can-execute source for all three lockable commands; it starts true
    /// and nothing in this class changes it.
    /// </summary>
    private readonly BehaviorSubject<bool> canExecuteCommands = new(true);

    private DeviceSelectAssetViewModel? deviceSelectAssetViewModel;

    private long deviceId;

    [Reactive]
    private DeviceAssetSelectModel model;

    [Reactive]
    private string title;

    public DeviceSelectAssetFormViewModel(
        IViewModelNavigator navigator,
        IEventBus eventBus,
        IAnalyticsManager analyticsManager,
        IDataActionExecutor dataActionExecutor,
        IDeviceActionManager deviceActionManager
    ) : base(navigator, eventBus)
    {
        this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.deviceActionManager = deviceActionManager ?? throw new ArgumentNullException(nameof(deviceActionManager));

        DisplayAssetsCommand = LockableReactiveCommand.CreateFromLockableTask(DoDisplayAssetsAsync, canExecuteCommands);

        DisplayTransitionsCommand = LockableReactiveCommand.CreateFromLockableTask(DoDisplayTransitionsAsync, canExecuteCommands);

        DeleteInstallTimeCommand = LockableReactiveCommand.CreateFromLockableTask(DoDeleteInstallTimeAsync, canExecuteCommands);

        // Save and close are built with plain ReactiveCommand over SynchronizedTaskNoWait, so they
        // are not gated by canExecuteCommands.
        SaveCommand = ReactiveCommand.CreateFromTask(
            FuncDecorator.SynchronizedTaskNoWait(DoSaveAsync)
        );

        TryCloseCommand = ReactiveCommand.CreateFromTask(
            FuncDecorator.SynchronizedTaskNoWait(DoTryCloseAsync)
        );
    }

    public ReactiveCommand<Unit, Unit> DisplayAssetsCommand { get; }
    public ReactiveCommand<Unit, Unit> DisplayTransitionsCommand { get; }
    public ReactiveCommand<Unit, Unit> DeleteInstallTimeCommand { get; }
    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<Unit, Unit> TryCloseCommand { get; }

    public sealed class Parameter : ViewModelBackStackParameter
    {
        public long DeviceId { get; set; }
        public DeviceAssetSelectModel Model { get; init; }
        public DeviceSelectAssetViewModel DeviceSelectAssetViewModel { get; init; }
    }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);

        Title = AppResources.SelectAsset;
        this.deviceId = parameter.DeviceId;
        Model = parameter.Model;
        // Monitoring starts when the model is handed over, so the IsModified check in DoSaveAsync
        // can reflect edits made in this form.
        Model.StartChangeMonitoring();
        this.deviceSelectAssetViewModel = parameter.DeviceSelectAssetViewModel;
        // The back-reference lets the parent reach this form; the parent field is assigned first
        // because every command and the close path call into it.
        this.deviceSelectAssetViewModel.DeviceSelectAssetFormViewModel = this;
    }

    private async Task DoDisplayAssetsAsync(CancellationToken ct = default)
    {
        await analyticsManager.Add(GetType(), "DeviceSelectAssetFormViewShowAssets");

        await dataActionExecutor.Run((dc, ct2) => deviceSelectAssetViewModel!.ShowAvailableSelectableAssetsAsync(dc, Model, ct2), ct);
    }

    private async Task DoDisplayTransitionsAsync(CancellationToken ct = default)
    {
        await analyticsManager.Add(GetType(), "DeviceSelectAssetFormViewShowTransitions");

        await dataActionExecutor.Run((dc, ct2) => deviceSelectAssetViewModel!.ShowTransitionsListAsync(dc, Model, ct2), ct);
    }

    private async Task DoDeleteInstallTimeAsync(CancellationToken ct = default)
    {
        await analyticsManager.Add(GetType(), "DeviceSelectAssetFormViewDeleteInstallTime");

        // Only the model value is cleared here; nothing reaches the device until Save runs.
        Model.InstallTime = null;
    }

    private async Task DoSaveAsync(CancellationToken ct = default)
    {
        await analyticsManager.Add(GetType(), "DeviceSelectAssetFormViewSave");

        // Earlier errors are cleared first, so only the errors from this validation remain on the
        // model.
        Model.ResetErrors();

        // Save ends silently if validation yields any error or the model is unchanged.
        if (Model.ValidateModel().Any() || !Model.IsModified)
        {
            return;
        }

        var getDeviceBoundAttributesModelAction = new GetDeviceBoundAttributesModelAction
        {
            DeviceId = deviceId,
            AssetId = Model.Asset?.Id ?? 0,
            IncludeAssetData = true, IncludeDeviceData = true
        };

        var deviceBoundAttributesModel = await dataActionExecutor.Run(getDeviceBoundAttributesModelAction, ct);

        var existingValues = deviceBoundAttributesModel.AttributesToOverwrite();

        // A null result means no bound attribute would be overwritten, so the confirmation prompt
        // is skipped.
        if (existingValues != null)
        {
            var parameter = DeviceBoundAttributesModel.GetAssetInstallBoundValuesMessageParameter(string.Format(AppResources.YouAreTryingToInstallTheAsset, Model.Asset?.Model?.Type?.Name ?? string.Empty, existingValues));

            var shouldContinue = await Navigator.NavigateMessage(parameter, null, ct);

            // A null navigation result leaves the model untouched, while a false answer removes
            // the asset; neither path saves or closes.
            if (shouldContinue == null)
            {
                return;
            }

            if (await shouldContinue.Result == false)
            {
                Model.RemoveAsset();
                return;
            }
        }

        await deviceActionManager.SelectAsset(deviceId, Model, ct);

        // Save passes true for overrideCheck, whereas TryClose passes false, so only a completed
        // save overrides the parent's dirty check.
        await CloseIfNotDirty(true, ct);
    }

    private Task DoTryCloseAsync(CancellationToken ct = default)
    {
        return CloseIfNotDirty(false, ct);
    }

    private async Task CloseIfNotDirty(bool overrideCheck, CancellationToken ct)
    {
        await analyticsManager.Add(GetType(), "DeviceSelectAssetFormViewTryClose");

        // This class always passes null as the first argument.
        await deviceSelectAssetViewModel!.CloseIfNotDirty(null, overrideCheck, ct);
    }
}
