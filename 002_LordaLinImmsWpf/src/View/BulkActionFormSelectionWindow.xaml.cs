/*
 * Modal window listing entities as tickable rows, with a select-all checkbox bound to the view
 * model. On activation, Models feeds the items collection behind EntityListBox. A change to Models
 * or to ViewReloadToggle reruns UpdateUi on the main thread, which reapplies each row's tick
 * callback and tick state from the view model, keyed by Id.
 */
using DynamicData.Binding;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveUI;
using Splat;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View
{
    [WindowPresentation(
        WindowId = "BulkActionFormSelectionWindow",
        Modal = true)]
    public partial class BulkActionFormSelectionWindow : WindowView<BulkActionFormSelectionViewModel>
    {
        readonly IObservableCollection<BaseBulkActionModel.EntityModel> items = new ObservableCollectionExtended<BaseBulkActionModel.EntityModel>();

        public BulkActionFormSelectionWindow()
        {
            InitializeComponent();
        }

        protected override void OnActivated(CompositeDisposable disposables)
        {
            base.OnActivated(disposables);

            BulkActionFormSelectionViewModel? bind = ViewModel;
            if (bind != null)
            {
                // Bound before items becomes the ItemsSource below; with a null view model the
                // list box stays on the empty collection.
                bind.Models.BindOnMainThread(items, disposables);
            }

            EntityListBox.ItemsSource = items;

            ViewModel?.Models
                .Connect()
                .DistinctUntilChanged()
                .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
                .Subscribe(c => UpdateUi())
                .DisposeWith(disposables);

            ViewModel?
                .WhenAnyValue(vm => vm.ViewReloadToggle)
                .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
                .Subscribe(c => UpdateUi())
                .DisposeWith(disposables);

            // The ?. subscriptions above tolerate a null view model; the command bindings below do
            // not, so activation ends here.
            if (ViewModel == null)
            {
                return;
            }

            // Continue copies the form to the ticked devices; select all ticks or clears them all.
            this.BindCommand(ViewModel, vm => vm.ContinueCommand, v => v.ContinueButton)
                .DisposeWith(disposables);
            this.BindCommand(ViewModel, vm => vm.ToggleSelectAllCommand, v => v.SelectAllCheckBox)
                .DisposeWith(disposables);
            // IsChecked takes a nullable bool, hence the cast.
            this.OneWayBind(ViewModel, vm => vm.AreAllSelected, v => v.SelectAllCheckBox.IsChecked, areAll => (bool?)areAll)
                .DisposeWith(disposables);
        }

        private void UpdateUi()
        {
            if (ViewModel == null)
            {
                return;
            }

            // Every entry that is an EntityModel gets a tick callback; unlike the exception list,
            // no row's tick visibility is set here.
            for (int i = 0; i < EntityListBox.Items.Count; i++)
            {
                BaseBulkActionModel.EntityModel? entityModel = EntityListBox.Items[i] as BaseBulkActionModel.EntityModel;
                if (entityModel != null)
                {
                    // Captures this iteration's entityModel, so each callback toggles its own Id
                    // on the view model as read at call time.
                    entityModel.OnSelected = () =>
                    {
                        ViewModel.ToggleSelection(entityModel.Id);
                    };
                    // Ticks live in the view model, so each reload overwrites the row's state with
                    // the view model's answer for its Id.
                    entityModel.IsSelected = ViewModel.IsSelected(entityModel.Id);
                }
            }
        }
    }
}
