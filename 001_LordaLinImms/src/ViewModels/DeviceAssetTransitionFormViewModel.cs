/*
 * Drives a form that records an install or uninstall transition between a device and an asset.
 * SetParameter must run before any command, because it supplies the Model and the parent
 * DeviceAssetTransitionViewModel that every handler dereferences. Each picker command logs an
 * analytics event and hands the list display to that parent. Saving sanitizes and validates the
 * model inside a data action, asks the user to confirm when device and asset bound attributes
 * disagree, and warns about active warranties. It then either returns the model to the parent or
 * creates a device-asset update, and asks the parent to close.
 */
using FluentValidation;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Linq;
using System.Text.Json.Serialization;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.ViewModels;

public partial class DeviceAssetTransitionFormViewModel : LockableSaveButtonViewModelWithBackStack<DeviceAssetTransitionFormViewModel.Parameter>
{

    #region Fields

    readonly IDeviceActionManager deviceActionManager;
    readonly IDataActionExecutor dataActionExecutor;
    readonly IAnalyticsManager analyticsManager;
    readonly IMessagePresenter messagePresenter;

    /// <summary>
    /// Parent view model shared by all handlers for showing lists, returning results and closing;
    /// it stays unset until SetParameter assigns it.
    /// </summary>
    DeviceAssetTransitionViewModel deviceAssetTransitionViewModel;

    [Reactive]
    public partial DeviceAssetTransitionModel Model { get; set; } = null!;

    [Reactive]
    public partial bool HasRestrictedFields { get; set; } = default!;

    [Reactive]
    public partial bool ShouldDisplayBackIcon { get; set; } = default!;

    [Reactive]
    public partial bool HasBlockingTransitionMessage { get; set; } = default!;

    [Reactive]
    public partial string BlockingTransitionMessage { get; set; } = default!;

    #endregion

    #region Properties

    public ICustomFieldFileManager CustomFieldFileManager { get; }
    public ITimeZoneOffsetProvider TimeZoneOffsetProvider { get; }
    public IAutoCompleteProvider AutoCompleteProvider { get; }

    /// <summary>
    /// Formats the resource with the lower-cased system element name; SetBlockingTransitionMessage
    /// includes it only when HasRestrictedFields is true.
    /// </summary>
    public string RestrictedFieldsText => string.Format(AppResources.EntityCannotBeUpdated, AppResources.SystemElement.ToLowerInvariant());
    #endregion

    #region Commands

    public ReactiveCommand<bool, Unit> UnInstallationSwitchChangedCommand { get; }
    public ReactiveCommand<Unit, Unit> DisplayUnInstallWarehouseListCommand { get; }
    public ReactiveCommand<Unit, Unit> DisplayUnInstallAssetTransitionListCommand { get; }
    public ReactiveCommand<Unit, Unit> DisplayUnInstallConditionCodeListCommand { get; }
    public ReactiveCommand<Unit, Unit> DisplayInstallAssetListCommand { get; }
    public ReactiveCommand<Unit, Unit> DisplayInstallAssetTransitionListCommand { get; }
    public ReactiveCommand<Unit, Unit> DisplayTargetStateReasonsListCommand { get; }
    public ReactiveCommand<Unit, Unit> DeleteExpectedReleaseDateCommand { get; }
    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseIfNotDirtyCommand { get; }

    #endregion

    #region Constructors

