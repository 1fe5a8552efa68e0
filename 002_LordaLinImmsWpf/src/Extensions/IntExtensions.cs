/*
 * Turns a packed ARGB integer into a SolidColorBrush by running ArgbToSolidColorBrushConverter
 * with the invariant culture.
 */
using LordaLin.Imms.Wpf.Utilities;
using System.Globalization;
using System.Windows.Media;

namespace LordaLin.Imms.Wpf.Extensions;

public static class IntExtensions
{
    public static SolidColorBrush GetSolidColorBrush(this int value)
    {
        return (SolidColorBrush)new ArgbToSolidColorBrushConverter().Convert(
            value,
            typeof(SolidColorBrush),
            null,
            CultureInfo.InvariantCulture);
    }
}
