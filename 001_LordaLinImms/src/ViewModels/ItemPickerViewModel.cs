/*
 * Shows the item picker list as a child view and reports the chosen ids through Result. The first
 * view creation starts NavigateAsync. In select-on-close mode on devices other than phones, the
 * child list is kept and Result stays open until Cancel or Dispose reads the child's SelectedIds.
 * Otherwise the child's own result is awaited and passed on, and then this view model closes
 * itself. TrySetResult decides between passing on the selection and cancelling, and it does
 * nothing once Result is complete.
 */
using LordaLin.Imms.Utilities;
using Microsoft.Extensions.Logging;
using System.Diagnostics.CodeAnalysis;

namespace LordaLin.Imms.ViewModels;

public class ItemPickerViewModel : ViewModelWithBackStack<ItemPickerListViewModel.Parameter, HashSet<long>>
{
    private ItemPickerListViewModel.Parameter parameter;

    ItemPickerListViewModel itemPickerListViewModel;

    /// <summary>
    /// RunContinuationsAsynchronously makes code awaiting Result resume later, not inside the
    /// SetResult or Cancel call that completes it.
    /// </summary>
    readonly TaskCompletionSource<HashSet<long>> result = new(TaskCreationOptions.RunContinuationsAsynchronously);
    public override Task<HashSet<long>> Result => result.Task;

    public Point PickerButtonLocation => parameter.PickerButtonLocation;

    public ItemPickerViewModel([NotNull] IViewModelNavigator navigator)
        : base(navigator)
    {
    }

    public virtual Task CloseWindow() =>
        Navigator.Close(this);

    public override void SetParameter(ItemPickerListViewModel.Parameter navigationParameter)
    {
        base.SetParameter(navigationParameter);
        parameter = navigationParameter;
    }

    bool initialized;

    protected override void OnViewCreated(ViewStateFlags flags)
    {
        base.OnViewCreated(flags);
        // A re-created view must not start a second child navigation, so only the first
        // OnViewCreated calls NavigateAsync.
        if (initialized)
            return;

        NavigateAsync().RunAndForget();

        initialized = true;
    }

    public override void Dispose()
    {
        // Completes Result if nothing else did, so awaiters are not left pending when this view
        // model is torn down.
        TrySetResult();
        base.Dispose();
    }

    protected virtual async Task NavigateAsync(CancellationToken ct = default)
    {
        var options = ViewPresenterOptionsProvider.GetOptions();

        // The shared parameter object gives the child list a reference back to this instance.
        parameter.ItemPickerViewModel = this;
        if (parameter.SelectOnClose && AppDeviceIdiom.IsNotPhone)
        {
            // The child is stored and Result is left open here; Cancel or Dispose completes it
            // later through TrySetResult.
            itemPickerListViewModel = await Navigator.Navigate<ItemPickerListViewModel, ItemPickerListViewModel.Parameter>(parameter, options, ct);
        }
        else
        {
            try
            {
                var viewModel = await Navigator.Navigate<ItemPickerListViewModel, ItemPickerListViewModel.Parameter>(parameter, options, ct);
                if (viewModel == null)
                {
                    Logger.LogError("{ViewModel} == null", nameof(viewModel));
                    result.SetResult(null);
                }
                else
                {
                    // This await lasts until the child list completes its own result.
                    result.SetResult(await viewModel.Result);
                }
            }
            catch (TaskCanceledException)
            {
                // On Android a cancelled child navigation completes Result through TrySetResult
                // and returns without closing. On other platforms execution falls through to the
                // Close call below.
                if (AppDeviceIdiom.IsAndroid)
                {
                    TrySetResult();
                    return;
                }
            }

            await Navigator.Close(this, ct: ct);
        }
    }

    public void Cancel()
    {
        // Returns early when Result was already complete, so a repeated Cancel does not close the
        // window again.
        if (!TrySetResult())
            return;

        Navigator.Close(this).RunAndForget();
    }
    
    private bool TrySetResult()
    {
        if (result.Task.IsCompleted)
            return false;
        
        // In select-on-close mode, closing counts as confirming: Result gets the child's
        // SelectedIds, or null if no child was stored. Otherwise Result is cancelled, and awaiters
        // get TaskCanceledException.
        if (parameter.SelectOnClose)
        {
            result.TrySetResult(itemPickerListViewModel?.SelectedIds);
        }
        else
        {
            result.TrySetCanceled();
        }

        return true;
    }
}
