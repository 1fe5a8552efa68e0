/*
 * Parses a color string into a frozen SolidColorBrush. It falls back to gray whenever the value is
 * not a non-empty string that can be parsed.
 */
using System;
using System.Windows.Media;
using System.Windows.Data;

namespace LordaLin.Imms.Wpf.Utilities;

[ValueConversion(typeof(string), typeof(SolidColorBrush))]
public sealed class StringToSolidColorBrushConverter : IValueConverter
{
  public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
  {
    if (value is string hex && !string.IsNullOrEmpty(hex))
    {
      // Accepts #RRGGBB or #AARRGGBB
      try
      {
        // ColorConverter also accepts named colors and other WPF color syntaxes. A malformed
        // string throws, and the catch below swallows the exception.
        var conv = ColorConverter.ConvertFromString(hex);
        if (conv is Color color)
        {
          var b = new SolidColorBrush(color);
          if (b.CanFreeze) b.Freeze();
          return b;
        }
      }
      catch { /* ignore and fallthrough */ }
    }
    // Fallback gray
    return (new SolidColorBrush(Colors.Gray));
  }

  public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    => throw new NotSupportedException("StringToSolidColorBrushConverter is a OneWay converter.");
}
