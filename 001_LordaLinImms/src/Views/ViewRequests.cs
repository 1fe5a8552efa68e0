/*
 * Requests that act on an existing view-model instance: ViewRequest asks the presenter to show it
 * and CloseViewRequest to close it, both with a bool result.
 */
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Views;

public abstract class ViewModelInstanceRequest : ViewPresenterRequest<bool>
{
	#region ViewModel

	public IViewModel ViewModel { get; }

	#endregion

	protected ViewModelInstanceRequest(
		IViewModel viewModel,
		IViewPresenterOptions options = null)
		: base(options)
	{
		// A null view-model is rejected here, so the presenter's handlers can use
		// request.ViewModel without null checks.
		ViewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
	}

	public override string ToString() { return $"{base.ToString()} --> {ViewModel?.GetType().FullName}[#{ViewModel?.Metadata.Id}]"; }
}

public sealed class ViewRequest : ViewModelInstanceRequest {

	public ViewRequest(IViewModel viewModel, IViewPresenterOptions options = null) : base(viewModel, options) { }
}

public sealed class CloseViewRequest : ViewModelInstanceRequest
{
	public CloseViewRequest(IViewModel viewModel, IViewPresenterOptions options = null) : base(viewModel, options) { }
}
