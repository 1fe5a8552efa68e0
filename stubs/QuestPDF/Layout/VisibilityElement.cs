// Part of the QuestPDF stand-in: shows its child only if a condition holds, or only on the first page it appears on, or on every page but that one.
using SkiaSharp;

namespace QuestPDF.Fluent;

internal sealed class VisibilityElement : Container
{
    public bool Condition = true;
    public bool? FirstPageOnly;

    private bool Visible(LayoutContext context)
    {
        if (!Condition)
            return false;
        if (FirstPageOnly is not { } firstOnly)
            return true;
        if (!context.FirstPages.TryGetValue(this, out var first))
            context.FirstPages[this] = first = context.PageNumber;
        return (first == context.PageNumber) == firstOnly;
    }

    public override float Measure(float width, LayoutContext context) => Visible(context) ? base.Measure(width, context) : 0;

    public override void Draw(SKCanvas canvas, SKRect area, LayoutContext context)
    {
        if (Visible(context))
            base.Draw(canvas, area, context);
    }

    public override float NaturalWidth(LayoutContext context) => Condition ? base.NaturalWidth(context) : 0;

    public override IEnumerable<Element> Split() => !Condition ? [] : FirstPageOnly is null ? base.Split() : [this];

    protected override Element CopyWith(Element child, bool first, bool last) => child;
}
