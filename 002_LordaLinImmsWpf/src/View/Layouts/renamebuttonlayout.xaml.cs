/*
 * Rename button whose Click event goes to the inner RenameButton, and which exposes a bindable
 * RenameCommand property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LordaLin.Imms.Wpf.View.Layouts;

public sealed partial class RenameButtonLayout : UserControl
{
    /// <summary>
    /// Registered under the name RenameCommand, matching the property, even though the field is
    /// named CommandProperty.
    /// </summary>
    public static readonly DependencyProperty CommandProperty =
        DependencyProperty.Register("RenameCommand", typeof(ICommand), typeof(RenameButtonLayout));

    public event RoutedEventHandler Click
    {
        add => RenameButton.Click += value;
        remove => RenameButton.Click -= value;
    }

    public ICommand RenameCommand
    {
        get => (ICommand)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public RenameButtonLayout()
    {
        InitializeComponent();
    }
}
