/*
 * Mutable option set for presentation requests: tag, accessibility identifier and duplicate
 * view-model policy.
 */
namespace LordaLin.Imms.Views;

public class ViewPresenterOptions: IViewPresenterOptions
{
	#region Options

	public string Tag { get; set; }

	public string AccessibilityIdentifier { get; set; }

	public DuplicateViewModelPolicy DuplicateViewModelPolicy { get; set; }

	#endregion
}
