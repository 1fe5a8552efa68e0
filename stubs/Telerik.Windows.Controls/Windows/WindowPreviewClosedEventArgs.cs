// Stand-in for Telerik's WindowPreviewClosedEventArgs: lets a RadWindow's close be cancelled.
using System.Windows;

namespace Telerik.Windows.Controls;

public class WindowPreviewClosedEventArgs : RoutedEventArgs
{
    public bool? Cancel { get; set; }

    public bool? DialogResult { get; set; }
}
