/*
 * Base for Telerik windows that carry a typed view model. Tracking of the view model, the view
 * state and the activation callbacks is handed to a ViewLifecycleMixin built over
 * ViewModelProperty. Subclasses override the three hooks and add their subscriptions to the
 * disposables passed in. Closing the window disposes the mixin, and the IWindowView members
 * forward to the RadWindow's own show and close.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Views;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveUI;
using System.Windows;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View;

public abstract class WindowView<TViewModel> : RadWindow, IWindowView<TViewModel>
    where TViewModel : class, IViewModel
{
    private readonly ViewLifecycleMixin lifecycleMixin;

    #region Public Properties

    public string? Id { get; set; }

    /// <summary>
    /// Owner may be an element that is not a Window, so in that case the nearest Window among its
    /// ancestors is returned.
    /// </summary>
    Window? IWindowView.Owner { get => Owner as Window ?? Owner?.ParentOfType<Window>(); set => Owner = value; }

    public ViewState ViewState => lifecycleMixin.ViewState;

    public  TViewModel? ViewModel
    {
        // Because of this cast, the mixin must only ever hold a TViewModel or null.
        get => (TViewModel?)lifecycleMixin.ViewModel;
        set
        {
            lifecycleMixin.ViewModel = value;
            // Setting DataContext alongside the mixin lets XAML bindings see the same view model.
            DataContext = value;
        }
    }

    #endregion

    // Using a DependencyProperty as the backing store for ViewModel.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register(nameof(ViewModel), typeof(TViewModel), typeof(WindowView<TViewModel>), new PropertyMetadata(null));

    protected WindowView()
    {
        lifecycleMixin = new ViewLifecycleMixin(this, ViewModelProperty)
        {
            OnViewModelChanged = OnViewModelChanged,
            OnActivated = OnActivated,
            OnDeactivated = OnDeactivated
        };
    }

    #region IDisposable Methods

    protected override void OnClosed(WindowClosedEventArgs args)
    {
        base.OnClosed(args);
        Dispose();
    }

    public virtual void Dispose()
    {
        lifecycleMixin.Dispose();
    }

    #endregion

    #region ViewLifecycleMixin Methods

    protected virtual void OnViewModelChanged(CompositeDisposable disposables) { }

    protected virtual void OnActivated(CompositeDisposable disposables) { }

    protected virtual void OnDeactivated() { }

    #endregion

    #region IWindowView Methods

    void IWindowView.Show() => Show();

    bool? IWindowView.ShowDialog() => ShowDialog();

    void IWindowView.Close() => Close();

    #endregion
}
