/*
 * Turns a drawing's thumbnail bytes into a bitmap, falling back to a dark grey vector placeholder
 * icon when there are no bytes.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace LordaLin.Imms.Wpf.Utilities
{
    public sealed class DrawingThumbnailConverter : System.Windows.Data.IValueConverter
    {
        private const string DrawingImagePlaceholderIconKey = "IconDrawingItemPlaceholder";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                // If ImageHelper cannot decode the bytes it returns null, and that null is passed
                // straight to the binding.
                case byte[] bytes when bytes.Length > 0:
                    return ImageHelper.NewBitmapImage(bytes);
                // Null, empty arrays and any other value land here. The direct cast below throws
                // InvalidCastException if the resource exists but is not a Geometry, while a
                // missing key gives null.
                default:
                    //Default to a vector icon
                    var geometry = (System.Windows.Media.Geometry)System.Windows.Application.Current.TryFindResource(DrawingImagePlaceholderIconKey);
                    if (geometry is not null)
                    {
                        return new System.Windows.Media.DrawingImage(new System.Windows.Media.GeometryDrawing(System.Windows.Media.Brushes.DarkGray, new System.Windows.Media.Pen(), geometry));
                    }
                    // Reached only when the placeholder resource is missing.
                    return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // DoNothing leaves the source untouched if a two-way binding tries to write back.
            return System.Windows.Data.Binding.DoNothing;
        }
    }
}
