// A stand-in for QuestPDF's PageSizeExtensions: turns a page size upright or on its side.
namespace QuestPDF.Helpers;

public static class PageSizeExtensions
{
    public static PageSize Portrait(this PageSize size) =>
        new(Math.Min(size.Width, size.Height), Math.Max(size.Width, size.Height));

    public static PageSize Landscape(this PageSize size) =>
        new(Math.Max(size.Width, size.Height), Math.Min(size.Width, size.Height));
}
