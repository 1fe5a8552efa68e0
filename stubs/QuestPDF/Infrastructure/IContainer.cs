// A stand-in for QuestPDF's IContainer: a slot in the layout tree that a fluent call fills with one element.
namespace QuestPDF.Infrastructure;

public interface IContainer
{
}
