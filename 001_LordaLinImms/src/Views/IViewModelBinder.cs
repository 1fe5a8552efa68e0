using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Views;

/// <summary>
/// Binds a view-model to a view; disposing the binder undoes the binding.
/// </summary>
public interface IViewModelBinder : IDisposable
{
	bool Bind(IView view, IViewModel viewModel);
}
