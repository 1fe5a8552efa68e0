namespace LordaLin.Imms.ViewModels;

/// <summary>
/// The view-models that are open, each under a key.
/// </summary>
public interface IViewModelStore : IEnumerable<IViewModel>
{
	event EventHandler<ViewModelEventArgs> ViewModelRemoved;

	void Add(string key, IViewModel viewModel);

	IViewModel? Get(string key);

	bool Remove(IViewModel viewModel);
}
