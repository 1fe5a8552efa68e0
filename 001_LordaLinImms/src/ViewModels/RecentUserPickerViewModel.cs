/*
 * A picker host that navigates to RecentUserPickerListViewModel, passing the parameter from
 * SetParameter after pointing that parameter back at itself. With SelectOnClose set, it keeps the
 * child, and on disposal it completes Result with the child's SelectedIds. Otherwise it waits for
 * the child's result, passes it on and closes itself.
 */
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using System.Threading;

namespace LordaLin.Imms.ViewModels;

public class RecentUserPickerViewModel : ItemPickerViewModel
{
	public RecentUserPickerViewModel(IViewModelNavigator navigator)
		: base(navigator)
	{
	}

	private ItemPickerListViewModel.Parameter parameter;
	private RecentUserPickerListViewModel recentUserPickerListViewModel;

	private readonly TaskCompletionSource<HashSet<long>> result = new(TaskCreationOptions.RunContinuationsAsynchronously);
	public override Task<HashSet<long>> Result => result.Task;

	/// <summary>
	/// Must run before NavigateAsync and Dispose, since both read parameter without a null check.
	/// </summary>
	public override void SetParameter(ItemPickerListViewModel.Parameter navigationParameter)
	{
		parameter = navigationParameter;

		base.SetParameter(navigationParameter);
	}

	public override void Dispose()
	{
		// Without SelectOnClose, or with no child created, this sets null. TrySetResult does
		// nothing if NavigateAsync already set a value.
		result.TrySetResult(parameter.SelectOnClose ? recentUserPickerListViewModel?.SelectedIds : null);
		base.Dispose();
	}

	protected override async Task NavigateAsync(CancellationToken ct = default)
	{
		var options = ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow);
		parameter.ItemPickerViewModel = this;

		if (parameter.SelectOnClose)
		{
			recentUserPickerListViewModel = await Navigator.Navigate<RecentUserPickerListViewModel, ItemPickerListViewModel.Parameter>(parameter, options, ct);
		}
		else
		{
			var vm = await Navigator.Navigate<RecentUserPickerListViewModel, ItemPickerListViewModel.Parameter>(parameter, options, ct);

			if (vm == null)
				return;

			result.SetResult(await vm.Result);

			await Navigator.Close(this, ct: ct);
		}
	}
}
