/*
 * Picks an icon-font glyph string for a search result row from the runtime type of its model,
 * returning UnsetValue for unknown results.
 */
using System;
using System.Globalization;
using LordaLin.Imms.Models.Search;
using System.Windows;

namespace LordaLin.Imms.Wpf.Utilities
{
    /// <summary>
    /// Results are matched by runtime type. A null value matches no type pattern, so it gets
    /// UnsetValue like any unknown result.
    /// </summary>
    public sealed class SearchTypeToIconConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Order matters: the DeviceTask case for TaskSearchListModel must stay ahead of the general
            // TaskSearchListModel case, or issues would get the task glyph.
            return value switch
            {
                AssetSearchListModel => "\uEA80",
                CaseSearchListModel => "\uEA8F",
                WorkTicketSearchListModel => "\uF0E3",
                DeviceSearchListModel => "\uE8FD",
                TaskSearchListModel t when t.Type is TaskSearchObjectType.DeviceTask => "\uE823",
                TaskSearchListModel => "\uEADF",
                DrawingSearchListModel => "\uE826",
                DrawingSetSearchListModel => "\uE8A1",
                LocationSearchListModel => "\uE707",
                _ => DependencyProperty.UnsetValue
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
