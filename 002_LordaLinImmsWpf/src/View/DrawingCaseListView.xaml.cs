/*
 * Shows the user's cases grouped by ReportedOnDate, with a tab strip of filter segments above
 * them. The view model's case and segment lists are copied into local observable collections after
 * a short throttle. Cases reach the list control through a CollectionViewSource that does the
 * grouping. Picking a case runs ShowEntityDetailsCommand, picking a tab runs SegmentFilterCommand,
 * and the view model's SelectedSegment moves the tab selection back. On activation the saved
 * scroll position and selected index are restored, and the next selection change after that
 * restore is ignored.
 */
using DynamicData;
using DynamicData.Binding;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Extensions;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls;
using Telerik.Windows.Input.Touch;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(ContentId = "NavigationView.NavRightView", Tag = "RightFrame")]
public partial class DrawingCaseListView : UserControlView<DrawingCaseListViewModel>
{
    /// <summary>
    /// Set just before the saved selection is restored, and cleared by the selection handler, which
    /// skips exactly one change while it is set.
    /// </summary>
    private bool preventInitialSelectionChanged = false;
    /// <summary>
    /// Cases count as the same item when their Ids match, and two null models also compare equal.
    /// </summary>
    private readonly RadListBoxSelectionHandler<CaseListModel> selectionHandler;
    private readonly IObservableCollection<CaseListModel> cases = new ObservableCollectionExtended<CaseListModel>();
    private readonly IObservableCollection<Segment> filterSegments = new ObservableCollectionExtended<Segment>();
    /// <summary>
    /// Its View, not the raw collection, is what CaseList displays, and it adds the date grouping.
    /// </summary>
    private readonly CollectionViewSource collectionView = new CollectionViewSource();

    public DrawingCaseListView()
    {
        InitializeComponent();
        selectionHandler = new RadListBoxSelectionHandler<CaseListModel>(CaseList, (x, y) => x?.Id == y?.Id, true);
        TouchManager.SetScrollViewerSwipeMode(CaseList, ScrollViewerSwipeMode.None);
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        // A change set passes only after 50 ms without another, so a burst of changes produces a
        // single full reload of the local copy.
        ViewModel?.FilterSegments.Connect()
            .Throttle(TimeSpan.FromMilliseconds(50))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ =>
            {
                filterSegments.Clear();
                filterSegments.Load(ViewModel.FilterSegments.Items);
            })
            .DisposeWith(disposables);
        // The control is bound once, and later updates replace the collection's contents in place.
        FilterTabControl.ItemsSource = filterSegments;

        // Downloads the cases assigned to the user (the UserCases loader), as the case lists do.
        if (ViewModel is not null)
        {
            this.BindCommand(ViewModel, vm => vm.SynchronizeUserCasesCommand, v => v.SynchronizeUserCasesButton)
                .DisposeWith(disposables);
        }

        // After 200 ms of quiet, a non-null segment selects the matching tab.
        ViewModel?.WhenAnyValue(vm => vm.SelectedSegment)
            .Throttle(TimeSpan.FromMilliseconds(200))
            .Where(selectedSegment => selectedSegment is not null)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(SetSegment)
            .DisposeWith(disposables);

        ViewModel?.Cases.Connect()
            .Throttle(TimeSpan.FromMilliseconds(50))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ =>
            {
                cases.Clear();
                cases.Load(ViewModel.Cases.Items);
            })
            .DisposeWith(disposables);

        // Clearing first stops repeated activations from adding the same grouping again.
        collectionView.GroupDescriptions.Clear();
        collectionView.GroupDescriptions.Add(new PropertyGroupDescription($"{nameof(CaseListModel.ReportedOnDate)}"));
        collectionView.Source = cases;
        CaseList.ItemsSource = collectionView.View;

        // The handler is assigned rather than added, so a later activation replaces it instead of
        // stacking a second handler.
        selectionHandler.SelectionChanged = model =>
        {
            if (preventInitialSelectionChanged)
            {
                preventInitialSelectionChanged = false;
                return;
            }

            ViewModel?.ShowEntityDetailsCommand.InvokeCommand(model.Id);
        };

        ViewModel?.WhenAnyValue(vm => vm.HasNoCases)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(UpdateUi)
            .DisposeWith(disposables);

        if (ViewModel is null)
        {
            return;
        }
        CaseList.ConfigureScrollViewer(
            ViewModel.ScrollPosition,
            ViewModel.UpdateScrollPosition);

        CaseList.ConfigureInfiniteScroll(ViewModel);

        // A negative index means no earlier selection needs restoring.
        if (ViewModel.SelectedIndex < 0)
        {
            return;
        }

        // The flag is set before the index changes, so the resulting selection change does not
        // open the details again.
        preventInitialSelectionChanged = true;
        CaseList.SelectedIndex = ViewModel.SelectedIndex;
    }

    private void FilterTabControlOnSelectionChanged(object sender, RadSelectionChangedEventArgs e)
    {
        // Only the first newly selected Segment counts, and its title is what the filter command
        // receives.
        if (e.AddedItems.OfType<Segment>().FirstOrDefault() is { } segment)
        {
            ViewModel?.SegmentFilterCommand.InvokeCommand(segment.Title);
        }
    }

    private void UpdateUi(bool hasNoCases)
    {
        NoCasesLabel.Visibility = hasNoCases ? Visibility.Visible : Visibility.Collapsed;
        CaseList.Visibility = hasNoCases ? Visibility.Collapsed : Visibility.Visible;
    }

    private void SetSegment(Segment segment)
    {
        // IndexOf gives -1 when the segment is not among the loaded tabs, which leaves no tab
        // selected.
        FilterTabControl.SelectedIndex = filterSegments.IndexOf(segment);
    }
}
