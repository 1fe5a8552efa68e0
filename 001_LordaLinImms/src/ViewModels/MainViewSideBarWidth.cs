namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Width of the main view's side bar (right frame). None and FullHidden hide it; Full takes the
/// centre's place too.
/// </summary>
public enum MainViewSideBarWidth
{
	None = 0,
	Normal,
	Wide,
	Full,
	FullHidden,
	Medium,
	Default,
}
