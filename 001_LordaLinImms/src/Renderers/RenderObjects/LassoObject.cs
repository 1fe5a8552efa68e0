using SkiaSharp;

namespace LordaLin.Imms.Renderers.RenderObjects;

/// <summary>
/// Drawing object for lasso selection on a drawing.
/// </summary>
public class LassoObject : RenderObjectBase
{
    private List<SKPoint> Points { get; }

    private SKRect bounds;
    private readonly SKPaint fillPaint = Styles.LassoFillPaint;
    private readonly SKPaint framePaint = Styles.LassoStrokePaint;
    private SKPath frame;
    private SKPath fill;

    public override RenderLayer Layer => RenderLayer.Empty;

    public override SKRect GetBounds() => bounds;

    /// <summary>
    /// Initializes a new instance of the <see cref="LassoObject"/> class.
    /// </summary>
    public LassoObject()
    {
        // The list starts empty, so bounds start as an empty rectangle.
        Points = [];
        BuildPath();
    }

    /// <summary>
    /// Updates the path with a new point and rebuilds the lasso shape.
    /// </summary>
    /// <param name="newPoint">The new point to add to the lasso.</param>
    public void UpdatePathPoints(SKPoint newPoint)
    {
        Points.Add(newPoint);
        BuildPath();
    }

    /// <summary>
    /// Clears all points and resets the lasso path.
    /// </summary>
    public void ClearPath()
    {
        Points.Clear();
        BuildPath();
    }

    /// <summary>
    /// Determines whether the lasso intersects with the given rectangle.
    /// </summary>
    /// <param name="rect">A rectangle to check intersection with.</param>
    /// <returns>
    /// <c>true</c> if the lasso intersects the specified rectangle; otherwise, <c>false</c>.
    /// </returns>
    public bool Contains(SKRect rect) => fill?.TightBounds.IntersectsWith(rect) ?? false;

    /// <inheritdoc/>
    public override void Render(SKCanvas canvas, float scale, float minScale, float maxScale)
    {
        base.Render(canvas, scale, minScale, maxScale);

        // The frame stays open along the user's stroke, while the fill is closed back to the first
        // point.
        canvas.DrawPath(frame, framePaint);
        canvas.DrawPath(fill, fillPaint);
    }

    private void BuildPath()
    {
        frame = new SKPath();
        fill = new SKPath();
        for (int i = 0; i < Points.Count; i++)
        {
            SKPoint point = Points[i];
            if (i == 0)
            {
                frame.MoveTo(point.X, point.Y);
                fill.MoveTo(point.X, point.Y);
            }
            else
            {
                frame.LineTo(point.X, point.Y);
                fill.LineTo(point.X, point.Y);
            }
        }

        // One point cannot enclose an area, so the fill is closed only from two points upward.
        if (Points.Count >= 2)
        {
            SKPoint first = Points.First();
            fill.LineTo(first.X, first.Y);
            fill.Close();
        }

        bounds = frame.Bounds;
    }
}
