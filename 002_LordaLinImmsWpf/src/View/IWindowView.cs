/*
 * Declares a window view whose untyped ReactiveUI ViewModel property forwards to the typed one.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using Telerik.Windows.Controls;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Views;
using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.View;

public interface IWindowView<TViewModel> : IWindowView, IView<TViewModel> where TViewModel : class, IViewModel
{
	object? IViewFor.ViewModel
	{
		get => ( this as IView<TViewModel> ).ViewModel;
		// A non-null value that is not a TViewModel makes this cast throw InvalidCastException.
		set => ( this as IView<TViewModel> ).ViewModel = (TViewModel?)value;
	}
}
