/*
 * Fills the three sections of a device's go-to panel, each with a new GoToView bound to one of the
 * view model's child view models and carrying its own loading text. Only the drawings section
 * suppresses selected styling. The views are rebuilt whenever the view model changes, and they are
 * left as they were when it becomes null. Activation turns on content hit-test handling for the
 * scroll viewer, and deactivation turns it off before the base class runs.
 */
using System.Windows.Controls;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(ContentId = "NavigationView.NavRightView", Tag = "RightFrame")]
public partial class DeviceGoToContainerView : UserControlView<DeviceGoToContainerViewModel>
{
	public DeviceGoToContainerView()
	{
		InitializeComponent();
	}

	protected override void OnViewModelChanged(System.Reactive.Disposables.CompositeDisposable disposables)
	{
		base.OnViewModelChanged(disposables);

		if (ViewModel is null)
		{
			return;
		}

		DeviceDrawingsView.Content = new GoToView
		{
			ViewModel = ViewModel.DeviceDrawingListViewModel,
			LoadingText = AppResources.LoadingColonDrawings,
			SuppressSelectedStyling = true
		};

		DeviceParentHierarchyView.Content = new GoToView
		{
			ViewModel = ViewModel.DeviceParentHierarchyViewModel,
			LoadingText = AppResources.LoadingColonParentHierarchy
		};

		DeviceLocationsView.Content = new GoToView
		{
			ViewModel = ViewModel.DeviceLocationHierarchyViewModel,
			LoadingText = AppResources.LoadingColonLocations
		};
	}

	protected override void OnActivated(System.Reactive.Disposables.CompositeDisposable disposables)
	{
		base.OnActivated(disposables);

		ScrollViewerHelper.EnableContentHitTestHandling(DeviceGoToContainerScrollViewer);
	}

	protected override void OnDeactivated()
	{
		ScrollViewerHelper.DisableContentHitTestHandling(DeviceGoToContainerScrollViewer);

		base.OnDeactivated();
	}
}
