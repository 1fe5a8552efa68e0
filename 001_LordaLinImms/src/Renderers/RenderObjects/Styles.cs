/*
 * Creates the shared paints and the debug font used for drawing in one static constructor. The
 * fields are static and shared, so changing a property on one paint changes it for every drawer
 * that uses it.
 */
using SkiaSharp;

namespace LordaLin.Imms.Renderers.RenderObjects;

public static class Styles {
	public const byte
		MaxOpacity = 255;

	public static readonly SKPaint
		StrokePaint,
		StrokePaintSelected,
		LabelRectPaint,
		BitmapPaint,
		BitmapInvertedPaint,
		RedBadgeRectPaint,
		LockOutSolidPaint,
		LockOutDashedPaint,
		LassoFillPaint,
		LassoStrokePaint,
		DebugTextPaint;

	public static readonly SKFont
		DebugTextFont;
	
	static Styles() {
		StrokePaint = new SKPaint {
			Style = SKPaintStyle.Stroke,
			Color = SKColors.Gray,
			IsAntialias = true,
			StrokeWidth = 3f
		};

		StrokePaintSelected = new SKPaint {
			Style = SKPaintStyle.Stroke,
			Color = SKColors.Gray,
			IsAntialias = true,
			StrokeWidth = 10f
		};

		// 255 − 51 gives alpha 204, which is 80% opacity; the lasso fill below uses 255 − 102,
		// which is alpha 153.
		LabelRectPaint = new SKPaint {
			Style = SKPaintStyle.Fill,
			Color = SKColors.DarkBlue.WithAlpha(MaxOpacity - 51),
			IsAntialias = true
		};

		BitmapPaint = new SKPaint {
			IsAntialias = true,
			IsDither = true
		};

		BitmapInvertedPaint = new SKPaint {
			IsAntialias = true,
			IsDither = true,
			ColorFilter = SKColorFilter.CreateColorMatrix([
				-1f, 0f, 0f, 1f, 0f,
				0f, -1f, 0f, 1f, 0f,
				0f, 0f, -1f, 1f, 0f,
				0f, 0f, 0f, 1f, 0f
			])
		};

		RedBadgeRectPaint = new SKPaint {
			Style = SKPaintStyle.Fill,
			Color = SKColors.Red,
			IsAntialias = true
		};

		LockOutSolidPaint = new SKPaint {
			Style = SKPaintStyle.Stroke,
			StrokeWidth = 6f,
			Color = SKColors.Red,
			IsAntialias = true
		};

		LockOutDashedPaint = new SKPaint {
			Style = SKPaintStyle.Stroke,
			PathEffect = SKPathEffect.CreateDash([10f, 10f], 5f),
			StrokeCap = SKStrokeCap.Round,
			StrokeWidth = 6f,
			Color = SKColors.Red,
			IsAntialias = true
		};

		LassoFillPaint = new SKPaint {
			Style = SKPaintStyle.Fill,
			Color = SKColors.LightGray.WithAlpha(MaxOpacity - 102),
			IsAntialias = true
		};

		LassoStrokePaint = new SKPaint {
			Style = SKPaintStyle.Stroke,
			Color = SKColors.Gray,
			IsAntialias = true,
			StrokeWidth = 10f
		};

		DebugTextPaint = new SKPaint {
			Color = SKColors.Red,
			IsAntialias = true
		};

		DebugTextFont = new SKFont {
			Size = 48f,
			Subpixel = true
		};
	}
}
