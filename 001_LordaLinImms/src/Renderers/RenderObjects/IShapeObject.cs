/*
 * A drawable shape that draws onto an SKCanvas, reports its bounds, and updates its position, its
 * size by scale and its background color given as a uint.
 */
using SkiaSharp;

namespace LordaLin.Imms.Renderers.RenderObjects
{
    public interface IShapeObject
    {
        void Draw(SKCanvas canvas);
        SKRect GetBounds();
        void UpdatePoint(SKPoint point);
        void UpdateSize(RenderObjectBase.Scale scale);
        void UpdateBackgroundColor(uint backgroundColor);
    }
}
