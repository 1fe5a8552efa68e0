/*
 * Hosts the recent-screen list. On the first view creation it navigates to
 * RecentScreenListViewModel, copies that list's result into its own Result, then closes itself.
 * Dispose cancels Result if no value was set, which releases any caller still awaiting it.
 */
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;

namespace LordaLin.Imms.ViewModels;

public sealed class RecentScreensViewModel : ViewModelWithBackStack<BaseScreenParameter>
{
	private readonly TaskCompletionSource<BaseScreenParameter> result = new(TaskCreationOptions.RunContinuationsAsynchronously);
	public Task<BaseScreenParameter> Result => result.Task;

	private bool initialized;

	public RecentScreensViewModel(IViewModelNavigator navigator)
		: base(navigator)
	{
	}

	protected override void OnViewCreated(ViewStateFlags flags)
	{
		base.OnViewCreated(flags);

		// Keeps repeated view creation from starting a second navigation.
		if (initialized)
			return;

		NavigateAsync().RunAndForget();

		initialized = true;
	}

	public override void Dispose()
	{
		result.TrySetCanceled();
		base.Dispose();
	}

	private async Task NavigateAsync(CancellationToken ct = default)
	{
		var vm = await Navigator.Navigate<RecentScreenListViewModel>(ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), ct);

		// If navigation yields no view model, Result stays pending until Dispose cancels it.
		if (vm == null)
			return;

		result.SetResult(await vm.Result);

		await Navigator.Close(this, ct: ct);
	}
}
