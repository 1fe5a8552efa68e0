// A stand-in for QuestPDF's PageExtensions: adds a page set to a document.
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

public static class PageExtensions
{
    public static void Page(this IDocumentContainer document, Action<PageDescriptor> handler)
    {
        var page = new PageDescriptor();
        handler(page);
        ((DocumentContainer)document).PageSets.Add(page);
    }
}
