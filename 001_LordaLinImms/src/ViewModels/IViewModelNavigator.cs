using LordaLin.Imms.Views;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Opens view-models: Navigate creates the requested view-model and has the presenter show it.
/// The typed helpers (Navigate&lt;T&gt;, Close, NavigateMessage, ...) are in ViewModelNavigatorExtensions.
/// </summary>
public interface IViewModelNavigator
{
	IViewPresenter ViewPresenter { get; }

	/// <summary>
	/// Returns the shown view-model, or null when none was shown (duplicate policy, cancelled).
	/// </summary>
	Task<IViewModel> Navigate(ViewModelRequest request, CancellationToken ct = default);
}
