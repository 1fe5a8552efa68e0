/*
 * Shows one asset's details in the navigation's right frame and keeps them in step with the view
 * model. When a view model is attached, reactive streams marshalled to the UI thread refill the
 * detail rows, the custom fields and the transition buttons whenever the model or its parts
 * change, and they switch and blink the confirmation rows. Device, location, edit and confirmation
 * clicks, and each transition button, turn into view model commands. Activation registers touch
 * handling for buttons, and deactivation removes it along with the transition click handlers.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Telerik.Windows.Controls;
using DynamicData;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Extensions;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Extensions;
using LordaLin.Imms.Wpf.View.Layouts;
using LordaLin.Imms.Wpf.View.Utilities;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(ContentId = "NavigationView.NavRightView", Tag = "RightFrame")]
public partial class AssetDetailsView : UserControlView<AssetDetailsViewModel>
{
    public AssetDetailsView()
    {
        InitializeComponent();
    }
    
    /// <summary>
    /// Every stream and binding here goes into the disposables passed in, so each lives exactly as
    /// long as that set. The streams use ?. and do nothing without a view model.
    /// </summary>
    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        // Skip(1) drops the value that WhenAnyValue emits on subscribe, so the row blinks only on
        // a later change of IsConfirmed, not when the view first shows it.
        ViewModel?.WhenAnyValue(vm => vm.Model.AssetDetailsModel.IsConfirmed)
            .Skip(1)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(AnimateAssetConfirmationAlpha)
            .DisposeWith(disposables);

        // Transition buttons are rebuilt only when the Model reference itself changes; a change
        // inside the transitions list alone does not fire this stream.
        ViewModel?.WhenAnyValue(vm => vm.Model)
            .Where(model => model != null)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(model =>
            {
                UpdateAssetTransitionsUi(model.Transitions);
            })
            .DisposeWith(disposables);

        // Each new custom fields model rebuilds its rows with these same disposables, so the
        // subscriptions made while building them end with this set.
        ViewModel?.WhenAnyValue(vm => vm.Model.CustomFieldsModel)
            .Where(customFieldsModel => customFieldsModel != null)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(customFieldsModel =>
            {
                UpdateCustomFieldsUi(customFieldsModel, disposables);
            })
            .DisposeWith(disposables);

        // The details rows are refilled for every loaded model; a reload replaces the whole model.
        ViewModel?.WhenAnyValue(vm => vm.Model.AssetDetailsModel)
            .Where(assetDetailsModel => assetDetailsModel != null)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(UpdateAssetDetailsUi)
            .DisposeWith(disposables);

        // Exactly one of the two confirmation rows shows, as the model's IsConfirmed says.
        ViewModel?.WhenAnyValue(vm => vm.Model.AssetDetailsModel.IsConfirmed)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isConfirmed =>
            {
                ConfirmedEntryColorLayout.Visibility = isConfirmed ? Visibility.Visible : Visibility.Collapsed;
                NotConfirmedEntryColorLayout.Visibility = isConfirmed ? Visibility.Collapsed : Visibility.Visible;
            })
            .DisposeWith(disposables);

        // The command wiring below needs a view model; without one the method stops here.
        if (ViewModel == null)
        {
            return;
        }
        
        // The device row gets a locally created command that reads the device id from the current
        // model at click time, instead of a bound view model command.
        DeviceContainer.ClickCommand = ReactiveCommand.Create(DeviceContainerOnClick);
        
        this.BindCommand(ViewModel, vm => vm.ShowLocationDetailsCommand, v => v.LocationContainer)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.EditAssetCommand, v => v.EditAssetButton)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.SetConfirmationCommand, v => v.SetConfirmationButton)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ShowConfirmationDetailsCommand, v => v.ShowConfirmationDetailsButton)
            .DisposeWith(disposables);
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);
        
        // Button touch handling is registered on each activation and removed again in
        // OnDeactivated.
        this.RegisterButtonTouchEvents();
    }

    protected override void OnDeactivated()
    {
        this.UnregisterButtonTouchEvents();
        
        // Transition click handlers are detached before the base deactivation runs; the Update
        // button's handler was attached through WeakEventManager, so this removal does not touch
        // it.
        UnsubscribeTransitionButtons();
        
        base.OnDeactivated();
    }

    /// <summary>
    /// Blinks the row for the new state: opacity runs from 0 to 1 in half a second and back again
    /// (AutoReverse), four times, so the blink lasts 4 × 1 s = 4 s. FillBehavior.Stop releases the
    /// animated value at the end, and Completed then sets the local opacity to 1 so the row is left
    /// fully visible.
    /// </summary>
    private void AnimateAssetConfirmationAlpha(bool isConfirmed)
    {
        var animation = new DoubleAnimation(
            fromValue: 0,
            toValue: 1,
            duration: TimeSpan.FromSeconds(0.5))
        {
            RepeatBehavior = new RepeatBehavior(4),
            FillBehavior = FillBehavior.Stop,
            AutoReverse = true
        };
        
        animation.Completed += (_, _) =>
        {
            if (isConfirmed)
            {
                ConfirmedEntryColorLayout.Opacity = 1;
            }
            else
            {
                NotConfirmedEntryColorLayout.Opacity = 1;
            }
        };
        
        if (isConfirmed)
        {
            ConfirmedEntryColorLayout.BeginAnimation(OpacityProperty, animation);
        }
        else
        {
            NotConfirmedEntryColorLayout.BeginAnimation(OpacityProperty, animation);
        }
    }
    
    /// <summary>
    /// Gives each row its name and the model's value. Optional facts the model leaves empty are
    /// collapsed; the device, location and the purchase and warranty sections show as the model's
    /// Has* flags say.
    /// </summary>
    private void UpdateAssetDetailsUi(AssetDetailsModel model)
    {
        // The header is the model's section title (make, model and tag), or the name when the
        // asset has none of them, with the state's colour.
        HeaderLayout.HeaderSectionLayout.SetHeader(
            string.IsNullOrWhiteSpace(model.SectionTitle) ? model.Name : model.SectionTitle,
            ArgbToSolidColorBrushConverter.Convert(model.StateArgbColor));

        // Device and location skip SetEntry: their visibility follows HasDevice and HasLocation
        // rather than whether the text is empty, and a null device name shows as an empty string.
        DeviceContainer.EntryName = AppResources.Device;
        DeviceContainer.EntryValue = model.DeviceResolveName ?? string.Empty;
        DeviceContainer.Visibility = model.HasDevice ? Visibility.Visible : Visibility.Collapsed;

        LocationContainer.EntryName = AppResources.Location;
        LocationContainer.EntryValue = model.LocationName;
        LocationContainer.Visibility = model.HasLocation ? Visibility.Visible : Visibility.Collapsed;

        // Each of these rows collapses on its own when its value is null, empty or whitespace;
        // lookups such as Make, Model, ConditionCode and Owner pass null through ?. when missing
        // and collapse as well.
        SetEntry(NameEntry, AppResources.Name, model.Name);
        SetEntry(StateEntry, AppResources.State, model.StateName);
        SetEntry(TagEntry, AppResources.Tag, model.Tag);
        SetEntry(SerialNumberEntry, AppResources.SerialNumber, model.SerialNumber);
        SetEntry(MakeEntry, AppResources.Make, model.Make?.Name);
        SetEntry(ModelEntry, AppResources.Model, model.Model?.Name);
        SetEntry(TypeEntry, AppResources.Type, model.TypeName);
        SetEntry(CategoryEntry, AppResources.Category, model.CategoryName);
        SetEntry(ConditionCodeEntry, AppResources.ConditionCode, model.ConditionCode?.Name);
        SetEntry(DescriptionEntry, AppResources.Description, model.Description);
        SetEntry(OwnerEntry, AppResources.Owner, model.Owner?.Name);
        SetEntry(AssignedToEntry, AppResources.AssignedTo, model.AssignedToName);
        SetEntry(ContractsEntry, AppResources.Contracts, model.ContractNames);
        SetEntry(JobEntry, AppResources.Job, model.Job);
        SetEntry(CostCodeEntry, AppResources.CostCode, model.CostCode);
        SetEntry(CreatedEntry, AppResources.Created, model.CreatedString);
        SetEntry(UpdatedEntry, AppResources.Updated, model.UpdatedString);
        SetEntry(ManufacturedEntry, AppResources.Manufactured, model.ManufacturedString);
        SetEntry(ExpiresEntry, AppResources.Expires, model.ExpiresString);
        SetEntry(ServiceHoursEntry, AppResources.ServiceLifetime, model.ServiceHours);
        SetEntry(UsefulHoursEntry, AppResources.UsefulLifetime, model.UsefulHours);

        // Confirmed on (with the confirmation colour) or "Not confirmed"; IsConfirmed picks the
        // row that shows.
        var confirmBrush = ArgbToSolidColorBrushConverter.Convert(model.ConfirmArgbColor);
        // Both confirmation rows are filled on every refresh with the same label and brush, so
        // switching between them on an IsConfirmed change needs no refill.
        ConfirmedEntryColorLayout.EntryName = AppResources.Confirmed;
        ConfirmedEntryColorLayout.EntryValue = model.ConfirmedText;
        ConfirmedEntryColorLayout.EntryValueColor = confirmBrush;
        NotConfirmedEntryColorLayout.EntryName = AppResources.Confirmed;
        NotConfirmedEntryColorLayout.EntryValue = AppResources.NotConfirmed;
        NotConfirmedEntryColorLayout.EntryValueColor = confirmBrush;
        // Confirmed-by gets null, and so collapses, whenever Confirmed has no value, even if
        // ConfirmedBy is set.
        SetEntry(ConfirmedByEntry, AppResources.ConfirmedBy, model.Confirmed.HasValue ? model.ConfirmedBy?.FullName : null);

        // Purchase rows each collapse when empty, but the section as a whole follows
        // HasPurchaseInformation; the warranty section below works the same way with
        // HasWarrantyInformation.
        PurchaseHeader.HeaderText = AppResources.PurchaseInformation;
        SetEntry(PurchaseOrderEntry, AppResources.PurchaseOrder, model.PurchaseOrder);
        SetEntry(PurchaseDateEntry, AppResources.PurchaseDate, model.PurchaseDate);
        SetEntry(PurchasePriceEntry, AppResources.Price, model.PurchasePrice);
        SetEntry(PurchaseNotesEntry, AppResources.PurchaseNotes, model.PurchaseNotes);
        PurchaseContainer.Visibility = model.HasPurchaseInformation ? Visibility.Visible : Visibility.Collapsed;

        WarrantyHeader.HeaderText = AppResources.WarrantyInformation;
        SetEntry(WarrantyCostEntry, "Cost", model.WarrantyCost);
        SetEntry(WarrantyStartEntry, AppResources.Start, model.WarrantyStart);
        SetEntry(WarrantyEndEntry, AppResources.End, model.WarrantyEnd);
        SetEntry(WarrantyNotesEntry, AppResources.Notes, model.WarrantyNotes);
        WarrantyContainer.Visibility = model.HasWarrantyInformation ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Sets a row's label and value and shows the row only when the value has visible text: null
    /// becomes an empty value, and a value such as "  " is kept as text but collapses the row.
    /// </summary>
    private static void SetEntry(DetailsEntryLayout entry, string name, string? value)
    {
        entry.EntryName = name;
        entry.EntryValue = value ?? string.Empty;
        entry.Visibility = string.IsNullOrWhiteSpace(value) ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// Returns without changes while the view model has no model. Otherwise the section shows only
    /// when there is at least one group, and a save callback is passed only when the model allows
    /// updates; otherwise the callback is null.
    /// </summary>
    private void UpdateCustomFieldsUi(EntityCustomFieldsModel model, CompositeDisposable disposables)
    {
        if (ViewModel?.Model == null)
        {
            return;
        }
        
        CustomFieldsContainer.Visibility = model.Groups.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
        
        CustomFieldsContainer.AddCustomFieldValues(model.EntityDetails, ViewModel.CustomFieldFileManager, model, ViewModel.Model.CanUpdate ? () => Save(model) : null, disposables);
    }

    /// <summary>
    /// Hands the edited custom fields model to the view model's save command.
    /// </summary>
    private void Save(EntityCustomFieldsModel model)
    {
        ViewModel?.SaveCommand.InvokeCommand(model);
    }

    /// <summary>
    /// Rebuilds the action buttons from scratch. The container is emptied and hidden first, so an
    /// early return for a missing model or a consumable asset leaves no buttons. An Update button
    /// comes first when the model allows updates, then one button per transition. For example,
    /// CanUpdate false with two transitions gives two buttons and a visible section; CanUpdate
    /// false with no transitions keeps the section hidden.
    /// </summary>
    private void UpdateAssetTransitionsUi(IObservableList<AssetMachineTransition> transitions)
    {
        TransitionsContainer.Children.Clear();
        AssetTransitionsContainer.Visibility = Visibility.Collapsed;

        if (ViewModel?.Model == null || ViewModel.Model.AssetDetailsModel?.IsConsumable == true)
        {
            return;
        }

        var hasTransitions = false;

        if (ViewModel.Model.CanUpdate)
        {
            var updateButton = new RadButton
            {
                Content = AppResources.Update,
                Style = (Style)TransitionsContainer.FindResource("ActionButtonStyle"),
            };

            // Attached through WeakEventManager, so UnsubscribeTransitionButtons does not remove
            // this handler.
            WeakEventManager<RadButton, RoutedEventArgs>.AddHandler(updateButton, nameof(RadButton.Click), UpdateButtonOnClick);

            TransitionsContainer.Children.Add(updateButton);
            
            hasTransitions = true;
        }
        
        foreach (var transition in transitions.Items)
        {
            // The transition id is stored in Tag and read back in TransitionButtonOnClick; the
            // button shows the name capitalized.
            var button = new RadButton
            {
                Tag = transition.Id,
                Content = transition.Name.Capitalize(),
                Style = (Style)TransitionsContainer.FindResource("ActionButtonStyle"),
            };

            button.Click += TransitionButtonOnClick;

            TransitionsContainer.Children.Add(button);
            
            hasTransitions = true;
        }

        AssetTransitionsContainer.Visibility = hasTransitions ? Visibility.Visible : Visibility.Collapsed;
    }

    private void UpdateButtonOnClick(object sender, RoutedEventArgs e)
    {
        // Starts the asset update command with no parameter.
        ViewModel?.UpdateAssetCommand.InvokeCommand();
    }
    
    private void TransitionButtonOnClick(object sender, RoutedEventArgs e)
    {
        // Only a button whose Tag holds a long id opens the create or update form for that
        // transition; the Update button has no Tag and is ignored here.
        if (sender is RadButton { Tag: long transitionId })
        {
            ViewModel?.ShowCreateUpdateFormCommand.InvokeCommand(transitionId);
        }
    }

    private void DeviceContainerOnClick()
    {
        // Passes the device id of the asset shown at the moment the device row is clicked.
        ViewModel?.ShowDeviceDetailsCommand.InvokeCommand(ViewModel.Model.AssetDetailsModel.DeviceId);
    }
    
    private void UnsubscribeTransitionButtons()
    {
        // Detaches TransitionButtonOnClick from every RadButton among the container's logical
        // children.
        var buttons = TransitionsContainer.LogicalChildrenOfType<RadButton>();

        foreach (var button in buttons)
        {
            button.Click -= TransitionButtonOnClick;
        }
    }
}
