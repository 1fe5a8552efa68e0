/*
 * Shows the view model's contracts in the synchronized projects list and toggles a contract's
 * selection when its item is clicked. Contracts are copied into a local collection that keeps the
 * same instance for the window's lifetime. The binding is tied to the disposables given for each
 * view model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DynamicData.Binding;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View;

[WindowPresentation(WindowId = "ContractSynchronizationListWindow", Modal = true)]
public partial class ContractSynchronizationListWindow : WindowView<ContractSynchronizationListViewModel>
{
    private readonly IObservableCollection<ContractPickerModel> contracts =
        new ObservableCollectionExtended<ContractPickerModel>();

    private readonly object synchronizationLock = new();

    public ContractSynchronizationListWindow()
    {
        InitializeComponent();
        // Lets WPF take this lock when the collection changes from a non-UI thread.
        BindingOperations.EnableCollectionSynchronization(contracts, synchronizationLock);
    }

    protected override void OnViewModelChanged(System.Reactive.Disposables.CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        if (ViewModel is null)
        {
            return;
        }

        ViewModel.Contracts.BindOnMainThread(contracts, disposables);

        SynchronizedProjectsList.ItemsSource = contracts;
    }

    /// <summary>
    /// The clicked element's Tag must hold the ContractPickerModel to toggle.
    /// </summary>
    private void OnContractClick(object sender, RoutedEventArgs e)
        => ViewModel!.ToggleSelectionCommand.InvokeCommand((ContractPickerModel)((FrameworkElement)sender).Tag);
}
