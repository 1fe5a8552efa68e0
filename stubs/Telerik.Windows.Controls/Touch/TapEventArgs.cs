// Stand-in for Telerik's TapEventArgs.

namespace Telerik.Windows.Input.Touch;

public class TapEventArgs : TouchEventArgs
{
    public int TapCount { get; init; } = 1;
}
