using System.Windows;
using System.Windows.Data;
using LordaLin.Imms.Wpf.Resources;

namespace LordaLin.Imms.Wpf.Utilities;

/// <summary>
/// A favourite shows the filled star, anything else the star outline.
/// </summary>
[ValueConversion(typeof(bool), typeof(string))]
public sealed class IsFavoriteToGlyphConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        => value is true ? SegoeGlyphs.FavoriteStarFill : SegoeGlyphs.FavoriteStarBorder;

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        => DependencyProperty.UnsetValue;
}
