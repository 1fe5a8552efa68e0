using System.Globalization;
using System.Windows;

namespace LordaLin.Imms.Wpf.Utilities;

public partial class NullOrEmptyConverter<T> {

    /// <summary>
    /// The values given for empty and non-empty input, as NullOrEmptyToVisibilityConverter passes them.
    /// </summary>
    public NullOrEmptyConverter(T @true, T @false) {
        this.True = @true;
        this.False = @false;
    }

    /// <summary>
    /// Emptiness can't be turned back into a value, so the source is left as it is.
    /// </summary>
    public object? ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => DependencyProperty.UnsetValue;
}
