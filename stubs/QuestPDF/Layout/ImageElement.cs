// Part of the QuestPDF stand-in: an image file drawn as large as its box allows, keeping its aspect ratio.
using SkiaSharp;

namespace QuestPDF.Fluent;

internal sealed class ImageElement(string filePath) : Element
{
    private SKImage? image;

    private SKImage? Image => image ??= SKImage.FromEncodedData(filePath);

    public override float Measure(float width, LayoutContext context) =>
        Image is null ? 0 : Math.Min(width * Image.Height / Image.Width, context.PageContentHeight);

    public override float NaturalWidth(LayoutContext context) => Image?.Width ?? 0;

    public override void Draw(SKCanvas canvas, SKRect area, LayoutContext context)
    {
        if (Image is null || area.Width <= 0 || area.Height <= 0)
            return;
        var scale = Math.Min(area.Width / Image.Width, area.Height / Image.Height);
        var width = Image.Width * scale;
        var height = Image.Height * scale;
        var target = SKRect.Create(area.MidX - width / 2, area.MidY - height / 2, width, height);
        canvas.DrawImage(Image, target, new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear));
    }
}
