/*
 * Turns a CalendarAppointment's integer EventColor into a brush for WPF bindings; any other value,
 * and every ConvertBack call, gives DependencyProperty.UnsetValue.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace LordaLin.Imms.Wpf.View;

public sealed class AppointmentToSolidColorBrushConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is CalendarAppointment appointment
        ? Wpf.Utilities.ArgbToSolidColorBrushConverter.Convert(appointment.EventColor)
        : DependencyProperty.UnsetValue;

    /// <summary>
    /// Colours never flow back into appointments.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => DependencyProperty.UnsetValue;
}
