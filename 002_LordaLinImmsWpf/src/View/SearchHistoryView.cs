/*
 * Shows the view model's search history as a list in the navigation view's right frame. When a
 * view model arrives, its history is bound through BindOnMainThread into a local collection that
 * feeds the list box, the clear button is bound to ClearCommand, and the button is hidden while
 * the history has no items. Picking an entry passes it to the view model, and the list's selection
 * is then reset.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DynamicData;
using DynamicData.Binding;
using System.Reactive.Disposables;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveUI;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(ContentId = "NavigationView.NavRightView", Tag = "RightFrame")]
public partial class SearchHistoryView : UserControlView<SearchHistoryViewModel>
{
    /// <summary>
    /// Local copy of the history that the list box shows, kept in step with the view model's
    /// SearchHistory.
    /// </summary>
    private readonly IObservableCollection<string> recentScreenModels = new ObservableCollectionExtended<string>();

    public SearchHistoryView()
    {
        InitializeComponent();
    }

    protected override void OnViewModelChanged(System.Reactive.Disposables.CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        var vm = ViewModel;
        if (vm != null)
        {
            vm.SearchHistory.BindOnMainThread(recentScreenModels, disposables);
        }

        // Assigned even with no view model, so the list then shows this collection as it stands.
        this.SearchHistoryListBox.ItemsSource = recentScreenModels;

        if (ViewModel == null)
        {
            return;
        }

        // Clear empties the stored search history and the list (SR4).
        this.BindCommand(ViewModel, vm => vm.ClearCommand, v => v.ClearButton)
            .DisposeWith(disposables);

        this.recentScreenModels.CollectionChanged += (sender, args) =>
        {
            // Reads the view model's own history items, not the local copy, to decide whether
            // clearing is offered.
            this.ClearButton.Visibility = ViewModel.SearchHistory.Items.Any() ? Visibility.Visible : Visibility.Collapsed;
        };
    }

    private void OnItemSelect(object sender, SelectionChangedEventArgs e)
    {
        // When the selection is reset below, the event fires again with no added items, so this
        // gives null and the method returns.
        var value = e.AddedItems.OfType<string>().FirstOrDefault();
        if (string.IsNullOrEmpty(value))
        {
            return;
        }

        this.ViewModel?.SelectHistoryItem(value);
        // Resetting the selection lets the same entry be picked again later.
        this.SearchHistoryListBox.SelectedItem = null;
    }
}
