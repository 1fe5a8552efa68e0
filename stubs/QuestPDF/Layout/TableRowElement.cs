// Part of the QuestPDF stand-in: one row of a table; every cell is drawn at the row's full height.
using SkiaSharp;

namespace QuestPDF.Fluent;

internal sealed class TableRowElement(TableElement table, Container[] cells) : Element
{
    public override float Measure(float width, LayoutContext context)
    {
        var widths = table.ColumnWidths(width);
        return cells.Select((cell, i) => cell.Measure(widths[i], context)).DefaultIfEmpty(0).Max();
    }

    public override float NaturalWidth(LayoutContext context) => float.MaxValue;

    public override void Draw(SKCanvas canvas, SKRect area, LayoutContext context)
    {
        var widths = table.ColumnWidths(area.Width);
        var x = area.Left;
        for (var i = 0; i < cells.Length; i++)
        {
            cells[i].Draw(canvas, SKRect.Create(x, area.Top, widths[i], area.Height), context);
            x += widths[i];
        }
    }
}
