/*
 * Shows the relevant drawings for a work package and registers button touch events only while the
 * view is active.
 */
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveUI;
using Splat;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View {
	public partial class WorkPackageDetailsRelevantDrawingsView : UserControlView<WorkPackageDetailsRelevantDrawingsViewModel>  {

		public WorkPackageDetailsRelevantDrawingsView() {
			InitializeComponent();
		}

		protected override void OnActivated(CompositeDisposable disposables) {
			base.OnActivated(disposables);
			RadButtonTouchHelper.RegisterButtonTouchEvents(this);
		}

		protected override void OnDeactivated() {
			// Pairs with the registration in OnActivated and runs before the base deactivation, so
			// each activation is matched by one removal.
			RadButtonTouchHelper.UnregisterButtonTouchEvents(this);
			base.OnDeactivated();
		}
	}
}
