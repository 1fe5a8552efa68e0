// Stand-in for Telerik's DialogParameters: what RadWindow.Alert/Confirm show.
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls;

public class DialogParameters
{
    public object? Header { get; set; }

    public object? Content { get; set; }

    public object? OkButtonContent { get; set; }

    public object? CancelButtonContent { get; set; }

    public ContentControl? Owner { get; set; }

    public WindowStartupLocation DialogStartupLocation { get; set; } = WindowStartupLocation.CenterOwner;

    public EventHandler<WindowClosedEventArgs>? Closed { get; set; }
}
