/*
 * Shows a hierarchical symptom picker inside the case-update window. Items from the view model are
 * wrapped and bound to the nested picker control's list, and the control's search box feeds
 * SearchText. ShowSearch and ShowSelectButtonIfItemPreselected set visibility once per activation.
 * The Select button runs ConfirmSelectionCommand and is enabled only while SelectEnabled holds.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using DynamicData;
using DynamicData.Binding;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Controls;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Dialogs.Wrappers;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View.Dialogs;

[ContentPresentation(WindowId = "CaseUpdateWindow", ContentId = "CaseUpdateWindow.CaseUpdateContent")]
public partial class CaseUpdateSymptomPickerList : UserControlView<CaseUpdateSymptomPickerListViewModel>
{
    private readonly ObservableCollectionExtended<ItemHierarchicalPickerListItem> items = [];
    
    public CaseUpdateSymptomPickerList() => InitializeComponent();

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        // With a null ViewModel the whole chain short-circuits, so nothing is subscribed.
        // Transform gives each item a wrapper that holds the view model.
        ViewModel?.Items.Connect()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Transform(i => new ItemHierarchicalPickerListItem(ViewModel, i))
            .Bind(items)
            .Subscribe()
            .DisposeWith(disposables);

        // Assigned before the null check, so the list shows this empty collection even when there
        // is no view model.
        ItemHierarchicalPickerList.ItemList.ItemsSource = items;

        if (ViewModel is null)
            return;

        // Each text change is read from the box on the main thread and written to the view model,
        // which does its own filtering.
        Observable.FromEventPattern<TextChangedEventArgs>(
                ItemHierarchicalPickerList.SearchTextBox, nameof(TextBox.TextChanged))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Select(e => ItemHierarchicalPickerList.SearchTextBox.Text)
            .Subscribe(text => ViewModel.SearchText = text)
            .DisposeWith(disposables);

        // Clearing raises TextChanged, so SearchText is reset through the subscription above.
        ItemHierarchicalPickerList.ClearSearchButton.Click += (sender, args) =>
        {
            ItemHierarchicalPickerList.SearchTextBox.Clear();
        };

        ItemHierarchicalPickerList.SearchBar.Visibility = ViewModel is {ShowSearch: true}
            ? Visibility.Visible
            : Visibility.Collapsed;

        // Read once at activation; later changes to this flag do not update the container.
        SelectButtonContainer.Visibility = ViewModel.ShowSelectButtonIfItemPreselected
            ? Visibility.Visible
            : Visibility.Collapsed;

        // This picker has no select-on-close: the Select button is the only way to return the
        // chosen issues; it stays disabled while a required selection is still empty.
        this.BindCommand(ViewModel, vm => vm.ConfirmSelectionCommand, v => v.SelectButton)
            .DisposeWith(disposables);
        // Enabled state tracks SelectEnabled for as long as the activation lasts.
        this.OneWayBind(ViewModel, vm => vm.SelectEnabled, v => v.SelectButton.IsEnabled)
            .DisposeWith(disposables);
    }
}
