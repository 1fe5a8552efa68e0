/*
 * Modal dialog window for the PDF-file message, typed to OpenPdfFileMessageViewModel, with window
 * id OpenPdfFileMessageDialog.
 */
using System.Reactive.Disposables;
using System.Windows;


using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.View.Dialogs
{
    [WindowPresentation(WindowId = "OpenPdfFileMessageDialog", Modal = true)]
    public partial class OpenPdfFileMessageDialog : WindowView<OpenPdfFileMessageViewModel>
    {
        #region Constructors
        public OpenPdfFileMessageDialog()
        {
            this.InitializeComponent();
        }
        #endregion Constructors
    }
}
