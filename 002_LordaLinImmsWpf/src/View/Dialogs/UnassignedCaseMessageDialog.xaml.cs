/*
 * Code-behind for the modal window registered under the UnassignedCaseMessageDialog id.
 */
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.View.Dialogs;

[WindowPresentation(
    WindowId = nameof(UnassignedCaseMessageDialog),
    Modal = true)]
public partial class UnassignedCaseMessageDialog : WindowView<UnassignedCaseMessageViewModel>
{
    public UnassignedCaseMessageDialog()
    {
        InitializeComponent();
    }
}
