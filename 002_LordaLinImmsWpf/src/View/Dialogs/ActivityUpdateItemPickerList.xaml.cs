/*
 * Shows the view model's items as a picker list, passes the search box text to the view model, and
 * shows or hides the search bar and select button from view-model flags. All of this is wired on
 * each activation. The subscriptions are disposed with that activation's disposables.
 */
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Dialogs.Wrappers;

namespace LordaLin.Imms.Wpf.View.Dialogs;

/// <summary>
/// Represents a View for the ActivityUpdateView.
/// </summary>
[ContentPresentation(WindowId = nameof(ActivityUpdateWindow), ContentId = $"{nameof(ActivityUpdateWindow)}.{nameof(ActivityUpdateWindow.ActivityUpdateView)}")]
public partial class ActivityUpdateItemPickerList
{
    /// <summary>
    /// This readonly instance is set as ItemList's source and is filled only through the pipeline
    /// below.
    /// </summary>
    private readonly IObservableCollection<ItemPickerListItem> listItems = new ObservableCollectionExtended<ItemPickerListItem>();

    public ActivityUpdateItemPickerList()
    {
        InitializeComponent();
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        // If ViewModel is null at activation, nothing is bound and the list stays empty. ObserveOn
        // comes before Bind, so the collection that WPF has bound to changes only on the UI
        // thread. Each item is wrapped with its checkbox hidden.
        ViewModel?.Items
            .Connect()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Transform(it =>
            {
                return new ItemPickerListItem(ViewModel, it) { IsCheckBoxHidden = true };
            })
            .Bind(listItems)
            .Subscribe()
            .DisposeWith(disposables);

        ItemList.ItemsSource = listItems;

        // Every text change sends the whole current box text to the view model. The null check
        // below covers a view model that is missing when the event fires.
        Observable
            .FromEventPattern<TextChangedEventArgs>(SearchTextBox, nameof(SearchTextBox.TextChanged))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Select(e => SearchTextBox.Text)
            .Subscribe(text =>
            {
                if (ViewModel is null)
                    return;

                ViewModel.SearchText = text;
            })
            .DisposeWith(disposables);

        // Clearing the box raises TextChanged, so the subscription above also sets SearchText to
        // the empty text.
        ClearSearchButton.Click += (_, _) => SearchTextBox.Clear();

        // Both visibilities are read once per activation; later flag changes in the view model are
        // not reflected.
        SearchBar.Visibility = ViewModel is not null && ViewModel.ShowSearch
                                   ? Visibility.Visible
                                   : Visibility.Collapsed;

        SelectButtonContainer.Visibility = ViewModel?.ShowSelectButtonIfItemPreselected == true
                                               ? Visibility.Visible
                                               : Visibility.Collapsed;
    }
}
