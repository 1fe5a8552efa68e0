using System.Collections.Immutable;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// A view-model with a navigation history; ToBackStackEntry gives its own entry, and ToBackStack that history with this view-model on top.
/// </summary>
public interface IViewModelWithBackStack : IViewModel
{
	ViewModelBackStackEntry ToBackStackEntry();

	IImmutableStack<ViewModelBackStackEntry> ToBackStack();
}
