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
        var copies = parts.Select((part, i) => CopyWith(part, i == 0, i == parts.Count - 1)).ToList();
        if (copies.Any(it => it is null))
            return [this];
        for (var i = 0; i < parts.Count; i++)
        {
            copies[i]!.Repeat = parts[i].Repeat.Select(it => CopyWith(it, false, false)!).ToList();
            copies[i]!.RepeatGroup = parts[i].RepeatGroup;
        }

        return copies!;
    }

    /// <summary>
    /// This wrapper around another child, for a piece of a child cut between pages (the first and
    /// last pieces keep the top and bottom edges); null when the wrapper can't be repeated.
    /// </summary>
    protected virtual Element? CopyWith(Element child, bool first, bool last) => GetType() == typeof(Container) ? child : null;
}
