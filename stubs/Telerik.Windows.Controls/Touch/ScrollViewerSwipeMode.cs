// Stand-in for Telerik's ScrollViewerSwipeMode: how a scroll viewer reacts to swipes.

namespace Telerik.Windows.Input.Touch;

public enum ScrollViewerSwipeMode
{
    Self,
    Parent,
    None,
    Fast,
}
