/*
 * Edits an asset's fields inside the asset edit window. Activation wires the view model: picker
 * entries get open and delete commands, names and typed fields are bound one way or both ways to
 * the model, the scan buttons share one barcode command, and the form's save and close actions go
 * to the view model. Streams on the model's refresh toggle and error messages rebuild the custom
 * fields and the error list on the UI thread. Change monitoring on the model starts only after all
 * of this is in place.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Extensions;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(WindowId = nameof(AssetEditWindow), ContentId = "AssetEditWindow.AssetEditView")]
public partial class AssetEditFormView : UserControlView<AssetEditFormViewModel>
{
    public AssetEditFormView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// All wiring is redone on each activation and tied to the disposables passed in; with no view
    /// model nothing is wired.
    /// </summary>
    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);
        
        if (ViewModel == null)
        {
            return;
        }

        // The banner text is copied once here rather than bound, so it shows the value at
        // activation time.
        BannerLayout.Text = ViewModel?.RestrictedFieldsText;
        
        // WhenAnyValue also emits on subscribe, so the custom fields are built once on activation
        // and again on each later toggle; the toggle's value itself is ignored.
        ViewModel.WhenAnyValue(vm => vm.Model.RefreshUiToggle)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateCustomFields(disposables))
            .DisposeWith(disposables);
        
        // Each new ErrorMessages value refreshes the error display.
        ViewModel.WhenAnyValue(vm => vm.Model.ErrorMessages)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateErrorMessages())
            .DisposeWith(disposables);

        // Each entry opens its picker and shows the name of what was picked; the location opens
        // only while the status and location may change.
        ManufacturerContainer.ClickCommand = ViewModel.DisplayManufacturersCommand;
        AssetModelContainer.ClickCommand = ViewModel.DisplayAssetModelsCommand;
        OwnerContainer.ClickCommand = ViewModel.DisplayOwnersCommand;
        ContractsContainer.ClickCommand = ViewModel.DisplayContractsCommand;
        LocationContainer.ClickCommand = ViewModel.DisplayLocationsCommand;
        ConditionCodeContainer.ClickCommand = ViewModel.DisplayConditionCodesCommand;
        AssignedToContainer.ClickCommand = ViewModel.DisplayAssignedToCommand;
        // These bindings are one-way: the entries show the model's names but never write back to
        // it.
        this.OneWayBind(ViewModel, vm => vm.Model.ManufacturerName, v => v.ManufacturerContainer.EntryValue).DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.Model.AssetModelName, v => v.AssetModelContainer.EntryValue).DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.Model.OwnerName, v => v.OwnerContainer.EntryValue).DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.Model.ContractsNames, v => v.ContractsContainer.EntryValue).DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.Model.LocationName, v => v.LocationContainer.EntryValue).DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.Model.ConditionCodeName, v => v.ConditionCodeContainer.EntryValue).DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.Model.AssignedToName, v => v.AssignedToContainer.EntryValue).DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.CanChangeStatusAndLocation, v => v.LocationContainer.IsEnabled).DisposeWith(disposables);
        // A trackable asset needs a tag or a serial number to be saved.
        this.Bind(ViewModel, vm => vm.Model.Tag, v => v.TagContainer.EntryValue).DisposeWith(disposables);
        // Tag and serial number are bound both ways, so edits in these entries write straight into
        // the model.
        this.Bind(ViewModel, vm => vm.Model.SerialNumber, v => v.SerialNumberContainer.EntryValue).DisposeWith(disposables);

        // Each picked value's delete button clears it and shows while a value is set (the
        // location's while it may change); the dates, description, job, cost code and purchase
        // entries are typed or picked into the model, the dates' delete buttons clear them; the
        // scan buttons scan into the tag, serial number, job and cost code.
        OwnerContainer.DeleteCommand = ViewModel.DeleteOwnerCommand;
        this.OneWayBind(ViewModel, vm => vm.Model.Owner, v => v.OwnerContainer.DeleteButtonVisibility, owner => owner != null ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);
        LocationContainer.DeleteCommand = ViewModel.DeleteLocationCommand;
        this.OneWayBind(ViewModel, vm => vm.IsLocationDeleteVisible, v => v.LocationContainer.DeleteButtonVisibility, visible => visible ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);
        ConditionCodeContainer.DeleteCommand = ViewModel.DeleteConditionCodeCommand;
        this.OneWayBind(ViewModel, vm => vm.Model.ConditionCode, v => v.ConditionCodeContainer.DeleteButtonVisibility, code => code != null ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);
        AssignedToContainer.DeleteCommand = ViewModel.DeleteAssignedToCommand;
        this.OneWayBind(ViewModel, vm => vm.Model.AssignedTo, v => v.AssignedToContainer.DeleteButtonVisibility, user => user != null ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);
        this.Bind(ViewModel, vm => vm.Model.Manufactured, v => v.ManufacturedDateContainer.EntryValue).DisposeWith(disposables);
        ManufacturedDateContainer.DeleteCommand = ViewModel.DeleteManufacturedDateCommand;
        this.OneWayBind(ViewModel, vm => vm.Model.Manufactured, v => v.ManufacturedDateContainer.DeleteButtonVisibility, date => date.HasValue ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);
        this.Bind(ViewModel, vm => vm.Model.Description, v => v.DescriptionContainer.EntryValue).DisposeWith(disposables);
        this.Bind(ViewModel, vm => vm.Model.Job, v => v.JobContainer.EntryValue).DisposeWith(disposables);
        this.Bind(ViewModel, vm => vm.Model.CostCode, v => v.CostCodeContainer.EntryValue).DisposeWith(disposables);
        this.Bind(ViewModel, vm => vm.Model.PurchaseOrder, v => v.PurchaseOrderContainer.EntryValue).DisposeWith(disposables);
        this.Bind(ViewModel, vm => vm.Model.PurchaseDate, v => v.PurchaseDateContainer.EntryValue).DisposeWith(disposables);
        PurchaseDateContainer.DeleteCommand = ViewModel.DeletePurchaseDateCommand;
        this.OneWayBind(ViewModel, vm => vm.Model.PurchaseDate, v => v.PurchaseDateContainer.DeleteButtonVisibility, date => date.HasValue ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);
        this.Bind(ViewModel, vm => vm.Model.PurchaseNotes, v => v.PurchaseNotesContainer.EntryValue).DisposeWith(disposables);
        // One scan command serves all four scan buttons; the AssetBarcodeScanFields parameter
        // tells it which field gets the scanned value.
        TagContainer.ScanBarcodeCommand = ViewModel.ScanBarcodeCommand;
        TagContainer.ScanBarcodeCommandParameter = AssetBarcodeScanFields.Tag;
        SerialNumberContainer.ScanBarcodeCommand = ViewModel.ScanBarcodeCommand;
        SerialNumberContainer.ScanBarcodeCommandParameter = AssetBarcodeScanFields.SerialNumber;
        JobContainer.ScanBarcodeCommand = ViewModel.ScanBarcodeCommand;
        JobContainer.ScanBarcodeCommandParameter = AssetBarcodeScanFields.JobNumber;
        CostCodeContainer.ScanBarcodeCommand = ViewModel.ScanBarcodeCommand;
        CostCodeContainer.ScanBarcodeCommandParameter = AssetBarcodeScanFields.CostCode;
        FormActionsLayout.SaveCommand = ViewModel.SaveCommand;
        FormActionsLayout.CloseCommand = ViewModel.TryCloseCommand;

        // Called last, so any value that the bindings above write during setup is already in place
        // before monitoring begins.
        ViewModel.Model.StartChangeMonitoring();
    }

    /// <summary>
    /// Rebuilds the custom field section from the model's current custom fields model and does
    /// nothing while there is none. The section is hidden when there are no groups, and the builder
    /// gets the auto-complete provider, a callback that asks the model for a UI refresh, and the
    /// activation's disposables.
    /// </summary>
    private void UpdateCustomFields(CompositeDisposable disposables)
    {
        if (ViewModel?.Model?.CustomFieldsModel == null)
        {
            return;
        }
        
        CustomFieldsContainer.Visibility = ViewModel.Model.CustomFieldsModel.Groups.Count == 0? Visibility.Collapsed : Visibility.Visible;
        
        CustomFieldsContainer.AddCustomFields(ViewModel.Model.CustomFieldsModel.EntityDetails, ViewModel.CustomFieldFileManager, ViewModel.AutoCompleteProvider, ViewModel.Model.CustomFieldsModel, () => ViewModel?.Model?.SetNeedsUiRefresh(), disposables);
    }

    private void UpdateErrorMessages()
    {
        if (ViewModel == null)
        {
            return;
        }

        // Refreshes the error list; when there is at least one message, the form scrolls to its
        // end.
        ErrorContainer?.Refresh(ViewModel.Model.ErrorMessages);

        if (ViewModel.Model.ErrorMessages.Any())
        {
            ScrollViewer.ScrollToBottom();
        }
    }
}
