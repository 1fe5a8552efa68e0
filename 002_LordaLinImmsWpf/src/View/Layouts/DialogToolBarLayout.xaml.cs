/*
 * Code-behind for a dialog toolbar that exposes a Title string as a dependency property,
 * defaulting to empty, and loads its markup in the constructor.
 */
namespace LordaLin.Imms.Wpf.View.Layouts;

public partial class DialogToolBarLayout
{
    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register(
            nameof(Title),
            typeof(string),
            typeof(DialogToolBarLayout),
            new PropertyMetadata(string.Empty));

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public DialogToolBarLayout()
        => InitializeComponent();
}
