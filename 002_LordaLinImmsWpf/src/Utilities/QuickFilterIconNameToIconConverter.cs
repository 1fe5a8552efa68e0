/*
 * Maps a quick filter's icon name string to an application icon resource, using a generic filter
 * icon for any other value.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace LordaLin.Imms.Wpf.Utilities
{
    public sealed class QuickFilterIconNameToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-string value gets the filter icon. FindResource throws
            // ResourceReferenceKeyNotFoundException if a key is missing, unlike the
            // TryFindResource calls in the task status converter.
            return (value as string) switch
            {
                "Cart" => System.Windows.Application.Current.FindResource("IconCart"),
                "Circuit" => System.Windows.Application.Current.FindResource("IconCircuit"),
                "Delivery" => System.Windows.Application.Current.FindResource("IconDelivery"),
                "Panel" => System.Windows.Application.Current.FindResource("IconPanel"),
                _ => System.Windows.Application.Current.FindResource("IconFilter")
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
