/*
 * Modal window for ScreensViewModel, registered under the window id "ScreensWindow"; it only loads
 * its markup.
 */
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.View;

[WindowPresentation(WindowId = "ScreensWindow", Modal = true)]
public partial class ScreensWindow : WindowView<ScreensViewModel>
{
    public ScreensWindow()
    {
        InitializeComponent();
    }
}
