/*
 * Drives a lifecycle for a WPF view and owns the view model it shows. Loaded moves the state to
 * OnCreate (on first load or after destroy), then OnStart and OnResume. Unloaded moves it to
 * OnPause and OnStop. Dispose pauses and stops if needed, reaches OnDestroy and releases the view
 * model. Every state change reaches the view model before OnViewStateChanged, and ReactiveUI
 * activation is forwarded to OnActivated and OnDeactivated.
 */
using System.Reactive.Disposables;
using System.Windows;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Views;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.Utilities;

public sealed class ViewLifecycleMixin : IDisposable
{
    public interface IViewModelProperty
    {
        IViewModel? Value { get; set; }
    }

    public sealed class ViewModelProperty : IViewModelProperty
    {
        public IViewModel? Value { get; set; }
    }

    /// <summary>
    /// Keeps the view model in a dependency property of the view, so reads and writes go through
    /// GetValue and SetValue.
    /// </summary>
    public sealed class ViewModelDependencyProperty : IViewModelProperty
    {
        private readonly DependencyObject obj;
        private readonly DependencyProperty dp;

        public ViewModelDependencyProperty(DependencyObject obj, DependencyProperty dp)
        {
            this.obj = obj ?? throw new ArgumentNullException(nameof(obj));
            this.dp = dp ?? throw new ArgumentNullException(nameof(dp));
        }

        public IViewModel? Value
        {
            get => (IViewModel?)obj.GetValue(dp);
            set => obj.SetValue(dp, value);
        }
    }

    private readonly FrameworkElement element;
    private readonly IViewModelProperty viewModelProperty;
    private CompositeDisposable? viewModelBindings;

    public ViewState ViewState { get; private set; }

    public IViewModel? ViewModel
    {
        get => viewModelProperty.Value;
        // Setting a different view model disposes the old bindings and calls Release on the old
        // model. It then gives OnViewModelChanged a fresh bag for new bindings and syncs the
        // current view state into a non-null new model. Setting the same instance does nothing.
        set
        {
            var oldValue = viewModelProperty.Value;
            if(oldValue == value) return;

            viewModelProperty.Value = value;
            viewModelBindings?.Dispose();
            oldValue?.Release();
            viewModelBindings = new CompositeDisposable();
            OnViewModelChanged?.Invoke(viewModelBindings);
            if(value is not null) ((IView)element).SyncViewState(value);
        }
    }

    public Action<ViewState>? OnViewStateChanged { get; set; }
    public Action<CompositeDisposable>? OnViewModelChanged { get; set; }
    public Action<CompositeDisposable>? OnActivated { get; set; }
    public Action? OnDeactivated { get; set; }
    public CompositeDisposable Disposables { get; } = new ();

    public ViewLifecycleMixin(IView view) : this(view, new ViewModelProperty()) { }

    public ViewLifecycleMixin(IView view, DependencyProperty dp) : this(view, new ViewModelDependencyProperty((DependencyObject)view, dp)) { }

    public ViewLifecycleMixin(IView view, IViewModelProperty viewModelProperty)
    {
        if(view is null) throw new ArgumentNullException(nameof(view));

        this.viewModelProperty = viewModelProperty ?? throw new ArgumentNullException(nameof(viewModelProperty));
        element = view as FrameworkElement ?? throw new ArgumentException(view.GetType().FullName, nameof(view));

        element.Loaded += OnLoaded;

        // The activation callback's bag is disposed on deactivation, so the disposable registered
        // in it runs OnDeactivated at that point. The subscription itself is held in Disposables
        // and ends on Dispose.
        Disposables.Add(((IActivatableView)view).WhenActivated((CompositeDisposable disposables) =>
        {
            OnActivated?.Invoke(disposables);
            Disposable.Create(() => OnDeactivated?.Invoke()).DisposeWith(disposables);
        }));

        element.Unloaded += OnUnloaded;
    }

    public void Dispose() => OnDestroyed();
    #region Lifecycle Handlers
    private void OnViewState(ViewState newState)
    {
        ViewState = newState;
        ViewModel?.OnViewState(newState);
        OnViewStateChanged?.Invoke(newState);
    }

    private void OnLoaded(object sender, RoutedEventArgs eventArgs)
    {
        // A view model that was already disposed is dropped without Release: its bindings are
        // disposed, and both the stored value and the DataContext are cleared.
        if(ViewModel is { Metadata.Disposed: true })
        {
            viewModelBindings?.Dispose();
            viewModelBindings = null;
            viewModelProperty.Value = null;
            element.DataContext = null;
        }

        // Example: the first load goes from Initial to OnCreate, OnStart and OnResume. After an
        // unload (state OnStop), the next load goes only to OnStart and OnResume.
        if(ViewState is ViewState.OnStart or ViewState.OnResume) return;

        if(ViewState is ViewState.Initial or ViewState.OnDestroy)
        {
            OnViewState(ViewState.OnCreate);
        }

        OnViewState(ViewState.OnStart);
        OnViewState(ViewState.OnResume);
    }

    private void OnUnloaded(object sender, RoutedEventArgs eventArgs) => OnTransientUnloaded();
    #endregion

    #region Lifecycle helpers
    private void OnTransientUnloaded()
    {
        // Only a running view is paused and stopped, so repeated Unloaded events do not repeat
        // OnPause and OnStop.
        if(ViewState is ViewState.Initial or ViewState.OnStop or ViewState.OnDestroy) return;
        OnViewState(ViewState.OnPause);
        OnViewState(ViewState.OnStop);
    }

    private void OnDestroyed()
    {
        if(ViewState == ViewState.OnDestroy) return;

        element.Loaded -= OnLoaded;
        element.Unloaded -= OnUnloaded;

        Disposables.Dispose();

        // A view that never loaded gets no lifecycle calls. A resumed view gets OnPause and OnStop
        // before OnDestroy, and one that is already stopped gets only OnDestroy.
        if(ViewState != ViewState.Initial)
        {
            if(ViewState != ViewState.OnStop)
            {
                OnViewState(ViewState.OnPause);
                OnViewState(ViewState.OnStop);
            }

            OnViewState(ViewState.OnDestroy);
        }

        var oldValue = ViewModel;
        viewModelProperty.Value = null;
        element.DataContext = null;
        viewModelBindings?.Dispose();
        oldValue?.Release();
    }
    #endregion
}
