// A stand-in for SkiaScene's ISKScene: a canvas under a view transform that can be panned, zoomed and rotated.
using SkiaSharp;

namespace SkiaScene;

public interface ISKScene
{
    float MaxScale { get; set; }
    float MinScale { get; set; }
    SKRect CenterBoundary { get; set; }
    SKPoint ScreenCenter { get; set; }

    void Render(SKCanvas canvas);
    void MoveByVector(SKPoint vector);
    void MoveToPoint(SKPoint point);
    void Rotate(SKPoint point, float radians);
    void RotateByRadiansDelta(SKPoint point, float radiansDelta);
    void Zoom(SKPoint point, float scale);
    void ZoomByScaleFactor(SKPoint point, float scaleFactor);
    SKPoint GetCanvasPointFromViewPoint(SKPoint viewPoint);
    SKPoint GetCenter();
    float GetAngleInRadians();
    float GetScale();
}
