/*
 * Shows search results in the navigation view's center frame, with filter tabs and a favourite
 * toggle. When a view model arrives, its filter segments and search models are bound into local
 * collections that feed the tab control and the result list, and list selections go through a
 * selection handler that runs ShowResultCommand. Each activation restores the list's scroll
 * position, listens for result changes to reapply the view model's selected index, and keeps the
 * favourite glyph and tooltip in step with IsFavorite; deactivation removes that change listener.
 */
namespace LordaLin.Imms.Wpf.View;

using DynamicData;
using DynamicData.Binding;
using LordaLin.Imms.Models;
using LordaLin.Imms.Models.Search;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Extensions;
using LordaLin.Imms.Wpf.Utilities;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using Telerik.Windows.Controls;
using Telerik.Windows.Input.Touch;

[ContentPresentation(ContentId = "NavigationView.NavCenterView", Tag = "CenterFrame")]
public partial class SearchResultsView : UserControlView<SearchResultsViewModel>
{
    private readonly RadListBoxSelectionHandler<BaseSearchListModel> selectionHandler;
    private readonly IObservableCollection<BaseSearchListModel> searchItems = new ObservableCollectionExtended<BaseSearchListModel>();
    private readonly IObservableCollection<Segment> filterSegments = new ObservableCollectionExtended<Segment>();

    public SearchResultsView()
    {
        InitializeComponent();
        // Two results count as the same when their Id values are equal; two nulls also match,
        // since both sides give null.
        this.selectionHandler = new RadListBoxSelectionHandler<BaseSearchListModel>(this.SearchResultList, (x, y) => x?.Id == y?.Id, false);
        // Turns off touch swipe handling for the result list's scroll viewer.
        TouchManager.SetScrollViewerSwipeMode(this.SearchResultList, ScrollViewerSwipeMode.None);
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        var vm = ViewModel;

        vm?.FilterSegments.BindOnMainThread(this.filterSegments, disposables);
        this.FilterTabControl.ItemsSource = this.filterSegments;
        vm?.SearchModels.BindOnMainThread(this.searchItems, disposables);
        this.SearchResultList.ItemsSource = this.searchItems;

        // Assigned on each view model change, so it replaces the previous callback rather than
        // adding another.
        this.selectionHandler.SelectionChanged = this.ItemSelect;
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        if (this.ViewModel == null)
        {
            return;
        }

        // Passes the stored scroll position and the callback through which new positions are
        // recorded.
        this.SearchResultList.ConfigureScrollViewer(this.ViewModel.ScrollPosition, this.ViewModel.UpdateScrollPosition);

        // Added on every activation and removed in OnDeactivated, so activation and deactivation
        // must alternate to keep one handler attached.
        this.searchItems.CollectionChanged += this.SearchItemsOnCollectionChanged;

        // The favourite button saves this search as a favourite screen, or removes it (ST10).
        this.BindCommand(this.ViewModel, vm => vm.ToggleAddToFavoritesCommand, v => v.AddToFavoritesButton)
            .DisposeWith(disposables);
        this.ViewModel.WhenAnyValue(vm => vm.IsFavorite)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isFavorite =>
            {
                // Chooses between two glyph codes and the matching tooltip from IsFavorite, on the
                // main thread scheduler.
                this.AddToFavoritesGlyph.Glyph = isFavorite ? "\uE735" : "\uE734";
                this.AddToFavoritesButton.ToolTip = isFavorite ? AppResources.RemoveFromFavorites : AppResources.AddToFavorites;
            })
            .DisposeWith(disposables);
    }

    protected override void OnDeactivated()
    {
        base.OnDeactivated();

        if (this.searchItems == null)
        {
            return;
        }

        this.searchItems.CollectionChanged -= this.SearchItemsOnCollectionChanged;
    }

    private void ItemSelect(BaseSearchListModel model)
    {
        // The command receives the model's runtime type together with its Id as a single tuple.
        this.ViewModel?.ShowResultCommand.InvokeCommand((model.GetType(), model.Id));
    }

    private void FilterTabControlOnSelectionChanged(object sender, RadSelectionChangedEventArgs e)
    {
        // Null when the change only removed a tab, in which case the filter is left unchanged.
        var title = e.AddedItems.OfType<Segment>().FirstOrDefault();
        if (title != null)
        {
            this.ViewModel?.UpdateFilter(title.Title);
        }
    }

    private void SearchItemsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // A negative index means there is no stored selection, so the list's current selection is
        // kept.
        if (this.ViewModel == null || this.ViewModel.SelectedIndex < 0)
        {
            return;
        }

        // Reapplied after every change to the results; for example, a stored index of 3 selects
        // the fourth result once the list is rebuilt.
        this.SearchResultList.SelectedIndex = this.ViewModel.SelectedIndex;
    }
}
