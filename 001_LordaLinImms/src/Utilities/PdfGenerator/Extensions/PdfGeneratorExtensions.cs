/*
 * Writes a setting's text with one space on each side, colored from its ARGB background and font
 * values; a null setting gives just the spaces, with both colors taken from zero.
 */
using LordaLin.Imms.Data.Entities;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace LordaLin.Imms.Utilities.PdfGenerator.Extensions;

public static class PdfGeneratorExtensions
{
    public static TextSpanDescriptor CuiMarkupFormat(this IContainer container, FouoSetting? fouoSetting)
        => container
            .Text($" {fouoSetting?.Text} ")
            .BackgroundColor(PdfGeneratorHelpers.ArgbColorToHex(fouoSetting?.BackgroundColorArgb ?? default))
            .FontColor(PdfGeneratorHelpers.ArgbColorToHex(fouoSetting?.ColorArgb ?? default));
}
