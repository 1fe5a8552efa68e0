namespace LordaLin.Imms.Utilities;

/// <summary>A rectangle in the camera preview, in normalised coordinates; the default one is empty.</summary>
public readonly record struct CameraScannerRect(double X, double Y, double Width, double Height)
{
    public double Area => Width > 0 && Height > 0 ? Width * Height : 0;

    public CameraScannerPoint Center => new(X + Width / 2, Y + Height / 2);

    public bool Contains(CameraScannerPoint point) =>
        point.X >= X && point.X <= X + Width && point.Y >= Y && point.Y <= Y + Height;

    /// <summary>The overlap area over the combined area: 1 for the same rectangle, 0 for none.</summary>
    public double IntersectionOverUnion(CameraScannerRect other)
    {
        var width = Math.Min(X + Width, other.X + other.Width) - Math.Max(X, other.X);
        var height = Math.Min(Y + Height, other.Y + other.Height) - Math.Max(Y, other.Y);
        var intersection = width > 0 && height > 0 ? width * height : 0;
        var union = Area + other.Area - intersection;
        return union > 0 ? intersection / union : 0;
    }
}
