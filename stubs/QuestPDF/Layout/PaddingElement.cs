// Part of the QuestPDF stand-in: space around its child.
using SkiaSharp;

namespace QuestPDF.Fluent;

internal sealed class PaddingElement : Container
{
    public float Left, Top, Right, Bottom;

    public override float Measure(float width, LayoutContext context) =>
        Child is null ? Top + Bottom : Child.Measure(Math.Max(0, width - Left - Right), context) + Top + Bottom;

    public override void Draw(SKCanvas canvas, SKRect area, LayoutContext context) =>
        Child?.Draw(canvas, new SKRect(area.Left + Left, area.Top + Top, area.Right - Right, area.Bottom - Bottom), context);

    public override float NaturalWidth(LayoutContext context) => base.NaturalWidth(context) + Left + Right;

    /// <summary>
    /// Top padding is kept only on the first piece and bottom padding only on the last, while
    /// QuestPDF applies the padding on every page.
    /// </summary>
    protected override Element CopyWith(Element child, bool first, bool last) =>
        new PaddingElement { Left = Left, Top = first ? Top : 0, Right = Right, Bottom = last ? Bottom : 0, Child = child };
}
