/*
 * Code-behind for the system picker content. It mirrors the view model's items into a local
 * wrapper collection on the UI thread and binds the list to it, then sets up infinite scrolling on
 * the list. It also forwards search box text to the view model and shows the search bar only when
 * the view model's ShowSearch is true.
 */
using DynamicData;
using DynamicData.Binding;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Extensions;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Dialogs.Wrappers;
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LordaLin.Imms.Wpf.View.Dialogs;

[ContentPresentation(
    WindowId = nameof(SystemPickerDialog),
    ContentId = nameof(SystemPickerList))]
public partial class SystemPickerList : UserControlView<SystemPickerListViewModel>
{
    /// <summary>
    /// This collection is the list's ItemsSource. It is filled only by the subscription made on
    /// activation.
    /// </summary>
    private readonly IObservableCollection<ItemHierarchicalPickerListItem> items =
        new ObservableCollectionExtended<ItemHierarchicalPickerListItem>();

    public SystemPickerList()
    {
        InitializeComponent();
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        if (ViewModel is { } model)
        {
            model.Items.Connect()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Transform(i => new ItemHierarchicalPickerListItem(ViewModel, i))
                .Bind(items, 25)
                .Subscribe()
                .DisposeWith(disposables);
        }

        ItemHierarchicalPickerList.ItemList.ItemsSource = items;
        // This is called after ItemsSource has been assigned. It receives ViewModel even when it
        // is null.
        ItemHierarchicalPickerList.ItemList.ConfigureInfiniteScroll(ViewModel);

        if (ViewModel is null) return;
        
        Observable.FromEventPattern<TextChangedEventArgs>(
                ItemHierarchicalPickerList.SearchTextBox, nameof(TextBox.TextChanged))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Select(e => ItemHierarchicalPickerList.SearchTextBox.Text)
            .Subscribe(text => ViewModel.SearchText = text)
            .DisposeWith(disposables);

        // Clear raises TextChanged, which sends the empty text to ViewModel.SearchText.
        ItemHierarchicalPickerList.ClearSearchButton.Click += (sender, args) =>
        {
            ItemHierarchicalPickerList.SearchTextBox.Clear();
        };

        ItemHierarchicalPickerList.SearchBar.Visibility = ViewModel is {ShowSearch: true}
            ? Visibility.Visible
            : Visibility.Collapsed;
    }
}
