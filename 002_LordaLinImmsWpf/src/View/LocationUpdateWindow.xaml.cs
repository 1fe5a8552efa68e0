/*
 * A modal window registered as LocationUpdateWindow, the same id that begins
 * LocationUpdateFormView's ContentId.
 */
using LordaLin.Imms.Wpf.View.Extensions;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.View;

/// <summary>
/// Interaction logic for LocationUpdateWindow.xaml
/// </summary>
[WindowPresentation(WindowId = "LocationUpdateWindow", Modal = true)]
public partial class LocationUpdateWindow
{
    public LocationUpdateWindow()
    {
        InitializeComponent();
    }
}
