/*
 * Code-behind for a clickable entry control that registers a name string, defaulting to empty, and
 * a command as dependency properties. It also forwards Click subscriptions to the LayoutRoot
 * element that InitializeComponent creates.
 */
namespace LordaLin.Imms.Wpf.View.Layouts;

public sealed partial class DetailsShowMoreEntryLayout
{
    public static readonly DependencyProperty EntryNameProperty =
        DependencyProperty.Register(
            nameof(EntryName),
            typeof(string),
            typeof(DetailsShowMoreEntryLayout),
            new PropertyMetadata(string.Empty));

    /// <summary>
    /// This property is registered without metadata, so ClickCommand reads null until it is set.
    /// </summary>
    public static readonly DependencyProperty ClickCommandProperty =
        DependencyProperty.Register(
            nameof(ClickCommand),
            typeof(ICommand),
            typeof(DetailsShowMoreEntryLayout));

    /// <summary>
    /// Handlers attach straight to LayoutRoot's Click, so the control keeps no handler list of its
    /// own, and handlers receive LayoutRoot as the sender.
    /// </summary>
    public event RoutedEventHandler Click
    {
        add => LayoutRoot.Click += value;
        remove => LayoutRoot.Click -= value;
    }

    public string EntryName
    {
        get => (string)GetValue(EntryNameProperty);
        set => SetValue(EntryNameProperty, value);
    }

    public ICommand ClickCommand
    {
        get => (ICommand)GetValue(ClickCommandProperty);
        set => SetValue(ClickCommandProperty, value);
    }

    public DetailsShowMoreEntryLayout() => InitializeComponent();
}
