// Stand-in for Telerik's StyleManager: themes are not switched per element here, so Theme is only stored.
using System.Windows;

namespace Telerik.Windows.Controls;

public static class StyleManager
{
    public static readonly DependencyProperty ThemeProperty =
        DependencyProperty.RegisterAttached("Theme", typeof(object), typeof(StyleManager), new PropertyMetadata(null));

    public static object? GetTheme(DependencyObject obj) => obj.GetValue(ThemeProperty);

    public static void SetTheme(DependencyObject obj, object? value) => obj.SetValue(ThemeProperty, value);
}
