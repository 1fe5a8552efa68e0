/*
 * Lists the entities of an activity update in a RadListBox and opens the details of the one the
 * user selects. Each time the view model changes, its Entities are mirrored into one collection
 * held in a field, which stays the list's ItemsSource. Selecting an item sends that item's Id to
 * ShowEntityDetailsCommand.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls;
using System.Linq;
using DynamicData;
using System.Windows;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.ViewModels;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View
{
    [ContentPresentation(WindowId = nameof(ActivityUpdateWindow), ContentId = $"{nameof(ActivityUpdateWindow)}.{nameof(ActivityUpdateWindow.ActivityUpdateView)}")]
    public partial class ActivityUpdateEntityListView : UserControlView<ActivityUpdateEntityListViewModel>
    {
        /// <summary>
        /// One collection serves the list box for the whole life of the view, and each view model's
        /// entities are bound into it.
        /// </summary>
        private readonly global::DynamicData.Binding.IObservableCollection<Imms.Models.IEntityListModel> entityListItems =
            new global::DynamicData.Binding.ObservableCollectionExtended<Imms.Models.IEntityListModel>();
        
        public ActivityUpdateEntityListView()
        {
            InitializeComponent();
        }

        protected override void OnViewModelChanged(CompositeDisposable disposables)
        {
            // React to ViewModel change
            base.OnViewModelChanged(disposables);

            var vm = ViewModel;
            if (vm == null)
            {
                return;
            }

            // The binding is tied to this view model's disposables, so it ends when a new view
            // model replaces this one.
            vm.Entities.BindOnMainThread(entityListItems, disposables);

            // Bind to the RadListBox's ItemsSource
            EntityListBox.ItemsSource = entityListItems;
        }

        private void ItemListOnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first newly selected entity counts. A pure deselection has no added items,
            // so it gives null and does nothing.
            var item = e.AddedItems?.OfType<Imms.Models.IEntityListModel>().FirstOrDefault();
            if (item == null)
            {
                return;
            }

            var vm = ViewModel;
            if (vm == null)
            {
                return;
            }

            // The command gets only the entity's Id, not the list item itself.
            vm.ShowEntityDetailsCommand.InvokeCommand(item.Id);

        }
    }
}
