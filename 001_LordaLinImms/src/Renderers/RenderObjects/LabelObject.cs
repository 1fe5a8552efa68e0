/*
 * Draws a polygon's name as text on a rounded background near the top-left corner of the polygon
 * bounds. The constructor sets up the text block and computes the label rectangle. On each change
 * of zoom band, UpdateObjectSize sets font size, text limits and offset, then recomputes that
 * rectangle. Render draws the background, then paints the text at the computed origin.
 */
using LordaLin.Imms.Diagnostics;
using SkiaSharp;
using Topten.RichTextKit;

namespace LordaLin.Imms.Renderers.RenderObjects;

/// <summary>
/// Label for polygons on drawing areas.
/// </summary>
public sealed class LabelObject : TextObjectBase
{
    /// <summary>
    /// AssemblyObject adds this to its own ZIndex when it creates a label, so the label sits above
    /// its polygon.
    /// </summary>
    public const int ZOffset = 50;

    private const float DefaultPositionOffset = 10;
    private const float DefaultInflationSize = 2.5f;

    private SKRect bounds;
    private SKPoint origin;
    private const float MinTextSize = 6;
    private const float MaxTextHeight = 30;
    private const float MaxTextWidth = 60;
    private float positionOffset = DefaultPositionOffset;

    public override RenderLayer Layer => RenderLayer.Label;

    /// <summary>
    /// The label takes taps only while it passes the render visibility check.
    /// </summary>
    public override bool IsTappable => CanRender;

    protected override float NormalTextSize => 12f;

    public LabelObject(long entityId, SKRect polygonBounds, int polygonId, string text, int zIndex)
        : base(polygonBounds, text)
    {
        EntityId = entityId;
        Id = polygonId;
        ZIndex = zIndex;

        BackgroundPaint = Styles.LabelRectPaint;

        InitializeTextBlock();
        CalculateBounds();
    }

    public override SKRect GetBounds() => bounds;

    protected override void InitializeTextBlock()
    {
        base.InitializeTextBlock();

        // Small polygons cap the text height; other polygons cap the width at 60 and let the
        // height grow.
        TextBlock.MaxWidth = IsSmallPolygon ? null : MaxTextWidth;
        TextBlock.MaxHeight = IsSmallPolygon ? MaxTextHeight : null;
    }

    protected override void UpdateObjectSize()
    {
        if (IsSmallPolygon)
        {
            // Small polygon: font 3 at Large scale, otherwise 6; max height 15 or 7.5; offset
            // 10/6.
            TextStyle.FontSize = CurrentScale == Scale.Large ? NormalTextSize / 4 : MinTextSize;
            TextBlock.MaxHeight = CurrentScale == Scale.Large ? (MaxTextHeight / 2) : (MaxTextHeight / 4);
            positionOffset = DefaultPositionOffset / 6;
        }
        else
        {
            TextStyle.FontSize = CurrentScale == Scale.Large ? NormalTextSize / 2 : NormalTextSize;
            TextBlock.MaxWidth = CurrentScale == Scale.Large ? null : MaxTextWidth;
            TextBlock.MaxHeight = CurrentScale == Scale.Large ? (MaxTextHeight / 2) : null;
            positionOffset = CurrentScale == Scale.Large ? DefaultPositionOffset / 2 : DefaultPositionOffset;
        }

        // The measured text size changes with these settings, so the rectangle is rebuilt after
        // them.
        CalculateBounds();
    }

    private void CalculateBounds()
    {
        var position = new SKPoint(PolygonBounds.Location.X + 5 + positionOffset, PolygonBounds.Location.Y + 5 + positionOffset);
        // Despite its name, this holds the right and bottom edges, not a width and height.
        var size = new SKSize(position.X + TextBlock.MeasuredWidth, position.Y + TextBlock.MeasuredHeight);
        bounds = new SKRect(position.X, position.Y, size.Width, size.Height);
        // Example: bounds at (100,200), offset 10, text 40x12 gives (115,215,155,227), inflated to
        // (112.5,212.5,157.5,229.5).
        bounds.Inflate(DefaultInflationSize, DefaultInflationSize);

        // Undoes the inflation, so the text starts at the uninflated position, (115,215) in the
        // example.
        origin = new SKPoint(bounds.Left + DefaultInflationSize, bounds.Top + DefaultInflationSize);
    }

    public override void Render(SKCanvas canvas, float scale, float minScale, float maxScale)
    {
        base.Render(canvas, scale, minScale, maxScale);
        canvas.DrawRoundRect(bounds, 4, 4, BackgroundPaint);

        try
        {
            TextBlock.Paint(canvas, origin, TextPaintOptions);
        }
        catch (Exception ex)
        {
            // A failure while painting the text is passed to the handler instead of leaving
            // Render; the background is already drawn.
            ExceptionHandler.OnIgnoredException(ex);
        }
    }
}
