/*
 * Wraps a hierarchical picker item for display and exposes the owning view model's select and
 * expand commands.
 */
using System;
using System.Reactive.Disposables;
using LordaLin.Imms.Data;
using LordaLin.Imms.ViewModels;
using ReactiveUI;
using DataObject = LordaLin.Imms.Data.DataObject;

namespace LordaLin.Imms.Wpf.View.Dialogs.Wrappers;

public sealed class ItemHierarchicalPickerListItem : DataObject, IDisposable
{
    private readonly CompositeDisposable disposables;

    public ItemHierarchicalPickerListViewModel.PickerItem Item { get; }

    /// <summary>
    /// This is read straight from the item on each get, and this class raises no change
    /// notification for it.
    /// </summary>
    public bool IsSelected => Item.IsSelected;

    public IReactiveCommand ItemClickCommand { get; }

    public IReactiveCommand ExpandItemCommand { get; }

    public ItemHierarchicalPickerListItem(
        ItemHierarchicalPickerListViewModel viewModel,
        ItemHierarchicalPickerListViewModel.PickerItem item)
    {
        Item = item;
        disposables = new CompositeDisposable();
        // Every wrapper built from the same view model shares that view model's command instances.
        ItemClickCommand = viewModel.SelectItemCommand;
        ExpandItemCommand = viewModel.ExpandItemCommand;
    }

    public void Dispose()
    {
        disposables?.Dispose();
    }
}
