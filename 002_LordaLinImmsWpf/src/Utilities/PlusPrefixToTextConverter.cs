/*
 * Strips a leading "+ " from bound text for display and passes any other value through unchanged.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace LordaLin.Imms.Wpf.Utilities;

/// <summary>
/// Converts strings with a "+ " prefix for display, removing the prefix.
/// </summary>
public sealed class PlusPrefixToTextConverter : IValueConverter
{
  private const string PlusPrefix = "+ ";

  public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
  {
    // The ordinal match needs the space, so "+ Add" becomes "Add" while "+Add" stays as it is. A
    // null value returns UnsetValue.
    if (value is string stringValue && stringValue.StartsWith(PlusPrefix, StringComparison.Ordinal))
    {
      return stringValue.Substring(PlusPrefix.Length);
    }

    return value ?? DependencyProperty.UnsetValue;
  }

  /// <summary>
  /// Returning UnsetValue means edits never reach the source.
  /// </summary>
  public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
  {
    return DependencyProperty.UnsetValue;
  }
}
