using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Combined GoTo view model that includes a drawings list, a locations list and a parents list.
/// This will navigate to any of these.
/// </summary>
public class DeviceGoToContainerViewModel : DeviceContainerViewModel<DeviceGoToContainerViewModel.Parameter>
{
    public DeviceDrawingListViewModel DeviceDrawingListViewModel { get; }
    public DeviceParentHierarchyViewModel DeviceParentHierarchyViewModel { get; }
    public DeviceLocationHierarchyViewModel DeviceLocationHierarchyViewModel { get; }

    public DeviceGoToContainerViewModel(
        IDataActionExecutor dataActionExecutor,
        INetworkActionExecutor networkActionExecutor,
        IServerUpdateQueueService serverUpdateQueueService,
        IViewModelNavigator navigator,
        INetworkActionMonitor networkActionMonitor,
        IEventBus eventBus)
        : base(
            dataActionExecutor,
            networkActionExecutor,
            serverUpdateQueueService,
            navigator,
            networkActionMonitor,
            eventBus)
    {
        // Each child is created attached to this container, and all three are listed for refresh
        // so one refresh reloads every list.
        DeviceDrawingListViewModel = this.NewAttached<DeviceDrawingListViewModel>();
        DeviceParentHierarchyViewModel = this.NewAttached<DeviceParentHierarchyViewModel>();
        DeviceLocationHierarchyViewModel = this.NewAttached<DeviceLocationHierarchyViewModel>();

        RefreshableViewModels = new IRefreshableViewModel[]
        {
            DeviceDrawingListViewModel,
            DeviceParentHierarchyViewModel,
            DeviceLocationHierarchyViewModel,
        };
    }

    public override void SetParameter(Parameter parameter)
    {
        // The base parameter is applied first so the container state is set before the children
        // are filled in.
        base.SetParameter(parameter);

        SetDeviceId(parameter.DeviceId);
        // The back stack is taken after the device ID is set, and only the parent hierarchy
        // receives it, so navigating up through parents keeps the way back.
        var backStack = ToBackStack();

        // The children load from their own DeviceId, so each must get the ID here before it
        // refreshes; an ID of zero or less leaves the drawing list empty.
        DeviceDrawingListViewModel.DeviceId = parameter.DeviceId;
        // The container is optional and is passed to each child; a missing one becomes DeviceContainer.Default.
        DeviceDrawingListViewModel.ParentDeviceContainer = parameter.ParentDeviceContainer ?? DeviceContainer.Default;
        // Only the drawing list gets the selection callback, because it is invoked when a drawing
        // is opened.
        DeviceDrawingListViewModel.OnDrawingSelected = parameter.OnDrawingSelected;

        DeviceParentHierarchyViewModel.DeviceId = parameter.DeviceId;
        DeviceParentHierarchyViewModel.ParentDeviceContainer = parameter.ParentDeviceContainer ?? DeviceContainer.Default;
        DeviceParentHierarchyViewModel.BackStack = backStack;

        DeviceLocationHierarchyViewModel.DeviceId = parameter.DeviceId;
        DeviceLocationHierarchyViewModel.ParentDeviceContainer = parameter.ParentDeviceContainer ?? DeviceContainer.Default;
    }

    /// <summary>
    /// Parameter class for the <see cref="DeviceGoToContainerViewModel"/>.
    /// </summary>
    public class Parameter : ViewModelBackStackParameter
    {
        /// <summary>
        /// Gets or sets the device ID.
        /// </summary>
        public long DeviceId { get; set; }

        /// <summary>
        /// Gets or sets an action to be invoked when a drawing is selected.
        /// </summary>
        public Action? OnDrawingSelected { get; set; }

        /// <summary>
        /// Gets or sets the device container, if known.
        /// </summary>
        public DeviceContainer? ParentDeviceContainer { get; set; }
    }
}
