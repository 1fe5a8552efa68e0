/*
 * This modal dialog lists device selection models. When the user picks one, it runs the view
 * model's create-case command with that model and then closes.
 */
using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.View.Dialogs;

/// <summary>
/// Interaction logic for CaseCreationDeviceSelectionDialog.xaml.
/// </summary>
[WindowPresentation(WindowId = nameof(CaseCreationDeviceSelectionDialog), Modal = true)]
public partial class CaseCreationDeviceSelectionDialog
{
    private readonly IObservableCollection<CaseCreationDeviceSelectionModel> models = new ObservableCollectionExtended<CaseCreationDeviceSelectionModel>();

    public CaseCreationDeviceSelectionDialog()
    {
        InitializeComponent();
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        // The models collection is still set as the source when there is no view model, so the
        // list just shows empty.
        if (ViewModel is { } viewModel)
            viewModel.Models.BindOnMainThread(models, disposables);
        CaseExtendedCreationList.ItemsSource = models;
    }

    private void CaseExtendedCreationOnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Only the first newly selected model counts. A change that only deselects adds nothing
        // and returns without closing.
        if (e.AddedItems.OfType<CaseCreationDeviceSelectionModel>().FirstOrDefault() is not { } selectedItem)
            return;

        if (ViewModel is { } viewModel)
            viewModel.CreateCaseCommand.InvokeCommand(selectedItem);

        // The dialog closes after a pick even when there is no view model to run the command.
        base.Close();
    }
}
