/*
 * Shows the view model's items as wrapper entries in a flat list with a search box, an empty-state
 * label and infinite scroll. On activation the source list is projected into a bound local
 * collection, and search text flows from the box into the view model. Each change of
 * RefreshUiToggle re-evaluates whether the list or the no-items label is shown. All subscriptions
 * end with the activation's disposables.
 */
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using DynamicData.Binding;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Extensions;
using LordaLin.Imms.Wpf.View.Dialogs.Wrappers;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View.Dialogs;

[ContentPresentation(WindowId = "ItemPickerWindow", ContentId = "PickerDialogList")]
public partial class ItemPickerList : UserControlView<ItemPickerListViewModel>
{
    private readonly IObservableCollection<ItemPickerListItem> listItems =
        new ObservableCollectionExtended<ItemPickerListItem>();

    public ItemPickerList()
    {
        InitializeComponent();   
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        // Clearing the box raises TextChanged, so the empty text reaches SearchText through the
        // subscription below.
        ClearSearchButton.Click += (_, _) => SearchTextBox.Clear();

        var vm = ViewModel;
        if (vm == null)
            return;

        vm.Items.Connect()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Transform(it => new ItemPickerListItem(ViewModel, it))
            .Bind(listItems)
            .Subscribe()
            .DisposeWith(disposables);

        ItemList.ItemsSource = listItems;

        var thisViewModel = ViewModel;
        if (thisViewModel == null)
            return;

        // RefreshUiToggle serves only as a signal; its value is ignored, and UpdateUi reads the
        // current item state instead.
        thisViewModel.WhenAnyValue(vm => vm.RefreshUiToggle)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateUi())
            .DisposeWith(disposables);

        if (ViewModel == null)
            return;

        Observable.FromEventPattern(SearchTextBox, nameof(SearchTextBox.TextChanged))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Select(_ => SearchTextBox.Text)
            .Subscribe(text => ViewModel.SearchText = text)
            .DisposeWith(disposables);

        SearchBar.Visibility = ViewModel is { ShowSearch: true } ? Visibility.Visible : Visibility.Collapsed;

        ItemList.ConfigureInfiniteScroll(ViewModel);
    }

    private void UpdateUi()
    {
        if (ViewModel == null)
            return;

        // Emptiness is read from the view model's source list rather than the bound collection.
        // With no items, the list is hidden but keeps its space, and the label shows NoItemsText.
        if (ViewModel.Items.Items.Any())
        {
            ItemList.Visibility = Visibility.Visible;
            TextBoxNoItems.Visibility = Visibility.Hidden;
        }
        else
        {
            ItemList.Visibility = Visibility.Hidden;
            TextBoxNoItems.Visibility = Visibility.Visible;
            TextBoxNoItems.Content = ViewModel.NoItemsText;
        }
    }
}
