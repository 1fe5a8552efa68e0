/*
 * Flat picker list for recent users. On activation it mirrors Items into wrapper items on the UI
 * thread, pushes each search-box edit to SearchText, and shows the search bar only when ShowSearch
 * is true.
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

namespace LordaLin.Imms.Wpf.View.Dialogs;

[ContentPresentation(WindowId = nameof(RecentUserPickerDialog), ContentId = nameof(RecentUserPickerList))]
public partial class RecentUserPickerList : UserControlView<RecentUserPickerListViewModel>
{
    private readonly IObservableCollection<ItemPickerListItem> listItems = new ObservableCollectionExtended<ItemPickerListItem>();

    public RecentUserPickerList()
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

        // Transform builds one ItemPickerListItem for each source item. The pipeline lasts as long
        // as the passed disposables.
        ViewModel.Items
            .Connect()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Transform(it => new ItemPickerListItem(ViewModel, it))
            .Bind(listItems)
            .Subscribe()
            .DisposeWith(disposables);

        ItemList.ItemsSource = listItems;

        // Reads the box's Text rather than the event args, so clearing the box also sends the
        // cleared text to the view model.
        Observable.FromEventPattern<TextChangedEventArgs>(SearchTextBox, nameof(SearchTextBox.TextChanged))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Select(e => SearchTextBox.Text)
            .Subscribe(text => ViewModel.SearchText = text)
            .DisposeWith(disposables);

        ClearSearchButton.Click += (sender, args) =>
        {
            SearchTextBox.Clear();
        };
        
        SearchBar.Visibility = ViewModel.ShowSearch ? Visibility.Visible : Visibility.Collapsed;
    }
}
