// A stand-in for QuestPDF's DecorationDescriptor: the block before the content, and the content.
namespace QuestPDF.Fluent;

public class DecorationDescriptor
{
    internal DecorationElement Decoration { get; } = new();

    public Infrastructure.IContainer Before() => Decoration.Before;

    public Infrastructure.IContainer Content() => Decoration.Content;
}
