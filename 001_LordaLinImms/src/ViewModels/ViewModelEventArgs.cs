/*
 * Carries an event's view-model; constructing with null throws ArgumentNullException.
 */
namespace LordaLin.Imms.ViewModels;

public sealed class ViewModelEventArgs(IViewModel viewModel) : EventArgs
{
	public IViewModel ViewModel { get; } = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
}
