// Stand-in for SkiaSharp.Views.WPF's WPFExtensions: WPF to Skia conversions.
namespace SkiaSharp.Views.WPF;

public static class WPFExtensions
{
    public static SKPoint ToSKPoint(this System.Windows.Point point) => new((float)point.X, (float)point.Y);
}
