namespace LordaLin.Imms.Views;

/// <summary>
/// A request to the view presenter, numbered for diagnostics.
/// </summary>
public interface IViewPresenterRequest
{
	int Id { get; }

	IViewPresenterOptions Options { get; }
}
