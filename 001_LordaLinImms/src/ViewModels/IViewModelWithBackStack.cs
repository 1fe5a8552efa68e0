using System.Collections.Immutable;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// A view-model with a navigation history; ToBackStack gives that history with this view-model on top.
/// </summary>
public interface IViewModelWithBackStack : IViewModel
{
	IImmutableStack<ViewModelBackStackEntry> ToBackStack();
}
