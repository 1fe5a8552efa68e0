/*
 * Shows a filterable list of device components in the right frame and forwards user actions to its
 * view model. On activation, the view model's filter segments and components are mirrored into
 * local observable collections that feed the tab control and the list. Button adorners for case
 * creation and bulk update are added, with visibility following CanBulkUpdate, and the select-all
 * checkbox is bound to a toggle command. Search text is queued into a ColumnTextFilterHandler,
 * which reads the view model lazily and calls UpdateTextFilter. That handler is invalidated when
 * the view model changes and disposed with the view. After any component change or reload toggle,
 * list items receive selection callbacks and state from the view model.
 */
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DynamicData;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Adorners;
using LordaLin.Imms.Wpf.View.Extensions;
using ReactiveUI;
using Telerik.Windows.Controls;
using DynamicData.Binding;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(ContentId = "NavigationView.NavRightView", Tag = "RightFrame")]
public partial class DeviceComponentsListView : UserControlView<DeviceComponentsListViewModel>
{
    private Adorner? caseCreateButton;
    private Adorner? bulkUpdateButton;
    /// <summary>
    /// The controls bind to these local collections, which BindOnMainThread fills, so the view
    /// model's collections are never handed directly to the controls.
    /// </summary>
    private readonly IObservableCollection<Segment> filterSegments =
        new ObservableCollectionExtended<Segment>();

    private readonly IObservableCollection<DeviceListModel> components =
        new ObservableCollectionExtended<DeviceListModel>();

    private readonly ColumnTextFilterHandler<DeviceComponentsListViewModel> textFilter;

    public DeviceComponentsListView()
    {
        InitializeComponent();

        // The getter lambda makes the handler read ViewModel at call time rather than capturing
        // whatever value exists during construction.
        textFilter = new ColumnTextFilterHandler<DeviceComponentsListViewModel>(
            () => ViewModel,
            (viewModel, text) => viewModel.UpdateTextFilter(text));
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        textFilter.Activate(disposables);

        // NOTE: explicitly hide the select all checkbox when windows bulk update is disabled
        SelectAllCheckBox.Visibility = BranchBehaviors.AreWindowsBulkUpdatesEnabled ? Visibility.Visible : Visibility.Collapsed;

        ViewModel
            ?.FilterSegments
            .BindOnMainThread(filterSegments, disposables);

        FilterTabControl.ItemsSource = filterSegments;

        ViewModel
            ?.Components
            .BindOnMainThread(components, disposables);

        ComponentsList.ItemsSource = components;

        // This separate subscription reruns the per-item selection wiring after any change to the
        // components.
        ViewModel
            ?.Components
            .Connect()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => ReloadDeviceList())
            .DisposeWith(disposables);

        // The toggle's value is ignored; any change to it triggers the same re-wiring.
        ViewModel
            ?.WhenAnyValue(vm => vm.ViewReloadToggle)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => ReloadDeviceList())
            .DisposeWith(disposables);

        if (ViewModel == null)
        {
            return;
        }

        caseCreateButton = DeviceListGrid.AddAdorner(
            new CaseCreateButtonAdorner(DeviceListGrid),
            ViewModel.ShowCaseCreate);

        ViewModel
            .WhenAnyValue(vm => vm.CanBulkUpdate)
            .Select(canCreateCase => canCreateCase ? Visibility.Visible : Visibility.Collapsed)
            .ObserveOn(RxApp.MainThreadScheduler)
            .BindTo(caseCreateButton, adorner => adorner.Visibility)
            .DisposeWith(disposables);

        bulkUpdateButton = DeviceListGrid.AddAdorner(
            new BulkUpdateButtonAdorner(DeviceListGrid),
            ViewModel.ShowBulkUpdate);

        ViewModel
            .WhenAnyValue(vm => vm.CanBulkUpdate)
            .Select(canBulkUpdate => canBulkUpdate ? Visibility.Visible : Visibility.Collapsed)
            .ObserveOn(RxApp.MainThreadScheduler)
            .BindTo(bulkUpdateButton, adorner => adorner.Visibility)
            .DisposeWith(disposables);

        this.BindCommand(ViewModel, vm => vm.ToggleSelectAllCommand, v => v.SelectAllCheckBox)
            .DisposeWith(disposables);
    }

    private void FilterTabControlOnSelectionChanged(object sender, RadSelectionChangedEventArgs e)
    {
        // Only the first added Segment is used, so a selection change that adds no Segment leaves
        // the filter unchanged.
        if (e.AddedItems.OfType<Segment>().FirstOrDefault() is { } addedSegment)
        {
            ViewModel?.UpdateFilter(addedSegment.Title);
        }
    }

    private void SearchTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
    {
        textFilter.Queue(SearchTextBox.Text);
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        // Invalidate runs on every view-model change, because the handler reaches the view model
        // only through its getter.
        textFilter.Invalidate();
    }

    public override void Dispose()
    {
        base.Dispose();

        textFilter.Dispose();
    }

    private void ClearSearchButton_OnClick(object sender, RoutedEventArgs e)
    {
        // Clearing raises TextChanged, which queues the empty text as the new filter.
        SearchTextBox.Clear();
    }

    private void DeviceComponentListOnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (e.AddedItems.OfType<DeviceListModel>().FirstOrDefault() is { } addedItem)
        {
            // Only the first newly selected row opens details, looked up by its Id.
            ViewModel?.ShowDeviceDetails(addedItem.Id);
        }
    }

    private void ReloadDeviceList()
    {
        // With bulk updates disabled, items get neither an OnSelected callback nor an IsSelected
        // state.
        if (!BranchBehaviors.AreWindowsBulkUpdatesEnabled)
        {
            return;
        }

        // Selection state comes only from a view model that implements IIsSelectable; otherwise
        // nothing is wired.
        if (ViewModel is not IIsSelectable viewModel)
        {
            return;
        }

        foreach (var item in ComponentsList.Items)
        {
            if (item is DeviceListModel device)
            {
                // GetSelectionToggleAction is called each time the callback runs, not once here.
                // Each iteration's device is captured separately.
                device.OnSelected = () => viewModel.GetSelectionToggleAction(device.Id).Invoke();
                // IsSelected is recomputed from the view model on every reload, so item state
                // follows the view model's current selection.
                device.IsSelected = viewModel.IsSelected(device.Id);
            }
        }
    }
}
