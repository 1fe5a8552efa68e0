// A stand-in for QuestPDF's Unit: the length units a size can be given in.
namespace QuestPDF.Infrastructure;

public enum Unit
{
    Point,
    Inch,
    Centimetre,
    Millimetre
}
