// Stand-in for Telerik's SwipeInertiaEventArgs.

namespace Telerik.Windows.Input.Touch;

public class SwipeInertiaEventArgs : SwipeEventArgs
{
}
