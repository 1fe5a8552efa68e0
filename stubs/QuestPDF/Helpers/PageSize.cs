// A stand-in for QuestPDF's PageSize: a page's width and height in points.
using QuestPDF.Infrastructure;

namespace QuestPDF.Helpers;

public class PageSize
{
    public PageSize(float width, float height, Unit unit = Unit.Point)
    {
        Width = width.ToPoints(unit);
        Height = height.ToPoints(unit);
    }

    public float Width { get; }
    public float Height { get; }
}
