/*
 * Groups picker entries under one title: the constructor wraps each PickerItem in an
 * ItemPickerListItem tied to the shared view model and adds them all to an observable collection
 * in one batch.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DynamicData.Binding;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Dialogs;
using LordaLin.Imms.Wpf.View.Dialogs.Wrappers;
using LordaLin.Imms.Wpf.View.Layouts;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View.Utilities
{
    public class ItemSection
    {
        public string Title { get; }

        public IObservableCollection<ItemPickerListItem> Items { get; } = new ObservableCollectionExtended<ItemPickerListItem>();

        public ItemSection(string title, IEnumerable<ItemPickerListViewModel.PickerItem> items, ItemPickerListViewModel viewModel)
        {
            Title = title;

            // Check boxes are hidden when the view model is in single-value mode; the flag is read
            // once, as each item is built.
            Telerik.Windows.Controls.CollectionExtensions.AddRange(Items, items.Select(it => new ItemPickerListItem(viewModel, it)
            {
                IsCheckBoxHidden = viewModel.IsSingleValue,
            }));
        }
    }
}
