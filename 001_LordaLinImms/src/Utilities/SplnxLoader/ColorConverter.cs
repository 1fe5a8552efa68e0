/*
 * Turns six-digit hex color text into an opaque Color, and returns Color.Empty for anything it
 * cannot read.
 */
using System.Drawing;
using System.Globalization;

namespace LordaLin.Imms.Utilities.SplnxLoader;

using Color = System.Drawing.Color;

internal static class ColorConverter
{
    public static Color HexStringToColor(string hexColor)
    {
        var cleanHex = ExtractHexDigits(hexColor);

        // Filtering runs first, so "#FF8000" becomes "FF8000" and gives 255,128,0. "0xFF8000"
        // keeps its leading zero, has seven digits and yields Empty.
        if (cleanHex.Length != 6) return Color.Empty;

        var redHex = cleanHex[..2];
        var greenHex = cleanHex.Substring(2, 2);
        var blueHex = cleanHex.Substring(4, 2);

        try
        {
            var red = int.Parse(redHex, NumberStyles.HexNumber);
            var green = int.Parse(greenHex, NumberStyles.HexNumber);
            var blue = int.Parse(blueHex, NumberStyles.HexNumber);

            return Color.FromArgb(red, green, blue);
        }
        catch 
        {
            // Any parse failure also maps to Empty instead of throwing.
            return Color.Empty;
        }
    }

    static string ExtractHexDigits(string input)
    {
        if (string.IsNullOrWhiteSpace(input)) return string.Empty;

        return new string(input.Where(c => char.IsAsciiHexDigit(c) || char.IsDigit(c)).ToArray());
    }
}
