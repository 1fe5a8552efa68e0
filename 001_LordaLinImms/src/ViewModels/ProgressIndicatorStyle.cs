namespace LordaLin.Imms.ViewModels;

/// <summary>
/// How a progress view shows progress: a spinner (the default) or a bar with the percentage.
/// </summary>
public enum ProgressIndicatorStyle
{
	Spinner = 0,
	ProgressBar,
}
