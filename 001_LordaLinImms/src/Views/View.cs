/*
 * Base view that holds a typed view-model, exposes it through the typed, IView and ReactiveUI
 * interfaces, and records its lifecycle state while forwarding it to the view-model.
 */
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Views;

public abstract class View<TViewModel> : IView<TViewModel> where TViewModel : class, IViewModel
{
	public TViewModel ViewModel { get; set; }
	TViewModel IView<TViewModel>.ViewModel { get => ViewModel; set => ViewModel = value; }

	/// <summary>
	/// Setting through the ReactiveUI interface casts, so a value of another type throws
	/// InvalidCastException.
	/// </summary>
	object ReactiveUI.IViewFor.ViewModel { get => ViewModel; set => ViewModel = (TViewModel)value; }

	#region State synchronization

	public ViewState ViewState { get; private set; }

	protected virtual void OnViewState(ViewState viewState)
	{
		ViewState = viewState;
		ViewModel?.OnViewState(viewState, ViewStateFlags.None);
	}

	#endregion
}
