using LordaLin.Imms.Models;
using SkiaSharp;

namespace LordaLin.Imms.Renderers.RenderObjects;

/// <summary>
/// Shapes that don't need a stroke; this conventional triangle, for example, is only drawn from one pixel point.
/// </summary>
public sealed class Triangle : IShapeObject
{
    private SKPoint point;
    private SKRect bounds;
    private SKPaint fillPaint;

    // Trying consistent ratio between widths and heights
    private const float DefaultPinHeight = 50;
    /// <summary>
    /// The pin is 50 tall and 2 * 10 = 20 wide at the base, with its tip at the pin point.
    /// </summary>
    private const float DefaultPinWidthHalf = 10;
    private const float LargeScaleFactor = 1.3f;

    private float currentPinHeight = DefaultPinHeight;
    private float currentPinWidthHalf = DefaultPinWidthHalf;

    /// <summary>
    /// Initializes a new instance of the <see cref="Triangle"/> class.
    /// </summary>
    /// <param name="point">The point coordinates.</param>
    /// <param name="backgroundColor">The unsigned int color value of background.</param>
    public Triangle(SKPoint point, uint backgroundColor)
    {
        UpdatePoint(point);
        UpdateBackgroundColor(backgroundColor);
    }

    public SKRect GetBounds() => bounds;

    public void Draw(SKCanvas canvas)
    {
        // The base is above the tip (lower Y), so the triangle points down onto the pinned
        // location.
        var p2 = new SKPoint(point.X + currentPinWidthHalf, point.Y - currentPinHeight);
        var p3 = new SKPoint(point.X - currentPinWidthHalf, point.Y - currentPinHeight);

        var trianglePath = new SKPath { FillType = SKPathFillType.EvenOdd };
        trianglePath.MoveTo(point);
        trianglePath.LineTo(p2);
        trianglePath.LineTo(p3);
        trianglePath.LineTo(point);
        trianglePath.Close();

        canvas.DrawPath(trianglePath, fillPaint);
    }

    public void UpdatePoint(SKPoint newPoint)
    {
        point = newPoint;
        UpdateBounds();
    }

    public void UpdateSize(RenderObjectBase.Scale scale)
    {
        // On large scale, shrink the pin by the large scale factor
        currentPinHeight = scale == RenderObjectBase.Scale.Large ? DefaultPinHeight / LargeScaleFactor : DefaultPinHeight;
        // Large zoom gives 50 / 1.3 ≈ 38.5 height and 10 / 1.3 ≈ 7.7 half-width; bounds must
        // follow so hit-tests match the drawn shape.
        currentPinWidthHalf = scale == RenderObjectBase.Scale.Large ? DefaultPinWidthHalf / LargeScaleFactor : DefaultPinWidthHalf;
        UpdateBounds();
    }

    public void UpdateBackgroundColor(uint backgroundColor)
    {
        fillPaint = new SKPaint
        {
            Style = SKPaintStyle.StrokeAndFill,
            Color = new SKColor(backgroundColor),
            IsAntialias = true
        };
    }

    /// <summary>
    /// The bounds span the triangle's base width and run from the base down to the tip.
    /// </summary>
    private void UpdateBounds() => bounds = new SKRect(point.X - currentPinWidthHalf, point.Y - currentPinHeight, point.X + currentPinWidthHalf, point.Y);
}
