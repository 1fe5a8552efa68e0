using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Views;

/// <summary>
/// A view as the presenter sees it: the view-model it shows and the lifecycle state it is in.
/// </summary>
public interface IView
{
	IViewModel ViewModel { get; set; }

	ViewState ViewState { get; }
}
