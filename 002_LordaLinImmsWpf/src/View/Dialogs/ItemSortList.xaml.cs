/*
 * Shows the view model's sort items as a clickable list with a title while the view is active. On
 * activation it copies the view model's non-blank title into the Title control and wraps each sort
 * item in a SortItemWrapper bound to ItemList. Both subscriptions end with the activation's
 * disposables.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls;

using DynamicData;
using DynamicData.Binding;

using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;

using ReactiveUI;

namespace LordaLin.Imms.Wpf.View.Dialogs
{
    [ContentPresentation(WindowId = "ItemSortDialog", ContentId = "ItemSortList")]
    public partial class ItemSortList : UserControlView<ItemSortListViewModel>
    {
        /// <summary>
        /// Wrapped items the list displays; the Bind step below keeps it matched to the view
        /// model's item set.
        /// </summary>
        private readonly IObservableCollection<SortItemWrapper> items = new ObservableCollectionExtended<SortItemWrapper>();

        public ItemSortList()
        {
            this.InitializeComponent();
        }

        protected override void OnActivated(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            base.OnActivated(disposables);

            ItemSortListViewModel? viewModel = ViewModel;
            if (viewModel is not null)
            {
                // Blank or whitespace titles are skipped, so the label keeps its previous content;
                // ObserveOn moves the update onto the UI thread, where the control must be
                // changed.
                viewModel
                    .WhenAnyValue(x => x.Title)
                    .Where(title => !string.IsNullOrWhiteSpace(title))
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(title => this.Title.Content = title)
                    .DisposeWith(disposables);
            }

            ItemSortListViewModel? vm = ViewModel;
            if (vm is not null)
            {
                // Transform wraps each added item, and Bind applies adds and removes to the
                // collection. The empty Subscribe is what starts the pipeline; without it nothing
                // reaches the list.
                vm
                    .Items
                    .Connect()
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Transform(it => new SortItemWrapper(ViewModel!, it))
                    .Bind(this.items)
                    .Subscribe()
                    .DisposeWith(disposables);
            }

            // Assigned even without a view model, so the list then shows an empty collection.
            this.ItemList.ItemsSource = this.items;
        }
    }
}
