// A stand-in for QuestPDF's TableCellDescriptor: adds cells to a table's header.
namespace QuestPDF.Fluent;

public class TableCellDescriptor
{
    private readonly List<Container> cells;

    internal TableCellDescriptor(List<Container> cells)
    {
        this.cells = cells;
    }

    public Infrastructure.IContainer Cell()
    {
        var cell = new Container();
        cells.Add(cell);
        return cell;
    }
}
