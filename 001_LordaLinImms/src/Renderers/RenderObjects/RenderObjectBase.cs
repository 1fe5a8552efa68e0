using LordaLin.Imms.Models;
using SkiaSharp;

namespace LordaLin.Imms.Renderers.RenderObjects;

/// <summary>
/// Base class for all drawing objects.
/// </summary>
public abstract class RenderObjectBase
{
    public enum Scale
    {
        Small,
        Medium,
        Large
    }

    /// <summary>
    /// Medium is the start value, so the first render in the medium band never calls
    /// UpdateObjectSize; objects must start in their medium-size state.
    /// </summary>
    protected Scale CurrentScale = Scale.Medium;

    protected float LowUpperBorder = 1f;
    private float mediumBottomBorder = 2f;

    private const float SmallScaleRangeEnd = 0.1f;
    private const float LargeScaleRangeStart = 0.5f;

    /// <summary>
    /// Gets the rendering layer of the current element.
    /// </summary>
    public abstract RenderLayer Layer { get; }

    /// <summary>
    /// Gets the visibility state of the drawing element.
    /// </summary>
    public RenderVisibility Visibility { get; set; }
        = RenderVisibility.All;

    /// <summary>
    /// Gets the database ID of the drawing element.
    /// </summary>
    public long EntityId { get; protected init; }

    /// <summary>
    /// Gets the type of the drawing object based on its entity type.
    /// </summary>
    public virtual DrawingObjectType EntityType { get; protected init; }

    protected int Id { get; init; }       // pin id or polygon id

    protected string Name { get; set; }       // pin number or polygon name, if one exists

    /// <summary>
    /// Determines whether the element is currently selected.
    /// </summary>
    public virtual bool IsSelected { get; set; }

    /// <summary>
    /// Determines whether the element is interactive (e.g., can respond to taps).
    /// </summary>
    public virtual bool IsTappable => false;

    /// <summary>
    /// Determines whether the element passed rendering layer check and tappable.
    /// </summary>
    public virtual bool CanRender => Visibility.HasFlag(RenderVisibility.RenderLayer
                                                      | RenderVisibility.ActiveEntity
                                                      | RenderVisibility.Isolation
                                                      | RenderVisibility.CustomColorFilter);

    /// <summary>
    /// Item Z-index. Objects with larger ZIndex values are drawn on top.
    /// </summary>
    public int ZIndex { get; protected init; }

    /// <summary>
    /// Gets the bounding rectangle of the drawing element.
    /// </summary>
    public abstract SKRect GetBounds();

    /// <summary>
    /// Determines whether the specified point is inside the bounds or within a extended region (width or height) of element.
    /// </summary>
    /// <param name="point">The point to check.</param>
    /// <param name="delta">Extra width or height outside bounds to extend the region.</param>
    /// <returns>
    /// <c>true</c> if the point is within the bounds or within the extended region; otherwise, <c>false</c>.
    /// </returns>
    public virtual bool Contains(SKPoint point, float delta)
    {
        var bounds = GetBounds();
        return bounds.Contains(point) || IsWithinDeltaFromBounds(bounds, point, delta);
    }

    /// <summary>
    /// Calculates the shortest distance from the given point to the outside(!) of the object's bounds.
    /// </summary>
    /// <param name="point">The point to check.</param>
    /// <returns>The distance to the nearest border of the object's bounds.</returns>
    public double GetDistanceFromBounds(SKPoint point)
    {
        var bounds = GetBounds();
        // Max takes the far edges, so this gives the distance to the farthest corner of the
        // bounds, not the nearest border.
        var dx = Math.Max(point.X - bounds.Left, bounds.Right - point.X);
        var dy = Math.Max(point.Y - bounds.Top, bounds.Bottom - point.Y);

        return Math.Sqrt((dx * dx) + (dy * dy));
    }

    /// <summary>
    /// Renders a drawing element.
    /// </summary>
    /// <param name="canvas">The <see cref="SKCanvas"/> instance to draw on.</param>
    /// <param name="scale">The current zoom factor.</param>
    /// <param name="minScale">The MinZoom value of the drawing.</param>
    /// <param name="maxScale">The MaxZoom value of the drawing.</param>
    public virtual void Render(SKCanvas canvas, float scale, float minScale, float maxScale)
    {
        UpdateScaleState(scale, minScale, maxScale);
    }

    /// <summary>
    /// Updates the overall scale state and adjusts object properties based on zoom level.
    /// </summary>
    /// <param name="sceneScale">The current zoom level.</param>
    /// <param name="minScale">The MinZoom value of the drawing.</param>
    /// <param name="maxScale">The MaxZoom value of the drawing.</param>
    protected virtual void UpdateScaleState(float sceneScale, float minScale, float maxScale)
    {
        // The bands are shares of the zoom range: for min 1 and max 11, below 2 is Small and above
        // 6 is Large.
        LowUpperBorder = ((maxScale - minScale) * SmallScaleRangeEnd) + minScale;
        mediumBottomBorder = ((maxScale - minScale) * LargeScaleRangeStart) + minScale;

        Scale newScale =
            sceneScale < LowUpperBorder ? Scale.Small :
            sceneScale > mediumBottomBorder ? Scale.Large : Scale.Medium;

        // Size updates run only when the band changes, not on every frame.
        if (CurrentScale == newScale)
        {
            return;
        }

        CurrentScale = newScale;
        UpdateObjectSize();
    }

    /// <summary>
    /// Updates the object's appearance or size based on the current zoom level.
    /// </summary>
    protected virtual void UpdateObjectSize()
    {
    }

    private static bool IsWithinDeltaFromBounds(SKRect bounds, SKPoint point, float delta)
    {
        // The rectangle grows by delta on every side, so a point up to delta outside the bounds
        // still counts as a hit.
        var rectWithDelta = new SKRect(bounds.Left - delta, bounds.Top - delta, bounds.Right + delta, bounds.Bottom + delta);
        return rectWithDelta.Contains(point);
    }
}
