// Stand-in for Telerik's RadAutoSuggestBox: a text box with a suggestion list (ItemsSource) in a popup; TextChanged tells why the text changed.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Collections;
using Telerik.Windows.Controls.AutoSuggestBox;

namespace Telerik.Windows.Controls;

public class RadAutoSuggestBox : Control
{
    public static readonly RoutedEvent TextChangedEvent =
        EventManager.RegisterRoutedEvent(nameof(TextChanged), RoutingStrategy.Bubble, typeof(EventHandler<Telerik.Windows.Controls.AutoSuggestBox.TextChangedEventArgs>), typeof(RadAutoSuggestBox));

    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register(nameof(Text), typeof(string), typeof(RadAutoSuggestBox),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((RadAutoSuggestBox)d).OnTextPropertyChanged((string?)e.NewValue)));

    public static readonly DependencyProperty ItemsSourceProperty =
        DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(RadAutoSuggestBox),
            new PropertyMetadata(null, (d, e) => ((RadAutoSuggestBox)d).list.ItemsSource = (IEnumerable?)e.NewValue));

    // Dependency properties, as the real control's are, so the auto-complete layout can bind them.
    public static readonly DependencyProperty DisplayMemberPathProperty =
        DependencyProperty.Register(nameof(DisplayMemberPath), typeof(string), typeof(RadAutoSuggestBox),
            new PropertyMetadata(null, (d, e) => ((RadAutoSuggestBox)d).list.DisplayMemberPath = (string?)e.NewValue));

    public static readonly DependencyProperty TextMemberPathProperty =
        DependencyProperty.Register(nameof(TextMemberPath), typeof(string), typeof(RadAutoSuggestBox));

    /// <summary>
    /// This stub only stores WatermarkContent and ClearButtonVisibility and draws neither.
    /// Telerik's control shows the watermark in an empty box and shows a clear button.
    /// </summary>
    public static readonly DependencyProperty WatermarkContentProperty =
        DependencyProperty.Register(nameof(WatermarkContent), typeof(object), typeof(RadAutoSuggestBox));

    public static readonly DependencyProperty ClearButtonVisibilityProperty =
        DependencyProperty.Register(nameof(ClearButtonVisibility), typeof(ClearButtonVisibility), typeof(RadAutoSuggestBox),
            new PropertyMetadata(ClearButtonVisibility.Auto));

    private readonly TextBox box = new();
    private readonly ListBox list = new();
    private readonly Popup popup;
    private TextChangeReason pendingReason = TextChangeReason.ProgrammaticChange;

    public RadAutoSuggestBox()
    {
        popup = new Popup { PlacementTarget = box, Placement = PlacementMode.Bottom, StaysOpen = false, Child = list };
        var grid = new Grid();
        grid.Children.Add(box);
        grid.Children.Add(popup);
        AddVisualChild(grid);
        root = grid;
        box.TextChanged += (_, _) =>
        {
            if (box.Text == Text)
                return;
            pendingReason = TextChangeReason.UserInput;
            Text = box.Text;
        };
        box.GotKeyboardFocus += (_, _) => popup.IsOpen = list.HasItems;
        list.SelectionChanged += (_, e) =>
        {
            if (e.AddedItems.Count == 0)
                return;
            pendingReason = TextChangeReason.SuggestionChosen;
            Text = GetText(e.AddedItems[0]);
            popup.IsOpen = false;
        };
    }

    private readonly Grid root;

    public event EventHandler<Telerik.Windows.Controls.AutoSuggestBox.TextChangedEventArgs> TextChanged
    {
        add => AddHandler(TextChangedEvent, value);
        remove => RemoveHandler(TextChangedEvent, value);
    }

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public IEnumerable? ItemsSource
    {
        get => (IEnumerable?)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public string? DisplayMemberPath
    {
        get => (string?)GetValue(DisplayMemberPathProperty);
        set => SetValue(DisplayMemberPathProperty, value);
    }

    public string? TextMemberPath
    {
        get => (string?)GetValue(TextMemberPathProperty);
        set => SetValue(TextMemberPathProperty, value);
    }

    public object? WatermarkContent
    {
        get => GetValue(WatermarkContentProperty);
        set => SetValue(WatermarkContentProperty, value);
    }

    public ClearButtonVisibility ClearButtonVisibility
    {
        get => (ClearButtonVisibility)GetValue(ClearButtonVisibilityProperty);
        set => SetValue(ClearButtonVisibilityProperty, value);
    }

    protected override int VisualChildrenCount => 1;

    protected override System.Windows.Media.Visual GetVisualChild(int index) => root;

    protected override Size MeasureOverride(Size constraint)
    {
        root.Measure(constraint);
        return root.DesiredSize;
    }

    protected override Size ArrangeOverride(Size arrangeBounds)
    {
        root.Arrange(new Rect(arrangeBounds));
        return arrangeBounds;
    }

    private string GetText(object? item)
    {
        var path = TextMemberPath ?? DisplayMemberPath;
        if (item == null || string.IsNullOrEmpty(path))
            return item?.ToString() ?? "";
        // GetProperty takes a single property name, so a dotted path gives "" here. Telerik's
        // control reads the member path as a binding path.
        return item.GetType().GetProperty(path)?.GetValue(item)?.ToString() ?? "";
    }

    private void OnTextPropertyChanged(string? text)
    {
        if (box.Text != text)
            box.Text = text ?? "";
        var reason = pendingReason;
        pendingReason = TextChangeReason.ProgrammaticChange;
        RaiseEvent(new Telerik.Windows.Controls.AutoSuggestBox.TextChangedEventArgs(TextChangedEvent, this, reason));
        if (reason == TextChangeReason.UserInput)
            popup.IsOpen = list.HasItems;
    }
}
