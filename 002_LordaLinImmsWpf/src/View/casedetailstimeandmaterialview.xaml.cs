namespace LordaLin.Imms.Wpf.View {
    /// <summary>
    /// View code for the associated CaseDetailsTimeAndMaterialViewModel.
    /// </summary>
    public partial class CaseDetailsTimeAndMaterialView: UserControlView<LordaLin.Imms.ViewModels.CaseDetailsTimeAndMaterialViewModel> {
        public CaseDetailsTimeAndMaterialView() {
            this.InitializeComponent();
        }

        protected override void OnViewModelChanged(System.Reactive.Disposables.CompositeDisposable disposables) {
            base.OnViewModelChanged(disposables);
            var viewModel = this.ViewModel;
            if(viewModel is null) {
                return;
            }
            this.MaterialUsageView.Content = new LordaLin.Imms.Wpf.View.CaseMaterialUsageListView() { ViewModel = viewModel.CaseMaterialUsageListViewModel };
            this.ActivitiesView.Content = new LordaLin.Imms.Wpf.View.CaseActivityListView() { ViewModel = viewModel.CaseActivityListViewModel };
            this.BillableActivitiesView.Content = new LordaLin.Imms.Wpf.View.CaseBillableActivityListView() { ViewModel = viewModel.CaseBillableActivityListViewModel };
            this.MiscellaneousUsageView.Content = new LordaLin.Imms.Wpf.View.CaseMiscellaneousUsageListView() { ViewModel = viewModel.CaseMiscellaneousUsageListViewModel };
        }
    }
}
