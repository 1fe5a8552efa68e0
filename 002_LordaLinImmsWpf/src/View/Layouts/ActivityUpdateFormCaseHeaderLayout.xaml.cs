/*
 * Code-behind for a case header control; its only addition is a bindable ActionCommand property,
 * so a parent view can pass a command into it through binding.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LordaLin.Imms.Wpf.View.Layouts;

public partial class ActivityUpdateFormCaseHeaderLayout : UserControl
{
    /// <summary>
    /// The field is named CommandProperty but registers the name ActionCommand, and bindings must
    /// use the registered name.
    /// </summary>
    public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(nameof(ActionCommand), typeof(ICommand), typeof(ActivityUpdateFormCaseHeaderLayout));

    public ICommand? ActionCommand
    {
        get => (ICommand?)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public ActivityUpdateFormCaseHeaderLayout()
    {
        InitializeComponent();
    }
}
