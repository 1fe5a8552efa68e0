// Stand-in for Telerik's TouchManager: Telerik's gesture engine is not rebuilt; handlers are kept per element but no gestures are recognised (mouse input still works).
using System.Windows;

namespace Telerik.Windows.Input.Touch;

public static class TouchManager
{
    private static readonly DependencyProperty HandlersProperty =
        DependencyProperty.RegisterAttached("Handlers", typeof(Dictionary<string, Delegate>), typeof(TouchManager));

    public static readonly DependencyProperty ScrollViewerSwipeModeProperty =
        DependencyProperty.RegisterAttached("ScrollViewerSwipeMode", typeof(ScrollViewerSwipeMode), typeof(TouchManager), new PropertyMetadata(ScrollViewerSwipeMode.Self));

    public static readonly DependencyProperty ShouldSuspendMousePromotionProperty =
        DependencyProperty.RegisterAttached("ShouldSuspendMousePromotion", typeof(bool), typeof(TouchManager), new PropertyMetadata(false));

    public static bool IsEnabled { get; set; }

    public static double PinchStartDistance { get; set; } = 10;

    public static void SetScrollViewerSwipeMode(DependencyObject element, ScrollViewerSwipeMode value) => element.SetValue(ScrollViewerSwipeModeProperty, value);

    public static ScrollViewerSwipeMode GetScrollViewerSwipeMode(DependencyObject element) => (ScrollViewerSwipeMode)element.GetValue(ScrollViewerSwipeModeProperty);

    public static void SetShouldSuspendMousePromotion(DependencyObject element, bool value) => element.SetValue(ShouldSuspendMousePromotionProperty, value);

    public static bool GetShouldSuspendMousePromotion(DependencyObject element) => (bool)element.GetValue(ShouldSuspendMousePromotionProperty);

    public static void AddTapEventHandler(UIElement element, EventHandler<TapEventArgs> handler, bool handledEventsToo = false) => Add(element, "Tap", handler);
    public static void RemoveTapEventHandler(UIElement element, EventHandler<TapEventArgs> handler) => Remove(element, "Tap", handler);
    public static void AddTapHoldAndReleaseEventHandler(UIElement element, EventHandler<TouchEventArgs> handler, bool handledEventsToo = false) => Add(element, "TapHoldAndRelease", handler);
    public static void RemoveTapHoldAndReleaseEventHandler(UIElement element, EventHandler<TouchEventArgs> handler) => Remove(element, "TapHoldAndRelease", handler);
    public static void AddSwipeStartedEventHandler(UIElement element, EventHandler<TouchEventArgs> handler, bool handledEventsToo = false) => Add(element, "SwipeStarted", handler);
    public static void RemoveSwipeStartedEventHandler(UIElement element, EventHandler<TouchEventArgs> handler) => Remove(element, "SwipeStarted", handler);
    public static void AddSwipeEventHandler(UIElement element, EventHandler<SwipeEventArgs> handler, bool handledEventsToo = false) => Add(element, "Swipe", handler);
    public static void RemoveSwipeEventHandler(UIElement element, EventHandler<SwipeEventArgs> handler) => Remove(element, "Swipe", handler);
    public static void AddSwipeFinishedEventHandler(UIElement element, EventHandler<TouchEventArgs> handler, bool handledEventsToo = false) => Add(element, "SwipeFinished", handler);
    public static void RemoveSwipeFinishedEventHandler(UIElement element, EventHandler<TouchEventArgs> handler) => Remove(element, "SwipeFinished", handler);
    public static void AddSwipeInertiaStartedEventHandler(UIElement element, EventHandler<Telerik.Windows.RadRoutedEventArgs> handler, bool handledEventsToo = false) => Add(element, "SwipeInertiaStarted", handler);
    public static void RemoveSwipeInertiaStartedEventHandler(UIElement element, EventHandler<Telerik.Windows.RadRoutedEventArgs> handler) => Remove(element, "SwipeInertiaStarted", handler);
    public static void AddSwipeInertiaEventHandler(UIElement element, EventHandler<SwipeInertiaEventArgs> handler, bool handledEventsToo = false) => Add(element, "SwipeInertia", handler);
    public static void RemoveSwipeInertiaEventHandler(UIElement element, EventHandler<SwipeInertiaEventArgs> handler) => Remove(element, "SwipeInertia", handler);
    public static void AddPinchStartedEventHandler(UIElement element, EventHandler<PinchEventArgs> handler, bool handledEventsToo = false) => Add(element, "PinchStarted", handler);
    public static void RemovePinchStartedEventHandler(UIElement element, EventHandler<PinchEventArgs> handler) => Remove(element, "PinchStarted", handler);
    public static void AddPinchEventHandler(UIElement element, EventHandler<PinchEventArgs> handler, bool handledEventsToo = false) => Add(element, "Pinch", handler);
    public static void RemovePinchEventHandler(UIElement element, EventHandler<PinchEventArgs> handler) => Remove(element, "Pinch", handler);
    public static void AddTouchDownEventHandler(UIElement element, EventHandler<TouchEventArgs> handler, bool handledEventsToo = false) => Add(element, "TouchDown", handler);
    public static void RemoveTouchDownEventHandler(UIElement element, EventHandler<TouchEventArgs> handler) => Remove(element, "TouchDown", handler);
    public static void AddTouchMoveEventHandler(UIElement element, EventHandler<TouchEventArgs> handler, bool handledEventsToo = false) => Add(element, "TouchMove", handler);
    public static void RemoveTouchMoveEventHandler(UIElement element, EventHandler<TouchEventArgs> handler) => Remove(element, "TouchMove", handler);
    public static void AddTouchUpEventHandler(UIElement element, EventHandler<TouchEventArgs> handler, bool handledEventsToo = false) => Add(element, "TouchUp", handler);
    public static void RemoveTouchUpEventHandler(UIElement element, EventHandler<TouchEventArgs> handler) => Remove(element, "TouchUp", handler);

    private static void Add(UIElement element, string gesture, Delegate handler)
    {
        if (element.GetValue(HandlersProperty) is not Dictionary<string, Delegate> handlers)
            element.SetValue(HandlersProperty, handlers = new Dictionary<string, Delegate>());
        handlers[gesture] = Delegate.Combine(handlers.GetValueOrDefault(gesture), handler)!;
    }

    private static void Remove(UIElement element, string gesture, Delegate handler)
    {
        if (element.GetValue(HandlersProperty) is Dictionary<string, Delegate> handlers && handlers.TryGetValue(gesture, out var current))
        {
            var rest = Delegate.Remove(current, handler);
            if (rest == null)
                handlers.Remove(gesture);
            else
                handlers[gesture] = rest;
        }
    }
}
