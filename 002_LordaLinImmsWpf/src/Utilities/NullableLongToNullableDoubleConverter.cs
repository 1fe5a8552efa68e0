/*
 * Lets a long source bind to a double or nullable double target and back again. Every other value
 * or target type passes through unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace LordaLin.Imms.Wpf.Utilities
{
    public class NullableLongToNullableDoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType == typeof(double?) || targetType == typeof(double))
            {
                if (value is long)
                {
                    // A boxed long unboxes as long? and then widens to double?.
                    return (double?)(long?)value;
                }
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType == typeof(long?) || targetType == typeof(long))
            {
                if (value is double)
                {
                    // Truncation drops the fraction toward zero, for example 3.9 becomes 3 and
                    // -3.9 becomes -3.
                    return (long?)Math.Truncate((double)value);
                }
            }

            return value;
        }
    }
}
