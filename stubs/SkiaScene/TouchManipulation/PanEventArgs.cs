// A stand-in for SkiaScene's PanEventArgs: one step of a one-finger move in view coordinates.
using SkiaSharp;
using TouchTracking;

namespace SkiaScene.TouchManipulation;

public class PanEventArgs(SKPoint previousPoint, SKPoint newPoint, TouchActionType touchActionType) : EventArgs
{
    public SKPoint PreviousPoint { get; } = previousPoint;
    public SKPoint NewPoint { get; } = newPoint;
    public TouchActionType TouchActionType { get; } = touchActionType;
}
