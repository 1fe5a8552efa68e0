/*
 * Keeps this connections list in step with its view model. On each view-model change, the filter
 * segments and the incoming and outgoing connection lists are mirrored into local collections on
 * the main thread and set as item sources, and each section's visibility and header text follow
 * view-model properties. Activation sets the select-all checkbox from a branch flag and puts two
 * button adorners on ConnectionsGrid that follow CanBulkUpdate. User input flows back: a chosen
 * filter tab calls UpdateFilter, and a clicked connection opens its provider's device details.
 * Every subscription is tied to the disposables passed in.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Documents;
using LordaLin.Imms.Wpf.View.Adorners;
using LordaLin.Imms.Wpf.View.Extensions;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveUI;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(ContentId = "NavigationView.NavRightView", Tag = "RightFrame")]
public partial class DeviceConnectionsListView : UserControlView<DeviceConnectionsListViewModel>
{
    /// <summary>
    /// Readonly, so each list control keeps one collection instance across view-model changes while
    /// BindOnMainThread refills it on the UI thread.
    /// </summary>
    private readonly DynamicData.Binding.IObservableCollection<Segment> filterSegments =
        new DynamicData.Binding.ObservableCollectionExtended<Segment>();

    private readonly DynamicData.Binding.IObservableCollection<DeviceLinkModel> incomingConnections =
        new DynamicData.Binding.ObservableCollectionExtended<DeviceLinkModel>();

    private readonly DynamicData.Binding.IObservableCollection<DeviceLinkModel> outgoingConnections =
        new DynamicData.Binding.ObservableCollectionExtended<DeviceLinkModel>();

    /// <summary>
    /// Added on activation when a view model exists, so both stay null otherwise.
    /// </summary>
    private Adorner? caseCreateButton;
    private Adorner? bulkUpdateButton;

    public DeviceConnectionsListView()
    {
        InitializeComponent();
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        ViewModel?.FilterSegments.BindOnMainThread(filterSegments, disposables);
        // Assigned even when ViewModel is null, so the tab control always has a collection rather
        // than a null source.
        FilterTabControl.ItemsSource = filterSegments;

        ViewModel?.IncomingConnections.BindOnMainThread(incomingConnections, disposables);
        IncomingConnectionsList.ItemsSource = incomingConnections;

        ViewModel?.OutgoingConnections.BindOnMainThread(outgoingConnections, disposables);
        OutgoingConnectionsList.ItemsSource = outgoingConnections;

        // true maps to Visible and false to Collapsed, so a hidden section takes no layout space.
        ViewModel?.WhenAnyValue(vm => vm.IncomingSectionVisible)
            .Select(visible => visible ? Visibility.Visible : Visibility.Collapsed)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(visibility => { IncomingStackPanel.Visibility = visibility; })
            .DisposeWith(disposables);

        // Blank or whitespace headers are filtered out, so the header keeps its last non-blank
        // text instead of being cleared.
        ViewModel?.WhenAnyValue(vm => vm.IncomingSectionHeaderString)
            .Where(headerString => !string.IsNullOrWhiteSpace(headerString))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(headerText => { IncomingSectionHeader.SetHeader(headerText); })
            .DisposeWith(disposables);

        ViewModel?.WhenAnyValue(vm => vm.OutgoingSectionVisible)
            .Select(visible => visible ? Visibility.Visible : Visibility.Collapsed)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(visibility => { OutgoingStackPanel.Visibility = visibility; })
            .DisposeWith(disposables);

        ViewModel?.WhenAnyValue(vm => vm.OutgoingSectionHeaderString)
            .Where(headerString => !string.IsNullOrWhiteSpace(headerString))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(headerText => { OutgoingSectionHeader.SetHeader(headerText); })
            .DisposeWith(disposables);
    }

    /// <summary>
    /// Select all and the bulk-update and case-create buttons, as DeviceComponentsListView has
    /// them: the buttons act on the selected connections' devices and are shown while
    /// CanBulkUpdate holds.
    /// </summary>
    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        // Set before the null check, so the checkbox visibility follows the branch flag even
        // without a view model.
        SelectAllCheckBox.Visibility = BranchBehaviors.AreWindowsBulkUpdatesEnabled ? Visibility.Visible : Visibility.Collapsed;

        if (ViewModel == null)
        {
            return;
        }

        // Kept in a field so the visibility binding below can target this adorner instance.
        caseCreateButton = ConnectionsGrid.AddAdorner(
            new CaseCreateButtonAdorner(ConnectionsGrid),
            ViewModel.ShowCaseCreate);

        // Both adorners follow the same CanBulkUpdate flag, so they always appear and disappear
        // together.
        ViewModel
            .WhenAnyValue(vm => vm.CanBulkUpdate)
            .Select(canBulkUpdate => canBulkUpdate ? Visibility.Visible : Visibility.Collapsed)
            .ObserveOn(RxApp.MainThreadScheduler)
            .BindTo(caseCreateButton, adorner => adorner.Visibility)
            .DisposeWith(disposables);

        bulkUpdateButton = ConnectionsGrid.AddAdorner(
            new BulkUpdateButtonAdorner(ConnectionsGrid),
            ViewModel.ShowBulkUpdate);

        ViewModel
            .WhenAnyValue(vm => vm.CanBulkUpdate)
            .Select(canBulkUpdate => canBulkUpdate ? Visibility.Visible : Visibility.Collapsed)
            .ObserveOn(RxApp.MainThreadScheduler)
            .BindTo(bulkUpdateButton, adorner => adorner.Visibility)
            .DisposeWith(disposables);

        this.BindCommand(ViewModel, vm => vm.ToggleSelectAllCommand, v => v.SelectAllCheckBox)
            .DisposeWith(disposables);
        // IsChecked is a nullable bool, so the plain flag is cast; the checkbox shows only checked
        // or unchecked from this binding.
        this.OneWayBind(ViewModel, vm => vm.AreAllSelected, v => v.SelectAllCheckBox.IsChecked, areAll => (bool?)areAll)
            .DisposeWith(disposables);
    }

    private void FilterTabControlOnSelectionChanged(object sender, RadSelectionChangedEventArgs e)
    {
        // Only the first newly added Segment counts; a change that adds no Segment, such as a pure
        // deselection, leaves the filter unchanged.
        if (e.AddedItems.OfType<Segment>().FirstOrDefault() is Segment segment)
        {
            ViewModel?.UpdateFilter(segment.Title!);
        }
    }

    private void OnConnectionListClick(object sender, System.Windows.RoutedEventArgs e)
    {
        // The button's Tag carries its DeviceLinkModel; clicks from any other sender or tag are
        // ignored, and details open for the link's provider, not the link itself.
        if (sender is RadButton button && button.Tag is DeviceLinkModel deviceLink)
        {
            ViewModel?.ShowDeviceDetails(deviceLink.Provider.Id);
        }
    }
}
