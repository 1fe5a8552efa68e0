using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace LordaLin.Imms.Wpf.Utilities
{
  /// <summary>
  /// Converts a tile color (brush or color string) and the Home tile opacity slider value to a tinted tile background.
  /// A slider value of 0 gives a quarter of the opacity used for any other value.
  /// </summary>
  public sealed class HomeScreenTileBackgroundConverter : IMultiValueConverter
  {
    /// <summary>
    /// The tile's own alpha is scaled by this value. For example, alpha 255 × 0.5 = 127.5, which
    /// rounds to 128.
    /// </summary>
    private const double DefaultOpacity = 0.5;

    /// <summary>
    /// Factor applied to the opacity when the slider reads 0.
    /// </summary>
    private const double ZeroOpacityFactor = 0.25;
    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // With fewer than two bound values, UnsetValue lets the target fall back to its default
      // background.
      if (values is null || values.Length < 2)
      {
        return DependencyProperty.UnsetValue;
      }

      Color baseColor;
      if (values[0] is SolidColorBrush solid)
      {
        baseColor = solid.Color;
      }
      else if (values[0] is string s && !string.IsNullOrEmpty(s))
      {
        try
        {
          var converted = ColorConverter.ConvertFromString(s);
          if (converted is Color c)
          {
            baseColor = c;
          }
          else
          {
            return DependencyProperty.UnsetValue;
          }
        }
        catch
        {
          return DependencyProperty.UnsetValue;
        }
      }
      else
      {
        return DependencyProperty.UnsetValue;
      }

      // A null slider value counts as "0" and so gets the reduced opacity.
      var sliderText = values[1]?.ToString();
      if (sliderText is null)
      {
        sliderText = "0";
      }

      double multiplier = DefaultOpacity;
      // Only the exact text "0" counts as zero; "0.0" or "0,0" keeps full opacity. For example,
      // 255 × 0.5 × 0.25 = 31.875, which rounds to 32.
      if (string.Equals(sliderText, "0", StringComparison.Ordinal))
      {
        multiplier *= ZeroOpacityFactor;
      }

      var tinted = new SolidColorBrush(
        Color.FromArgb(
          (byte)Math.Clamp((int)Math.Round(baseColor.A * multiplier), 0, 255),
          baseColor.R,
          baseColor.G,
          baseColor.B));
      // Freezing makes the returned brush immutable.
      if (tinted.CanFreeze)
      {
        tinted.Freeze();
      }

      return tinted;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException("HomeScreenTileBackgroundConverter is a OneWay converter.");
    }
  }
}
