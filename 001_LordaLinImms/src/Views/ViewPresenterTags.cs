namespace LordaLin.Imms.Views;

/// <summary>
/// The presentation tags of the main view's frames (IViewPresenterOptions.Tag).
/// </summary>
public static class ViewPresenterTags
{
	public const string CenterFrameTag = "CenterFrame";
	public const string RightFrameTag = "RightFrame";
}
