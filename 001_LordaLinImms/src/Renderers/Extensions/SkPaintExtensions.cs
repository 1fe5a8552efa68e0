/*
 * Copies only the style, color, stroke width and anti-aliasing of a paint.
 */
using SkiaSharp;

namespace LordaLin.Imms.Renderers.Extensions;

public static class SkPaintExtensions {
	public static SKPaint Clone(this SKPaint paint) {
		// Other settings, such as a path effect, color filter or dither, are not copied and stay
		// at their defaults in the new paint.
		return new SKPaint {
			Style = paint.Style,
			Color = new SKColor(paint.Color.Red, paint.Color.Green, paint.Color.Blue, paint.Color.Alpha),
			StrokeWidth = paint.StrokeWidth,
			IsAntialias = paint.IsAntialias
		};
	}
}
