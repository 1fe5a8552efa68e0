using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace LordaLin.Imms.Wpf.Utilities;

public sealed class ArgbToContrastingBrushConverter : IValueConverter
{
  public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
  {
    if (value is not int argb)
      return DependencyProperty.UnsetValue;

    // Extract color components
    byte a = (byte)((argb >> 24) & 0xFF);
    byte r = (byte)((argb >> 16) & 0xFF);
    byte g = (byte)((argb >> 8) & 0xFF);
    byte b = (byte)(argb & 0xFF);

    // Calculate relative luminance using ITU-R BT.709 formula
    double r_normalized = r / 255.0;
    double g_normalized = g / 255.0;
    double b_normalized = b / 255.0;

    // The weights are applied to the encoded channel values without linearizing, and alpha is
    // ignored. Pure green gives 0.7152 and black text. Pure red gives 0.2126 and white text. Gray
    // 128 gives 0.502 and white text.
    double luminance = 0.2126 * r_normalized + 0.7152 * g_normalized + 0.0722 * b_normalized;

    // Return white text for dark backgrounds, black text for light backgrounds
    return luminance > 0.6 ? Brushes.Black : Brushes.White;
  }

  public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
  {
    // This converter doesn't support two-way binding
    return DependencyProperty.UnsetValue;
  }
}
