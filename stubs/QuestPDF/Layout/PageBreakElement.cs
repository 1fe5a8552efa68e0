// Part of the QuestPDF stand-in: starts a new page.
using SkiaSharp;

namespace QuestPDF.Fluent;

internal sealed class PageBreakElement : Element
{
    public override float Measure(float width, LayoutContext context) => 0;

    public override void Draw(SKCanvas canvas, SKRect area, LayoutContext context)
    {
    }
}
