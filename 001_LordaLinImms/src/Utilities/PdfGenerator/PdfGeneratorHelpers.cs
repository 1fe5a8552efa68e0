/*
 * Turns packed ARGB integers into "#AARRGGBB" strings and supplies opaque red as ARGB.
 */
namespace LordaLin.Imms.Utilities.PdfGenerator;

public static class PdfGeneratorHelpers
{
    public static string ArgbColorToHex(int argbColor)
    {
        return $"#{0xFFFFFFFF & argbColor:X8}";
    }

    public static int RedColor => unchecked((int)0xFFFF0000);
}
