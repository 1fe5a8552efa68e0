/*
 * Chip button that shows a title and an optional message and forwards its click to the inner
 * button.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View.Layouts;

public sealed partial class AuthenticationProviderChipLayout : UserControl
{
    public event RoutedEventHandler Click
    {
        add => ChipButton.Click += value;
        remove => ChipButton.Click -= value;
    }

    public AuthenticationProviderChipLayout()
    {
        InitializeComponent();
    }

    public void Configure(string title, string message)
    {
        // Blank or whitespace-only input becomes empty; for example, a title of "  " shows
        // nothing.
        string safeTitle = string.IsNullOrWhiteSpace(title) ? string.Empty : title;
        string safeMessage = string.IsNullOrWhiteSpace(message) ? string.Empty : message;

        TitleTextBlock.Text = safeTitle;
        MessageTextBlock.Text = safeMessage;
        // A blank message collapses its row, so a title-only chip takes no extra space.
        MessageTextBlock.Visibility = string.IsNullOrWhiteSpace(safeMessage)
            ? Visibility.Collapsed
            : Visibility.Visible;
    }
}
