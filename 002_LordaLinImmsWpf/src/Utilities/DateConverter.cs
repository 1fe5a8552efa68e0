using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace LordaLin.Imms.Wpf.Utilities;

/// <summary>
/// Gives a date picker its value from a field value that may be a date, a date with offset or a date in text;
/// anything else, or text that is no date, gives no date.
/// </summary>
[ValueConversion(typeof(object), typeof(DateTime?))]
public sealed class DateConverter : IValueConverter
{
  public object? Convert(object value, Type targetType, object parameter, CultureInfo culture) => value switch
  {
    DateTime date => date,
    DateTimeOffset date => date.LocalDateTime,
    string text when DateTime.TryParse(text, culture, DateTimeStyles.None, out var date) => date,
    _ => null,
  };

  public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    => DependencyProperty.UnsetValue;
}
