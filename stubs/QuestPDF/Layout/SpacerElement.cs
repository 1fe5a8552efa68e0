// Part of the QuestPDF stand-in: empty space of a fixed height (a column's spacing between items cut across pages).
using SkiaSharp;

namespace QuestPDF.Fluent;

internal sealed class SpacerElement(float height) : Element
{
    public override float Measure(float width, LayoutContext context) => height;

    public override void Draw(SKCanvas canvas, SKRect area, LayoutContext context)
    {
    }
}
