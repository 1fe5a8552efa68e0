// Part of the QuestPDF stand-in: layers drawn over one another; the primary layer sets the size.
using SkiaSharp;

namespace QuestPDF.Fluent;

internal sealed class LayersElement : Element
{
    public List<(Container Layer, bool Primary)> Layers { get; } = new();

    private Container? Primary => Layers.FirstOrDefault(it => it.Primary).Layer;

    public override float Measure(float width, LayoutContext context) => Primary?.Measure(width, context) ?? 0;

    public override float NaturalWidth(LayoutContext context) => Primary?.NaturalWidth(context) ?? 0;

    public override void Draw(SKCanvas canvas, SKRect area, LayoutContext context)
    {
        foreach (var (layer, _) in Layers)
            layer.Draw(canvas, area, context);
    }
}
