using System.Linq;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Input.Touch;

namespace LordaLin.Imms.Wpf.Utilities;

/// <summary>
/// Makes RadTabControl usable by touch: tap selects a tab, and swipe moves between tabs.
/// </summary>
internal static class RadTabControlTouchHelper
{
    /// <summary>
    /// Registers touch events to RadTabItem elements within a RadTabControl.
    /// RadTabItems consume touch events before they can bubble to parent UserControls,
    /// so each TabItem is registered for Touch Tap Events and selected on tap.
    /// </summary>
    public static void RegisterTouchEvents(this RadTabControl tabControl)
    {
        ArgumentNullException.ThrowIfNull(tabControl);

        // Every item must be a RadTabItem, since data-bound items cannot take the tap handler.
        foreach (var item in tabControl.Items)
        {
            if (item is not RadTabItem tabItem)
                throw new InvalidOperationException($"{nameof(tabItem)}");
            
            tabItem.RegisterTouchEvents();
        }
    }

    public static void UnregisterTouchEvents(this RadTabControl tabControl)
    {
        ArgumentNullException.ThrowIfNull(tabControl);

        // The explicit cast throws InvalidCastException for non-RadTabItem items, so the null
        // check covers only null entries.
        foreach (RadTabItem tabItem in tabControl.Items)
        {
            if (tabItem == null)
                continue;

            tabItem.UnregisterTouchEvents();
        }
    }

    /// <summary>
    /// Registrs a single Touch Tap EventHandler because TabItems ignore bound MouseDown events.
    /// </summary>
    static void RegisterTouchEvents(this RadTabItem tabItem)
    {
        ArgumentNullException.ThrowIfNull(tabItem);

        TouchManager.AddTapEventHandler(tabItem, OnRadTabItemTap);
    }
    
    /// <summary>
    /// Removes the Touch Tap EventHandler from the TabItem.
    /// </summary>
    /// <exception cref="ArgumentNullException"></exception>
    static void UnregisterTouchEvents(this RadTabItem tabItem)
    {
        ArgumentNullException.ThrowIfNull(tabItem);

        TouchManager.RemoveTapEventHandler(tabItem, OnRadTabItemTap);
    }
    
    /// <summary>
    /// Handles the Touch Tap event and manually selects the TabItem to then display its content.
    /// </summary>
    static void OnRadTabItemTap(object? sender, TapEventArgs args)
    {
        if (sender is not RadTabItem radTabItem)
            return;

        radTabItem.IsSelected = true;
        args.Handled = true;
    }

    /// <summary>
    /// Enables swiping between Tabs on Touch capable displays.
    /// </summary>
    public static void EnableSwipe(this RadTabControl tabControl)
    {
        ArgumentNullException.ThrowIfNull(tabControl);

        // The first ScrollViewer in the template becomes the swipe surface. Without one, swipe
        // stays off.
        ScrollViewer? scrollViewer = tabControl
            .ChildrenOfType<ScrollViewer>(true)
            .FirstOrDefault();

        if (scrollViewer is null)
            return;

        // Parent mode hands swipes to the parent, and the tabs are disabled during a swipe so a
        // swipe is not taken as a tap.
        TouchManager.SetScrollViewerSwipeMode(scrollViewer, ScrollViewerSwipeMode.Parent);
        TouchManager.AddSwipeStartedEventHandler(scrollViewer, (sender, args) =>
        {
            tabControl.UpdateTabItemsState(false);
        });
        TouchManager.AddSwipeFinishedEventHandler(scrollViewer, (sender, args) =>
        {
            tabControl.UpdateTabItemsState(true);
        });
    }

    static void UpdateTabItemsState(this RadTabControl tabControl, bool enable)
    {
        foreach (RadTabItem item in tabControl.ChildrenOfType<RadTabItem>(true))
            item.IsEnabled = enable;
    }
}
