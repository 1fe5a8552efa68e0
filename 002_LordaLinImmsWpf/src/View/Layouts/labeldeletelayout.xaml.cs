/*
 * Header line with a delete button whose Click event goes straight to the inner button, plus an
 * error line shown only when an error text is given.
 */
using System.Windows;
using System.Windows.Controls;

namespace LordaLin.Imms.Wpf.View.Layouts;

public partial class LabelDeleteLayout : UserControl
{
    public event RoutedEventHandler Click
    {
        add => DeleteButton.Click += value;
        remove => DeleteButton.Click -= value;
    }

    public LabelDeleteLayout() { InitializeComponent(); }

    public LabelDeleteLayout(string header, string error = null)
    {
        InitializeComponent();
        LabelHeader.Text = header;
        // Whitespace-only error text counts as none and keeps the line collapsed.
        if (!string.IsNullOrWhiteSpace(error))
        {
            ErrorLabel.Text = error;
            ErrorLabel.Visibility = Visibility.Visible;
        }
        else { ErrorLabel.Visibility = Visibility.Collapsed; }
    }
}
