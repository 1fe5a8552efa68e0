namespace LordaLin.Imms.Wpf.Utilities;

public static class TabPositionExtensions
{
    /// <summary>
    /// The tab to select for a remembered position among tabCount tabs: the position kept inside the
    /// tabs, or -1 (no selection) when there are none.
    /// </summary>
    public static int GetTabPosition(this int position, int tabCount) =>
        tabCount <= 0 ? -1 : Math.Clamp(position, 0, tabCount - 1);
}
