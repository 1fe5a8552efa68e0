/*
 * Drives the create-or-edit form for one asset, delegating list pickers, back navigation and
 * closing to an owning AssetEditViewModel that arrives through Parameter. SetParameter must run
 * before Initialize or any command, because it sets Model and assetEditViewModel, which later code
 * dereferences with the null-forgiving operator. The picker commands and Save are built by
 * LockableReactiveCommand over the shared canExecuteCommands subject. The clear commands are plain
 * ReactiveUI commands that log analytics and null one model field. Saving validates and may ask
 * the user to confirm a disposal warning before persisting through assetActionManager, then either
 * resets the model for cloning or closes the form.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels
{
    public sealed partial class AssetEditFormViewModel : ViewModelWithBackStack<AssetEditFormViewModel.Parameter>
    {
        /// <summary>
        /// Services injected by the constructor, which rejects a null for any of them with
        /// ArgumentNullException.
        /// </summary>
        private readonly IAssetActionManager assetActionManager;
        private readonly IDataActionExecutor dataActionExecutor;
        private readonly IHasUserSession hasUserSession;
        private readonly IBarcodeScanner barcodeScanner;
        private readonly IAnalyticsManager analyticsManager;
        private readonly IMessagePresenter messagePresenter;
        private readonly IEventBus eventBus;

        /// <summary>
        /// Owning edit view model, null until SetParameter runs; SetParameter also points its
        /// AssetEditFormViewModel back at this instance.
        /// </summary>
        private AssetEditViewModel? assetEditViewModel;
        /// <summary>
        /// Starts at true and is the can-execute source shared by every command created through
        /// LockableReactiveCommand.
        /// </summary>
        private readonly BehaviorSubject<bool> canExecuteCommands = new BehaviorSubject<bool>(true);

        /// <summary>
        /// Assigned only in SetParameter; the [Reactive] generator exposes it as Model with change
        /// notification, which OnActivated relies on to track Model.Location.
        /// </summary>
        [Reactive] private AssetEditModel model = null!;
        /// <summary>
        /// Placeholder until SetParameter replaces it with the model's form title.
        /// </summary>
        [Reactive] private string title = AppResources.CreateAsset;
        [Reactive] private bool canChangeStatusAndLocation = true;
        [Reactive] private bool shouldDisplayBackIcon;
        /// <summary>
        /// Initialize replaces this with either the Contracts or ContractRequired resource,
        /// depending on global-edit rights.
        /// </summary>
        [Reactive] private string contractsLabelText = AppResources.ContractsRequired;
        [Reactive] private bool userCanDeleteAssets;
        [Reactive] private bool hasRestrictedFields;
        /// <summary>
        /// Derived in OnActivated rather than set directly, so it stays in step with its two
        /// inputs.
        /// </summary>
        [Reactive] private bool isLocationDeleteVisible;

        public ICustomFieldFileManager CustomFieldFileManager { get; }
        public ITimeZoneOffsetProvider TimeZoneOffsetProvider { get; }
        public IAutoCompleteProvider AutoCompleteProvider { get; }
        /// <summary>
        /// Lower-cases the Asset resource with invariant rules before inserting it into the
        /// EntityCannotBeUpdated format string.
        /// </summary>
        public string RestrictedFieldsText => string.Format(AppResources.EntityCannotBeUpdated, AppResources.Asset.ToLowerInvariant());

        public ReactiveCommand<Unit, Unit> DisplayManufacturersCommand { get; }
        public ReactiveCommand<Unit, Unit> DisplayAssetModelsCommand { get; }
        public ReactiveCommand<Unit, Unit> DisplayOwnersCommand { get; }
        public ReactiveCommand<Unit, Unit> DeleteOwnerCommand { get; }
        public ReactiveCommand<Unit, Unit> DisplayContractsCommand { get; }
        public ReactiveCommand<Unit, Unit> DisplayLocationsCommand { get; }
        public ReactiveCommand<Unit, Unit> DeleteLocationCommand { get; }
        public ReactiveCommand<Unit, Unit> DisplayConditionCodesCommand { get; }
        public ReactiveCommand<Unit, Unit> DeleteConditionCodeCommand { get; }
        public ReactiveCommand<Unit, Unit> DisplayAssignedToCommand { get; }
        public ReactiveCommand<Unit, Unit> DeleteAssignedToCommand { get; }
        public ReactiveCommand<Unit, Unit> DeleteManufacturedDateCommand { get; }
        public ReactiveCommand<Unit, Unit> DeletePurchaseDateCommand { get; }
        public ReactiveCommand<Unit, Unit> SaveCommand { get; }

        /// <summary>
        /// Runs DoTryClose, which asks the owner to close while still honouring its dirty check.
        /// </summary>
        public ReactiveCommand<Unit, Unit> TryCloseCommand { get; }

        /// <summary>
        /// Takes the field to fill and yields the scanned text, even when that text was blank and
        /// nothing was filled.
        /// </summary>
        public ReactiveCommand<AssetBarcodeScanFields, string> ScanBarcodeCommand { get; }

        public AssetEditFormViewModel(
            IViewModelNavigator navigator,
            IAssetActionManager assetActionManager,
            IDataActionExecutor dataActionExecutor,
            IHasUserSession hasUserSession,
            IBarcodeScanner barcodeScanner,
            ICustomFieldFileManager customFieldFileManager,
            ITimeZoneOffsetProvider timeZoneOffsetProvider,
            IAutoCompleteProvider autoCompleteProvider,
            IAnalyticsManager analyticsManager,
            IMessagePresenter messagePresenter,
            IEventBus eventBus) : base(navigator)
        {
            this.assetActionManager = assetActionManager ?? throw new ArgumentNullException(nameof(assetActionManager));
            this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
            this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
            this.barcodeScanner = barcodeScanner ?? throw new ArgumentNullException(nameof(barcodeScanner));
            CustomFieldFileManager = customFieldFileManager ?? throw new ArgumentNullException(nameof(customFieldFileManager));
            TimeZoneOffsetProvider = timeZoneOffsetProvider ?? throw new ArgumentNullException(nameof(timeZoneOffsetProvider));
            AutoCompleteProvider = autoCompleteProvider ?? throw new ArgumentNullException(nameof(autoCompleteProvider));
            this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));
            this.messagePresenter = messagePresenter ?? throw new ArgumentNullException(nameof(messagePresenter));
            this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));

            // Pickers and Save go through LockableReactiveCommand with the shared subject, while
            // the clear commands below use ReactiveCommand.Create with no can-execute gate.
            DisplayManufacturersCommand = LockableReactiveCommand.CreateFromLockableTask(DoDisplayManufacturersAsync, canExecuteCommands);
            DisplayAssetModelsCommand = LockableReactiveCommand.CreateFromLockableTask(DoDisplayAssetModelsAsync, canExecuteCommands);
            DisplayOwnersCommand = LockableReactiveCommand.CreateFromLockableTask(DoDisplayOwnersAsync, canExecuteCommands);
            DeleteOwnerCommand = ReactiveCommand.Create(DoDeleteOwner);
            DisplayContractsCommand = LockableReactiveCommand.CreateFromLockableTask(DoDisplayContractsAsync, canExecuteCommands);
            DisplayLocationsCommand = LockableReactiveCommand.CreateFromLockableTask(DoDisplayLocationsAsync, canExecuteCommands);
            DeleteLocationCommand = ReactiveCommand.Create(DoDeleteLocation);
            DisplayConditionCodesCommand = LockableReactiveCommand.CreateFromLockableTask(DoDisplayConditionCodesAsync, canExecuteCommands);
            DeleteConditionCodeCommand = ReactiveCommand.Create(DoDeleteConditionCode);
            DisplayAssignedToCommand = LockableReactiveCommand.CreateFromLockableTask(DoDisplayAssignedToAsync, canExecuteCommands);
            DeleteAssignedToCommand = ReactiveCommand.Create(DoDeleteAssignedTo);
            DeleteManufacturedDateCommand = ReactiveCommand.Create(DoDeleteManufacturedDate);
            DeletePurchaseDateCommand = ReactiveCommand.Create(DoDeletePurchaseDate);
            SaveCommand = LockableReactiveCommand.CreateFromLockableTask(SaveAsync, canExecuteCommands);

            TryCloseCommand = ReactiveCommand.Create(DoTryClose);
            ScanBarcodeCommand = ReactiveCommand.CreateFromTask<AssetBarcodeScanFields, string>(OnScanBarcode);

            // Registers this instance so the [Subscribe] handler at the end receives
            // ThumbnailsCreatedEvent; Dispose removes the registration.
            eventBus.Subscribe(this);
        }

        public override void Dispose()
        {
            // Unsubscribes before base disposal so the bus drops its reference to this instance.
            eventBus.Unsubscribe(this);
            base.Dispose();
        }

        protected override void OnActivated(CompositeDisposable disposables)
        {
            base.OnActivated(disposables);

            // Combines the two inputs, so the delete icon shows only when changes are allowed and
            // a location is set: true with a null location gives false, and false with any
            // location gives false.
            var visibilityDisposable = this.WhenAnyValue(vm => vm.CanChangeStatusAndLocation,
                                                         vm => vm.Model.Location,
                                                         (canChangeLocation, location) => canChangeLocation && location != null)
                                            .Subscribe(visible => IsLocationDeleteVisible = visible);

            // Tying the subscription to the activation disposables ends it when the view
            // deactivates.
            visibilityDisposable.DisposeWith(disposables);
        }

        /// <summary>
        /// Back navigation is handled by the owner: if it cannot go back the call completes without
        /// doing anything, otherwise the owner's GoBackCommand is executed.
        /// </summary>
        protected override Task GoBackCore(CancellationToken ct = default)
        {
            if (!assetEditViewModel!.CanGoBack)
            {
                return Task.CompletedTask;
            }

            assetEditViewModel.GoBackCommand.Execute();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs inside dataActionExecutor so the user, contract and permission queries share one
        /// data context and token.
        /// </summary>
        public override async Task Initialize(CancellationToken ct = default)
        {
            await dataActionExecutor.Run(async (dc, ct) =>
            {
                // we need to set this first because the ContractsLabel depends on this being set first..
                var user = await UserQueries.GetUserAsync(dc, hasUserSession, ct) ?? throw new InvalidOperationException("user");
                // Global edit rights never apply while creating, so a new asset keeps the
                // required-contract label.
                var canEditGlobal = !Model.IsCreate && user.CanEditGlobalAsset();

                ContractsLabelText = canEditGlobal ? AppResources.Contracts : AppResources.ContractRequired;

                // The owner supplies the contracts available here; their count decides both the
                // delete rule and any preselection below.
                var availableContracts = await assetEditViewModel!.GetAvailableContractsAsync(dc, ct);

                //use this to setup the delete button
                if (!Model.IsCreate)
                {
                    // With exactly one contract the delete permission is checked against that
                    // contract; with zero or two or more, all available contract ids are passed.
                    // For example, a single contract with id 7 checks only 7.
                    var canDelete = availableContracts.Count != 1
                                        ? user.CanDeleteAsset(availableContracts.Select(it => it.Id)) // any of the user's contracts
                                        : user.CanDeleteAsset(availableContracts.First().Id); // specific contract

                    UserCanDeleteAssets = canDelete;
                    // The custom fields model is set up only when editing an existing asset.
                    Model.SetCustomFieldsModel();
                }
                else if (availableContracts.Count == 1)
                {
                    // When creating and only one contract is available, it is preselected so the
                    // user does not have to pick it.
                    Model.SetContracts([availableContracts.First()]);
                }
            }, ct);
        }

        public override void SetParameter(Parameter parameter)
        {
            // Base handling runs first, then the model and owner are stored before any property
            // that reads them.
            base.SetParameter(parameter);

            Model = parameter.Model;
            assetEditViewModel = parameter.AssetEditViewModel;
            // Gives the owner a back-reference to this form.
            assetEditViewModel.AssetEditFormViewModel = this;

            Title = Model.GetFormTitle;
            CanChangeStatusAndLocation = Model.AllowChangingStatusAndLocation;
            // Read once from the owner here, so later changes to the owner's CanGoBack are not
            // reflected.
            ShouldDisplayBackIcon = parameter.AssetEditViewModel.CanGoBack;
            // Treats a missing custom fields model as having no restricted fields.
            HasRestrictedFields = Model.CustomFieldsModel?.HasRestrictedFields ?? false;
        }

        /// <summary>
        /// Both calls are fire-and-forget; SaveAsync passes true after a successful save, and the
        /// close command passes false.
        /// </summary>
        public void CloseIfNotDirty(bool overrideCheck)
        {
            analyticsManager.Add(GetType(), "AssetUpdateFormViewTryClose").RunAndForget();
            assetEditViewModel!.CloseIfNotDirty(null, overrideCheck).RunAndForget();
        }

        /// <summary>
        /// Each picker awaits its analytics event, tagged with the asset model's SyncId or null if
        /// there is no asset model, then lets the owner show the list inside dataActionExecutor.
        /// </summary>
        private async Task DoDisplayManufacturersAsync(CancellationToken ct)
        {
            await analyticsManager.Add(GetType(), "AssetUpdateFormViewShowManufacturers", eventProperties: AnalyticsEventProperties.WithId(Model.AssetModel?.SyncId));
            await dataActionExecutor.Run((dc, ct) => assetEditViewModel!.ShowManufacturersListAsync(dc, Model, ct), ct);
        }

        private async Task DoDisplayAssetModelsAsync(CancellationToken ct)
        {
            await analyticsManager.Add(GetType(), "AssetUpdateFormViewShowAssetModels", eventProperties: AnalyticsEventProperties.WithId(Model.AssetModel?.SyncId));
            await dataActionExecutor.Run((dc, ct) => assetEditViewModel!.ShowAssetModelsListAsync(dc, Model, ct), ct);
        }

        private async Task DoDisplayOwnersAsync(CancellationToken ct)
        {
            await analyticsManager.Add(GetType(), "AssetUpdateFormViewShowOwners", eventProperties: AnalyticsEventProperties.WithId(Model.AssetModel?.SyncId));
            await dataActionExecutor.Run((dc, ct) => assetEditViewModel!.ShowOwnersListAsync(dc, Model, ct), ct);
        }

        /// <summary>
        /// Each clear action logs analytics without awaiting it and then clears the matching model
        /// value at once.
        /// </summary>
        private void DoDeleteOwner()
        {
            analyticsManager.Add(GetType(), "AssetUpdateFormViewDeleteOwner", eventProperties: AnalyticsEventProperties.WithId(Model.AssetModel?.SyncId)).RunAndForget();
            Model.SetOwner(null);
        }

        private async Task DoDisplayContractsAsync(CancellationToken ct)
        {
            await analyticsManager.Add(GetType(), "AssetUpdateFormViewShowContracts", eventProperties: AnalyticsEventProperties.WithId(Model.AssetModel?.SyncId));
            await dataActionExecutor.Run((dc, ct) => assetEditViewModel!.ShowContractsListAsync(dc, Model, ct), ct);
        }

        private async Task DoDisplayLocationsAsync(CancellationToken ct)
        {
            // Same rule that hides the location delete icon; when changes are not allowed the
            // picker silently does nothing.
            if (!CanChangeStatusAndLocation)
            {
                return;
            }

            await analyticsManager.Add(GetType(), "AssetUpdateFormViewShowLocations", eventProperties: AnalyticsEventProperties.WithId(Model.AssetModel?.SyncId));
            await dataActionExecutor.Run((dc, ct) => assetEditViewModel!.ShowLocationsListAsync(dc, Model, ct), ct);
        }

        private void DoDeleteLocation()
        {
            analyticsManager.Add(GetType(), "AssetUpdateFormViewDeleteLocation", eventProperties: AnalyticsEventProperties.WithId(Model.AssetModel?.SyncId)).RunAndForget();
            Model.SetLocation(null);
        }

        private async Task DoDisplayConditionCodesAsync(CancellationToken ct)
        {
            await analyticsManager.Add(GetType(), "AssetUpdateFormViewShowConditionCodes", eventProperties: AnalyticsEventProperties.WithId(Model.AssetModel?.SyncId));
            await dataActionExecutor.Run((dc, ct) => assetEditViewModel!.ShowAssetConditionCodesListAsync(dc, Model, ct), ct);
        }

        private void DoDeleteConditionCode()
        {
            analyticsManager.Add(GetType(), "AssetUpdateFormViewDeleteConditionCode", eventProperties: AnalyticsEventProperties.WithId(Model.AssetModel?.SyncId)).RunAndForget();
            Model.SetConditionCode(null);
        }

        private async Task DoDisplayAssignedToAsync(CancellationToken ct)
        {
            await analyticsManager.Add(GetType(), "AssetUpdateFormViewShowAssignedTo", eventProperties: AnalyticsEventProperties.WithId(Model.AssetModel?.SyncId));
            await dataActionExecutor.Run((dc, ct) => assetEditViewModel!.ShowAssignedToListAsync(dc, Model, ct), ct);
        }

        private void DoDeleteAssignedTo()
        {
            analyticsManager.Add(GetType(), "AssetUpdateFormViewDeleteAssignedTo", eventProperties: AnalyticsEventProperties.WithId(Model.AssetModel?.SyncId)).RunAndForget();
            Model.SetAssignedTo(null);
        }

        private void DoDeleteManufacturedDate()
        {
            analyticsManager.Add(GetType(), "AssetUpdateFormViewDeleteManufacturedDate", eventProperties: AnalyticsEventProperties.WithId(Model.AssetModel?.SyncId)).RunAndForget();
            Model.Manufactured = null;
        }

        private void DoDeletePurchaseDate()
        {
            analyticsManager.Add(GetType(), "AssetUpdateFormViewDeletePurchaseDate", eventProperties: AnalyticsEventProperties.WithId(Model.AssetModel?.SyncId)).RunAndForget();
            Model.PurchaseDate = null;
        }

        /// <summary>
        /// Only a true result from DoSaveAssetAsync moves on; validation errors, a declined warning
        /// or a failed edit keep the form open as it is.
        /// </summary>
        private async Task SaveAsync(CancellationToken ct)
        {
            await analyticsManager.Add(GetType(), "AssetUpdateFormViewSave", eventProperties: AnalyticsEventProperties.WithId(Model.AssetModel?.SyncId));

            var canSave = await dataActionExecutor.Run(DoSaveAssetAsync, ct);
            if (!canSave)
            {
                return;
            }

            // For cloning, the model is reset so another asset can be entered in the same form;
            // otherwise the form closes with overrideCheck set to true.
            if (Model.ShouldCloneAsset)
            {
                Model.Reset();
            }
            else
            {
                CloseIfNotDirty(overrideCheck: true);
            }
        }

        private void DoTryClose()
        {
            CloseIfNotDirty(overrideCheck: false);
        }

        /// <summary>
        /// Returns true when there was nothing to save or the edit succeeded, and false on
        /// validation errors, a declined warranty warning, or an edit that reports zero.
        /// </summary>
        private async Task<bool> DoSaveAssetAsync(DataContext dc, CancellationToken ct)
        {
            // Errors from an earlier attempt are cleared and input is sanitized before validation
            // reads the model.
            Model.ResetErrors();
            Model.Sanitize();

            var user = await UserQueries.GetUserAsync(dc, hasUserSession, ct) ?? throw new InvalidOperationException("user");
            if (!Model.IsCreate)
            {
                // Editing requires an existing asset id, and a missing one throws instead of
                // returning false.
                if (!Model.AssetId.HasValue)
                {
                    throw new InvalidOperationException($"{nameof(Model.AssetId)} == null");
                }
            }

            var canEditGlobal = !Model.IsCreate && user.CanEditGlobalAsset();
            // Uses the same global-edit rule as Initialize, so validation matches the label the
            // user sees.
            var errors = await Model.ValidateModelAsync(dc, canEditGlobal, hasUserSession.UserSession.UserId, ct);
            if (errors.Any())
            {
                return false;
            }

            // An unmodified model counts as a successful save, so SaveAsync still resets or closes
            // without writing.
            if (!Model.IsModified)
            {
                return true;
            }

            if (await Model.IsDisposingWithActiveWarrantyAsync(dc, ct))
            {
                var result = await messagePresenter.Present(AppResources.WarrantyNotExpiredDisposedAssetWarning, true, AppResources.Continue, ct: ct);
                // Both a null presenter result and a negative answer abort the save.
                if (result is null || !await result.Result)
                {
                    return false;
                }
            }

            // Suggestions are saved only after validation and the warning have passed.
            AutoCompleteProvider.PersistSuggestions(Model.CustomFieldsModel?.GroupTypeMap);

            // A result of zero from EditAsset is treated as a failed save.
            return await assetActionManager.EditAsset(Model, ct) != 0;
        }

        private async Task<string?> OnScanBarcode(AssetBarcodeScanFields scanField, CancellationToken ct)
        {
            await analyticsManager.Add(GetType(), "AssetUpdateFormViewScanBarcode");

            var result = await barcodeScanner.Scan(ct: ct);

            // Blank or whitespace results leave the model unchanged but are still returned to the
            // caller.
            if (!string.IsNullOrWhiteSpace(result))
            {
                switch (scanField)
                {
                    case AssetBarcodeScanFields.SerialNumber:
                        Model.SerialNumber = result;
                        break;

                    case AssetBarcodeScanFields.Tag:
                        Model.Tag = result;
                        break;

                    case AssetBarcodeScanFields.JobNumber:
                        Model.Job = result;
                        break;

                    case AssetBarcodeScanFields.CostCode:
                        Model.CostCode = result;
                        break;

                    // A scan field outside the four handled values throws only after a non-blank
                    // scan result.
                    default:
                        throw new ArgumentOutOfRangeException(nameof(scanField), scanField, null);
                }
            }

            return result;
        }

        #region EventBus

        /// <summary>
        /// Called through the event bus; the null-conditional covers an event arriving before
        /// SetParameter has assigned Model.
        /// </summary>
        [Subscribe]
        private void OnThumbnailCreatedComplete(ThumbnailsCreatedEvent @event)
        {
            Model?.SetNeedsUiRefresh();
        }

        #endregion

        /// <summary>
        /// Both members are required at construction; SetParameter reads the model's title and
        /// permissions and links the owner to this form.
        /// </summary>
        public sealed class Parameter : ViewModelBackStackParameter
        {
            public required AssetEditModel Model { get; init; }
            public required AssetEditViewModel AssetEditViewModel { get; init; }
        }
    }
}
