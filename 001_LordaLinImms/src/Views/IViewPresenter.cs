using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Views;

/// <summary>
/// Carries out presenter requests (open a view-model, show or close a view) and keeps the
/// view-models it presents in its store.
/// </summary>
public interface IViewPresenter
{
	IViewModelStore ViewModelStore { get; }

	Task<TResult> Execute<TResult>(IViewPresenterRequest<TResult> request, CancellationToken ct = default);
}
