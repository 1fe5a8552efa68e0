using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Controls;
using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.View.Dialogs;

[WindowPresentation(WindowId = nameof(RecentActivityUserPickerDialog), Modal = true)]
public partial class RecentActivityUserPickerDialog : HeadlessToolWindowView<RecentActivityUserPickerViewModel>
{
    /// <summary>
    /// Modal window; its content is supplied by RecentActivityUserPickerList through the shared
    /// WindowId.
    /// </summary>
    public RecentActivityUserPickerDialog()
    {
        InitializeComponent();
    }
}
