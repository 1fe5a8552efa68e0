/*
 * Code-behind for a work ticket header control whose only addition is a bindable ActionCommand
 * property that a parent view can bind a command into.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LordaLin.Imms.Wpf.View.Layouts;

public partial class ActivityUpdateFormWorkTicketHeaderLayout : UserControl
{
    /// <summary>
    /// Registered under the name ActionCommand with no default value, so ActionCommand reads null
    /// until something sets or binds it.
    /// </summary>
    public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(nameof(ActionCommand), typeof(ICommand), typeof(ActivityUpdateFormWorkTicketHeaderLayout));

    public ICommand? ActionCommand
    {
        get => (ICommand?)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public ActivityUpdateFormWorkTicketHeaderLayout()
    {
        InitializeComponent();
    }
}
