/*
 * Chooses an icon-font glyph string for a screen from the parameter value that identifies it.
 * Unknown values give UnsetValue, so the binding falls back.
 */
using System;
using System.Globalization;
using LordaLin.Imms.ViewModels;
using System.Windows;

namespace LordaLin.Imms.Wpf.Utilities
{
    public sealed class ScreenTypeToIconConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // These are constant patterns, so each Parameter member must be a compile-time
            // constant. Several screens share a glyph: cases and issues share one, and so do the
            // two device list screens.
            return value switch
            {
                AssetListViewModel.Parameter => "\uEA80",
                CaseListViewModel.Parameter => "\uEA8F",
                LotoCaseListViewModel.Parameter => "\uE72E",
                PlansAndPermitsListViewModel.Parameter => "\uE73A",
                IssuesListViewModel.Parameter => "\uEA8F",
                PreventiveMaintenanceListViewModel.Parameter => "\uE823",
                WorkTicketListViewModel.Parameter => "\uF0E3",
                DeviceListViewModel.Parameter => "\uE8FD",
                DrawingDeviceListViewModel.Parameter => "\uE8FD",
                DrawingViewModel.Parameter => "\uE826",
                DrawingListViewModel.Parameter => "\uE8A1",
                BaseTaskListViewModel.Parameter => "\uEADF",
                CalendarViewModel.Parameter => "\uE787",
                SearchResultsViewModel.Parameter => "\uE721",
                DeviceDetailsContainerViewModel.ScreenParameter => "\uE713",
                WorkPackageListViewModel.Parameter => "\uE7B8",
                _ => DependencyProperty.UnsetValue
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
