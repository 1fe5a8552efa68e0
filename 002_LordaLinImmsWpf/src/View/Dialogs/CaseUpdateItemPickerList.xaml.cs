/*
 * Picks items for the case-update window and chooses its layout once per activation. If the view
 * model has no top items, the Items cache is mirrored into a flat list. Otherwise every
 * RefreshUiToggle value rebuilds a sectioned list, with the top items first and the remaining
 * items after them. Search text flows to the view model's SearchText, and picking a list entry
 * sends that entry's id to ToggleSelectionCommand. Subscriptions are tied to the activation's
 * disposables.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using DynamicData;
using DynamicData.Binding;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Controls;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Dialogs.Wrappers;
using LordaLin.Imms.Wpf.View.Utilities;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View.Dialogs;

[ContentPresentation(WindowId = "CaseUpdateWindow", ContentId = "CaseUpdateWindow.CaseUpdateContent")]
public partial class CaseUpdateItemPickerList : UserControlView<CaseUpdateItemPickerListViewModel>
{
    /// <summary>
    /// Backing collection for the flat layout; it is filled only when the view model has no top
    /// items at activation.
    /// </summary>
    private readonly ObservableCollectionExtended<ItemPickerListItem> listItems = [];
    
    /// <summary>
    /// Reused across rebuilds: UpdateUi clears it and adds one or two sections.
    /// </summary>
    private readonly ObservableCollectionExtended<ItemSection> sectionModels = new();
    
    public CaseUpdateItemPickerList() => InitializeComponent();

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        // WhenAnyValue also emits the current value on subscribe, so UpdateUi runs once at
        // activation as well as on each later toggle.
        ViewModel?.WhenAnyValue(vm => vm.RefreshUiToggle)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateUi())
            .DisposeWith(disposables);

        if (ViewModel is null)
            return;

        // With zero top items the sectioned list is never built, because UpdateUi returns early in
        // that case.
        if (ViewModel.TopItems.Count == 0)
        {
            // Each cache entry is wrapped with the view model. ObserveOn keeps changes to the
            // UI-bound collection on the main thread.
            ViewModel.Items.Connect()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Transform(it => new ItemPickerListItem(ViewModel, it))
                .Bind(listItems)
                .Subscribe()
                .DisposeWith(disposables);

            ItemList.ItemsSource = listItems;
            ItemListContainer.Visibility = Visibility.Visible;
        }

        Observable.FromEventPattern<TextChangedEventArgs>(SearchTextBox, nameof(SearchTextBox.TextChanged))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Select(_ => SearchTextBox.Text)
            .Subscribe(text => ViewModel.SearchText = text)
            .DisposeWith(disposables);

        // Clearing raises TextChanged, so the subscription above also resets the view model's
        // SearchText.
        ClearSearchButton.Click += (_, _) => SearchTextBox.Clear();

        SearchBar.Visibility = ViewModel?.ShowSearch == true
            ? Visibility.Visible
            : Visibility.Collapsed;

        SelectButtonContainer.Visibility = ViewModel?.ShowSelectButtonIfItemPreselected == true
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    private void UpdateUi()
    {
        if (ViewModel == null || ViewModel.TopItems.Count == 0)
            return;

        sectionModels.Clear();

        // Example: with three top items and an empty Items cache, only this one section is shown.
        sectionModels.Add(new ItemSection(ViewModel.TopItemsTitle, ViewModel.TopItems.Items, ViewModel));
        
        if (ViewModel.Items.Items.Any())
            sectionModels.Add(new ItemSection(ViewModel.ItemsTitle, ViewModel.Items.Items, ViewModel));
        
        ItemSectionedList.ItemsSource = sectionModels;
        ItemSectionedList.Visibility = Visibility.Visible;
    }
    
    /// <summary>
    /// Only the first newly added picker entry counts. A change that only removes a selection adds
    /// nothing, so no command runs.
    /// </summary>
    internal void OnItemSelect(SelectionChangedEventArgs e)
    {
        var item = e.AddedItems.OfType<ItemPickerListItem>().FirstOrDefault();
        if (item != null)
            ViewModel?.ToggleSelectionCommand.InvokeCommand(item.Item.Id);
    }
}
