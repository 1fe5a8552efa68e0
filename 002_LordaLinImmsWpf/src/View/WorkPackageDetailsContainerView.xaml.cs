/*
 * Hosts the work package details view and its relevant drawings view in one container. Whenever
 * the view model changes, it builds both child views from the matching child view models. While
 * active, it turns on content hit-test handling for its scroll view and registers button touch
 * events, and it undoes both on deactivation.
 */
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using System.Reactive.Disposables;
using System.Windows.Controls;

namespace LordaLin.Imms.Wpf.View {
	[ContentPresentation(ContentId = "NavigationView.NavRightView", Tag = "RightFrame")]
	public partial class WorkPackageDetailsContainerView : UserControlView<WorkPackageDetailsContainerViewModel> {
		public WorkPackageDetailsContainerView() {
			InitializeComponent();
		}

		protected override void OnViewModelChanged(CompositeDisposable disposables) {
			base.OnViewModelChanged(disposables);

			// A null view model returns early, so any child views created earlier stay in place.
			if (ViewModel == null) {
				return;
			}

			// A new child view is built on every view model change instead of reusing the old one.
			WorkPackageDetailsView.Content = new WorkPackageDetailsView {
				ViewModel = ViewModel.WorkPackageDetailsViewModel
			};

			WorkPackageRelatedDrawingsView.Content = new WorkPackageDetailsRelevantDrawingsView {
				ViewModel = ViewModel.WorkPackageDetailsRelevantDrawingsViewModel
			};
		}

		protected override void OnActivated(CompositeDisposable disposables) {
			base.OnActivated(disposables);
			WorkPackageDetailsContainerScrollView.EnableContentHitTestHandling();
			RadButtonTouchHelper.RegisterButtonTouchEvents(this);
		}

		protected override void OnDeactivated() {
			// Teardown runs before base.OnDeactivated, the reverse of the order used in
			// OnActivated.
			WorkPackageDetailsContainerScrollView.DisableContentHitTestHandling();
			RadButtonTouchHelper.UnregisterButtonTouchEvents(this);
			base.OnDeactivated();
		}
	}
}
