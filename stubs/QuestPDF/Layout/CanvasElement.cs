// Part of the QuestPDF stand-in: hands its box to a drawing callback.
using QuestPDF.Elements;
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Fluent;

internal sealed class CanvasElement(DrawOnCanvas draw) : Element
{
    public override float Measure(float width, LayoutContext context) => 0;

    public override void Draw(SKCanvas canvas, SKRect area, LayoutContext context)
    {
        canvas.Save();
        canvas.Translate(area.Left, area.Top);
        draw(canvas, new Size(area.Width, area.Height));
        canvas.Restore();
    }
}
