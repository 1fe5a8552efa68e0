/*
 * Attaches behaviour to the ScrollViewer inside an ItemsControl. One helper loads more items once
 * the user scrolls past 80% of the scrollable height. The other restores a saved vertical offset
 * and reports each later offset change. Both wait for the control to load, because the
 * ScrollViewer is found in the control's visual children. If none is found, both do nothing.
 */
using LordaLin.Imms.Utilities;
using Telerik.Windows.Controls;
using System.Windows;
using System.Windows.Controls;

namespace LordaLin.Imms.Wpf.Extensions;

public static class ItemsControlExtensions
{
    public static void ConfigureInfiniteScroll(this ItemsControl itemsControl, IInfiniteScrollLoader loader)
    {
        ArgumentNullException.ThrowIfNull(itemsControl, nameof(itemsControl));
        ArgumentNullException.ThrowIfNull(loader, nameof(loader));

        itemsControl.OnElementLoaded(() =>
        {
            var scrollViewer = itemsControl.GetScrollViewer();

            if (scrollViewer == null)
                return;

            scrollViewer.ScrollChanged += (_, _) =>
            {
                // Example: an offset of 850 with a scrollable height of 1000 gives 0.85 > 0.8,
                // which starts a load. The IsLoadingMore check stops a second load from starting
                // while one runs.
                if (loader.CanLoadMore && !loader.IsLoadingMore && (scrollViewer.VerticalOffset / scrollViewer.ScrollableHeight) > PercentageThreshold)
                    LordaLin.Imms.Utilities.TaskExtensions.RunAndForget(loader.LoadMoreAsync());
            };
        });
    }

    public static void ConfigureScrollViewer(this ItemsControl itemsControl, int initialVerticalOffset, Action<int> onScrollChangedCallback)
    {
        ArgumentNullException.ThrowIfNull(itemsControl, nameof(itemsControl));

        itemsControl.OnElementLoaded(() =>
        {
            var scrollViewer = itemsControl.GetScrollViewer();

            if (scrollViewer == null)
                return;

            // The saved offset is applied once the ScrollViewer is found, and the subscription is
            // added after it.
            scrollViewer.ScrollToVerticalOffset(initialVerticalOffset);
            scrollViewer.ScrollChanged += (_, args) =>
            {
                // The offset is truncated to whole units before it is reported, and the callback
                // may be null.
                onScrollChangedCallback?.Invoke((int)args.VerticalOffset);
            };
        });
    }

    private static ScrollViewer? GetScrollViewer(this ItemsControl itemsControl) => itemsControl.FindChildByType<ScrollViewer>();

    private static void OnElementLoaded(this FrameworkElement el, Action action)
    {
        // An already-loaded element runs the action at once. Otherwise the handler removes itself
        // so the action runs only once.
        if (el.IsLoaded)
        {
            action();
            return;
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            el.Loaded -= OnLoaded;
            action();
        }

        el.Loaded += OnLoaded;
    }

    /// <summary>
    /// The fraction of scrollable height past which more items are requested.
    /// </summary>
    private const double PercentageThreshold = 0.8;
}
