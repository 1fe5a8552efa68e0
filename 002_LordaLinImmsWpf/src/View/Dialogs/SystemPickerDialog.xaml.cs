/*
 * Code-behind for the modal headless tool window registered under the SystemPickerDialog id.
 */
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Controls;
using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.View.Dialogs;

[WindowPresentation(
    WindowId = nameof(SystemPickerDialog),
    Modal = true)]
public sealed partial class SystemPickerDialog : HeadlessToolWindowView<SystemPickerViewModel>
{
    public SystemPickerDialog()
    {
        InitializeComponent();
    }
}
