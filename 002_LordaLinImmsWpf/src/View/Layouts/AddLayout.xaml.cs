/*
 * Forwards the inner add and add-current-user buttons' Click events, so subscribers attach
 * straight to those buttons, and lets callers relabel the add button.
 */
using System.Windows;
using System.Windows.Controls;

namespace LordaLin.Imms.Wpf.View.Layouts;

public sealed partial class AddLayout : UserControl
{

    public event RoutedEventHandler AddClick
    {
        add => AddButton.Click += value;
        remove => AddButton.Click -= value;
    }

    public event RoutedEventHandler AddCurrentUserClick
    {
        add => AddCurrentUser.Click += value;
        remove => AddCurrentUser.Click -= value;
    }
    public AddLayout()
    {
        InitializeComponent();
    }

    public void SetAddButtonLabel(string labelText)
    {
        AddButton.Label.Content = labelText;
    }
}
