/*
 * Code-behind for a modal window registered as DrawingViewOptionsDialog for
 * DrawingViewOptionsViewModel; it only loads its XAML.
 */
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.View.Dialogs;

[WindowPresentation(WindowId = "DrawingViewOptionsDialog", Modal = true)]
public partial class DrawingViewOptionsDialog : WindowView<DrawingViewOptionsViewModel>
{
    public DrawingViewOptionsDialog()
    {
        InitializeComponent();
    }
}
