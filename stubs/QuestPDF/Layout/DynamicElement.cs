// Part of the QuestPDF stand-in: composes a dynamic component for the space it is given, then measures or draws the result.
using QuestPDF.Elements;
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Fluent;

internal sealed class DynamicElement<TState>(IDynamicComponent<TState> component) : Element where TState : struct
{
    private Element? Compose(float width, float height, LayoutContext context) =>
        component.Compose(new DynamicContext(new Size(width, height), context.PageNumber)).Content as Element;

    public override float Measure(float width, LayoutContext context) =>
        Compose(width, context.PageContentHeight, context)?.Measure(width, context) ?? 0;

    public override void Draw(SKCanvas canvas, SKRect area, LayoutContext context) =>
        Compose(area.Width, area.Height, context)?.Draw(canvas, area, context);
}
