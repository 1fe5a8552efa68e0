/*
 * Shows an element only when the bound sequence has at least one item, and collapses it when the
 * sequence is empty so that it takes no layout space.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace LordaLin.Imms.Wpf.Utilities;

[ValueConversion(typeof(IEnumerable<object>), typeof(Visibility))]
public sealed class AnyToVisibleCollapsedConverter : IValueConverter
{
  public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
  {
    // Null fails this covariant check and gives UnsetValue, and so do collections of value types
    // such as List<int>.
    if (value is not IEnumerable<object> items)
    {
      return DependencyProperty.UnsetValue;
    }

    return items.Any() ? Visibility.Visible : Visibility.Collapsed;
  }

  public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    => DependencyProperty.UnsetValue;
}
