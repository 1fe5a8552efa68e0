// Part of the QuestPDF stand-in: a node of the layout tree, measured for a width and drawn in a rectangle.
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Fluent;

internal abstract class Element : IElement
{
    /// <summary>The height this element needs at <paramref name="width"/>.</summary>
    public abstract float Measure(float width, LayoutContext context);

    public abstract void Draw(SKCanvas canvas, SKRect area, LayoutContext context);

    /// <summary>The width this element would take if it were not limited.</summary>
    public virtual float NaturalWidth(LayoutContext context) => 0;

    /// <summary>The pieces this element can be cut into between pages; an element that can't be cut is one piece.</summary>
    public virtual IEnumerable<Element> Split() => [this];

    /// <summary>
    /// For a piece cut from a table or decoration: what is drawn again above it when it continues the
    /// group (<see cref="RepeatGroup"/>) on a new page, such as the table's header rows.
    /// </summary>
    public List<Element> Repeat { get; set; } = [];

    public object? RepeatGroup { get; set; }
}
