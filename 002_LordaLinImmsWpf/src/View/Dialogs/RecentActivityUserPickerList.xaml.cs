/*
 * Picker list for recent-activity users with two layouts. With no top items it shows one live flat
 * list mirrored from Items; otherwise it shows a sectioned list with a top section and an optional
 * second section. Text typed in the search box is pushed to the view model's SearchText. The
 * search bar and the select-button container are shown or collapsed from view-model flags, and a
 * selection from the list becomes a toggle command on the item's Id.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using DynamicData;
using DynamicData.Binding;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Dialogs.Wrappers;
using LordaLin.Imms.Wpf.View.Utilities;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View.Dialogs;

[ContentPresentation(WindowId = nameof(RecentActivityUserPickerDialog), ContentId = nameof(RecentActivityUserPickerList))]
public partial class RecentActivityUserPickerList : UserControlView<RecentActivityUserPickerListViewModel>
{
    private readonly IObservableCollection<ItemPickerListItem> listItems = new ObservableCollectionExtended<ItemPickerListItem>();
    private readonly IObservableCollection<ItemSection> sectionModels = new ObservableCollectionExtended<ItemSection>();

    public RecentActivityUserPickerList()
    {
        InitializeComponent();
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        if (ViewModel is null)
        {
            return;
        }

        // The layout is chosen on each activation from TopItems.Count: 0 top items give the flat
        // list, and 3 give the sectioned list.
        if (ViewModel.TopItems.Count == 0)
        {
            ViewModel.Items
                .Connect()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Transform(it => new ItemPickerListItem(ViewModel, it))
                .Bind(listItems)
                .Subscribe()
                .DisposeWith(disposables);

            ItemList.ItemsSource = listItems;
            ItemListContainer.Visibility = Visibility.Visible;
        }
        else
        {
            // Cleared first so that a repeat activation does not stack duplicate sections.
            sectionModels.Clear();
            sectionModels.Add(new ItemSection(ViewModel.TopItemsTitle, ViewModel.TopItems.Items, ViewModel));

            // The second section is added only when Items has at least one entry, so no empty
            // section follows the top one.
            if (ViewModel.Items.Items.Any())
            {
                sectionModels.Add(new ItemSection(ViewModel.ItemsTitle, ViewModel.Items.Items, ViewModel));
            }

            ItemSectionedList.ItemsSource = sectionModels;
            ItemSectionedList.Visibility = Visibility.Visible;
        }

        // Every text change, including the one caused by Clear, sends the box's current text to
        // SearchText on the UI thread.
        Observable.FromEventPattern<TextChangedEventArgs>(SearchTextBox, nameof(SearchTextBox.TextChanged))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Select(_ => SearchTextBox.Text)
            .Subscribe(text => ViewModel.SearchText = text)
            .DisposeWith(disposables);

        ClearSearchButton.Click += (_, _) => SearchTextBox.Clear();
        
        SearchBar.Visibility = ViewModel?.ShowSearch == true ? Visibility.Visible : Visibility.Collapsed;
        SelectButtonContainer.Visibility = ViewModel?.ShowSelectButtonIfItemPreselected == true
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    /// <summary>
    /// Only the first newly added ItemPickerListItem counts. Removals and other item types are
    /// ignored, and a null view model makes the call do nothing.
    /// </summary>
    internal void OnItemSelect(SelectionChangedEventArgs e)
    {
        var item = e.AddedItems.OfType<ItemPickerListItem>().FirstOrDefault();
        if (item is not null)
        {
            ViewModel?.ToggleSelectionCommand.InvokeCommand(item.Item.Id);
        }
    }
}
