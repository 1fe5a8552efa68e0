// A stand-in for SkiaScene's TapEventArgs: the view point of a tap.
using SkiaSharp;

namespace SkiaScene.TouchManipulation;

public class TapEventArgs(SKPoint viewPoint) : EventArgs
{
    public SKPoint ViewPoint { get; } = viewPoint;
}
