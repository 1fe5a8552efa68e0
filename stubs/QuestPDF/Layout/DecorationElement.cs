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

    /// <summary>The block before the content is drawn again above content that continues on a new page.</summary>
    public override IEnumerable<Element> Split()
    {
        var before = Before.Split().ToList();
        var content = Content.Split().ToList();
        foreach (var part in content)
        {
            part.Repeat = [.. before, .. part.Repeat];
            part.RepeatGroup ??= this;
        }

        return [.. before, .. content];
    }
}
