// A stand-in for SkiaScene's ISKSceneRenderer: draws the scene's content on a canvas that already carries the view transform.
using SkiaSharp;

namespace SkiaScene;

public interface ISKSceneRenderer
{
    void Render(SKCanvas canvas, float angleInRadians, SKPoint center, float scale);
}
