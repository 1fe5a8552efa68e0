/*
 * Edits the custom field values for a bulk action and shows the errors of a refused save. The
 * fields are built once when the view model is set. A field can ask for the fields to be built
 * again, because RefreshCustomFields passes itself as the refresh callback. Error messages come
 * from the view model's observable list and are re-rendered on the main thread on each change. The
 * save button's command, text and enabled state, and the entity summary button, are bound to the
 * view model.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using LordaLin.Imms.Data;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Wpf.Utilities;
using DynamicData.Binding;
using ReactiveUI;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Map;
using IListExtensions = Telerik.Windows.Controls.Map.IListExtensions;
using LordaLin.Imms.Wpf.View.Extensions;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(ContentId = "BulkActionWindow.BulkActionContent")]
public partial class BulkActionCustomFieldsView : UserControlView<BulkActionCustomFieldsViewModel>
{
    public BulkActionCustomFieldsView()
    {
        InitializeComponent();
    }
    
    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        if (ViewModel == null)
        {
            return;
        }

        // Decided once from the group count at this point; zero groups hides the container.
        CustomFieldsContainer.Visibility = ViewModel.Model.CustomFieldsModel.Groups.Count == 0
            ? Visibility.Collapsed
            : Visibility.Visible;

        RefreshCustomFields(disposables);

        // A refused save (a required value left empty) lists its messages below the fields.
        ViewModel.ErrorMessages.Connect()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateErrorMessages())
            .DisposeWith(disposables);

        // Save for an update, Continue for a task template or transition (SaveButtonText), and
        // held while attached files are still being processed (CanSave).
        this.BindCommand(ViewModel, vm => vm.SaveCommand, v => v.SaveButton)
            .DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.SaveButtonText, v => v.SaveButton.Content)
            .DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.CanSave, v => v.SaveButton.IsEnabled)
            .DisposeWith(disposables);

        // The devices the values are written to (BulkActionEntityWindow).
        this.BindCommand(ViewModel, vm => vm.ShowEntitiesCommand, v => v.ShowEntitiesButton)
            .DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.Model.EntityModelsToUpdateString, v => v.ShowEntitiesButton.Content)
            .DisposeWith(disposables);
    }

    private void UpdateErrorMessages()
    {
        if (ViewModel == null)
        {
            return;
        }

        // Passes a snapshot of the current messages, so an empty list clears the container.
        ErrorContainer?.Refresh([.. ViewModel.ErrorMessages.Items]);
        // Scrolls only when there is at least one message, so the errors below the fields come
        // into view.
        if (ViewModel.ErrorMessages.Items.Any())
        {
            ScrollViewer.ScrollToBottom();
        }
    }

    private void RefreshCustomFields(CompositeDisposable disposables)
    {
        if (ViewModel == null)
        {
            return;
        }

        // The container rebuilds the fields with the same disposables, so subscriptions from
        // earlier builds stay until the view model changes.
        CustomFieldsContainer.AddCustomFields(
            ViewModel.Model.CustomFieldsModel.EntityDetails,
            ViewModel.CustomFieldFileManager,
            ViewModel.AutoCompleteProvider,
            ViewModel.Model.CustomFieldsModel,
            () => RefreshCustomFields(disposables),
            disposables);
    }
}
