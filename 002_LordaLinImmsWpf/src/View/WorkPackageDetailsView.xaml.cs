/*
 * Shows the work package details and ties button touch event registration to activation, removing
 * it before the base deactivation runs.
 */
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using System.Reactive.Disposables;

namespace LordaLin.Imms.Wpf.View {
	public partial class WorkPackageDetailsView : UserControlView<WorkPackageDetailsViewModel> {
		public WorkPackageDetailsView() {
			InitializeComponent();
		}

		protected override void OnActivated(CompositeDisposable disposables) {
			base.OnActivated(disposables);
			RadButtonTouchHelper.RegisterButtonTouchEvents(this);
		}

		protected override void OnDeactivated() {
			RadButtonTouchHelper.UnregisterButtonTouchEvents(this);
			base.OnDeactivated();
		}
	}
}
