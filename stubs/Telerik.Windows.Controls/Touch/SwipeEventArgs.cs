// Stand-in for Telerik's SwipeEventArgs: how far a swipe moved.

namespace Telerik.Windows.Input.Touch;

public class SwipeEventArgs : TouchEventArgs
{
    public double HorizontalChange { get; init; }

    public double VerticalChange { get; init; }
}