    public DeviceAssetTransitionFormViewModel(IViewModelNavigator navigator,
        ICustomFieldFileManager customFieldFileManager,
        ITimeZoneOffsetProvider timeZoneOffsetProvider,
        IAutoCompleteProvider autoCompleteProvider,
        IDeviceActionManager deviceActionManager,
        IDataActionExecutor dataActionExecutor,
        IAnalyticsManager analyticsManager,
        IMessagePresenter messagePresenter,
        IEventBus eventBus)
        : base(navigator, eventBus)
    {
        CustomFieldFileManager = customFieldFileManager ?? throw new ArgumentNullException(nameof(customFieldFileManager));
        TimeZoneOffsetProvider = timeZoneOffsetProvider ?? throw new ArgumentNullException(nameof(timeZoneOffsetProvider));
        AutoCompleteProvider = autoCompleteProvider ?? throw new ArgumentNullException(nameof(autoCompleteProvider));

        this.deviceActionManager = deviceActionManager ?? throw new ArgumentNullException(nameof(deviceActionManager));
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));
        this.messagePresenter = messagePresenter ?? throw new ArgumentNullException(nameof(messagePresenter));

        // The switch, date-clear, save and close commands use plain ReactiveCommand, while the
        // list pickers below are built through LockableReactiveCommand.
        UnInstallationSwitchChangedCommand = ReactiveCommand.Create<bool>(HandleUnInstallationSwitchChanged);

        DisplayUnInstallWarehouseListCommand = LockableReactiveCommand.Create(DisplayUnInstallWarehouseList);
        DisplayUnInstallAssetTransitionListCommand = LockableReactiveCommand.Create(DisplayUnInstallAssetTransitionList);
        DisplayUnInstallConditionCodeListCommand = LockableReactiveCommand.Create(DisplayUnInstallConditionCodeList);
        DisplayInstallAssetListCommand = LockableReactiveCommand.CreateFromTask(DoDisplayInstallAssetListAsync);
        DisplayInstallAssetTransitionListCommand = LockableReactiveCommand.Create(DisplayInstallAssetTransitionList);
        DisplayTargetStateReasonsListCommand = LockableReactiveCommand.Create(DisplayTargetStateReasonsList);
        DeleteExpectedReleaseDateCommand = ReactiveCommand.Create(DeleteExpectedReleaseDate);
        // Save and close are each wrapped once here, so every execution of either command goes
        // through the same FuncDecorator wrapper instance.
        SaveCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(PerformTransitionAsync));
        CloseIfNotDirtyCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(CloseIfNotDirty));
    }

    #endregion

    #region Methods

    /// <summary>
    /// The order matters: HasRestrictedFields must be assigned before SetBlockingTransitionMessage,
    /// because that method reads it to build the message.
    /// </summary>
    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);

        Model = parameter.Model;
        deviceAssetTransitionViewModel = parameter.DeviceAssetTransitionViewModel;

        // A model without a custom fields model counts as having no restricted fields.
        HasRestrictedFields = Model.CustomFieldsModel?.HasRestrictedFields ?? false;

        SetBlockingTransitionMessage();

        // The back icon shows when either flag is set; for example, CanGoBack false with
        // SkipDataCreation true still shows it.
        ShouldDisplayBackIcon = parameter.DeviceAssetTransitionViewModel.CanGoBack || parameter.DeviceAssetTransitionViewModel.SkipDataCreation;
    }

    void HandleUnInstallationSwitchChanged(bool isOn)
    {
        Model.SetIsUninstallSelected(isOn);
    }

    /// <summary>
    /// Joins the non-blank parts with newlines. If the fields are restricted and the dependency
    /// message is "X", the result is two lines. If both parts are blank it is an empty string and
    /// HasBlockingTransitionMessage becomes false. The model is then told to refresh the UI either
    /// way.
    /// </summary>
    void SetBlockingTransitionMessage()
    {
        BlockingTransitionMessage = string.Join(Environment.NewLine, new[]
        {
            HasRestrictedFields ? RestrictedFieldsText : null,
            Model?.TransitionStatusDependencyMessage
        }.Where(it => !string.IsNullOrWhiteSpace(it)));

        HasBlockingTransitionMessage = !string.IsNullOrWhiteSpace(BlockingTransitionMessage);
        Model?.SetNeedsUiRefresh();
    }

    void DisplayUnInstallWarehouseList()
    {
        // The analytics call is fire-and-forget, and a missing model or device passes a null id
        // instead of throwing.
        analyticsManager.Add(GetType(), "DeviceAssetTransitionFormViewDisplayUnInstallWarehouses", nameof(DisplayUnInstallWarehouseList), AnalyticsEventProperties.WithId(Model?.Device?.SyncId, "SyncId")).RunAndForget();

        // RunAndForget lets the command complete at once, without waiting for the warehouse list
        // to close.
        deviceAssetTransitionViewModel.ShowWarehouseLocationsAsync(Model).RunAndForget();
    }

    void DisplayUnInstallAssetTransitionList()
    {
        analyticsManager.Add(GetType(), "DeviceAssetTransitionFormViewDisplayUnInstallAssetTransitionsList", nameof(DisplayUnInstallAssetTransitionList), AnalyticsEventProperties.WithId(Model?.Device?.SyncId, "Device").WithId(Model?.Asset?.SyncId, "Asset")).RunAndForget();

        deviceAssetTransitionViewModel.ShowAssetTransitionsAsync(Model, isInstall: false).RunAndForget();
    }

    void DisplayUnInstallConditionCodeList()
    {
        analyticsManager.Add(GetType(), "DeviceAssetTransitionFormViewDisplayUnInstallConditionCodesList", nameof(DisplayUnInstallConditionCodeList), AnalyticsEventProperties.WithId(Model?.Device?.SyncId, "Device").WithId(Model?.Asset?.SyncId, "Asset")).RunAndForget();

        deviceAssetTransitionViewModel.ShowConditionCodesAsync(Model).RunAndForget();
    }

    /// <summary>
    /// Unlike the other pickers, this returns the task, so the command stays executing until
    /// ShowAssetsAsync finishes. It forwards DisposeToken, not the command's ct.
    /// </summary>
    Task DoDisplayInstallAssetListAsync(CancellationToken ct)
    {
        analyticsManager.Add(GetType(), "DeviceAssetTransitionFormViewDisplayInstallAssetList", nameof(DoDisplayInstallAssetListAsync), AnalyticsEventProperties.WithId(Model?.Device?.SyncId, "Device").WithId(Model?.Asset?.SyncId, "Asset")).RunAndForget();

        return deviceAssetTransitionViewModel.ShowAssetsAsync(Model, DisposeToken);
    }

    void DisplayInstallAssetTransitionList()
    {
        analyticsManager.Add(GetType(), "DeviceAssetTransitionFormViewDisplayInstallAssetTransitionList", nameof(DisplayInstallAssetTransitionList), AnalyticsEventProperties.WithId(Model?.Device?.SyncId, "Device").WithId(Model?.Asset?.SyncId, "Asset")).RunAndForget();

        deviceAssetTransitionViewModel.ShowAssetTransitionsAsync(Model, isInstall: true).RunAndForget();
    }

    void DisplayTargetStateReasonsList()
    {
        analyticsManager.Add(GetType(), "DeviceAssetTransitionFormViewDisplayTargetStateReasonsList", nameof(DisplayTargetStateReasonsList), AnalyticsEventProperties.WithId(Model?.Device?.SyncId, "Device").WithId(Model?.Asset?.SyncId, "Asset")).RunAndForget();

        deviceAssetTransitionViewModel.ShowTargetStateReasonsAsync(Model).RunAndForget();
    }

    void DeleteExpectedReleaseDate()
    {
        // Model is dereferenced without a null check here, so this command requires SetParameter
        // to have run; Device and Asset may still be null.
        analyticsManager.Add(GetType(), "DeviceAssetTransitionFormViewDeleteExpectedReleaseDate", nameof(DeleteExpectedReleaseDate),
            AnalyticsEventProperties.WithId(Model.Device?.SyncId, "Device")
            .WithId(Model.Asset?.SyncId, "Asset")
            .WithProperty("ExpectedReleaseDateName", Model.ExpectedReleaseDateName)).RunAndForget();

        // Setting the date to null clears it; nothing else about the model is changed.
        Model.ExpectedReleaseDate = null;
    }

    async Task CloseIfNotDirty(CancellationToken ct)
    {
        // The analytics write is awaited here, so it completes before the dirty check starts.
        await analyticsManager.Add(GetType(), "DeviceAssetTransitionFormViewCloseIfNotDirty", nameof(CloseIfNotDirty));

        // The parent decides whether the callback runs; the callback itself closes this view
        // through the navigator only on Android phones.
        await deviceAssetTransitionViewModel.CloseIfNotDirty(() =>
        {
            if (AppDeviceIdiom.IsAndroidPhone)
            {
                Navigator.Close(this, ct: ct).RunAndForget();
            }
        }, ct: ct);
    }

    async Task PerformTransitionAsync(CancellationToken ct = default)
    {
        await this.analyticsManager.Add(GetType(), "DeviceAssetTransitionFormViewSave", nameof(PerformTransitionAsync));

        // Sanitizing happens before validation, so the rules below see the cleaned values.
        Model.Sanitize();

        // All checks and the save run inside one executor call with data context dc; the lambda's
        // ct parameter shadows the method's.
        await dataActionExecutor.Run(async (dc, ct) =>
        {
            var modelErrors = await Model.ValidateModelAsync(dc, ct);

            // Any validation error ends the save quietly: nothing is persisted and the form stays
            // open.
            if (modelErrors.Any())
            {
                return;
            }

            // Flattens every group's fields into one list; these same instances are later passed
            // to the bound-attribute helpers.
            var deviceCustomFields = Model.CustomFieldsModel.GroupTypeMap
                .SelectMany(it => it.Value)
                .ToList();

            // Two exclusive cases follow: an asset chosen for install, or an existing asset kept
            // on the device (uninstall not selected). With neither, the checks go straight to the
            // warranty step.
            if (Model.InstallModel?.Asset is not null)
            {
                var deviceBoundAttributesModel = await new GetDeviceBoundAttributesModelAction
                {
                    DeviceId = Model.Device!.Id,
                    AssetId = Model.InstallModel.Asset.Id,
                }.Execute(dc, ct);

                var assetCustomFields = Model.InstallModel.CustomFieldsModel.GroupTypeMap
                    .SelectMany(it => it.Value)
                    .ToList();

                // A null result means no device field would be overwritten by the asset's values,
                // so no prompt is shown.
                var installedAssetAttribute = deviceBoundAttributesModel
                    .AttributesToOverwrite(deviceCustomFields, assetCustomFields);

                if (installedAssetAttribute is not null)
                {
                    var message = DeviceBoundAttributesModel.GetAssetInstallBoundValuesMessageParameter(
                        string.Format(AppResources.YouAreTryingToInstallTheAsset,
                            Model.Asset?.Model?.Type?.Name ?? string.Empty,
                            installedAssetAttribute));

                    var result = await this.Navigator.NavigateMessage(message, ct: ct);

                    // A dismissed prompt returns null, and the save is abandoned without changes.
                    if (result is null)
                    {
                        return;
                    }

                    // Declining calls UpdateDeviceCustomFields with both lists, refreshes the UI
                    // and stops, so the user can review before saving again. Accepting falls
                    // through to the warranty check.
                    if (!await result.Result)
                    {
                        deviceBoundAttributesModel
                            .UpdateDeviceCustomFields(deviceCustomFields, assetCustomFields);

                        Model.SetNeedsUiRefresh();

                        return;
                    }
                }
            }
            else if (Model.Asset is not null && !Model.IsUninstallSelected)
            {
                // IncludeAssetData is set here but not in the install branch, because this path
                // compares against an asset that is already bound.
                var deviceBoundAttributesModel = await new GetDeviceBoundAttributesModelAction
                {
                    DeviceId = Model.Device!.Id,
                    AssetId = Model.Asset!.Id,
                    IncludeAssetData = true,

                }.Execute(dc, ct);

                // Only the device's fields are compared; a null result means no bound attribute
                // differs.
                var possibleModelMismatchAttributes =
                    deviceBoundAttributesModel.AttributesWithDifferentValues(deviceCustomFields);

                if (possibleModelMismatchAttributes is not null)
                {
                    var message = DeviceBoundAttributesModel.GetDeviceUpdateBoundValuesMessageParameter(
                        string.Format(AppResources.YouAreAboutToUpdateBoundAttribute, Model.Device.Type.Name,
                            possibleModelMismatchAttributes.DeviceAttributeNames,
                            possibleModelMismatchAttributes.AssetAttributeNames));

                    var result = await this.Navigator.NavigateMessage(message, ct: ct);

                    if (result is null)
                    {
                        return;
                    }

                    // As in the install branch, declining updates the device fields, refreshes the
                    // UI and stops the save.
                    if (!await result.Result)
                    {
                        deviceBoundAttributesModel.UpdateDeviceCustomFields(deviceCustomFields);

                        Model.SetNeedsUiRefresh();

                        return;
                    }
                }
            }

            // When disposing an asset whose warranty is still active, the user must confirm with
            // Continue.
            if (await Model.IsDisposingWithActiveWarrantyAsync(dc, ct))
            {
                var result = await this.messagePresenter.Present(AppResources.WarrantyNotExpiredDisposedAssetWarning, true, AppResources.Continue, ct: ct);

                // The condition reduces to "no answer, or a negative answer", and either one
                // aborts the save.
                if ((result is not null && !await result.Result) || result is null)
                {
                    return;
                }
            }

            // Autocomplete suggestions are persisted only after every check has passed, so an
            // abandoned save records none.
            AutoCompleteProvider.PersistSuggestions(Model.CustomFieldsModel?.GroupTypeMap);

            // Finalization runs only after every prompt has been accepted; the finalized model is
            // what the parent or the action manager receives.
            Model.FinalizeData();

            // With SkipDataCreation, the parent receives the model as its result and no
            // device-asset update is created here.
            if (deviceAssetTransitionViewModel.SkipDataCreation)
            {
                await deviceAssetTransitionViewModel.SetResult(Model, ct);
            }
            else
            {
                await deviceActionManager.CreateDeviceAssetUpdate(Model, ct);
            }

            // The dirty check is overridden only on a successful save. The close callback runs the navigator
            // close only on Android phones.
            await deviceAssetTransitionViewModel.CloseIfNotDirty(() =>
            {
                if (AppDeviceIdiom.IsAndroidPhone)
                {
                    Navigator.Close(this).RunAndForget();
                }
            }, overrideCheck: true, ct: ct);
        }, ct);

    }
    #endregion

    public sealed partial class Parameter : ViewModelBackStackParameter
    {
        #region Properties
        /// <summary>
        /// Both members are required init-only properties, so a Parameter cannot be built without a
        /// model and a parent view model.
        /// </summary>
        public required DeviceAssetTransitionModel Model { get; init; }
        public required DeviceAssetTransitionViewModel DeviceAssetTransitionViewModel { get; init; }
        #endregion
    }
}
