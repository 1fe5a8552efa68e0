// Stand-in for Telerik's ClearButtonVisibility.

namespace Telerik.Windows.Controls.AutoSuggestBox;

public enum ClearButtonVisibility
{
    Auto,
    Collapsed,
    OnHover,
    Visible,
}
