// Stand-in for Telerik's RadBadge: a content control with a badge kind.
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls;

public class RadBadge : ContentControl
{
    public static readonly DependencyProperty BadgeTypeProperty =
        DependencyProperty.Register(nameof(BadgeType), typeof(BadgeType), typeof(RadBadge), new PropertyMetadata(BadgeType.Standard));

    public BadgeType BadgeType
    {
        get => (BadgeType)GetValue(BadgeTypeProperty);
        set => SetValue(BadgeTypeProperty, value);
    }
}
