/*
 * Typed view contract whose untyped IView.ViewModel forwards to the typed property and casts when
 * set.
 */
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Views;

public interface IView<TViewModel> : IView, ReactiveUI.IViewFor<TViewModel> where TViewModel : class, IViewModel
{
	new TViewModel ViewModel { get; set; }

	IViewModel IView.ViewModel
	{
		get => ViewModel;
		set => ViewModel = (TViewModel)value;
	}
}
