// A stand-in for QuestPDF's fluent container API: each call puts an element in the container's slot and returns the slot inside it.
using QuestPDF.Elements;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

public static class ElementExtensions
{
    private static T Put<T>(this IContainer container, T element) where T : Element
    {
        var slot = (Container)container;
        // QuestPDF throws its DocumentComposeException for a second child in one slot, but this
        // stub throws InvalidOperationException.
        if (slot.Child != null)
            throw new InvalidOperationException("This container already holds an element.");
        slot.Child = element;
        return element;
    }

    /// <summary>The padding (or border, alignment) just put in this slot is added to rather than nested.</summary>
    private static T Reuse<T>(IContainer container) where T : Container, new() =>
        container is T existing && existing.Child is null ? existing : container.Put(new T());

    public static void Element(this IContainer container, Action<IContainer> handler) => handler(container);

    public static IContainer Element(this IContainer container, Func<IContainer, IContainer> handler) => handler(container);

    public static void Component(this IContainer container, IComponent component) => component.Compose(container);

    public static void Dynamic<TState>(this IContainer container, IDynamicComponent<TState> component) where TState : struct =>
        container.Put(new DynamicElement<TState>(component));

    public static TextSpanDescriptor Text(this IContainer container, object? text)
    {
        var element = container.Put(new TextElement());
        return new TextDescriptor(element).Span(text?.ToString());
    }

    public static void Text(this IContainer container, Action<TextDescriptor> content) =>
        content(new TextDescriptor(container.Put(new TextElement())));

    public static void Column(this IContainer container, Action<ColumnDescriptor> handler)
    {
        var descriptor = new ColumnDescriptor();
        handler(descriptor);
        container.Put(descriptor.Column);
    }

    public static void Row(this IContainer container, Action<RowDescriptor> handler)
    {
        var descriptor = new RowDescriptor();
        handler(descriptor);
        container.Put(descriptor.Row);
    }

    public static void Table(this IContainer container, Action<TableDescriptor> handler)
    {
        var descriptor = new TableDescriptor();
        handler(descriptor);
        container.Put(descriptor.Table);
    }

    public static void Decoration(this IContainer container, Action<DecorationDescriptor> handler)
    {
        var descriptor = new DecorationDescriptor();
        handler(descriptor);
        container.Put(descriptor.Decoration);
    }

    public static void Layers(this IContainer container, Action<LayersDescriptor> handler)
    {
        var descriptor = new LayersDescriptor();
        handler(descriptor);
        container.Put(descriptor.Layers);
    }

    /// <summary>
    /// QuestPDF's ImageDescriptor sets the scaling and size of the placed image, but this one is
    /// made with no link to the element.
    /// </summary>
    public static ImageDescriptor Image(this IContainer container, string filePath)
    {
        container.Put(new ImageElement(filePath));
        return new ImageDescriptor();
    }

    public static void Canvas(this IContainer container, DrawOnCanvas handler) => container.Put(new CanvasElement(handler));

    public static void PageBreak(this IContainer container) => container.Put(new PageBreakElement());

    public static IContainer Background(this IContainer container, string color) => container.Put(new BackgroundElement(color));

    public static IContainer DefaultTextStyle(this IContainer container, TextStyle style) =>
        container.Put(new DefaultTextStyleElement(_ => style));

    public static IContainer DefaultTextStyle(this IContainer container, Func<TextStyle, TextStyle> style) =>
        container.Put(new DefaultTextStyleElement(style));

    public static IContainer Padding(this IContainer container, float paddingValue, Unit unit = Unit.Point) =>
        container.PaddingHorizontal(paddingValue, unit).PaddingVertical(paddingValue, unit);

    public static IContainer PaddingHorizontal(this IContainer container, float paddingValue, Unit unit = Unit.Point) =>
        container.PaddingLeft(paddingValue, unit).PaddingRight(paddingValue, unit);

