// A stand-in for QuestPDF's LayersDescriptor: adds the primary layer and the layers drawn with it.
namespace QuestPDF.Fluent;

public class LayersDescriptor
{
    internal LayersElement Layers { get; } = new();

    private Infrastructure.IContainer Add(bool primary)
    {
        var layer = new Container();
        Layers.Layers.Add((layer, primary));
        return layer;
    }

    public Infrastructure.IContainer Layer() => Add(false);

    public Infrastructure.IContainer PrimaryLayer() => Add(true);
}
