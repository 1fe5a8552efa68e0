// Stand-in for Telerik's RadNavigationView: a pane of items (a list) with a header beside the content; opening/closing the pane raises PaneOpened/PaneClosed.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Telerik.Windows.Controls;

public class RadNavigationView : ListBox
{
    public static readonly DependencyProperty IsPaneOpenProperty =
        DependencyProperty.Register(nameof(IsPaneOpen), typeof(bool), typeof(RadNavigationView),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((RadNavigationView)d).OnIsPaneOpenChanged((bool)e.NewValue)));

    public static readonly DependencyProperty DisplayModeProperty =
        DependencyProperty.Register(nameof(DisplayMode), typeof(NavigationViewDisplayMode), typeof(RadNavigationView), new PropertyMetadata(NavigationViewDisplayMode.Expanded));

    public static readonly DependencyProperty PaneHeaderProperty =
        DependencyProperty.Register(nameof(PaneHeader), typeof(object), typeof(RadNavigationView));

    public static readonly DependencyProperty PaneFooterProperty =
        DependencyProperty.Register(nameof(PaneFooter), typeof(object), typeof(RadNavigationView));

    public static readonly DependencyProperty ContentProperty =
        DependencyProperty.Register(nameof(Content), typeof(object), typeof(RadNavigationView));

    public bool IsPaneOpen
    {
        get => (bool)GetValue(IsPaneOpenProperty);
        set => SetValue(IsPaneOpenProperty, value);
    }

    public NavigationViewDisplayMode DisplayMode
    {
        get => (NavigationViewDisplayMode)GetValue(DisplayModeProperty);
        set => SetValue(DisplayModeProperty, value);
    }

    public object? PaneHeader
    {
        get => GetValue(PaneHeaderProperty);
        set => SetValue(PaneHeaderProperty, value);
    }

    public object? PaneFooter
    {
        get => GetValue(PaneFooterProperty);
        set => SetValue(PaneFooterProperty, value);
    }

    public object? Content
    {
        get => GetValue(ContentProperty);
        set => SetValue(ContentProperty, value);
    }

    public double PaneHeaderHeight { get; set; } = 48;

    public double CompactPaneWidth { get; set; } = 48;

    public double ExpandedPaneWidth { get; set; } = 300;

    public event RoutedEventHandler? PaneOpened;

    public event RoutedEventHandler? PaneClosed;

    protected override DependencyObject GetContainerForItemOverride() => new RadNavigationViewItem();

    protected override bool IsItemItsOwnContainerOverride(object item) => item is RadNavigationViewItem;

    private void OnIsPaneOpenChanged(bool open)
    {
        var args = new RoutedEventArgs(null, this);
        if (open)
            PaneOpened?.Invoke(this, args);
        else
            PaneClosed?.Invoke(this, args);
    }
}
