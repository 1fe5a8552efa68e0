/*
 * Pairs one sort item with the list's view model so a row can show its sort direction and run the
 * shared selection command.
 */
using LordaLin.Imms.ViewModels;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View.Dialogs
{
    public class SortItemWrapper
    {
        public ItemSortListViewModel.SortItem Item { get; } 

        /// <summary>
        /// Recomputed on every read. It gives the selected direction when this item's Name matches
        /// the selected item's Name, and null otherwise, so only the selected row has a direction.
        /// </summary>
        public bool? Ascending
        {
            get
            {
                if (ViewModel.SelectedItem.Name == Item.Name)
                {
                    return ViewModel.SelectedItem.Ascending;
                }
                else
                {
                    return null;
                }
            }
        }

        public IReactiveCommand ItemClickCommand { get; }

        private ItemSortListViewModel ViewModel { get; }

        public SortItemWrapper(ItemSortListViewModel viewModel, ItemSortListViewModel.SortItem sortItem)
        {
            this.ViewModel = viewModel;
            this.Item = sortItem;
            // Each wrapper holds the view model's single SelectItemCommand rather than a command
            // of its own.
            this.ItemClickCommand = viewModel.SelectItemCommand;
        }
    }
}
