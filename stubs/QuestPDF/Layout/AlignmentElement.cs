// Part of the QuestPDF stand-in: places its child left, centre or right and top, middle or bottom in its box, at the child's own size.
using SkiaSharp;

namespace QuestPDF.Fluent;

internal sealed class AlignmentElement : Container
{
    /// <summary>-1 left/top, 0 centre/middle, 1 right/bottom; null leaves that direction filled.</summary>
    public int? Horizontal, Vertical;

    private float ChildWidth(float width, LayoutContext context) =>
        Horizontal is null || Child is null ? width : Math.Min(width, Child.NaturalWidth(context));

    public override float Measure(float width, LayoutContext context) =>
        Child?.Measure(ChildWidth(width, context), context) ?? 0;

    public override void Draw(SKCanvas canvas, SKRect area, LayoutContext context)
    {
        if (Child is null)
            return;
        var width = ChildWidth(area.Width, context);
        var height = Vertical is null ? area.Height : Math.Min(area.Height, Child.Measure(width, context));
        var x = area.Left + (area.Width - width) * ((Horizontal ?? -1) + 1) / 2;
        var y = area.Top + (area.Height - height) * ((Vertical ?? -1) + 1) / 2;
        Child.Draw(canvas, SKRect.Create(x, y, width, height), context);
    }

    protected override Element CopyWith(Element child, bool first, bool last) =>
        new AlignmentElement { Horizontal = Horizontal, Vertical = Vertical, Child = child };
}
