/*
 * Hosts the full device details screen. When a view model is set, it creates one child view for
 * each section, gives it the matching sub view model, and puts it into that section's content
 * host. It adds a zoom button to the toolbar when HasZoomMenu is true. Activation turns on scroll
 * hit-test handling and touch events for buttons and binds the favourites flag; deactivation turns
 * off the first two before calling the base method.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Controls;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Layouts;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(ContentId = "NavigationView.NavRightView", Tag="RightFrame")]
public partial class DeviceDetailsContainerView : UserControlView<DeviceDetailsContainerViewModel>
{
    public DeviceDetailsContainerView()
    {
        InitializeComponent();
    }
        
    protected override void OnViewModelChanged(System.Reactive.Disposables.CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);
        
        if(ViewModel is not {} viewModel)
            return;

        // New child views are created on every view model change, replacing the previous ones as
        // Content.
        DeviceDetailsView.Content = new DeviceDetailsView {ViewModel = viewModel.DeviceDetailsViewModel};
        DeviceDetailsCustomFieldsView.Content = new DeviceDetailsCustomFieldsView {ViewModel = viewModel.DeviceDetailsCustomFieldsViewModel};
        DeviceDetailsConnectionsView.Content = new DeviceDetailsConnectionsView {ViewModel = viewModel.DeviceDetailsConnectionsViewModel};
        DeviceDetailsAssetView.Content = new DeviceDetailsAssetView {ViewModel = viewModel.DeviceDetailsAssetViewModel};
        // The host named for maintenance tasks holds the next-due maintenance task view.
        DeviceDetailsMaintenanceTasksView.Content = new DeviceDetailsNextDueMaintenanceTaskView {ViewModel = viewModel.DeviceDetailsNextDueMaintenanceTaskViewModel};
        DeviceDetailsPendingWorkView.Content = new DeviceDetailsPendingWorkView {ViewModel = viewModel.DeviceDetailsPendingWorkViewModel};
        DeviceDetailsFeederView.Content = new DeviceDetailsFeederView {ViewModel = viewModel.DeviceDetailsFeederViewModel};
        DeviceCaseListView.Content = new DeviceCaseListView {ViewModel = viewModel.DeviceCaseListViewModel};
        DeviceCommentView.Content = new DeviceDetailsCommentsView {ViewModel = viewModel.DeviceDetailsCommentsViewModel };
        
        if (viewModel.HasZoomMenu)
        {
            // TryFindResource returns null when the resource is missing, which leaves the button
            // without an icon rather than failing.
            Toolbar.AdditionalButtonsContainer.Content = new ToolbarButton {Icon = (Geometry)Application.Current.TryFindResource("MagnifyPlus"), ClickCommand = viewModel.ZoomHereCommand};
        }
    }

    protected override void OnActivated(System.Reactive.Disposables.CompositeDisposable disposables)
    {
        base.OnActivated(disposables);
        
        // Paired with the Disable and Unregister calls in OnDeactivated, so these handlers exist
        // only while the view is active.
        ScrollViewerHelper.EnableContentHitTestHandling(DeviceDetailsContainerScrollerView);
        RadButtonTouchHelper.RegisterButtonTouchEvents(this);

        // The favourite entry shows once the device has a screen to save (a synced device).
        this.OneWayBind(ViewModel, vm => vm.FavoriteScreenParameter, v => v.Toolbar.CanAddToFavorites, parameter => parameter != null)
            .DisposeWith(disposables);
    }
    
    protected override void OnDeactivated()
    {
        // Handlers are removed before the base deactivation runs, mirroring the order used in
        // OnActivated.
        ScrollViewerHelper.DisableContentHitTestHandling(DeviceDetailsContainerScrollerView);
        RadButtonTouchHelper.UnregisterButtonTouchEvents(this);
        
        base.OnDeactivated();
    }
}
