/*
 * Code-behind for a task header control that adds only a bindable ActionCommand dependency
 * property, letting the containing view supply the command through binding.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;

#nullable enable

namespace LordaLin.Imms.Wpf.View.Layouts;

public partial class ActivityUpdateFormTaskHeaderLayout : UserControl
{
    /// <summary>
    /// The registered name is ActionCommand, not the field's name, so XAML and bindings refer to
    /// ActionCommand.
    /// </summary>
    public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(nameof(ActionCommand), typeof(ICommand), typeof(ActivityUpdateFormTaskHeaderLayout));

    public ICommand? ActionCommand
    {
        get => (ICommand?)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public ActivityUpdateFormTaskHeaderLayout()
    {
        this.InitializeComponent();
    }
}
