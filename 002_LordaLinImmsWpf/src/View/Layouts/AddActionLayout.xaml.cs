/*
 * Code-behind for an add-action control that carries two bindable values, the action's text and
 * the command to run. A parent view can supply both through binding.
 */
using Telerik.Windows.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

#nullable enable

namespace LordaLin.Imms.Wpf.View.Layouts;

public sealed partial class AddActionLayout : UserControl
{
    /// <summary>
    /// No default metadata is given, so ActionText stays null until it is set or bound.
    /// </summary>
    public static readonly DependencyProperty ActionTextProperty = DependencyProperty.Register(nameof(ActionText), typeof(string), typeof(AddActionLayout));

    public string? ActionText
    {
        get => (string?)GetValue(ActionTextProperty);
        set => SetValue(ActionTextProperty, value);
    }

    /// <summary>
    /// Registered as ActionCommand, the name XAML and bindings must use, even though the field is
    /// called CommandProperty.
    /// </summary>
    public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(nameof(ActionCommand), typeof(ICommand), typeof(AddActionLayout));

    public ICommand? ActionCommand
    {
        get => (ICommand?)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public AddActionLayout()
    {
        this.InitializeComponent();
    }
}
