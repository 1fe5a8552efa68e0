/*
 * Returns a bitmap's pixel width and height as an SKSize.
 */
using SkiaSharp;

namespace LordaLin.Imms.Renderers.Extensions;

public static class SKBitmapExtensions {
	public static SKSize GetSize(this SKBitmap bitmap) {
		return new SKSize(bitmap.Width, bitmap.Height);
	}
}
