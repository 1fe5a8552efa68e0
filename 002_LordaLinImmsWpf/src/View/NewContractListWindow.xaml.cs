/*
 * Modal window for picking contracts: the view model's contracts are mirrored on the main thread
 * into a local collection that ContractsList shows, and a click on an item toggles that contract
 * through the view model's command.
 */
namespace LordaLin.Imms.Wpf.View {
    [LordaLin.Imms.Wpf.Utilities.WindowPresentation(WindowId = "NewContractListWindow", Modal = true)]
    public partial class NewContractListWindow : WindowView<LordaLin.Imms.ViewModels.NewContractListViewModel> {
        private readonly object synchronizationLock = new object();
        private readonly DynamicData.Binding.IObservableCollection<LordaLin.Imms.Models.ContractPickerModel> contracts = new DynamicData.Binding.ObservableCollectionExtended<LordaLin.Imms.Models.ContractPickerModel>();
        public NewContractListWindow() {
            InitializeComponent();
            // WPF takes synchronizationLock whenever it reads contracts, so any change made from
            // another thread must hold the same lock.
            System.Windows.Data.BindingOperations.EnableCollectionSynchronization(contracts, synchronizationLock);
        }
        protected override void OnViewModelChanged(System.Reactive.Disposables.CompositeDisposable disposables) {
            base.OnViewModelChanged(disposables);
            if (ViewModel == null) {
                return;
            }
            // The binding goes into disposables, so it ends when they are disposed.
            LordaLin.Imms.Utilities.SourceListExtensions.BindOnMainThread<LordaLin.Imms.Models.ContractPickerModel>(ViewModel.Contracts, contracts, disposables);
            ContractsList.ItemsSource = contracts;
        }
        private void OnContractClick(object sender, System.Windows.RoutedEventArgs e) {
            // The clicked element's Tag must be the ContractPickerModel it shows, or the cast
            // throws.
            LordaLin.Imms.Utilities.ReactiveCommandExtensions.InvokeCommand<LordaLin.Imms.Models.ContractPickerModel, System.Reactive.Unit>(ViewModel.ToggleSelectionCommand, (LordaLin.Imms.Models.ContractPickerModel)((System.Windows.FrameworkElement)sender).Tag);
        }
    }
}
