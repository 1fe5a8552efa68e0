// Part of the QuestPDF stand-in: items stacked top to bottom with spacing; it can be cut between items across pages.
using SkiaSharp;

namespace QuestPDF.Fluent;

internal sealed class ColumnElement : Element
{
    public float Spacing;
    public List<Container> Items { get; } = new();

    public override float Measure(float width, LayoutContext context)
    {
        var heights = Items.Select(it => it.Measure(width, context)).Where(it => it > 0).ToList();
        return heights.Sum() + Spacing * Math.Max(0, heights.Count - 1);
    }

    public override float NaturalWidth(LayoutContext context) =>
        Items.Count == 0 ? 0 : Items.Max(it => it.NaturalWidth(context));

    public override void Draw(SKCanvas canvas, SKRect area, LayoutContext context)
    {
        var y = area.Top;
        foreach (var item in Items)
        {
            var height = item.Measure(area.Width, context);
            if (height <= 0)
                continue;
            item.Draw(canvas, SKRect.Create(area.Left, y, area.Width, height), context);
            y += height + Spacing;
        }
    }

    public override IEnumerable<Element> Split()
    {
        var parts = new List<Element>();
        foreach (var item in Items)
        {
            var itemParts = item.Split().ToList();
            if (itemParts.Count == 0)
                continue;
            if (parts.Count > 0 && Spacing > 0)
                parts.Add(new SpacerElement(Spacing));
            parts.AddRange(itemParts);
        }

        return parts;
    }
}
