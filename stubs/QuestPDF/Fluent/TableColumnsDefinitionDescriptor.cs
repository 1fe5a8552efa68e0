// A stand-in for QuestPDF's TableColumnsDefinitionDescriptor: defines a table's columns.
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

public class TableColumnsDefinitionDescriptor
{
    private readonly TableElement table;

    internal TableColumnsDefinitionDescriptor(TableElement table)
    {
        this.table = table;
    }

    public void RelativeColumn(float size = 1) => table.Columns.Add((null, size));

    public void ConstantColumn(float size, Unit unit = Unit.Point) => table.Columns.Add((size.ToPoints(unit), 0));
}
