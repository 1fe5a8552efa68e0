// Stand-in for Telerik's WindowClosedEventArgs: how a RadWindow was closed.
using System.Windows;

namespace Telerik.Windows.Controls;

public class WindowClosedEventArgs : RoutedEventArgs
{
    public bool? DialogResult { get; set; }

    public string? PromptResult { get; set; }
}
