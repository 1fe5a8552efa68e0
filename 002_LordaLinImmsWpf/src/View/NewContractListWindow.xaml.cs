namespace LordaLin.Imms.Wpf.View {
    [LordaLin.Imms.Wpf.Utilities.WindowPresentation(WindowId = "NewContractListWindow", Modal = true)]
    public partial class NewContractListWindow : WindowView<LordaLin.Imms.ViewModels.NewContractListViewModel> {
        private readonly object synchronizationLock = new object();
        private readonly DynamicData.Binding.IObservableCollection<LordaLin.Imms.Models.ContractPickerModel> contracts = new DynamicData.Binding.ObservableCollectionExtended<LordaLin.Imms.Models.ContractPickerModel>();
        public NewContractListWindow() {
            InitializeComponent();
            System.Windows.Data.BindingOperations.EnableCollectionSynchronization((System.Collections.IEnumerable)contracts, synchronizationLock);
        }
        protected override void OnViewModelChanged(System.Reactive.Disposables.CompositeDisposable disposables) {
            base.OnViewModelChanged(disposables);
            if ((object)ViewModel == null) {
                return;
            }
            LordaLin.Imms.Utilities.SourceListExtensions.BindOnMainThread<LordaLin.Imms.Models.ContractPickerModel>(((LordaLin.Imms.ViewModels.BaseContractListViewModel<LordaLin.Imms.ViewModels.NewContractListViewModel.Parameter>)ViewModel).Contracts, contracts, disposables);
            ContractsList.ItemsSource = (System.Collections.IEnumerable)contracts;
        }
        private void OnContractClick(object sender, System.Windows.RoutedEventArgs e) {
            LordaLin.Imms.Utilities.ReactiveCommandExtensions.InvokeCommand<LordaLin.Imms.Models.ContractPickerModel, System.Reactive.Unit>((ReactiveUI.ReactiveCommandBase<LordaLin.Imms.Models.ContractPickerModel, System.Reactive.Unit>)((LordaLin.Imms.ViewModels.BaseContractListViewModel<LordaLin.Imms.ViewModels.NewContractListViewModel.Parameter>)ViewModel).ToggleSelectionCommand, (LordaLin.Imms.Models.ContractPickerModel)(object)((System.Windows.FrameworkElement)sender).Tag);
        }
    }
}
