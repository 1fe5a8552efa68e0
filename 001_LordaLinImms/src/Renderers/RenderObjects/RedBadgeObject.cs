/*
 * Draws a number inside a filled circle near the top-left corner of a polygon's bounds.
 * AssemblyObject creates it with the open case count and calls SetText when the count changes.
 * Text, font size, margin and offset feed CalculateDimensions, which sizes the circle from the
 * measured text. RefreshTextBlock must run before it whenever text or font size changes.
 */
using IoExceptionHandler = LordaLin.Imms.Diagnostics.ExceptionHandler;
using SkiaSharp;
using Topten.RichTextKit;

namespace LordaLin.Imms.Renderers.RenderObjects;

/// <summary>
/// Small red badge if object has an issue.
/// </summary>
public sealed class RedBadgeObject : TextObjectBase
{
    private const float DefaultTextMargin = 4;
    private const float DefaultPositionOffset = 2;

    private float radius;

    private SKPoint circlePosition;
    private SKPoint textPosition;

    private float textMargin = DefaultTextMargin;
    private float positionOffset = DefaultPositionOffset;

    public override RenderLayer Layer => RenderLayer.RedBadge;

    protected override float NormalTextSize => 10f;

    public RedBadgeObject(long entityId, SKRect polygonBounds, string text)
        : base(polygonBounds, text)
    {
        EntityId = entityId;
        BackgroundPaint = Styles.RedBadgeRectPaint;

        InitializeTextBlock();
        CalculateDimensions();
    }

    public override void Render(SKCanvas canvas, float scale, float minScale, float maxScale)
    {
        base.Render(canvas, scale, minScale, maxScale);
        canvas.DrawCircle(circlePosition, radius, BackgroundPaint);

        try
        {
            TextBlock.Paint(canvas, textPosition, TextPaintOptions);
        }
        catch (Exception ex)
        {
            IoExceptionHandler.OnIgnoredException(ex);
        }
    }

    /// <summary>
    /// Updates the badge text and recalculates the layout to match the new size.
    /// </summary>
    /// <param name="text">New text to display inside the badge.</param>
    public void SetText(string text)
    {
        // RefreshTextBlock reads Name, so it is set first.
        Name = text;
        RefreshTextBlock();
        CalculateDimensions();
    }

    protected override void UpdateScaleState(float sceneScale, float minScale, float maxScale)
    {
        base.UpdateScaleState(sceneScale, minScale, maxScale);
        // Runs on every render, not only when the zoom band changes, because the base returns
        // early when the band is unchanged.
        UpdateTransparency(sceneScale, minScale);
    }

    /// <inheritdoc/>
    protected override void UpdateObjectSize()
    {
        // Small polygons shrink everything further. Example: font 10/3 at Large scale, otherwise
        // 10/1.5.
        if (IsSmallPolygon)
        {
            TextStyle.FontSize = CurrentScale == Scale.Large ? NormalTextSize / 3 : NormalTextSize / 1.5f;
            textMargin = CurrentScale == Scale.Large ? DefaultTextMargin / 3 : DefaultTextMargin / 1.5f;
            positionOffset = CurrentScale == Scale.Large ? DefaultPositionOffset / 4 : DefaultPositionOffset / 2;
        }
        else
        {
            TextStyle.FontSize = CurrentScale == Scale.Large ? NormalTextSize / 2 : NormalTextSize;
            textMargin = CurrentScale == Scale.Large ? DefaultTextMargin / 2 : DefaultTextMargin;
            positionOffset = CurrentScale == Scale.Large ? DefaultPositionOffset / 2 : DefaultPositionOffset;
        }

        // The block is refilled so the new font size is measured before dimensions are computed.
        RefreshTextBlock();
        CalculateDimensions();
    }

    private void CalculateDimensions()
    {
        // Example: text 8x12, margin 4 gives radius 12/2 + 4 = 10.
        radius = Math.Max(TextBlock.MeasuredWidth, TextBlock.MeasuredHeight) / 2 + textMargin;
        // Bounds at (100,200), offset 2, radius 10 give center (107,207). The center moves in only
        // half the radius, so the left edge is at 97.
        circlePosition = new(PolygonBounds.Location.X + (radius / 2) + positionOffset, PolygonBounds.Location.Y + (radius / 2) + positionOffset);
        // Centers the text in the circle: (107-4, 207-6) = (103,201) for the example.
        textPosition = new(circlePosition.X - (TextBlock.MeasuredWidth / 2), circlePosition.Y - (TextBlock.MeasuredHeight / 2));
    }

    private void RefreshTextBlock()
    {
        // Clearing first replaces the old text instead of appending to it.
        TextBlock.Clear();
        TextBlock.AddText(Name, TextStyle);
    }
}
