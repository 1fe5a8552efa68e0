using SkiaSharp;

namespace LordaLin.Imms.Renderers.RenderObjects;

/// <summary>
/// Drawing object for lock overlay on a drawing.
/// </summary>
public sealed class LockedObject : RenderObjectBase
{
    private SKRect polygonBounds;
    private readonly SKPaint backgroundPaint;

    public override RenderLayer Layer => RenderLayer.LockOut;

    /// <summary>
    /// Initializes a new instance of the <see cref="LockedObject"/> class.
    /// </summary>
    /// <param name="entityId">Db Id of the object.</param>
    /// <param name="polygonBounds">Bounds of the focused polygon.</param>
    /// <param name="backgroundPaint"><see cref="SKPaint"/> of the drawing overlay</param>
    /// <exception cref="ArgumentNullException">Thrown if backgroundPaint is null.</exception>
    public LockedObject(long entityId, SKRect polygonBounds, SKPaint backgroundPaint)
    {
        EntityId = entityId;
        this.polygonBounds = polygonBounds;
        // The paint is required, so Render never draws with a null paint.
        this.backgroundPaint = backgroundPaint ?? throw new ArgumentNullException(nameof(backgroundPaint));
    }

    public override SKRect GetBounds() => polygonBounds;

    public override void Render(SKCanvas canvas, float scale, float minScale, float maxScale)
    {
        base.Render(canvas, scale, minScale, maxScale);

        // The two diagonals form an X across the polygon's bounds.
        canvas.DrawLine(polygonBounds.Left, polygonBounds.Bottom, polygonBounds.Right, polygonBounds.Top, backgroundPaint);
        canvas.DrawLine(polygonBounds.Left, polygonBounds.Top, polygonBounds.Right, polygonBounds.Bottom, backgroundPaint);
    }

    public void UpdateBounds(SKRect bounds) => polygonBounds = bounds;

    /// <summary>
    /// Skipping the base logic keeps CurrentScale fixed and never calls UpdateObjectSize, so the
    /// marker always spans the whole polygon.
    /// </summary>
    protected override void UpdateScaleState(float sceneScale, float minScale, float maxScale)
    {
        // Size is not changed; But the method is empty to prevent a base class behavior
    }
}
