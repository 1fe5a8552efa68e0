// Part of the QuestPDF stand-in: items side by side, each of a fixed width, its own width, or a share of what is left.
using SkiaSharp;

namespace QuestPDF.Fluent;

internal sealed class RowElement : Element
{
    public float Spacing;

    /// <summary>Constant: fixed width in points; Relative: a share of the rest; neither: the item's natural width.</summary>
    public List<(Container Item, float? Constant, float? Relative)> Items { get; } = new();

    private float[] Widths(float width, LayoutContext context)
    {
        var widths = Items.Select(it => it.Constant ?? (it.Relative is null ? it.Item.NaturalWidth(context) : 0)).ToArray();
        var rest = Math.Max(0, width - widths.Sum() - Spacing * Math.Max(0, Items.Count - 1));
        var shares = Items.Sum(it => it.Relative ?? 0);
        for (var i = 0; i < Items.Count; i++)
            if (Items[i].Relative is { } share && shares > 0)
                widths[i] = rest * share / shares;
        return widths;
    }

    public override float Measure(float width, LayoutContext context)
    {
        var widths = Widths(width, context);
        return Items.Count == 0 ? 0 : Items.Select((it, i) => it.Item.Measure(widths[i], context)).Max();
    }

    public override float NaturalWidth(LayoutContext context) =>
        Items.Sum(it => it.Constant ?? it.Item.NaturalWidth(context)) + Spacing * Math.Max(0, Items.Count - 1);

    public override void Draw(SKCanvas canvas, SKRect area, LayoutContext context)
    {
        var widths = Widths(area.Width, context);
        var x = area.Left;
        for (var i = 0; i < Items.Count; i++)
        {
            Items[i].Item.Draw(canvas, SKRect.Create(x, area.Top, widths[i], area.Height), context);
            x += widths[i] + Spacing;
        }
    }
}
