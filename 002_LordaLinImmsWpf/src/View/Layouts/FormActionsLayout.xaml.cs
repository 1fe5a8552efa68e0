/*
 * Code-behind for a form action bar that exposes delete, save and close commands plus a save label
 * as dependency properties, so a host form can bind its actions. The constructor only loads the
 * markup.
 */
namespace LordaLin.Imms.Wpf.View.Layouts;

public partial class FormActionsLayout
{
    /// <summary>
    /// The three command properties use empty metadata, so each reads null until the host sets or
    /// binds it.
    /// </summary>
    public static readonly DependencyProperty DeleteCommandProperty =
        DependencyProperty.Register(
            nameof(DeleteCommand),
            typeof(ICommand),
            typeof(FormActionsLayout),
            new PropertyMetadata());

    public static readonly DependencyProperty SaveCommandProperty =
        DependencyProperty.Register(
            nameof(SaveCommand),
            typeof(ICommand),
            typeof(FormActionsLayout),
            new PropertyMetadata());

    /// <summary>
    /// Defaults to the AppResources.Save string, captured once when the static field initializes,
    /// so hosts set SaveName only when they need a different label.
    /// </summary>
    public static readonly DependencyProperty SaveNameProperty =
        DependencyProperty.Register(
            nameof(SaveName),
            typeof(string),
            typeof(FormActionsLayout),
            new PropertyMetadata(AppResources.Save));

    public static readonly DependencyProperty CloseCommandProperty =
        DependencyProperty.Register(
            nameof(CloseCommand),
            typeof(ICommand),
            typeof(FormActionsLayout),
            new PropertyMetadata());

    public ICommand DeleteCommand
    {
        get => (ICommand)GetValue(DeleteCommandProperty);
        set => SetValue(DeleteCommandProperty, value);
    }
    public ICommand SaveCommand
    {
        get => (ICommand)GetValue(SaveCommandProperty);
        set => SetValue(SaveCommandProperty, value);
    }
    public string SaveName
    {
        get => (string)GetValue(SaveNameProperty);
        set => SetValue(SaveNameProperty, value);
    }
    public ICommand CloseCommand
    {
        get => (ICommand)GetValue(CloseCommandProperty);
        set => SetValue(CloseCommandProperty, value);
    }

    public FormActionsLayout()
        => InitializeComponent();
}
