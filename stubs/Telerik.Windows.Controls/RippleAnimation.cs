// Stand-in for Telerik's RippleAnimation: the click ripple is a theme effect, so IsDisabled is only stored.
using System.Windows;

namespace Telerik.Windows.Controls;

public static class RippleAnimation
{
    public static readonly DependencyProperty IsDisabledProperty =
        DependencyProperty.RegisterAttached("IsDisabled", typeof(bool), typeof(RippleAnimation), new PropertyMetadata(false));

    public static bool GetIsDisabled(DependencyObject obj) => (bool)obj.GetValue(IsDisabledProperty);

    public static void SetIsDisabled(DependencyObject obj, bool value) => obj.SetValue(IsDisabledProperty, value);
}
