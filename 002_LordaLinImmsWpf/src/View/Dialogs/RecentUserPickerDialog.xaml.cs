/*
 * Modal headless tool window for picking a recent user; its content comes from the control that
 * declares this window id.
 */
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Controls;
using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.View.Dialogs;

[WindowPresentation(WindowId = nameof(RecentUserPickerDialog), Modal = true)]
public partial class RecentUserPickerDialog : HeadlessToolWindowView<RecentUserPickerViewModel>
{
    public RecentUserPickerDialog()
    {
        InitializeComponent();
    }
}
