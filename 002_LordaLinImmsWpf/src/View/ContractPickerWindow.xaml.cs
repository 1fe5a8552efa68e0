/*
 * Lists the view model's contracts, sends the search text to the view model on every edit, and
 * toggles a contract's selection when its item is clicked. Contracts are copied into a local
 * collection that the list shows. The binding and the search subscription are tied to the
 * disposables given for each view model.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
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

[WindowPresentation(WindowId = "ContractPickerWindow", Modal = true)]
public partial class ContractPickerWindow : WindowView<ContractPickerViewModel>
{
    private readonly IObservableCollection<ContractPickerModel> contracts =
        new ObservableCollectionExtended<ContractPickerModel>();

    private readonly object synchronizationLock = new();

    public ContractPickerWindow()
    {
        InitializeComponent();
        // Registers the lock so WPF can take it when the collection changes from a non-UI thread.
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

        ContractsList.ItemsSource = contracts;

        // Each text change is read on the main thread and written to SearchText, so clearing the
        // box also resets the search.
        Observable
            .FromEventPattern<TextChangedEventArgs>(SearchTextBox, nameof(SearchTextBox.TextChanged))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Select(e => SearchTextBox.Text)
            .Subscribe(text => ViewModel.SearchText = text)
            .DisposeWith(disposables);

        ClearSearchButton.Click += (sender, args) => SearchTextBox.Clear();
    }

    /// <summary>
    /// The clicked element's Tag must hold the contract to toggle.
    /// </summary>
    private void OnContractClick(object sender, RoutedEventArgs e)
        => ViewModel!.ToggleSelectionCommand.InvokeCommand((ContractPickerModel)((FrameworkElement)sender).Tag);
}
