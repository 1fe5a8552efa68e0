/*
 * Shows the exceptions found for a bulk action as a list and wires the Continue and Select all
 * controls to the view model. On activation, the view model's Models collection feeds the items
 * collection behind ExceptionListBox. A change to Models or to ViewReloadToggle reruns
 * ReloadExceptionList on the main thread. That method resets each row's callback, tick state and
 * tick visibility from the view model, so a row holds no selection of its own between reloads.
 * Every subscription and binding is added to the activation disposables and ends with them.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Utilities;
using Telerik.Windows.Controls;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Models;
using DynamicData.Binding;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View
{
    [ContentPresentation(
        ContentId = "BulkActionWindow.BulkActionContent")]
    public partial class BulkActionExceptionListView : UserControlView<BulkActionExceptionListViewModel>
    {
        /// <summary>
        /// The list box's backing collection. As a field it is the same instance on every
        /// activation, and in this code it is filled only through the BindOnMainThread call in
        /// OnActivated.
        /// </summary>
        readonly IObservableCollection<BaseBulkActionModel.ExceptionModel> items = new ObservableCollectionExtended<BaseBulkActionModel.ExceptionModel>();

        public BulkActionExceptionListView()
        {
            InitializeComponent();
        }

        protected override void OnActivated(CompositeDisposable disposables)
        {
            base.OnActivated(disposables);

            BulkActionExceptionListViewModel? bind = ViewModel;
            if (bind != null)
            {
                // This is bound before items becomes the ItemsSource. With a null view model the
                // list box shows the still-empty collection.
                bind.Models.BindOnMainThread(items, disposables);
            }

            ExceptionListBox.ItemsSource = items;

            ViewModel?.Models
                .Connect()
                .DistinctUntilChanged()
                .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
                .Subscribe(c => ReloadExceptionList())
                .DisposeWith(disposables);

            // WhenAnyValue also emits the current value on subscribe, so the rows are refreshed
            // once at activation even if ViewReloadToggle never changes.
            ViewModel?
                .WhenAnyValue(vm => vm.ViewReloadToggle)
                .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
                .Subscribe(c => ReloadExceptionList())
                .DisposeWith(disposables);

            // The two subscriptions above already skip a null view model through ?., but the
            // bindings below need a non-null one, so activation stops here.
            if (ViewModel == null)
            {
                return;
            }

            // Continue proceeds with the devices without exceptions plus the overrides chosen; it
            // is shown only while at least one device would proceed.
            this.BindCommand(ViewModel, vm => vm.ContinueCommand, v => v.ContinueButton)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.IsContinueVisible, v => v.ContinueButton.Visibility,
                    isVisible => isVisible ? Visibility.Visible : Visibility.Collapsed)
                .DisposeWith(disposables);

            // Select all toggles every overridable exception; offered only when one is
            // overridable.
            this.BindCommand(ViewModel, vm => vm.ToggleSelectAllCommand, v => v.SelectAllCheckBox)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.SelectAllTitle, v => v.SelectAllCheckBox.Content)
                .DisposeWith(disposables);
            // IsChecked is a nullable bool, so the plain bool is cast; this binding never puts the
            // checkbox in the indeterminate state.
            this.OneWayBind(ViewModel, vm => vm.AreAllSelected, v => v.SelectAllCheckBox.IsChecked, areAll => (bool?)areAll)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.IsSelectAllVisible, v => v.SelectAllCheckBox.Visibility,
                    isVisible => isVisible ? Visibility.Visible : Visibility.Collapsed)
                .DisposeWith(disposables);
        }

        /// <summary>
        /// Rows are refreshed in place: each gets a callback that flips its EntityId in the view
        /// model, plus the view model's selection; only overridable rows show a tick box.
        /// </summary>
        private void ReloadExceptionList()
        {
            if (ViewModel == null)
            {
                return;
            }

            // This walks the list box's own Items rather than the items field, so only rows it
            // holds at this moment are touched; entries that are not ExceptionModel are skipped.
            for (int i = 0; i < ExceptionListBox.Items.Count; i++)
            {
                BaseBulkActionModel.ExceptionModel? exceptionListModel = ExceptionListBox.Items[i] as BaseBulkActionModel.ExceptionModel;
                if (exceptionListModel != null)
                {
                    // The lambda captures this iteration's local, so each row's callback keeps its
                    // own row; ViewModel is read when the callback runs, not when it is assigned.
                    exceptionListModel.OnSelected = () =>
                    {
                        ViewModel.ToggleSelection(exceptionListModel.EntityId);
                    };
                    // Selection is kept in the view model by EntityId, so this is copied again on
                    // every reload to keep rows in step after Models changes.
                    exceptionListModel.IsSelected = ViewModel.IsSelected(exceptionListModel.EntityId);
                    exceptionListModel.IsSelectVisible = exceptionListModel.IsOverridable;
                }
            }
        }
    }
}
