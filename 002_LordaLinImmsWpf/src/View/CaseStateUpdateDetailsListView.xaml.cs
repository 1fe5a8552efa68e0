using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.View;

/// <summary>
/// Interaction logic for CaseStateUpdateDetailsListView.xaml.
/// </summary>
[ContentPresentation(ContentId = nameof(CaseStateUpdateDetailsWindow) + "." + nameof(CaseStateUpdateDetailsWindow.CaseStateUpdateDetailsContent))]
public partial class CaseStateUpdateDetailsListView
{
    /// <summary>
    /// Initializes a new instance of the CaseStateUpdateDetailsListView class.
    /// </summary>
    public CaseStateUpdateDetailsListView()
    {
        // The ContentPresentation attribute names the window's content control that hosts this
        // list.
        InitializeComponent();
    }
}
