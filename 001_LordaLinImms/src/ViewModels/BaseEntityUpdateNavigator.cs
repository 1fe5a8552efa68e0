/*
 * Runs one navigation request and, once the opened view model yields a result, hands that result
 * to ResultAction together with this navigator and the view model.
 */
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.ViewModels;

public sealed class BaseEntityUpdateNavigator<TViewModel, TResult>
	where TViewModel : IViewModelWithBackStack, IViewModelWithResult<TResult>
{
	public ViewModelRequest Request { get; init; }

	public Func<TResult, BaseEntityUpdateNavigator<TViewModel, TResult>, TViewModel, CancellationToken, Task> ResultAction { get; init; }

	public async Task Navigate(IViewModelNavigator navigator, CancellationToken ct)
	{
		var viewModel = (TViewModel)await navigator.Navigate(Request, ct);

		// If navigation produced no view model, there is no result to wait for, so the method
		// returns without calling ResultAction.
		if (viewModel is null)
		{
			return;
		}

		// Cancellation of the result task or of ResultAction ends the method quietly; any other
		// exception still reaches the caller.
		try
		{
			var result = await viewModel.Result;

			await ResultAction(result, this, viewModel, ct);
		}
		catch (TaskCanceledException)
		{
		}
	}
}
