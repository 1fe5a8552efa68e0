// Stand-in for Telerik's RadRoutedEventArgs: routed event data of Telerik events.
using System.Windows;

namespace Telerik.Windows;

public class RadRoutedEventArgs : RoutedEventArgs
{
    public RadRoutedEventArgs()
    {
    }

    public RadRoutedEventArgs(RoutedEvent routedEvent, object? source = null)
        : base(routedEvent, source)
    {
    }
}
