#pragma warning disable 1591

using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using LordaLin.Imms.Utilities;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View {
    /// <summary>
    /// Logic for CaseDeviceListView.
    /// </summary>
    public sealed partial class CaseDeviceListView: UserControlView<LordaLin.Imms.ViewModels.CaseDeviceListViewModel>, System.Windows.Markup.IComponentConnector {
        
        private readonly DynamicData.Binding.IObservableCollection<LordaLin.Imms.Models.DeviceListModel> devices = new DynamicData.Binding.ObservableCollectionExtended<LordaLin.Imms.Models.DeviceListModel>();
        
        public CaseDeviceListView() {
            this.InitializeComponent();
        }

        protected override void OnViewModelChanged(System.Reactive.Disposables.CompositeDisposable disposables) {
            base.OnViewModelChanged(disposables);
            this.DeviceList.ItemsSource = this.devices;
            if(this.ViewModel is LordaLin.Imms.ViewModels.CaseDeviceListViewModel viewModel) {
                viewModel.WhenAnyValue(vm => vm.Model).Where(model => model is not null).Take(1).ObserveOn(ReactiveUI.RxApp.MainThreadScheduler).Subscribe(model => model.Devices.BindOnMainThread(this.devices, disposables)).DisposeWith(disposables);
            }
        }

        private void DeviceListOnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            var selectedDeviceList = e.AddedItems.OfType<LordaLin.Imms.Models.DeviceListModel>().FirstOrDefault();
            
            if(selectedDeviceList is not null) {
                this.ViewModel?.DeviceClickedCommand.InvokeCommand(selectedDeviceList.Id);
            }
        }
    }
}
#pragma warning restore 1591
