/*
 * Combines several bound values into one logical AND for a multi-binding, and only converts in one
 * direction.
 */
using System;
using System.Linq;
using System.Windows.Data;

namespace LordaLin.Imms.Wpf.Utilities
{
    public class BooleanAndConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any value that is not a bool counts as false, including null and
            // DependencyProperty.UnsetValue. An empty values array yields true.
            return values.All(value => value is bool boolean && boolean);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("BooleanAndConverter is a OneWay converter.");
        }
    }
}
