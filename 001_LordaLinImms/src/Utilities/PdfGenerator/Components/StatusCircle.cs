/*
 * Draws a filled circle of radius 5, centered in the space the container gives it and capped at 18
 * high, in the color of an ARGB integer converted to hex and parsed by SkiaSharp.
 */
using QuestPDF.Elements;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace LordaLin.Imms.Utilities.PdfGenerator.Components;

public class StatusCircle(int statusColor) : IComponent
{
    private const int MaxHeight = 18;
    private const int Radius = 5;

    public void Compose(IContainer container)
    {
        container
            .MaxHeight(MaxHeight)
            .Canvas(new DrawOnCanvas((canvas, size) =>
            {
                using var paint = new SKPaint()
                {
                    Color = SKColor.Parse(PdfGeneratorHelpers.ArgbColorToHex(statusColor))
                };

                canvas.Translate(size.Width / 2, size.Height / 2);

                canvas.DrawCircle(0, 0, Radius, paint);
            }));
    }
}
