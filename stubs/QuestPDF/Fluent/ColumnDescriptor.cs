// A stand-in for QuestPDF's ColumnDescriptor: adds items to a column.
namespace QuestPDF.Fluent;

public class ColumnDescriptor
{
    internal ColumnElement Column { get; } = new();

    public void Spacing(float value) => Column.Spacing = value;

    public Infrastructure.IContainer Item()
    {
        var item = new Container();
        Column.Items.Add(item);
        return item;
    }
}
