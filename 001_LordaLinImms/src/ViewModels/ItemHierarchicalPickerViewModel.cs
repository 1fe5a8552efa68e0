/*
 * Opens a hierarchical item list as a picker and passes the ids picked there through the Result
 * task. The first time the view is created, the subclass's NavigateAsync runs, which is expected
 * to call DoNavigateAsync with a concrete list view model. In select-on-close mode on non-phone
 * devices, the list view model is kept, and its SelectedIds become the result when the picker is
 * cancelled or disposed. Otherwise the list's own Result is awaited and forwarded, and then the
 * picker closes itself. SetParameter must be called before the view is created.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.Extensions.Logging;
using ReactiveUI;

namespace LordaLin.Imms.ViewModels
{
using Point = System.Drawing.Point;
public abstract class ItemHierarchicalPickerViewModel : ViewModel, IViewModel<ItemHierarchicalPickerListViewModel.Parameter, HashSet<long>>
{
    protected ItemHierarchicalPickerViewModel(IViewModelNavigator navigator)
    {
        this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
    }

    protected abstract Task NavigateAsync(CancellationToken ct = default);
    /// <summary>
    /// Continuations run asynchronously, so code awaiting Result does not run inline inside Dispose
    /// or Cancel when they complete it.
    /// </summary>
    private readonly TaskCompletionSource<HashSet<long>> result =
        new(TaskCreationOptions.RunContinuationsAsynchronously);

    public Task<HashSet<long>> Result => result.Task;
    private ItemHierarchicalPickerListViewModel.Parameter parameter;
    public Point PickerButtonLocation => parameter.PickerButtonLocation;

    public void SetParameter(ItemHierarchicalPickerListViewModel.Parameter navigationParameter) => this.parameter = navigationParameter;

    protected override void OnViewCreated(ViewStateFlags flags)
    {
        base.OnViewCreated(flags);
        // Starts navigation only once, so a re-created view does not open a second list.
        if (initialized)
        {
            return;
        }

        NavigateAsync().RunAndForget();

        initialized = true;
    }

    public Task CloseWindow() => navigator.Close(this);

    public override void Dispose()
    {
        TrySetResult();
        base.Dispose();
    }

    private readonly IViewModelNavigator navigator;
    private ItemHierarchicalPickerListViewModel itemHierarchicalPickerListViewModel;
    private bool initialized;

    protected async Task DoNavigateAsync<TViewModel>(CancellationToken ct = default)
        where TViewModel : ItemHierarchicalPickerListViewModel
    {
        var options = ViewPresenterOptionsProvider.GetOptions(null, null, DuplicateViewModelPolicy.Allow);
        // Gives the list view model a reference back to this picker.
        parameter.ItemHierarchicalPickerViewModel = this;

        // The list's Result is not awaited here, so the picker stays open and TrySetResult later
        // reads the kept list's SelectedIds.
        if (parameter.SelectOnClose && AppDeviceIdiom.IsNotPhone)
        {
            var viewModel = await navigator.Navigate<TViewModel, ItemHierarchicalPickerListViewModel.Parameter>(parameter, options, ct);
            itemHierarchicalPickerListViewModel = viewModel;
        }
        else
        {
            try
            {
                var viewModel = await navigator.Navigate<TViewModel, ItemHierarchicalPickerListViewModel.Parameter>(parameter, options, ct);

                if (viewModel == null)
                {
                    Logger.LogError("{ViewModel} == null", nameof(viewModel));
                    result.TrySetResult(null);
                }
                else
                {
                    result.TrySetResult(await viewModel.Result);
                }
            }
            catch (TaskCanceledException)
            {
                // On Android, a cancelled navigation completes the result and returns without
                // closing. On other platforms, control falls through to the close below.
                if (AppDeviceIdiom.IsAndroid)
                {
                    TrySetResult();
                    return;
                }
            }

            await navigator.Close(this, null, ct);
        }
    }

    public void Cancel()
    {
        // Closes the picker only if this call completed the result. If the result was already set,
        // nothing happens.
        if (!TrySetResult())
        {
            return;
        }

        navigator.Close(this).RunAndForget();
    }

    private bool TrySetResult()
    {
        // Ensures the result is completed at most once, whichever of Cancel, Dispose or navigation
        // gets here first.
        if (result.Task.IsCompleted)
        {
            return false;
        }

        if (parameter.SelectOnClose)
        {
            // Yields null if no list view model was kept.
            result.TrySetResult(itemHierarchicalPickerListViewModel?.SelectedIds);
        }
        else
        {
            // Anyone awaiting Result gets a TaskCanceledException.
            result.TrySetCanceled();
        }

        return true;
    }
}
}
