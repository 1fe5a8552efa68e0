// A stand-in for QuestPDF's RowDescriptor: adds fixed, relative and self-sized items to a row.
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

public class RowDescriptor
{
    internal RowElement Row { get; } = new();

    public void Spacing(float value) => Row.Spacing = value;

    private IContainer Add(float? constant, float? relative)
    {
        var item = new Container();
        Row.Items.Add((item, constant, relative));
        return item;
    }

    public IContainer RelativeItem(float size = 1) => Add(null, size);

    public IContainer ConstantItem(float size, Unit unit = Unit.Point) => Add(size.ToPoints(unit), null);

    public IContainer AutoItem() => Add(null, null);
}
