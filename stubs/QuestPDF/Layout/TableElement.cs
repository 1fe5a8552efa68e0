// Part of the QuestPDF stand-in: cells filled left to right into fixed and relative columns; it can be cut between rows across pages.
using SkiaSharp;

namespace QuestPDF.Fluent;

internal sealed class TableElement : Element
{
    /// <summary>Each column is a fixed width in points or a share of what is left.</summary>
    public List<(float? Constant, float Relative)> Columns { get; } = new();
    public List<Container> HeaderCells { get; } = new();
    public List<Container> Cells { get; } = new();

    public float[] ColumnWidths(float width)
    {
        var rest = Math.Max(0, width - Columns.Sum(it => it.Constant ?? 0));
        var shares = Columns.Where(it => it.Constant is null).Sum(it => it.Relative);
        return Columns.Select(it => it.Constant ?? (shares > 0 ? rest * it.Relative / shares : 0)).ToArray();
    }

    /// <summary>The table's rows, header rows first, each as one element.</summary>
    private List<TableRowElement> Rows()
    {
        var count = Math.Max(1, Columns.Count);
        return HeaderCells.Chunk(count).Concat(Cells.Chunk(count)).Select(cells => new TableRowElement(this, cells)).ToList();
    }

    public override float Measure(float width, LayoutContext context) => Rows().Sum(it => it.Measure(width, context));

    public override float NaturalWidth(LayoutContext context) => float.MaxValue;

    public override void Draw(SKCanvas canvas, SKRect area, LayoutContext context)
    {
        var y = area.Top;
        foreach (var row in Rows())
        {
            var height = row.Measure(area.Width, context);
            row.Draw(canvas, SKRect.Create(area.Left, y, area.Width, height), context);
            y += height;
        }
    }

    /// <summary>Header rows are drawn again above the rows that continue the table on a new page.</summary>
    public override IEnumerable<Element> Split()
    {
        var rows = Rows();
        var headers = rows.Take((HeaderCells.Count + Math.Max(1, Columns.Count) - 1) / Math.Max(1, Columns.Count)).ToList<Element>();
        foreach (var row in rows.Skip(headers.Count))
        {
            row.Repeat = headers;
            row.RepeatGroup = this;
        }

        return rows;
    }
}
