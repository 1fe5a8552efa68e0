// A stand-in for QuestPDF's PageSizes: the named paper sizes the exports offer, in points.
namespace QuestPDF.Helpers;

public static class PageSizes
{
    public static PageSize Letter => new(612, 792);
    public static PageSize Legal => new(612, 1008);
    public static PageSize Executive => new(522, 756);
    public static PageSize ARCH_A => new(648, 864);
    public static PageSize ARCH_B => new(864, 1296);
    public static PageSize ARCH_C => new(1296, 1728);
    public static PageSize ARCH_D => new(1728, 2592);
    public static PageSize ARCH_E => new(2592, 3456);
}
