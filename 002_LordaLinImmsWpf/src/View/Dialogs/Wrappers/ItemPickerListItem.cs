/*
 * Wraps a picker item for display and keeps its IsSelected flag in step with the view model's set
 * of selected ids. For date items it also shows a date, and each later date change is reported to
 * the item's callback before the item's selection is toggled. Disposing the wrapper ends its
 * subscriptions.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using LordaLin.Imms.Data;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using ReactiveUI;
using DataObject = LordaLin.Imms.Data.DataObject;

namespace LordaLin.Imms.Wpf.View.Dialogs.Wrappers;

public sealed class ItemPickerListItem : DataObject, IDisposable
{
    private bool isSelected;
    private DateTime selectedDate;
    private readonly ItemPickerListViewModel viewModel;
    private readonly CompositeDisposable disposables;

    public ItemPickerListViewModel.PickerItem Item { get; }

    public bool IsSelected
    {
        get => isSelected;
        set => SetProperty(ref isSelected, value, nameof(IsSelected));
    }

    public bool IsDateVisible { get; set; }

    public DateTime SelectedDate
    {
        get => selectedDate;
        set => SetProperty(ref selectedDate, value, nameof(SelectedDate));
    }

    public bool IsCheckBoxHidden { get; set; }

    public ReactiveCommand<long, Unit> ItemClickCommand { get; }

    public ItemPickerListItem(ItemPickerListViewModel viewModel, ItemPickerListViewModel.PickerItem item)
    {
        this.viewModel = viewModel;
        Item = item;
        disposables = new CompositeDisposable();
        ItemClickCommand = ReactiveCommand.Create<long>(DoItemClick);

        if (item is ItemPickerListViewModel.DatePickerItem datePickerItem)
        {
            IsDateVisible = true;
            // A date item with no current date starts at the present time.
            SelectedDate = datePickerItem.CurrentDate ?? DateTime.Now;

            this.WhenAnyValue(it => it.SelectedDate)
                .Skip(1)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    datePickerItem.DateSelectedAction(SelectedDate);
                    viewModel.ToggleSelectionCommand.InvokeCommand(Item.Id);
                })
                .DisposeWith(disposables);
        }

        // Every change to the selected ids re-evaluates this item's flag on the UI thread.
        viewModel.SelectedItemIds.Connect()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => SetSelected(item))
            .DisposeWith(disposables);

        // The flag is set right away because the subscription above delivers its updates later on
        // the main scheduler.
        SetSelected(item);
    }

    public void Dispose()
    {
        disposables?.Dispose();
    }

    private void SetSelected(ItemPickerListViewModel.PickerItem item)
    {
        IsSelected = viewModel.SelectedItemIds.Items.Contains(item.Id);
    }

    private void DoItemClick(long id)
    {
        // Clicking a date item that has no date yet first reports the present time to its
        // callback.
        if (Item is ItemPickerListViewModel.DatePickerItem datePickerItem
            && !datePickerItem.CurrentDate.HasValue)
        {
            datePickerItem.DateSelectedAction?.Invoke(DateTime.Now);
        }

        // The toggle uses the id passed to the command, not Item.Id.
        viewModel.ToggleSelectionCommand.InvokeCommand(id);
    }
}
