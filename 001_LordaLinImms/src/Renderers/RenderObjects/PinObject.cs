using LordaLin.Imms.Models;
using SkiaSharp;

namespace LordaLin.Imms.Renderers.RenderObjects;

/// <summary>
/// Drawing object for pins on a drawing.
/// </summary>
public sealed class PinObject : RenderObjectBase, IZoomableObject
{
    private readonly IShapeObject shape;
    private SKPoint originalPoint;
    private SKPoint point;

    public override RenderLayer Layer => RenderLayer.Pin;

    /// <summary>
    /// Pins render only when the active-entity flag is set, replacing the base class's combined
    /// check.
    /// </summary>
    public override bool CanRender => Visibility.HasFlag(RenderVisibility.ActiveEntity);

    public override bool IsTappable => true;

    /// <summary>
    /// Initializes a new instance of the <see cref="PinObject"/> class from the <see cref="DrawingPinModel"/>.
    /// </summary>
    /// <param name="drawingPinModel">Drawing pin model from the database.</param>
    public PinObject(DrawingPinModel drawingPinModel)
    {
        EntityId = drawingPinModel.EntityId;
        EntityType = drawingPinModel.EntityType;
        point = new SKPoint(drawingPinModel.X, drawingPinModel.Y);
        // originalPoint is the last saved position; UpdatePoint moves only point until SavePoint
        // or ResetPoint is called.
        originalPoint = point;
        // The int ARGB value is cast to uint so a negative int keeps its bit pattern as the
        // colour.
        shape = new Triangle(point, (uint)drawingPinModel.BackgroundArgbColor);
    }

    /// <summary>
    /// Dynamically moves the pin to the new position.
    /// </summary>
    /// <param name="x">X-coordinate of the new pin position.</param>
    /// <param name="y">Y-coordinate of the new pin position.</param>
    public void UpdatePoint(float x, float y)
    {
        point = new SKPoint(x, y);
        shape.UpdatePoint(point);
    }

    /// <summary>
    /// Fixates the pin to the current position.
    /// </summary>
    public void SavePoint()
    {
        originalPoint = point;
        shape.UpdatePoint(originalPoint);
    }

    /// <summary>
    /// Switch the point to the original position before moving the pin started.
    /// </summary>
    public void ResetPoint()
    {
        point = originalPoint;
        shape.UpdatePoint(point);
    }

    /// <summary>
    /// Updates the pin's background color.
    /// </summary>
    /// <param name="argbColor">The background color.</param>
    public void UpdateBackgroundColor(int argbColor)
        => shape.UpdateBackgroundColor((uint)argbColor);

    /// <inheritdoc/>
    public override void Render(SKCanvas canvas, float scale, float minScale, float maxScale)
    {
        base.Render(canvas, scale, minScale, maxScale);
        shape.Draw(canvas);
    }

    /// <summary>
    /// Returns the bounding box of the pin.
    /// </summary>
    public override SKRect GetBounds() => shape.GetBounds();

    /// <inheritdoc/>
    protected override void UpdateObjectSize() => shape.UpdateSize(CurrentScale);
}
