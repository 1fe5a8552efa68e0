/*
 * Shared QuestPDF text styles; each property builds its style from TextStyle.Default on every
 * access.
 */
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace LordaLin.Imms.Utilities.PdfGenerator;

public static class Typography
{
    /// <summary>
    /// Black() sets the heaviest font weight, not a color; unlike Headline and Normal, Title leaves
    /// the font color at the default.
    /// </summary>
    public static TextStyle Title => TextStyle.Default.FontSize(12).Black();

    public static TextStyle Headline => TextStyle.Default
        .FontColor("#000000")
        .FontSize(11)
        .SemiBold();

    public static TextStyle Normal => TextStyle.Default
        .FontColor("#000000")
        .FontSize(10)
        .LineHeight(1.1f);

    /// <summary>
    /// Header text style.
    /// </summary>
    public static TextStyle CuiHeader => TextStyle.Default
        .FontSize(20)
        .ExtraBold();

    /// <summary>
    /// Watermark text style.
    /// </summary>
    public static TextStyle CuiWatermark => TextStyle.Default
        .FontSize(30)
        .ExtraBold();
}
