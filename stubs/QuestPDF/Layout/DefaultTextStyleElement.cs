// Part of the QuestPDF stand-in: gives the text under it a default style.
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Fluent;

internal sealed class DefaultTextStyleElement(Func<TextStyle, TextStyle> style) : Container
{
    private LayoutContext Inner(LayoutContext context) => context.With(style(TextStyle.Default));

    public override float Measure(float width, LayoutContext context) => base.Measure(width, Inner(context));

    public override void Draw(SKCanvas canvas, SKRect area, LayoutContext context) => base.Draw(canvas, area, Inner(context));

    public override float NaturalWidth(LayoutContext context) => base.NaturalWidth(Inner(context));

    protected override Element CopyWith(Element child, bool first, bool last) => new DefaultTextStyleElement(style) { Child = child };
}
