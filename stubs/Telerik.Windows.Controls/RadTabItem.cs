// Stand-in for Telerik's RadTabItem: a WPF TabItem with a header brush.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Telerik.Windows.Controls;

public class RadTabItem : TabItem
{
    public static readonly DependencyProperty HeaderForegroundProperty =
        DependencyProperty.Register(nameof(HeaderForeground), typeof(Brush), typeof(RadTabItem),
            new PropertyMetadata(null, (d, e) => ((RadTabItem)d).Foreground = (Brush?)e.NewValue ?? SystemColors.ControlTextBrush));

    public Brush? HeaderForeground
    {
        get => (Brush?)GetValue(HeaderForegroundProperty);
        set => SetValue(HeaderForegroundProperty, value);
    }
}
