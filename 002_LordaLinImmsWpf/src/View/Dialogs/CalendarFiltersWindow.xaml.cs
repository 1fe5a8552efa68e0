using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.View.Dialogs;

/// <summary>
/// Interaction logic for CalendarFiltersWindow.xaml.
/// </summary>
[WindowPresentation(WindowId = nameof(CalendarFiltersWindow), Modal = true)]
public sealed partial class CalendarFiltersWindow
{
    /// <summary>
    /// All content comes from the XAML; this window is shown modal.
    /// </summary>
    public CalendarFiltersWindow()
    {
        InitializeComponent();
    }
}
