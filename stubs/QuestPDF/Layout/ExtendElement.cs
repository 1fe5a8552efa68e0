// Part of the QuestPDF stand-in: makes its child take the whole width it is offered.
namespace QuestPDF.Fluent;

internal sealed class ExtendElement : Container
{
    public override float NaturalWidth(LayoutContext context) => float.MaxValue;
}
