// Stand-in for Telerik's PinchEventArgs: the two touch points of a pinch.
using System.Windows;
using System.Windows.Input;

namespace Telerik.Windows.Input.Touch;

public class PinchEventArgs : TouchEventArgs
{
    private readonly Func<IInputElement?, TouchPoint>? first;
    private readonly Func<IInputElement?, TouchPoint>? second;

    public PinchEventArgs()
    {
    }

    public PinchEventArgs(Func<IInputElement?, TouchPoint> first, Func<IInputElement?, TouchPoint> second)
    {
        this.first = first;
        this.second = second;
    }

    public TouchPoint GetTouchPoint1(IInputElement? relativeTo) => first?.Invoke(relativeTo) ?? throw new InvalidOperationException("No touch point.");

    public TouchPoint GetTouchPoint2(IInputElement? relativeTo) => second?.Invoke(relativeTo) ?? throw new InvalidOperationException("No touch point.");
}
