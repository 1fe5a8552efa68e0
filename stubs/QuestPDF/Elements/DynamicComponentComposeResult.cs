// A stand-in for QuestPDF's DynamicComponentComposeResult: what a dynamic component drew and whether more follows.
using QuestPDF.Infrastructure;

namespace QuestPDF.Elements;

public class DynamicComponentComposeResult
{
    public IElement? Content { get; set; }
    public bool HasMoreContent { get; set; }
}
