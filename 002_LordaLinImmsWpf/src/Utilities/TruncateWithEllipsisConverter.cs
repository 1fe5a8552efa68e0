/*
 * Shortens bound text with TruncateWithEllipsis. The limit comes from the converter parameter when
 * it is a positive int or a string holding one, and from DefaultMaxLength otherwise.
 */
using LordaLin.Imms.Utilities;
using System.Globalization;
using System.Windows.Data;

namespace LordaLin.Imms.Wpf.Utilities;

[ValueConversion(typeof(string), typeof(string))]
public sealed class TruncateWithEllipsisConverter : IValueConverter {
    public int DefaultMaxLength { get; set; } = 28;

    public object? Convert(object value, Type targetType, object parameter, CultureInfo culture) {
        if (value is not string text || string.IsNullOrEmpty(text)) {
            return value;
        }

        int maxLength = this.DefaultMaxLength;
        // A ConverterParameter from XAML arrives as a string, hence the invariant parse. "10"
        // gives 10, while "0", "-3" or "abc" keep the default of 28.
        if (parameter is int parameterLength && parameterLength > 0) {
            maxLength = parameterLength;
        } else if (parameter is string parameterText
            && int.TryParse(parameterText, NumberStyles.Integer, CultureInfo.InvariantCulture, out int parsedLength)
            && parsedLength > 0) {
            maxLength = parsedLength;
        }

        return text.TruncateWithEllipsis(maxLength);
    }

    public object? ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
        throw new NotSupportedException("TruncateWithEllipsisConverter is a OneWay converter.");
    }
}
