/*
 * Hosts a user picker that opens the recent-activity list and exposes the chosen user ids through
 * Result. With SelectOnClose, the list view model is kept and its SelectedIds become the result
 * when this host is disposed. Otherwise the host awaits the list's own Result, copies it, and
 * closes itself. SetParameter must run before NavigateAsync and Dispose, which both read the
 * stored parameter.
 */
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.ViewModels;

public class RecentActivityUserPickerViewModel : ItemPickerViewModel
{
	private ItemPickerListViewModel.Parameter parameter = default!;

	private readonly TaskCompletionSource<HashSet<long>?> result
        = new TaskCompletionSource<HashSet<long>?>(TaskCreationOptions.RunContinuationsAsynchronously);

    private RecentActivityUserPickerListViewModel recentActivityUserPickerListViewModel = default!;

    public RecentActivityUserPickerViewModel(IViewModelNavigator navigator)
		: base(navigator)
	{
	}

	public override Task<HashSet<long>?> Result => result.Task;

	public override void SetParameter(ItemPickerListViewModel.Parameter navigationParameter)
	{
		parameter = navigationParameter;
		base.SetParameter(navigationParameter);
	}

	public override void Dispose()
	{
		if (parameter.SelectOnClose)
		{
			// The null-conditional gives a null result when navigation never stored the list view
			// model.
			result.SetResult(recentActivityUserPickerListViewModel?.SelectedIds);
		}
		else
		{
			// If the list's result was already copied in, TrySetCanceled does nothing and that
			// result stands.
			result.TrySetCanceled();
		}
		base.Dispose();
	}

	protected override async Task NavigateAsync(CancellationToken ct = default)
	{
		var viewPresenterOptions = ViewPresenterOptionsProvider.GetOptions();

        // The back reference lets the list view model reach this host through the shared
        // parameter.
        parameter.ItemPickerViewModel = this;

		if (parameter.SelectOnClose)
		{
            recentActivityUserPickerListViewModel = await Navigator.Navigate<RecentActivityUserPickerListViewModel, ItemPickerListViewModel.Parameter>(parameter, viewPresenterOptions, ct);
        }
		else
		{
			var viewModel = await Navigator.Navigate<RecentActivityUserPickerListViewModel, ItemPickerListViewModel.Parameter>(parameter, viewPresenterOptions, ct);
			// When navigation returns no view model, the error is logged and Result stays unset
			// until Dispose cancels it.
			if (viewModel is null)
			{
				Logger.LogError("{ViewModel} == null", nameof(viewModel));
			}
			else
			{
	            result.SetResult(await viewModel.Result);
            }

			// The host closes itself whether or not a result was set.
			await Navigator.Close(this, ct: ct);
		}
	}
}
