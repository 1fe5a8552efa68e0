// Stand-in for Telerik's RadTabControl: a WPF TabControl whose SelectionChanged carries RadSelectionChangedEventArgs.
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls;

public class RadTabControl : TabControl
{
    public new event RadSelectionChangedEventHandler? SelectionChanged;

    protected override void OnSelectionChanged(SelectionChangedEventArgs e)
    {
        base.OnSelectionChanged(e);
        // Selection changes bubbling up from content (lists inside a tab) are not the tab control's own.
        if (ReferenceEquals(e.OriginalSource, this))
            SelectionChanged?.Invoke(this, new RadSelectionChangedEventArgs(e.RoutedEvent, e.RemovedItems, e.AddedItems));
    }

    protected override DependencyObject GetContainerForItemOverride() => new RadTabItem();

    protected override bool IsItemItsOwnContainerOverride(object item) => item is TabItem;
}
