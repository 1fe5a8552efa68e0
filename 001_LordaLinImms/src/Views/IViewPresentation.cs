namespace LordaLin.Imms.Views;

/// <summary>
/// How a view is presented: the tag of the place it goes and its priority among presentations of
/// the same view.
/// </summary>
public interface IViewPresentation
{
	string Tag { get; }

	int Priority { get; }
}
