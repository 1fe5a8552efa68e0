// Stand-in for Telerik's touch TouchEventArgs: a touch gesture event and where the touch is.
using System.Windows;
using System.Windows.Input;

namespace Telerik.Windows.Input.Touch;

public class TouchEventArgs : Telerik.Windows.RadRoutedEventArgs
{
    private readonly Func<IInputElement?, TouchPoint>? touchPoint;

    public TouchEventArgs()
    {
    }

    public TouchEventArgs(Func<IInputElement?, TouchPoint> touchPoint)
    {
        this.touchPoint = touchPoint;
    }

    public TouchPoint GetTouchPoint(IInputElement? relativeTo)
        => touchPoint?.Invoke(relativeTo) ?? throw new InvalidOperationException("No touch point.");
}
