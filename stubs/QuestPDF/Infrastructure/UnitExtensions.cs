// A stand-in for QuestPDF's unit conversion: lengths to points (72 to the inch).
namespace QuestPDF.Infrastructure;

internal static class UnitExtensions
{
    public static float ToPoints(this float value, Unit unit) => unit switch
    {
        Unit.Inch => value * 72f,
        Unit.Centimetre => value * 72f / 2.54f,
        Unit.Millimetre => value * 72f / 25.4f,
        _ => value
    };
}
