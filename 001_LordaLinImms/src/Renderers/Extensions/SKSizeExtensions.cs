/*
 * Multiplies a size's width and height by one factor.
 */
using SkiaSharp;

namespace LordaLin.Imms.Renderers.Extensions;

public static class SKSizeExtensions {
	public static SKSize Scale(this SKSize size, float scale) {
		return new SKSize(size.Width * scale, size.Height * scale);
	}
}
