// Part of the QuestPDF stand-in: what an element needs to know while it is measured and drawn (inherited text style, page numbers, page height).
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

internal sealed class LayoutContext
{
    public TextStyle TextStyle { get; init; } = new TextStyle().FontSize(12).FontColor("#000000");
    public int PageNumber { get; set; } = 1;
    public int TotalPages { get; set; }
    public float PageContentHeight { get; set; } = float.MaxValue;

    /// <summary>The first page each show-once or skip-once element appeared on.</summary>
    public Dictionary<Element, int> FirstPages { get; init; } = new();

    public LayoutContext With(TextStyle style) => new()
    {
        TextStyle = style.Over(TextStyle),
        PageNumber = PageNumber,
        TotalPages = TotalPages,
        PageContentHeight = PageContentHeight,
        FirstPages = FirstPages
    };
}
