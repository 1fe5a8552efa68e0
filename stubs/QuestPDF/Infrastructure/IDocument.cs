// A stand-in for QuestPDF's IDocument: a document that describes its metadata and composes its pages.
using QuestPDF.Drawing;

namespace QuestPDF.Infrastructure;

public interface IDocument
{
    DocumentMetadata GetMetadata();
    void Compose(IDocumentContainer container);
}
