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
        DependencyProperty.Register(nameof(DisplayMode), typeof(NavigationViewDisplayMode), typeof(RadNavigationView),
            new PropertyMetadata(NavigationViewDisplayMode.Expanded, (d, _) => ((RadNavigationView)d).UpdatePaneWidth()));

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

    public RadNavigationView()
    {
        Template = CreateTemplate();
    }

    /// <summary>
    /// PaneHeaderHeight is never read here. The two pane widths take effect only at the next
    /// DisplayMode or IsPaneOpen change. Telerik's control applies all three at once.
    /// </summary>
    public double PaneHeaderHeight { get; set; } = 48;

    public double CompactPaneWidth { get; set; } = 48;

    public double ExpandedPaneWidth { get; set; } = 300;

    public event RoutedEventHandler? PaneOpened;

    public event RoutedEventHandler? PaneClosed;

    protected override DependencyObject GetContainerForItemOverride() => new RadNavigationViewItem();

    protected override bool IsItemItsOwnContainerOverride(object item) => item is RadNavigationViewItem;

    /// <summary>
    /// The pane (header, items, footer) on the left at the width of the display mode, the content beside it.
    /// </summary>
    private static ControlTemplate CreateTemplate()
    {
        var root = new FrameworkElementFactory(typeof(DockPanel));
        var pane = new FrameworkElementFactory(typeof(DockPanel));
        pane.SetValue(DockPanel.DockProperty, Dock.Left);
        pane.SetValue(WidthProperty, new TemplateBindingExtension(PaneWidthProperty));
        var header = new FrameworkElementFactory(typeof(ContentPresenter));
        header.SetValue(DockPanel.DockProperty, Dock.Top);
        header.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(PaneHeaderProperty));
        var footer = new FrameworkElementFactory(typeof(ContentPresenter));
        footer.SetValue(DockPanel.DockProperty, Dock.Bottom);
        footer.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(PaneFooterProperty));
        var scroll = new FrameworkElementFactory(typeof(ScrollViewer));
        scroll.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled);
        scroll.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
        scroll.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));
        var toggle = new FrameworkElementFactory(typeof(System.Windows.Controls.Primitives.ToggleButton));
        toggle.SetValue(DockPanel.DockProperty, Dock.Top);
        toggle.SetValue(ContentControl.ContentProperty, "☰");
        toggle.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Left);
        toggle.SetValue(MinWidthProperty, 40.0);
        toggle.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty,
            new System.Windows.Data.Binding(nameof(IsPaneOpen)) { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent, Mode = System.Windows.Data.BindingMode.TwoWay });
        pane.AppendChild(toggle);
        pane.AppendChild(header);
        pane.AppendChild(footer);
        pane.AppendChild(scroll);
        var content = new FrameworkElementFactory(typeof(ContentPresenter));
        content.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(ContentProperty));
        root.AppendChild(pane);
        root.AppendChild(content);
        return new ControlTemplate(typeof(RadNavigationView)) { VisualTree = root };
    }

    private static readonly DependencyPropertyKey PaneWidthPropertyKey =
        DependencyProperty.RegisterReadOnly(nameof(PaneWidth), typeof(double), typeof(RadNavigationView), new PropertyMetadata(300.0));

    public static readonly DependencyProperty PaneWidthProperty = PaneWidthPropertyKey.DependencyProperty;

    /// <summary>The pane's width: compact, expanded, or none (minimal mode while closed).</summary>
    public double PaneWidth => (double)GetValue(PaneWidthProperty);

    private void UpdatePaneWidth()
    {
        var width = DisplayMode switch
        {
            NavigationViewDisplayMode.Expanded => ExpandedPaneWidth,
            NavigationViewDisplayMode.Compact => IsPaneOpen ? ExpandedPaneWidth : CompactPaneWidth,
            _ => IsPaneOpen ? ExpandedPaneWidth : 0,
        };
        SetValue(PaneWidthPropertyKey, width);
    }

    private void OnIsPaneOpenChanged(bool open)
    {
        UpdatePaneWidth();
        var args = new RoutedEventArgs(null, this);
        if (open)
            PaneOpened?.Invoke(this, args);
        else
            PaneClosed?.Invoke(this, args);
    }
}
