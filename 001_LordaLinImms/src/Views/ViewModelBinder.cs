using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Views;

public abstract class ViewModelBinder<TView, TViewModel> : IViewModelBinder
	where TView : IView
	where TViewModel : class, IViewModel
{
	/// <summary>
	/// Bind the specified (statically) typed view-model to the specified (statically) typed view.
	/// </summary>
	protected abstract bool Bind(TView view, TViewModel viewModel);

	public virtual void Dispose() { }

	#region State synchronization

	bool bound;

	/// <summary>
	/// A binder binds once; a second call throws even when the first returned false.
	/// </summary>
	public bool Bind(IView view, IViewModel viewModel)
	{
		// The result is false when either argument is not of the typed view or view-model type.
		return bound ? throw new InvalidOperationException(nameof(bound))
			: (bound = view is TView tview
			&& viewModel is TViewModel tviewModel
			&& Bind(tview, tviewModel));
	}

	#endregion
}
