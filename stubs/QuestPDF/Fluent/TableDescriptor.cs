// A stand-in for QuestPDF's TableDescriptor: defines a table's columns and header and adds its cells.
namespace QuestPDF.Fluent;

public class TableDescriptor
{
    internal TableElement Table { get; } = new();

    public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) => handler(new TableColumnsDefinitionDescriptor(Table));

    public void Header(Action<TableCellDescriptor> handler) => handler(new TableCellDescriptor(Table.HeaderCells));

    public Infrastructure.IContainer Cell() => new TableCellDescriptor(Table.Cells).Cell();
}
