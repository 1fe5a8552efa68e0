/*
 * Code-behind for the symptom picker content. On activation it mirrors the view model's item list
 * into a local collection of wrapper items on the UI thread and uses that collection as the list's
 * ItemsSource. It pushes search box text into the view model and shows the search bar only when
 * the view model asks for it.
 */
using DynamicData;
using DynamicData.Binding;
using LordaLin.Imms.ViewModels;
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
    WindowId = nameof(SymptomPickerDialog),
    ContentId = nameof(SymptomPickerList))]
public partial class SymptomPickerList : UserControlView<SymptomPickerListViewModel>
{
    /// <summary>
    /// Wrappers built from the view model's items; the list control binds to this collection.
    /// </summary>
    private readonly IObservableCollection<ItemHierarchicalPickerListItem> items =
        new ObservableCollectionExtended<ItemHierarchicalPickerListItem>();

    public SymptomPickerList()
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

        // This is assigned even without a view model, in which case the list shows the empty
        // collection.
        ItemHierarchicalPickerList.ItemList.ItemsSource = items;

        if (ViewModel is null) return;

        Observable.FromEventPattern<TextChangedEventArgs>(
                ItemHierarchicalPickerList.SearchTextBox, nameof(TextBox.TextChanged))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Select(e => ItemHierarchicalPickerList.SearchTextBox.Text)
            .Subscribe(text => ViewModel.SearchText = text)
            .DisposeWith(disposables);

        // Clearing the box raises TextChanged, so SearchText is reset through the subscription
        // above.
        ItemHierarchicalPickerList.ClearSearchButton.Click += (sender, args) =>
        {
            ItemHierarchicalPickerList.SearchTextBox.Clear();
        };

        ItemHierarchicalPickerList.SearchBar.Visibility = ViewModel is {ShowSearch: true}
            ? Visibility.Visible
            : Visibility.Collapsed;
    }
}
