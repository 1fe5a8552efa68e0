/*
 * Intercepts the window's preview-close for forms. A forced close passes through untouched.
 * Otherwise the close is cancelled when the view model cannot close, and in both cases the view
 * model is asked to close if it is not dirty.
 */
using System.Reactive.Linq;
using LordaLin.Imms.ViewModels;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View;

public abstract class BaseFormWindow<TViewModel> : WindowView<TViewModel> where TViewModel : class, IFormViewModel
{
    protected override void OnPreviewClosed(WindowPreviewClosedEventArgs args)
    {
        if (ViewModel == null || ViewModel.ForceClose)
        {
            return;
        }

        if (!ViewModel.CanClose)
        {
            args.Cancel = true;
        }

        ViewModel?.CloseIfNotDirty();
    }
}
