/*
 * Shows ItemSortListViewModel as a child view and passes its chosen sort on through Result. Only
 * the first view creation starts NavigateAsync. On devices other than phones, the child is kept
 * and Result is completed only in Dispose, from the child's current SelectedItem. On phones, the
 * child's own Result is awaited and passed on, and then this view model closes itself.
 */
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;

using Microsoft.Extensions.Logging;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;

namespace LordaLin.Imms.ViewModels;

public sealed class ItemSortViewModel : ViewModelWithBackStack<ItemSortListViewModel.Parameter, ItemSortListViewModel.SortSelectedItem>
{
    ItemSortListViewModel.Parameter parameter;

    ItemSortListViewModel itemSortListViewModel;

    bool hasNavigated;

    /// <summary>
    /// Continuations run asynchronously, so awaiters do not resume inside Dispose or NavigateAsync.
    /// </summary>
    readonly TaskCompletionSource<ItemSortListViewModel.SortSelectedItem> result = new(TaskCreationOptions.RunContinuationsAsynchronously);
    public override Task<ItemSortListViewModel.SortSelectedItem> Result => result.Task;

    public ItemSortViewModel([NotNull] IViewModelNavigator navigator)
        : base(navigator)
    {
    }

    public override void SetParameter(ItemSortListViewModel.Parameter navigationParameter)
    {
        base.SetParameter(navigationParameter);
        parameter = navigationParameter;
    }

    public Task CloseWindow() =>
    Navigator.Close(this);

    protected override void OnViewCreated(ViewStateFlags flags)
    {
        base.OnViewCreated(flags);

        // Navigates to the list only on the first view creation.
        if (hasNavigated)
            return;
        hasNavigated = true;
        NavigateAsync().RunAndForget();
    }

    public override void Dispose()
    {
        // Gives null when no child was stored, which is the case on phones or when navigation has
        // not finished.
        if (!result.Task.IsCompleted)
            result.TrySetResult(itemSortListViewModel?.SelectedItem);
        base.Dispose();
    }

    async Task NavigateAsync(CancellationToken ct = default)
    {
        var options = ViewPresenterOptionsProvider.GetOptions();

        if (AppDeviceIdiom.IsNotPhone)
        {
            // Only the child reference is kept here; this view model's Result waits for Dispose.
            itemSortListViewModel = await Navigator.Navigate<ItemSortListViewModel, ItemSortListViewModel.Parameter>(parameter, options, ct);
        }
        else
        {
            var viewModel = await Navigator.Navigate<ItemSortListViewModel, ItemSortListViewModel.Parameter>(parameter, options, ct);
            if (viewModel == null)
            {
                Logger.LogError("{ViewModel} == null", nameof(viewModel));
                result.SetResult(null);
            }
            else
            {
                // Suspends until the phone child closes. The child returns InitialSelectedItem on
                // plain close and SelectedItem on confirm.
                result.SetResult(await viewModel.Result);
            }

            // Closes this host only after Result is set, so awaiters have the value before the
            // view goes away.
            await Navigator.Close(this, ct: ct);
        }
    }
}
