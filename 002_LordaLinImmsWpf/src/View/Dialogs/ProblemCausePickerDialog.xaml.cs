/*
 * Modal dialog window for picking a problem cause, typed to ProblemCausePickerViewModel.
 */
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Controls;
using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.View.Dialogs
{
    [WindowPresentation(WindowId = "ProblemCausePickerDialog", Modal = true)]
    public partial class ProblemCausePickerDialog : HeadlessToolWindowView<ProblemCausePickerViewModel>
    {
        public ProblemCausePickerDialog()
        {
            this.InitializeComponent();
        }
    }
}
