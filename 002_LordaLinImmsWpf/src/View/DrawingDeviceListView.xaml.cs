/*
 * Shows the drawing's device list with filter tabs. On activation it mirrors the view model's
 * device and filter-segment sources into local collections on the main thread, then wires the
 * empty-state label, the adorner buttons, the favourite toggle and scrolling. Selections from the
 * list handler go to OnDeviceSelected, which passes the device Id to the details command. The one
 * exception is the selection raised when the saved SelectedIndex is restored, which is skipped.
 * ReloadDeviceList re-attaches each row's selection toggle and checked state whenever the device
 * source emits or ViewReloadToggle changes.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Extensions;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveUI;
using Telerik.Windows.Controls;
using Telerik.Windows.Input.Touch;
using LordaLin.Imms.Wpf.View.Extensions;
using System.Windows;
using System.Windows.Documents;
using DynamicData.Binding;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Wpf.View.Adorners;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(ContentId = "NavigationView.NavCenterView", Tag = "CenterFrame")]
[ContentPresentation(ContentId = "NavigationView.NavRightView", Tag = "RightFrame")]
public partial class DrawingDeviceListView : UserControlView<DrawingDeviceListViewModel>
{
    /// <summary>
    /// The list's own source, filled from ViewModel.Devices through BindOnMainThread so its
    /// contents change on the main thread.
    /// </summary>
    private readonly IObservableCollection<DeviceListModel> devices
        = new ObservableCollectionExtended<DeviceListModel>();

    private readonly IObservableCollection<Segment> filterSegments
        = new ObservableCollectionExtended<Segment>();

    /// <summary>
    /// Set just before OnActivated restores the saved SelectedIndex; OnDeviceSelected clears it and
    /// swallows that one change so restoring the position does not open device details.
    /// </summary>
    private bool preventInitialSelectionChanged;
    private Adorner caseCreateButton;
    private Adorner bulkUpdateButton;
    /// <summary>
    /// Rows compare by Id, and two nulls count as equal; allowSameSelection lets picking the
    /// already selected device fire again.
    /// </summary>
    private readonly RadListBoxSelectionHandler<DeviceListModel> selectionHandler;
    
    public DrawingDeviceListView()
    {
        InitializeComponent();

        selectionHandler = new(
            DeviceList,
            (x, y) => x?.Id == y?.Id,
            allowSameSelection: true
        );

        TouchManager.SetScrollViewerSwipeMode(DeviceList, ScrollViewerSwipeMode.None);
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);
        // The select-all box depends on the same branch switch that ReloadDeviceList checks before
        // wiring per-row selection.
        SelectAllCheckBox.Visibility = BranchBehaviors.AreWindowsBulkUpdatesEnabled
            ? Visibility.Visible
            : Visibility.Collapsed;

        ViewModel?.FilterSegments
            .BindOnMainThread(filterSegments, disposables);
        FilterTabControl.ItemsSource = filterSegments;
        
        ViewModel?.Devices
            .BindOnMainThread(devices, disposables);
        DeviceList.ItemsSource = devices;
        
        // This is an assignment, so repeated activations replace the callback instead of stacking
        // handlers.
        selectionHandler.SelectionChanged = OnDeviceSelected;
        
        ViewModel?.WhenAnyValue(vm => vm.HasNoDevices)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(UpdateUi)
            .DisposeWith(disposables);

        // Every change set re-runs ReloadDeviceList, so rows that are added or replaced get their
        // selection callback and checked state.
        ViewModel?.Devices
            .Connect()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => ReloadDeviceList())
            .DisposeWith(disposables);

        ViewModel?.WhenAnyValue(vm => vm.ViewReloadToggle)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => ReloadDeviceList())
            .DisposeWith(disposables);

        // The setup below uses ViewModel without null checks, so it stops here when there is none.
        if (ViewModel == null) return;

        // AddAdorner overlays the button on DeviceListGrid and ties it to the command; the
        // returned adorner's Visibility is bound just below.
        caseCreateButton = DeviceListGrid.AddAdorner(
            new CaseCreateButtonAdorner(DeviceListGrid),
            ViewModel.ShowCaseCreateCommand
        );

        ViewModel
            .WhenAnyValue(vm => vm.CanBulkUpdate)
            .Select(canCreateCase => canCreateCase
                ? Visibility.Visible
                : Visibility.Collapsed)
            .ObserveOn(RxApp.MainThreadScheduler)
            .BindTo(caseCreateButton, adorner => adorner.Visibility)
            .DisposeWith(disposables);

        bulkUpdateButton = DeviceListGrid.AddAdorner(
            new BulkUpdateButtonAdorner(DeviceListGrid),
            ViewModel.ShowBulkUpdateCommand
        );

        ViewModel
            .WhenAnyValue(vm => vm.CanBulkUpdate)
            .Select(canBulkUpdate => canBulkUpdate
                ? Visibility.Visible
                : Visibility.Collapsed)
            .ObserveOn(RxApp.MainThreadScheduler)
            .BindTo(bulkUpdateButton, adorner => adorner.Visibility)
            .DisposeWith(disposables);
        
        this.BindCommand(ViewModel, vm => vm.ToggleSelectAllCommand, v => v.SelectAllCheckBox)
            .DisposeWith(disposables);

        // The favourite button saves this list as a favourite screen, or removes it (ST10); a
        // list inside a drawing (secondary view) cannot be a favourite, so it hides there.
        this.OneWayBind(ViewModel, vm => vm.CanAddToFavorites, v => v.AddToFavoritesButton.Visibility,
                canAdd => canAdd ? Visibility.Visible : Visibility.Collapsed)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ToggleAddToFavoritesCommand, v => v.AddToFavoritesButton)
            .DisposeWith(disposables);
        ViewModel.WhenAnyValue(vm => vm.IsFavorite)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isFavorite =>
            {
                AddToFavoritesGlyph.Glyph = isFavorite ? "\uE735" : "\uE734";
                AddToFavoritesButton.ToolTip = isFavorite ? AppResources.RemoveFromFavorites : AppResources.AddToFavorites;
            })
            .DisposeWith(disposables);
        
        DeviceList.ConfigureScrollViewer(ViewModel.ScrollPosition, ViewModel.UpdateScrollPosition);
        DeviceList.ConfigureInfiniteScroll(ViewModel);

        // A negative index means there is no saved selection, so nothing is restored and no change
        // needs suppressing. For example, with index 3 the flag is set and the list selects row 3;
        // the next OnDeviceSelected call then only clears the flag.
        if (ViewModel.SelectedIndex < 0) return;

        preventInitialSelectionChanged = true;
        DeviceList.SelectedIndex = ViewModel.SelectedIndex;        
    }

    private void FilterTabControlOnSelectionChanged(object sender, RadSelectionChangedEventArgs e)
    {
        // Only the first newly added Segment counts; an event that only removes items has none and
        // leaves the filter unchanged.
        var segment = e.AddedItems.OfType<Segment>().FirstOrDefault();
        
        if (segment != null)
        {
            ViewModel?.UpdateFilter(segment.Title);
        }
    }

    private void UpdateUi(bool hasNoDevices)
    {
        // The label and the list always get opposite visibility.
        NoDevicesLabel.Visibility = hasNoDevices ? Visibility.Visible : Visibility.Collapsed;
        DeviceList.Visibility = hasNoDevices ? Visibility.Collapsed : Visibility.Visible;
    }

    private void OnDeviceSelected(DeviceListModel model)
    {
        if (preventInitialSelectionChanged)
        {
            preventInitialSelectionChanged = false;
            return;
        }
        
        ViewModel?.ShowDeviceDetailsCommand.InvokeCommand(model.Id);
    }

    private void ReloadDeviceList()
    {
        if (!BranchBehaviors.AreWindowsBulkUpdatesEnabled) return;
        // Selection lives in the view model, keyed by Id; rows that are not DeviceListModel are
        // skipped.
        if (ViewModel is not IIsSelectable viewModel) return;

        foreach (var item in DeviceList.Items)
        {
            if (item is not DeviceListModel deviceListModel) continue;

            // foreach gives a fresh deviceListModel per iteration, so each closure toggles its own
            // row's Id.
            deviceListModel.OnSelected = () =>
            {
                viewModel.GetSelectionToggleAction(deviceListModel.Id)();
            };
            deviceListModel.IsSelected = viewModel.IsSelected(deviceListModel.Id);
        }
    }
}
