/*
 * Provides the base for render objects that draw a text label inside a polygon. The constructor
 * stores the polygon bounds and the text and marks polygons under 1,000 square units as small.
 * InitializeTextBlock builds the RichTextKit block and style. On every scale update, the text and
 * background alpha fade in the Small scale band. TextStyle from InitializeTextBlock and a
 * BackgroundPaint set by a derived class must both exist before a scale update reaches
 * UpdateTransparency.
 */
using LordaLin.Imms.Renderers.Extensions;
using SkiaSharp;
using Topten.RichTextKit;
using Style = Topten.RichTextKit.Style;

namespace LordaLin.Imms.Renderers.RenderObjects;

public abstract class TextObjectBase : RenderObjectBase {
	private const float
		MinPolygonAreaThreshold = 1_000;

	protected readonly bool
		IsSmallPolygon;

	protected SKRect
		PolygonBounds;

	protected TextBlock
		TextBlock;
	
	protected Style
		TextStyle;

	protected TextPaintOptions
		TextPaintOptions;

	protected SKPaint
		BackgroundPaint;

	protected abstract float
		NormalTextSize { get; }
	
	protected TextObjectBase(SKRect polygonBounds, string text) {
		PolygonBounds = polygonBounds;
		Name = text;
		// For example, a 20×40 bound has an area of 800, which marks the polygon as small.
		IsSmallPolygon = polygonBounds.Area() < MinPolygonAreaThreshold;
	}

	public void UpdateBounds(SKRect bounds) {
		PolygonBounds = bounds;
	}
	
	/// <summary>
	/// The bounds returned are always an empty rect, whatever PolygonBounds holds.
	/// </summary>
	public override SKRect GetBounds() {
		return default;
	}
	
	protected override void UpdateScaleState(float sceneScale, float minScale, float maxScale) {
		base.UpdateScaleState(sceneScale, minScale, maxScale);
		UpdateTransparency(sceneScale, minScale);
	}
	
	protected virtual void InitializeTextBlock() {
		TextBlock = new TextBlock {
			Alignment = TextAlignment.Auto
		};

		TextStyle = new Style {
			FontSize = NormalTextSize,
			TextColor = SKColors.White
		};

		TextPaintOptions = new TextPaintOptions {
			Edging = SKFontEdging.SubpixelAntialias
		};
		
		TextBlock.AddText(Name, TextStyle);
	}

	protected virtual void UpdateTransparency(float scale, float minScale) {
		// In the Small band, alpha rises linearly from minScale up to LowUpperBorder. With
		// minScale 0.5, border 1.5 and scale 1.0, normed is 0.5 and alpha is 127. The border >
		// minScale check keeps the range from being zero or negative.
		if (CurrentScale == Scale.Small && LowUpperBorder > minScale) {
			var range = LowUpperBorder - minScale;
			var normed = (scale - minScale) / range;
			var tMax = (byte)(normed * byte.MaxValue);
			TextStyle.TextColor = TextStyle.TextColor.WithAlpha(tMax);
			BackgroundPaint.Color = BackgroundPaint.Color.WithAlpha(tMax);
		} else {
			// Outside that band, the text and background return to full opacity.
			TextStyle.TextColor = TextStyle.TextColor.WithAlpha(byte.MaxValue);
			BackgroundPaint.Color = BackgroundPaint.Color.WithAlpha(byte.MaxValue);
		}
	}
}
