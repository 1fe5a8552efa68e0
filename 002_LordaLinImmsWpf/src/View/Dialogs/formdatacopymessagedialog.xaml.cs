/*
 * Code-behind for a modal window registered as FormDataCopyMessageDialog for
 * FormDataCopyMessageViewModel; it only loads its XAML.
 */
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.View.Dialogs;

[WindowPresentation(WindowId = "FormDataCopyMessageDialog", Modal = true)]
public partial class FormDataCopyMessageDialog : WindowView<FormDataCopyMessageViewModel>
{
    public FormDataCopyMessageDialog()
    {
        InitializeComponent();
    }
}
