/*
 * Abstract window base for hierarchical picker dialogs over any class implementing IViewModel.
 */
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Wpf.View.Dialogs;

public abstract class ItemHierarchicalPickerDialog<TViewModel> : WindowView<TViewModel>
    where TViewModel : class, IViewModel
{
    protected ItemHierarchicalPickerDialog()
    {
    }
}
