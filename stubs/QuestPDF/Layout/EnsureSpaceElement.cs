// Part of the QuestPDF stand-in: moves its child to the next page when less than a given height is left on this one.
namespace QuestPDF.Fluent;

internal sealed class EnsureSpaceElement(float minHeight) : Container
{
    public float MinHeight => minHeight;

    public override IEnumerable<Element> Split() => [new EnsureSpaceElement(minHeight), .. Child?.Split() ?? []];
}
