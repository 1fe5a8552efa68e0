using LordaLin.Imms.Data;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Base for screens whose heavy data loading runs after the view is shown.
/// </summary>
public abstract partial class DeferredInitializationViewModel : ViewModel, IDeferredInitializationViewModel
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
    /// May be reached by several triggers; implementations are expected to guard it with
    /// RefreshViewModelSemaphore.
    /// </summary>
    public abstract Task RefreshAsync(DataContext dc, CancellationToken ct = default);
}
