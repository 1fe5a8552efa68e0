// Stand-in for Telerik's NavigationViewDisplayMode: how wide the navigation pane is.

namespace Telerik.Windows.Controls;

public enum NavigationViewDisplayMode
{
    Minimal,
    Compact,
    Expanded,
}
