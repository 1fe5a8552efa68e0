/*
 * Maps a layout Orientation to a column count for bindings: Horizontal gives 2 and Vertical gives
 * 1, swapped when Inverted is set; conversion is one-way.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace LordaLin.Imms.Wpf.View.Utilities
{
    public sealed class OrientationToColumnCountConverter : IValueConverter
    {
        /// <summary>
        /// Set to true in markup to swap the results, e.g. Horizontal then yields 1 instead of 2.
        /// </summary>
        public bool Inverted { get; set; } = false;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Orientation) {
                return value switch {
                    Orientation.Horizontal => Inverted ? 1 : 2,
                    Orientation.Vertical => Inverted ? 2 : 1,
                    _ => throw new ArgumentOutOfRangeException()
                };
            }

            // Any value that is not an Orientation, null included, raises here instead of falling
            // back to a default count.
            throw new InvalidOperationException(nameof(value));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Signals that no value is produced, so a two-way binding has nothing to write back.
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }
}
