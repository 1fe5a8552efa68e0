// Stand-in for SkiaSharp.Views.Desktop's SKPaintSurfaceEventArgs: the surface an SKElement hands to its painter.
namespace SkiaSharp.Views.Desktop;

public class SKPaintSurfaceEventArgs : EventArgs
{
    public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
    {
        Surface = surface;
        Info = info;
    }

    public SKSurface Surface { get; }

    public SKImageInfo Info { get; }
}
