// A stand-in for QuestPDF's PageDescriptor: a page set's size, margins, default text style, header, content and footer.
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

public class PageDescriptor
{
    internal float Width { get; private set; } = PageSizes.Letter.Width;
    internal float? Height { get; private set; } = PageSizes.Letter.Height;
    internal float MarginX { get; private set; }
    internal float MarginY { get; private set; }
    internal TextStyle TextStyle { get; private set; } = TextStyle.Default;
    internal Container HeaderSlot { get; } = new();
    internal Container ContentSlot { get; } = new();
    internal Container FooterSlot { get; } = new();

    public void Size(PageSize size)
    {
        Width = size.Width;
        Height = size.Height;
    }

    /// <summary>A page of this width that grows as tall as its content: one page, never cut.</summary>
    public void ContinuousSize(float width, Unit unit = Unit.Point)
    {
        Width = width.ToPoints(unit);
        Height = null;
    }

    public void MarginVertical(float value, Unit unit = Unit.Point) => MarginY = value.ToPoints(unit);

    public void MarginHorizontal(float value, Unit unit = Unit.Point) => MarginX = value.ToPoints(unit);

    public void DefaultTextStyle(TextStyle style) => TextStyle = style;

    public void DefaultTextStyle(Func<TextStyle, TextStyle> style) => TextStyle = style(TextStyle.Default);

    public IContainer Header() => HeaderSlot;

    public IContainer Content() => ContentSlot;

    public IContainer Footer() => FooterSlot;
}
