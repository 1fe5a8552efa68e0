/*
 * Helpers that reach into a RadTabControl's visual tree. One shows or collapses the child named
 * HeaderDockedElement. The other makes the RadDockPanel that holds the tab strip's ScrollViewer
 * lay itself out again.
 */
using Telerik.Windows.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace LordaLin.Imms.Wpf.Extensions;

public static class RadTabControlExtensions
{
    public static void UpdateHeaderElementVisibility(this RadTabControl tabControl, bool show)
    {
        if (tabControl == null)
            throw new ArgumentNullException(nameof(tabControl));

        // Does nothing if no element with that name exists among the children.
        var element = tabControl.ChildrenOfType<FrameworkElement>()
            .FirstOrDefault(it => it.Name == "HeaderDockedElement");

        if (element != null)
            element.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
    }

    public static void UpdateTabStripMeasure(this RadTabControl tabControl)
    {
        if (tabControl == null)
            throw new ArgumentNullException(nameof(tabControl));

        var parent = tabControl.ChildrenOfType<ScrollViewer>().FirstOrDefault()?.Parent;
        if (parent is RadDockPanel panel)
        {
            // Deferred through the dispatcher so the layout update runs after the work now in
            // progress.
            tabControl.Dispatcher.BeginInvoke(new Action(() =>
            {
                panel.UpdateLayout();
                panel.InvalidateMeasure();
            }));
        }
    }
}
