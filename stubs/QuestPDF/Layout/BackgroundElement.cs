// Part of the QuestPDF stand-in: fills its box with a colour under its child.
using SkiaSharp;

namespace QuestPDF.Fluent;

internal sealed class BackgroundElement(string color) : Container
{
    public override void Draw(SKCanvas canvas, SKRect area, LayoutContext context)
    {
        using var paint = new SKPaint { Color = SKColor.Parse(color) };
        canvas.DrawRect(area, paint);
        Child?.Draw(canvas, area, context);
    }

    protected override Element CopyWith(Element child, bool first, bool last) => new BackgroundElement(color) { Child = child };
}
