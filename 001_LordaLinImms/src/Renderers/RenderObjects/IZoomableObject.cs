namespace LordaLin.Imms.Renderers.RenderObjects;

using SkiaSharp;

/// <summary>
/// Provides methods to zoom in and center on an object within the drawing area.
/// </summary>
public interface IZoomableObject
{
    /// <summary>
    /// Gets the bounding rectangle of the object.
    /// </summary>
    /// <returns>The SKRect representing the object's bounding rectangle.</returns>
    SKRect GetBounds();

    /// <summary>
    /// Gets the size of the object based on its bounds.
    /// </summary>
    /// <returns>The SKSize representing the object's size.</returns>
    public SKSize GetSize()
        => GetBounds().Size;

    /// <summary>
    /// Calculates the center point of the object's bounds.
    /// </summary>
    public SKPoint GetCenterPoint()
    {
        // Equivalent to the bounds' MidX and MidY; for example bounds (10, 20, 30, 60) give a
        // centre of (20, 40).
        SKPoint location = GetBounds().Location;
        SKSize size = GetSize();

        return new SKPoint(
            location.X + (size.Width / 2),
            location.Y + (size.Height / 2)
        );
    }
}
