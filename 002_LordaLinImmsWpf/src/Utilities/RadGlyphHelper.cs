/*
 * Parses the four characters at indexes 3 to 6 as hexadecimal and returns that single character.
 * For example, "0041" there gives "A"; a shorter string makes Substring throw.
 */
using System.Globalization;

namespace LordaLin.Imms.Wpf.Utilities;

public static class RadGlyphHelper
{
    public static string GetGlyph(string hexCode)
    {
        if (string.IsNullOrWhiteSpace(hexCode))
            throw new ArgumentNullException(nameof(hexCode));

        string unicode = hexCode.Substring(3, 4);
        int charValue = int.Parse(unicode, NumberStyles.HexNumber);

        return ((char)charValue).ToString();
    }
}
