// Stand-in for Telerik's RadSelectionChangedEventArgs: selection change data of Telerik selectors.
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls;

public class RadSelectionChangedEventArgs : SelectionChangedEventArgs
{
    public RadSelectionChangedEventArgs(RoutedEvent routedEvent, IList removedItems, IList addedItems)
        : base(routedEvent, removedItems, addedItems)
    {
    }
}
