// A stand-in for QuestPDF's document container: collects a document's page sets.
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

internal sealed class DocumentContainer : IDocumentContainer
{
    public List<PageDescriptor> PageSets { get; } = new();
}
