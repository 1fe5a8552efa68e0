using System.Diagnostics.CodeAnalysis;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Provides a hierarchical picker list model for paged item types.
/// </summary>
public abstract partial class PageableItemHierarchicalPickerListViewModel : ItemHierarchicalPickerListViewModel
                                                                  , IInfiniteScrollLoader
                                                                  , IPageable
{
    /// <summary>Ids tree.</summary>
    protected IdTree? IdTree = null;

    /// <summary>
    /// Gets or sets a value indicating whether there are more items to load.
    /// </summary>
    [Reactive]
    private bool canLoadMore = false;

    /// <summary>
    /// Gets or sets a value indicating whether items are currently being loaded.
    /// </summary>
    [Reactive]
    private bool isLoadingMore = false;

    protected PageableItemHierarchicalPickerListViewModel(
        IDataActionExecutor dataActionExecutor,
        IViewModelNavigator navigator,
        IAnalyticsManager analyticsManager)
        : base(dataActionExecutor, navigator, analyticsManager)
    {
    }

    /// <summary>
    /// Gets or sets current page number.
    /// </summary>
    public int Page { get; set; }

    /// <summary>
    /// Gets or sets display count per page.
    /// </summary>
    public int PageSize { get; set; } = 50;

    /// <inheritdoc/>
    public async Task LoadMoreAsync(CancellationToken ct = default)
    {
        // A page is requested only when more items remain and no load is running; otherwise the
        // call does nothing.
        if (this.CanLoadMore && !this.IsLoadingMore)
        {
            // The next page is requested as Page + 1, but Page is not advanced here, so
            // implementations must update it or the same page is loaded again.
            var currentItems = await this.GetPickerItemsAsync(this.Page + 1, ct);

            // Items are appended, not replaced, so earlier pages stay in the list.
            this.PickerItems.Edit(it => it.AddRange(currentItems));
        }
    }

    /// <summary>
    /// Resets the current page to the first page.
    /// </summary>
    protected void ResetPage() => this.Page = 0;

    /// <summary>
    /// Asynchronously retrieves a list of picker items for the specified page.
    /// </summary>
    /// <param name="page">The page number for which to retrieve picker items. Must be a non-negative integer.</param>
    /// <param name="ct">A cancellation token that can be used to cancel the asynchronous operation.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a list of picker items for
    /// the specified page.</returns>
    protected abstract Task<List<PickerItem>> GetPickerItemsAsync(int page, CancellationToken ct);
}
