// Stand-in for Telerik's RadBadge: a content control with a badge kind.
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls.Badge;

namespace Telerik.Windows.Controls;

public class RadBadge : ContentControl
{
    public static readonly DependencyProperty BadgeTypeProperty =
        DependencyProperty.Register(nameof(BadgeType), typeof(BadgeType), typeof(RadBadge), new PropertyMetadata(BadgeType.Unread));

    public BadgeType BadgeType
    {
        get => (BadgeType)GetValue(BadgeTypeProperty);
        set => SetValue(BadgeTypeProperty, value);
    }

    /// <summary>What the badge shows over its element (the element is Content).</summary>
    public static readonly DependencyProperty BadgeProperty =
        DependencyProperty.RegisterAttached("Badge", typeof(object), typeof(RadBadge), new PropertyMetadata(null, OnBadgeChanged));

    public static object? GetBadge(DependencyObject obj) => obj.GetValue(BadgeProperty);

    public static void SetBadge(DependencyObject obj, object? value) => obj.SetValue(BadgeProperty, value);

    private static void OnBadgeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not FrameworkElement element || e.NewValue is not UIElement badge)
            return;
        void Attach()
        {
            var layer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(element);
            layer?.Add(new BadgeAdorner(element, badge));
        }
        if (element.IsLoaded)
            Attach();
        else
            element.Loaded += (_, _) => Attach();
    }
}
