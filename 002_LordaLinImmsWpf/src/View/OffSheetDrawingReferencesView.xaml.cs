/*
 * User-control view of off-sheet drawing references, presented into the navigation view's right
 * frame.
 */
namespace LordaLin.Imms.Wpf.View {
    [LordaLin.Imms.Wpf.Utilities.ContentPresentation(ContentId = "NavigationView.NavRightView", Tag = "RightFrame")]
    public partial class OffSheetDrawingReferencesView : UserControlView<LordaLin.Imms.ViewModels.OffSheetDrawingReferencesViewModel> {
        public OffSheetDrawingReferencesView() {
            InitializeComponent();
        }
    }
}
