// Part of the QuestPDF stand-in: rotates its child about its centre, or scales it down to fit the page's height.
using SkiaSharp;

namespace QuestPDF.Fluent;

internal sealed class TransformElement : Container
{
    public float Degrees;
    public bool ScaleToFit;

    private float Scale(float width, LayoutContext context)
    {
        if (!ScaleToFit || Child is null)
            return 1;
        var height = Child.Measure(width, context);
        // Only the page's content height is checked here, while QuestPDF's ScaleToFit also shrinks
        // content that is too wide for its space.
        return height > context.PageContentHeight ? context.PageContentHeight / height : 1;
    }

    public override float Measure(float width, LayoutContext context) => base.Measure(width, context) * Scale(width, context);

    public override void Draw(SKCanvas canvas, SKRect area, LayoutContext context)
    {
        if (Child is null)
            return;
        var scale = Scale(area.Width, context);
        canvas.Save();
        canvas.Translate(area.MidX, area.MidY);
        canvas.RotateDegrees(Degrees);
        canvas.Scale(scale);
        var width = area.Width / scale;
        var height = area.Height / scale;
        Child.Draw(canvas, SKRect.Create(-width / 2, -height / 2, width, height), context);
        canvas.Restore();
    }
}
