/*
 * Turns a number into a whole percentage between 0 and 100 for one-way display.
 */
using System.Windows.Data;

namespace LordaLin.Imms.Wpf.Utilities;

[ValueConversion(typeof(double), typeof(int))]
public sealed class RoundAndClampValueConverter : IValueConverter
{
  public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
  {
    var numericValue = value switch
    {
      double d => d,
      int i => i,
      float f => f,
      _ => 0.0
    };

    // Math.Round defaults to banker's rounding, so 2.5 gives 2 and 3.5 gives 4. A value of 150.7
    // clamps to 100, and non-numeric input gives 0.
    return (int)Math.Clamp(Math.Round(numericValue), 0, 100);
  }

  public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    => throw new NotSupportedException("RoundAndClampValueConverter is a OneWay converter.");
}
