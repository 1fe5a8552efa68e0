/*
 * Colors a progress indicator by a percentage on a 0 to 100 scale. It reuses four frozen brushes,
 * so each call returns a shared instance rather than allocating a new one.
 */
using System.Windows.Data;
using System.Windows.Media;

namespace LordaLin.Imms.Wpf.Utilities;

[ValueConversion(typeof(double), typeof(SolidColorBrush))]
public sealed class PercentageToProgressColorConverter : IValueConverter
{
  private static SolidColorBrush CreateFrozenBrush(Color color)
  {
    var brush = new SolidColorBrush(color);
    brush.Freeze();
    return brush;
  }

  private static readonly SolidColorBrush GreenBrush = CreateFrozenBrush(Colors.LimeGreen);
  private static readonly SolidColorBrush YellowBrush = CreateFrozenBrush(Colors.Gold);
  private static readonly SolidColorBrush OrangeBrush = CreateFrozenBrush(Colors.Orange);
  private static readonly SolidColorBrush RedBrush = CreateFrozenBrush(Colors.Red);

  public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
  {
    // Other types, including decimal, strings and null, count as 0 and so show red. Fractions such
    // as 0.8 are not scaled and also show red.
    var percentage = value switch
    {
      double d => d,
      int i => i,
      float f => f,
      _ => 0.0
    };

    // Arms are tried from the top down: 74.9 gives yellow, 75 gives green and 24.9 gives red. NaN
    // fails every comparison and lands on red.
    return percentage switch
    {
      >= 75 => GreenBrush,
      >= 50 => YellowBrush,
      >= 25 => OrangeBrush,
      _ => RedBrush
    };
  }

  public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    => throw new NotSupportedException("PercentageToProgressColorConverter is a OneWay converter.");
}
