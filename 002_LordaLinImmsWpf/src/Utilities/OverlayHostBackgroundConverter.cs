using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace LordaLin.Imms.Wpf.Utilities;

/// <summary>
/// Picks the background brush for the overlay host based on the view being hosted. The
/// progress overlay gets a fully transparent host; every other overlay gets the
/// AlternativeBrush resource as an opaque fill so the layout underneath doesn't show
/// through where the overlay's content doesn't cover it.
/// </summary>
public sealed class OverlayHostBackgroundConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The type is matched by name only, so renaming ProgressOverlayView silently gives it the
        // opaque fill.
        if (string.Equals(value?.GetType().Name, "ProgressOverlayView", StringComparison.Ordinal))
            return Brushes.Transparent;

        // Falls back to transparent when there is no application or the resource is not a Brush.
        return Application.Current?.TryFindResource("AlternativeBrush") as Brush ?? Brushes.Transparent;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return Binding.DoNothing;
    }
}
