// Part of the QuestPDF stand-in: an element with one child slot; the wrapping elements (padding, border, alignment …) build on it.
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Fluent;

internal class Container : Element, IContainer
{
    public Element? Child { get; set; }

    public override float Measure(float width, LayoutContext context) => Child?.Measure(width, context) ?? 0;

    public override void Draw(SKCanvas canvas, SKRect area, LayoutContext context) => Child?.Draw(canvas, area, context);

    public override float NaturalWidth(LayoutContext context) => Child?.NaturalWidth(context) ?? 0;

    public override IEnumerable<Element> Split()
    {
        if (Child is null)
            return [this];
        var parts = Child.Split().ToList();
        if (parts.Count == 1 && ReferenceEquals(parts[0], Child))
            return [this];
        var copies = parts.Select(CopyWith).ToList();
        return copies.Any(it => it is null) ? [this] : copies!;
    }

    /// <summary>This wrapper around another child, for a piece of a child cut between pages; null when the wrapper can't be repeated.</summary>
    protected virtual Element? CopyWith(Element child) => GetType() == typeof(Container) ? child : null;
}