    public static IContainer PaddingVertical(this IContainer container, float paddingValue, Unit unit = Unit.Point) =>
        container.PaddingTop(paddingValue, unit).PaddingBottom(paddingValue, unit);

    public static IContainer PaddingLeft(this IContainer container, float paddingValue, Unit unit = Unit.Point)
    {
        var padding = Reuse<PaddingElement>(container);
        padding.Left += paddingValue.ToPoints(unit);
        return padding;
    }

    public static IContainer PaddingRight(this IContainer container, float paddingValue, Unit unit = Unit.Point)
    {
        var padding = Reuse<PaddingElement>(container);
        padding.Right += paddingValue.ToPoints(unit);
        return padding;
    }

    public static IContainer PaddingTop(this IContainer container, float paddingValue, Unit unit = Unit.Point)
    {
        var padding = Reuse<PaddingElement>(container);
        padding.Top += paddingValue.ToPoints(unit);
        return padding;
    }

    public static IContainer PaddingBottom(this IContainer container, float paddingValue, Unit unit = Unit.Point)
    {
        var padding = Reuse<PaddingElement>(container);
        padding.Bottom += paddingValue.ToPoints(unit);
        return padding;
    }

    public static IContainer Border(this IContainer container, float width)
    {
        var border = Reuse<BorderElement>(container);
        border.Left = border.Top = border.Right = border.Bottom = width;
        return border;
    }

    public static IContainer BorderBottom(this IContainer container, float width)
    {
        var border = Reuse<BorderElement>(container);
        border.Bottom = width;
        return border;
    }

    public static IContainer BorderColor(this IContainer container, string color)
    {
        var border = Reuse<BorderElement>(container);
        border.Color = color;
        return border;
    }

    private static IContainer Align(IContainer container, int? horizontal, int? vertical)
    {
        var alignment = Reuse<AlignmentElement>(container);
        alignment.Horizontal = horizontal ?? alignment.Horizontal;
        alignment.Vertical = vertical ?? alignment.Vertical;
        return alignment;
    }

    public static IContainer AlignLeft(this IContainer container) => Align(container, -1, null);

    public static IContainer AlignCenter(this IContainer container) => Align(container, 0, null);

    public static IContainer AlignRight(this IContainer container) => Align(container, 1, null);

    public static IContainer AlignTop(this IContainer container) => Align(container, null, -1);

    public static IContainer AlignMiddle(this IContainer container) => Align(container, null, 0);

    public static IContainer AlignBottom(this IContainer container) => Align(container, null, 1);

    public static IContainer Width(this IContainer container, float value, Unit unit = Unit.Point) =>
        container.Put(new SizeElement { Width = value.ToPoints(unit) });

    public static IContainer Height(this IContainer container, float value, Unit unit = Unit.Point) =>
        container.Put(new SizeElement { Height = value.ToPoints(unit) });

    public static IContainer MaxHeight(this IContainer container, float value, Unit unit = Unit.Point) =>
        container.Put(new SizeElement { MaxHeight = value.ToPoints(unit) });

    public static IContainer ExtendHorizontal(this IContainer container) => container.Put(new ExtendElement());

    public static IContainer ShowIf(this IContainer container, bool condition) =>
        container.Put(new VisibilityElement { Condition = condition });

    public static IContainer ShowOnce(this IContainer container) => container.Put(new VisibilityElement { FirstPageOnly = true });

    public static IContainer SkipOnce(this IContainer container) => container.Put(new VisibilityElement { FirstPageOnly = false });

    public static IContainer EnsureSpace(this IContainer container, float minHeight = 150) => container.Put(new EnsureSpaceElement(minHeight));

    public static IContainer Rotate(this IContainer container, float angle) => container.Put(new TransformElement { Degrees = angle });

    public static IContainer ScaleToFit(this IContainer container) => container.Put(new TransformElement { ScaleToFit = true });
}
