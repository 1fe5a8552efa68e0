// Part of the QuestPDF stand-in: a block drawn before the content; it can be cut between the two and within the content.
using SkiaSharp;

namespace QuestPDF.Fluent;

internal sealed class DecorationElement : Element
{
    public Container Before { get; } = new();
    public Container Content { get; } = new();

    public override float Measure(float width, LayoutContext context) => Before.Measure(width, context) + Content.Measure(width, context);

    public override float NaturalWidth(LayoutContext context) => Math.Max(Before.NaturalWidth(context), Content.NaturalWidth(context));

    public override void Draw(SKCanvas canvas, SKRect area, LayoutContext context)
    {
        var before = Before.Measure(area.Width, context);
        Before.Draw(canvas, SKRect.Create(area.Left, area.Top, area.Width, before), context);
        Content.Draw(canvas, new SKRect(area.Left, area.Top + before, area.Right, area.Bottom), context);
    }

    public override IEnumerable<Element> Split() => [.. Before.Split(), .. Content.Split()];
}
