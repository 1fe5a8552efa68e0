// A stand-in for QuestPDF's DynamicContext: the space a dynamic component is given and a way to build its content.
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace QuestPDF.Elements;

public class DynamicContext
{
    internal DynamicContext(Size availableSize, int pageNumber)
    {
        AvailableSize = availableSize;
        PageNumber = pageNumber;
    }

    public Size AvailableSize { get; }
    public int PageNumber { get; }

    public IElement CreateElement(Action<IContainer> content)
    {
        var container = new Container();
        content(container);
        return container;
    }
}
