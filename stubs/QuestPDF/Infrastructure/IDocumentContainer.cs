// A stand-in for QuestPDF's IDocumentContainer: what a document adds its page sets to.
namespace QuestPDF.Infrastructure;

public interface IDocumentContainer
{
}
