/*
 * Generic base for ReactiveUI user controls. A ViewLifecycleMixin holds the view model and
 * lifecycle state and calls the overridable hooks. The control mirrors the view model into its
 * DataContext for XAML bindings.
 */
using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Views;
using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.View;

public interface IUserControlView<TViewModel> : IUserControlView, IView<TViewModel> where TViewModel : class, IViewModel
{
	object? IViewFor.ViewModel
	{
		get => ( this as IView<TViewModel> ).ViewModel;
		set => ( this as IView<TViewModel> ).ViewModel = (TViewModel?)value;
	}
}

public abstract class UserControlView<TViewModel> : UserControl, IDisposable, IUserControlView<TViewModel> where TViewModel : class, IViewModel
{
	private readonly ViewLifecycleMixin lifecycleMixin;

	public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register( nameof( ViewModel ), typeof( TViewModel ),
		typeof( UserControlView<TViewModel> ), new PropertyMetadata( null ) );

	public ViewState ViewState => lifecycleMixin.ViewState;

	/// <summary>
	/// Setting it updates the mixin first and then DataContext, so bindings see the same object the
	/// mixin holds.
	/// </summary>
	public TViewModel? ViewModel
	{
		get => (TViewModel?)lifecycleMixin.ViewModel;
		set
		{
			lifecycleMixin.ViewModel = value;
			DataContext = value;
		}
	}

	protected UserControlView()
	{
		// The mixin receives ViewModelProperty and the three hooks; subclasses override the hooks,
		// which are empty here.
		this.lifecycleMixin = new ViewLifecycleMixin( this, ViewModelProperty )
		{
			OnViewModelChanged = OnViewModelChanged,
			OnActivated = OnActivated,
			OnDeactivated = OnDeactivated
		};
	}

	public virtual void Dispose()
	{
		lifecycleMixin.Dispose();
	}

	protected virtual void OnViewModelChanged( CompositeDisposable disposables )
	{

	}

	protected virtual void OnActivated( CompositeDisposable disposables )
	{

	}

	protected virtual void OnDeactivated()
	{

	}

}
