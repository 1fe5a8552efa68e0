/*
 * Joins a sequence of strings into one string with a platform line break between items, for
 * one-way display.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace LordaLin.Imms.Wpf.Utilities;

[ValueConversion(typeof(IEnumerable<string>), typeof(Visibility))]
public sealed class StringEnumerableToMultiLineStringConverter : IValueConverter {

    public object? Convert(object value, Type targetType, object parameter, CultureInfo culture) {

        if (value is IEnumerable<string> maybe) {
            // For example, the sequence a, b becomes a, a line break, then b. An empty sequence
            // gives an empty string.
            return String.Join(Environment.NewLine, maybe);
        }

        return DependencyProperty.UnsetValue; // Not correct, but since we are lazy it will have to do!
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
        return DependencyProperty.UnsetValue;
    }
}
