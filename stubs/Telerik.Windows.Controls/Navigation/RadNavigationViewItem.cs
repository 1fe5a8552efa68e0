// Stand-in for Telerik's RadNavigationViewItem: an item of the navigation pane.
using System.Windows.Controls;

namespace Telerik.Windows.Controls;

public class RadNavigationViewItem : ListBoxItem
{
}
