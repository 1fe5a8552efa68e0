// Part of the QuestPDF stand-in: fixes its child's width or height, or caps its height.
using SkiaSharp;

namespace QuestPDF.Fluent;

internal sealed class SizeElement : Container
{
    public float? Width, Height, MaxHeight;

    public override float Measure(float width, LayoutContext context)
    {
        var height = Height ?? base.Measure(Math.Min(width, Width ?? width), context);
        return MaxHeight is { } max ? Math.Min(height, max) : height;
    }

    public override void Draw(SKCanvas canvas, SKRect area, LayoutContext context)
    {
        var width = Math.Min(area.Width, Width ?? area.Width);
        var height = Math.Min(area.Height, Height ?? MaxHeight ?? area.Height);
        base.Draw(canvas, SKRect.Create(area.Left, area.Top, width, height), context);
    }

    public override float NaturalWidth(LayoutContext context) => Width ?? base.NaturalWidth(context);
}
