/*
 * Lowercases a string, then title-cases each word with the current culture, so "hELLO wORLD"
 * becomes "Hello World".
 */
using System.Globalization;

namespace LordaLin.Imms.Wpf.Extensions;

public static class StringExtensions
{
    public static string Capitalize(this string str)
    {
        return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(str.ToLower(CultureInfo.CurrentCulture));
    }
}
