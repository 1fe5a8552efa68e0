/*
 * Fills a hierarchical picker with the view model's location items and feeds its search box into
 * the view model while the view is active. Items arrive on the UI thread as wrapper objects bound
 * to the picker's list. Typed search text goes to SearchText, the clear button empties the box,
 * and ShowSearch decides whether the search bar is shown.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using DynamicData;
using DynamicData.Binding;

using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Dialogs.Wrappers;

using ReactiveUI;

namespace LordaLin.Imms.Wpf.View.Dialogs
{
    [ContentPresentation(WindowId = "LocationPickerDialog", ContentId = "LocationPickerList")]
    public partial class LocationPickerList : UserControlView<LocationPickerListViewModel>
    {
        /// <summary>
        /// Wrapped entries the picker list shows, kept in step with the view model's items by the
        /// pipeline below.
        /// </summary>
        private readonly IObservableCollection<ItemHierarchicalPickerListItem> items = new ObservableCollectionExtended<ItemHierarchicalPickerListItem>();

        public LocationPickerList()
        {
            this.InitializeComponent();
        }

        protected override void OnActivated(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            base.OnActivated(disposables);

            LocationPickerListViewModel? vm = this.ViewModel;
            if (vm is not null)
            {
                // Each view model item becomes an ItemHierarchicalPickerListItem. The empty
                // Subscribe starts the flow, and disposal ends it on deactivation.
                vm.Items.Connect()
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Transform(i => new ItemHierarchicalPickerListItem(this.ViewModel!, i))
                    .Bind(this.items)
                    .Subscribe()
                    .DisposeWith(disposables);
            }

            // Set even when there is no view model, leaving the list empty.
            this.ItemHierarchicalPickerList.ItemList.ItemsSource = items;

            if (this.ViewModel is not null)
            {
                // Each TextChanged event sends the box's full current text, not the change, to
                // SearchText.
                Observable.FromEventPattern<System.Windows.Controls.TextChangedEventArgs>(this.ItemHierarchicalPickerList.SearchTextBox, "TextChanged")
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Select(e => this.ItemHierarchicalPickerList.SearchTextBox.Text)
                    .Subscribe(text => this.ViewModel!.SearchText = text)
                    .DisposeWith(disposables);

                // Clearing the box raises TextChanged, so the empty text reaches SearchText
                // through the subscription above.
                this.ItemHierarchicalPickerList.ClearSearchButton.Click += (object sender, RoutedEventArgs args) =>
                {
                    this.ItemHierarchicalPickerList.SearchTextBox.Clear();
                };

                // Read once at activation; a later change to ShowSearch does not update the bar.
                this.ItemHierarchicalPickerList.SearchBar.Visibility = this.ViewModel is not null && this.ViewModel.ShowSearch ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
