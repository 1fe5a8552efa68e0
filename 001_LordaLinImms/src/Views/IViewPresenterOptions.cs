namespace LordaLin.Imms.Views;

/// <summary>
/// Where and how a view-model is presented.
/// </summary>
public interface IViewPresenterOptions
{
	string Tag { get; }

	string AccessibilityIdentifier { get; }

	DuplicateViewModelPolicy DuplicateViewModelPolicy { get; }
}
