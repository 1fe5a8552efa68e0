/*
 * Binding converters that map a value to one of two configured results. NullOrEmptyConverter tests
 * for null, empty text or an empty sequence. BoolToVisibilityConverter maps a boolean to a
 * Visibility, optionally inverted, and returns DependencyProperty.UnsetValue for input of any
 * other type.
 */
using System.Collections;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace LordaLin.Imms.Wpf.Utilities;

public partial class NullOrEmptyConverter<T> : IValueConverter {

    public T True { get; set; }
    public T False { get; set; }

    public bool TreatWhitespaceAsEmpty { get; set; } = false;

    public object? Convert(object value, Type targetType, object parameter, CultureInfo culture) {

        if (value == null || value is string s && (this.TreatWhitespaceAsEmpty ? string.IsNullOrWhiteSpace(s) : string.IsNullOrEmpty(s))) {
            return this.True;
        }

        // Strings were handled above, so this branch covers collections. Any stops at the first
        // element, so an empty list gives True and a list of one item gives False.
        if (value is IEnumerable e and not string) {
            return e.Cast<object>().Any() ? this.False : this.True;
        }

        return this.False;
    }
}

public sealed class NullOrEmptyToVisibilityConverter : NullOrEmptyConverter<Visibility> {
    public NullOrEmptyToVisibilityConverter() : base(Visibility.Collapsed, Visibility.Visible) {
    }
}

[ValueConversion(typeof(bool), typeof(Visibility))]
public sealed class BoolToVisibilityConverter : IValueConverter {
    public Visibility TrueValue { get; set; }
    /// <summary>
    /// TrueValue needs no initializer because Visible is the zero value of Visibility.
    /// </summary>
    public Visibility FalseValue { get; set; } = Visibility.Collapsed; // default
    public bool Inverted { get; set; }

    public object? Convert(object value, Type targetType, object parameter, CultureInfo culture) {
        if (value is bool) {
            bool result = (bool)value;
            if (this.Inverted) {
                result = !result;
            }

            return result ? this.TrueValue : this.FalseValue;
        }

        return DependencyProperty.UnsetValue; // Not correct, but since we are lazy it will have to do!
    }

    /// <summary>
    /// A Visibility matching neither setting, such as Hidden with the defaults, returns UnsetValue.
    /// If both settings are equal, the TrueValue branch wins.
    /// </summary>
    public object? ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
        if (value is Visibility v) {
            if (v == this.TrueValue) {
                return !this.Inverted;
            }

            if (v == this.FalseValue) {
                return this.Inverted;
            }
        }

        return DependencyProperty.UnsetValue;
    }
}
