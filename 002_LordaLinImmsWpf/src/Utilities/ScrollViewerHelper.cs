/*
 * Turns off hit testing on the RadButtons among a scroll viewer's logical children while a touch
 * swipe is in progress, and turns it back on when the swipe finishes, so the buttons receive no
 * input during the swipe. Enable and Disable add and remove the same two static handlers.
 */
using System.Linq;
using System.Windows.Controls;
using LordaLin.Imms.Utilities;
using Telerik.Windows.Controls;
using Telerik.Windows.Input.Touch;
using TouchEventArgs = Telerik.Windows.Input.Touch.TouchEventArgs;

namespace LordaLin.Imms.Wpf.Utilities;

public static class ScrollViewerHelper
{
	public static void EnableContentHitTestHandling(this ScrollViewer scrollViewer)
	{
		TouchManager.AddSwipeStartedEventHandler(scrollViewer, OnSwipeStarted, false);
		TouchManager.AddSwipeFinishedEventHandler(scrollViewer, OnSwipeFinished, false);
	}

	public static void DisableContentHitTestHandling(this ScrollViewer scrollViewer)
	{
		TouchManager.RemoveSwipeStartedEventHandler(scrollViewer, OnSwipeStarted);
		TouchManager.RemoveSwipeFinishedEventHandler(scrollViewer, OnSwipeFinished);
	}

	private static void OnSwipeStarted(object? sender, TouchEventArgs args)
	{
		UpdateContentHitTestVisibility(sender as ScrollViewer, false);
	}

	private static void OnSwipeFinished(object? sender, TouchEventArgs args)
	{
		UpdateContentHitTestVisibility(sender as ScrollViewer, true);
	}

	private static void UpdateContentHitTestVisibility(ScrollViewer? scrollViewer, bool enable)
	{
		// The handlers pass the sender on as a ScrollViewer, so a swipe raised by any other
		// element type throws here.
		if(scrollViewer is null) throw new ArgumentNullException(nameof(scrollViewer));

		var buttons = scrollViewer.LogicalChildrenOfType<RadButton>().ToList();
		if(!buttons.Any()) return;

		buttons.ForAll(it => it.IsHitTestVisible = enable);
	}
}
