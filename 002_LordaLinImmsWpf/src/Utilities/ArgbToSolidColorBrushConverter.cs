/*
 * Unpacks a packed 32-bit ARGB integer into a SolidColorBrush, and packs a brush back into the
 * same integer for two-way bindings. The static Convert offers the same unpacking to code such as
 * CaseCategoryIconBrushConverter.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace LordaLin.Imms.Wpf.Utilities;

public sealed class ArgbToSolidColorBrushConverter : IValueConverter
{
  public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
  {
    if (value is not int argb)
      return DependencyProperty.UnsetValue;

    byte a = (byte)((argb >> 24) & 0xFF);
    byte r = (byte)((argb >> 16) & 0xFF);
    byte g = (byte)((argb >> 8) & 0xFF);
    byte b = (byte)(argb & 0xFF);

    return new SolidColorBrush(Color.FromArgb(a, r, g, b));
  }

  public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
  {
    if (value is SolidColorBrush brush)
    {
      var color = brush.Color;
      // Shifting the byte-promoted alpha into the top bits makes opaque colors negative, so
      // 0xFF112233 comes back as the same signed int that Convert unpacked.
      return (int)((color.A << 24) | (color.R << 16) | (color.G << 8) | color.B);
    }

    return DependencyProperty.UnsetValue;
  }

  public static SolidColorBrush Convert(int argb)
  {
    byte a = (byte)((argb >> 24) & 0xFF);
    byte r = (byte)((argb >> 16) & 0xFF);
    byte g = (byte)((argb >> 8) & 0xFF);
    byte b = (byte)(argb & 0xFF);

    return new SolidColorBrush(Color.FromArgb(a, r, g, b));
  }
}
