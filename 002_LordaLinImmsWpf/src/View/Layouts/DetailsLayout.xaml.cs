/*
 * Code-behind for a details control that registers two dependency properties, so they can take
 * bindings and styles: a string value that defaults to empty and a copy flag that defaults to
 * true.
 */
namespace LordaLin.Imms.Wpf.View.Layouts;

public partial class DetailsLayout
{
    public static readonly DependencyProperty EntryValueProperty =
        DependencyProperty.Register(
            nameof(EntryValue),
            typeof(string),
            typeof(DetailsLayout),
            new PropertyMetadata(string.Empty));

    /// <summary>
    /// The default of true means copying stays enabled unless a consumer turns it off.
    /// </summary>
    public static readonly DependencyProperty CanCopyValueProperty =
        DependencyProperty.Register(
            nameof(CanCopyValue),
            typeof(bool),
            typeof(DetailsLayout),
            new UIPropertyMetadata(true));

    public string EntryValue
    {
        get => (string)GetValue(EntryValueProperty);
        set => SetValue(EntryValueProperty, value);
    }

    public bool CanCopyValue
    {
        get => (bool)GetValue(CanCopyValueProperty);
        set => SetValue(CanCopyValueProperty, value);
    }

    public DetailsLayout() => InitializeComponent();
}
