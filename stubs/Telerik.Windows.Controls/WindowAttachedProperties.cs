// Stand-in for Telerik's WindowAttachedProperties: theme markers, only stored.
using System.Windows;

namespace Telerik.Windows.Controls;

public static class WindowAttachedProperties
{
    public static readonly DependencyProperty ThemeProperty =
        DependencyProperty.RegisterAttached("Theme", typeof(object), typeof(WindowAttachedProperties), new PropertyMetadata(null));

    public static readonly DependencyProperty ThemeStateProperty =
        DependencyProperty.RegisterAttached("ThemeState", typeof(object), typeof(WindowAttachedProperties), new PropertyMetadata(null));

    public static object? GetTheme(DependencyObject obj) => obj.GetValue(ThemeProperty);

    public static void SetTheme(DependencyObject obj, object? value) => obj.SetValue(ThemeProperty, value);

    public static object? GetThemeState(DependencyObject obj) => obj.GetValue(ThemeStateProperty);

    public static void SetThemeState(DependencyObject obj, object? value) => obj.SetValue(ThemeStateProperty, value);
}
