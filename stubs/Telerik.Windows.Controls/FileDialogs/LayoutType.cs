// Stand-in for Telerik's file dialog LayoutType: how the files are listed.

namespace Telerik.Windows.Controls.FileDialogs;

public enum LayoutType
{
    SmallIcons,
    MediumIcons,
    LargeIcons,
    ExtraLargeIcons,
    List,
    Tiles,
    Details,
}
