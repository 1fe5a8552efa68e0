/*
 * Modal headless tool window for picking symptoms; it has no code of its own beyond loading its
 * XAML.
 */
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Controls;
using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.View.Dialogs;

[WindowPresentation(WindowId = nameof(SymptomPickerDialog), Modal = true)]
public partial class SymptomPickerDialog : HeadlessToolWindowView<SymptomPickerViewModel>
{
    public SymptomPickerDialog()
    {
        InitializeComponent();
    }
}
