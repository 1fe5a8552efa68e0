namespace LordaLin.Imms.ViewModels;

/// <summary>
/// ViewModel para páginas que manejar el <see cref="IInfiniteScrollLoader"/>>
/// Usualmente en páginas modales.
/// </summary>
/// <typeparam name="TParameter">Tipo de parámetro de la página.</typeparam>
public abstract partial class PageableModalListViewModel<TParameter>(
    IViewModelNavigator navigator)
    : ViewModelWithBackStack<TParameter>(navigator),
     IInfiniteScrollLoader
    where TParameter : IHasViewModelBackStack
{
    /// <inheritdoc/>
    [Reactive]
    private bool canLoadMore;

    /// <inheritdoc/>
    [Reactive]
    private bool isLoadingMore;

    /// <summary>
    /// Carga mas elementos y actualiza la UI.
    /// </summary>
    /// <param name="ct">Token de cancelacion.</param>
    /// <returns>Task completo.</returns>
    public abstract Task LoadMoreAsync(CancellationToken ct = default);
}
