/*
 * Forwards a selection change from inside the templates to the nearest
 * RecentActivityUserPickerList ancestor. If none exists, nothing happens.
 */
using System.Windows;
using System.Windows.Controls;
using LordaLin.Imms.Wpf.Extensions;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View.Dialogs.Templates;

public partial class RecentActivityUserPickerListTemplates
{
    private void OnItemSelect(object sender, SelectionChangedEventArgs e)
    {
        if (sender is not DependencyObject d) return;
        d.ParentOfType<RecentActivityUserPickerList>()
            ?.OnItemSelect(e);
    }
}
