/*
 * Draws a vertical legend in which each (hex, description) pair becomes one row: a fixed-size
 * square filled with the color, then the description in the remaining width. Rows are stacked in
 * enumeration order with a small gap between them. A null sequence renders nothing.
 */
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace LordaLin.Imms.Utilities.PdfGenerator.Components;

public sealed class ColorLegend : IComponent
{
    private IEnumerable<(string hex, string desc)> _colorLabelPairs;
    
    private const string TransparentHexColor = "#00000000";
    
    private const float VerticalSpacing = 5;
    private const float RowElementSpacing = 10;
    private const float ColorSquareSize = 30;

    public ColorLegend(IEnumerable<(string hex, string desc)> colorLabelPairs)
    {
        _colorLabelPairs = colorLabelPairs;
    }

    public void Compose(IContainer container)
    {
        if (_colorLabelPairs is null) return;
        
        container.Column(column =>
        {
            column.Spacing(VerticalSpacing);

            foreach (var (hexColor, label) in _colorLabelPairs)
            {
                column
                    .Item()
                    .Row(row =>
                    {
                        row.Spacing(RowElementSpacing);
                        // A blank hex string, or one SkiaSharp cannot parse, falls back to the
                        // fully transparent color, so a bad entry leaves an empty square instead
                        // of failing the render.
                        row
                            .ConstantItem(ColorSquareSize)
                            .Background(!string.IsNullOrWhiteSpace(hexColor) && SKColor.TryParse(hexColor, out _) 
                                ? hexColor : TransparentHexColor);

                        row.RelativeItem().Text(label);
                    });
            }
        });
    }
}
