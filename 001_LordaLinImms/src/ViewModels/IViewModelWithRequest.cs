namespace LordaLin.Imms.ViewModels;

/// <summary>
/// A view-model that keeps the request it was opened with (the factory hands it on).
/// </summary>
public interface IViewModelWithRequest : IViewModel
{
	void SetRequest(ViewModelRequest request);
}
