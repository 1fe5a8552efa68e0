// A stand-in for SkiaScene's PinchEventArgs: one step of a two-finger pinch, the moving finger's two positions and the other finger as pivot.
using SkiaSharp;
using TouchTracking;

namespace SkiaScene.TouchManipulation;

public class PinchEventArgs(SKPoint previousPoint, SKPoint newPoint, SKPoint pivotPoint, TouchActionType touchActionType) : EventArgs
{
    public SKPoint PreviousPoint { get; } = previousPoint;
    public SKPoint NewPoint { get; } = newPoint;
    public SKPoint PivotPoint { get; } = pivotPoint;
    public TouchActionType TouchActionType { get; } = touchActionType;
}
