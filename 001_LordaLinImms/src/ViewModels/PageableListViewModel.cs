namespace LordaLin.Imms.ViewModels;

/// <summary>
/// ViewModel semi abstracto procesar carga y manejar el <see cref="IInfiniteScrollLoader"/>>
/// para ViewModels de páginas que cargan mas elementos en grupos a medida que el usuario se desplaza.
/// </summary>
/// <typeparam name="TParameter">Tipo de parámetro para enviar al <see cref="BaseScreenViewModel{TParameter}"/>.</typeparam>
public abstract partial class PageableListViewModel<TParameter>(
    IViewModelNavigator navigator,
    IRecentScreenManager recentScreenManager,
    IDataActionExecutor dataActionExecutor,
    IEventBus eventBus,
    IFavoriteScreenManager favoriteScreenManager,
    IHasUserSession hasUserSession)
    : SearchableBaseScreenViewModel<TParameter>(
        navigator,
        recentScreenManager,
        dataActionExecutor,
        eventBus,
        favoriteScreenManager,
        hasUserSession),
        IInfiniteScrollLoader
    where TParameter : BaseScreenParameter, new()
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

    /// <inheritdoc/>
    protected abstract override string GenerateScreenName();
}
