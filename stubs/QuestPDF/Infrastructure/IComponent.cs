// A stand-in for QuestPDF's IComponent: a reusable piece of layout that composes itself into a container.
namespace QuestPDF.Infrastructure;

public interface IComponent
{
    void Compose(IContainer container);
}
