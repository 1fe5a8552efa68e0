using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Back-stack variant of DeferredInitializationViewModel; keeps the same overlay flag and refresh
/// semaphore, since both base classes are needed.
/// </summary>
public abstract partial class DeferredInitializationViewModelWithBackStack<TParameter>(
    IViewModelNavigator navigator) : ViewModelWithBackStack<TParameter>(navigator), IDeferredInitializationViewModel 
    where TParameter: IHasViewModelBackStack
{
    /// <summary>
    /// Allows deferring the initialization of the context until the value is **explicitly**
    /// set to false on the UI thread.
    /// </summary>
    [Reactive]
    private bool displayLoadingOverlay = false;

    /// <summary>
    /// Semaphore to ensure exclusive execution of heavy view-model initialization work that is invoked multiple times via different mechanisms.
    /// </summary>
    protected readonly SemaphoreSlim RefreshViewModelSemaphore = new(1, 1);

    /// <summary>
    /// Same contract as the non-back-stack variant: exclusive refresh using the given DataContext.
    /// </summary>
    public abstract Task RefreshAsync(DataContext dc, CancellationToken ct = default);
}
