/*
 * Code-behind for an error message control that exposes ErrorText as a dependency property. It is
 * registered without metadata, so it defaults to null rather than empty.
 */
namespace LordaLin.Imms.Wpf.View.Layouts;

public sealed partial class ErrorMessageLayout
{
    public static readonly DependencyProperty ErrorTextProperty =
        DependencyProperty.Register(
            nameof(ErrorText),
            typeof(string),
            typeof(ErrorMessageLayout));

    public string ErrorText
    {
        get => (string)GetValue(ErrorTextProperty);
        set => SetValue(ErrorTextProperty, value);
    }

    public ErrorMessageLayout()
        => InitializeComponent();
}
