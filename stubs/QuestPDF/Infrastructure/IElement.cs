// A stand-in for QuestPDF's IElement: a built piece of layout (what a dynamic component hands back).
namespace QuestPDF.Infrastructure;

public interface IElement
{
}
