namespace LordaLin.Imms.Utilities;

/// <summary>A point in the camera preview, in normalised coordinates (0 to 1 on each axis).</summary>
public readonly record struct CameraScannerPoint(double X, double Y)
{
    /// <summary>
    /// The distance to another point; the X difference is scaled by the preview's aspect ratio
    /// (width over height) so both axes count in the same units.
    /// </summary>
    public double DistanceTo(CameraScannerPoint other, double aspectRatio = 1)
    {
        var dx = (X - other.X) * (aspectRatio > 0 ? aspectRatio : 1);
        var dy = Y - other.Y;
        return Math.Sqrt(dx * dx + dy * dy);
    }
}
