using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace LordaLin.Imms.Wpf.Utilities;

/// <summary>
/// Same shape as <see cref="NonZeroIntToBooleanConverter"/> but emits
/// <see cref="System.Windows.Visibility"/>. Defaults to a zero → Collapsed /
/// non-zero → Visible mapping (the typical "hide section when empty" case);
/// override <see cref="ZeroValue"/> / <see cref="NonZeroValue"/> for the
/// inverse (e.g. "show empty-state placeholder only when zero rows").
/// </summary>
[ValueConversion(typeof(int), typeof(Visibility))]
public sealed class NonZeroIntToVisibilityConverter : IValueConverter
{
    /// <summary>
    /// Left at its default, NonZeroValue is Visibility.Visible, the first enum member.
    /// </summary>
    public Visibility NonZeroValue { get; set; }
    public Visibility ZeroValue { get; set; } = Visibility.Collapsed;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Non-int input, including null or a boxed long, leaves the binding's fallback in effect
        // instead of choosing a visibility.
        if (value is not int number)
            return DependencyProperty.UnsetValue;

        return number == 0 ? ZeroValue : NonZeroValue;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
