/*
 * Relays selection changes from the recent screen list templates to the nearest
 * RecentScreenListView ancestor.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View.Styles;

public partial class RecentScreenListViewTemplates : ResourceDictionary
{
    private void OnItemSelect(object sender, SelectionChangedEventArgs e)
    {
        if (sender is not DependencyObject element)
            return;

        // When no ancestor list view is found, the selection change is dropped without error.
        element.ParentOfType<RecentScreenListView>()?.OnItemSelect(e);
    }
}
