/*
 * Returns a rectangle's area as width times height.
 */
using SkiaSharp;

namespace LordaLin.Imms.Renderers.Extensions;

public static class SKRectExtensions {
	public static float Area(this SKRect rect) {
		return rect.Width * rect.Height;
	}
}
