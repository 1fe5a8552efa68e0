using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Wpf.View;

/// <summary>
/// Interaction logic for CaseAdditionalDetailsView.xaml
/// </summary>
public sealed partial class CaseAdditionalDetailsView : UserControlView<CaseAdditionalDetailsViewModel>
{
    /// <summary>
    /// No logic beyond loading the XAML.
    /// </summary>
    public CaseAdditionalDetailsView()
    {
        InitializeComponent();
    }
}
