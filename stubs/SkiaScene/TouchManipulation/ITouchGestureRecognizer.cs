// A stand-in for SkiaScene's ITouchGestureRecognizer: turns raw touches into tap, pan and pinch events.
using SkiaSharp;
using TouchTracking;

namespace SkiaScene.TouchManipulation;

public interface ITouchGestureRecognizer
{
    event TapEventHandler OnTap;
    event TapEventHandler OnDoubleTap;
    event PinchEventHandler OnPinch;
    event PanEventHandler OnPan;

    void ProcessTouchEvent(long id, TouchActionType type, SKPoint location);
}
