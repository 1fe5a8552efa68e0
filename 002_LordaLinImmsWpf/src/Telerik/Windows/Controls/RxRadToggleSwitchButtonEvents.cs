/*
 * Exposes the events of one RadToggleSwitchButton as Rx observable sequences, so callers can
 * compose them with LINQ operators instead of attaching handlers by hand. Every property follows
 * the same pattern: its getter returns a cold observable from Observable.Create, and nothing
 * touches the control until someone subscribes. On each subscription a fresh handler is created
 * and attached to the matching event of the stored control, and it forwards only the event args to
 * the observer. Disposing the subscription detaches that same handler. No property ever calls
 * OnCompleted or OnError, so a subscription lasts until it is disposed. The only shared state is
 * the control reference set by the constructor.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
  /// <summary>
  /// Holds no subscriptions of its own and is not disposable, so each subscriber owns and must
  /// dispose what Subscribe returns. While a subscription is alive, the control's event list
  /// references the handler, and the handler references the observer. The control therefore keeps
  /// the observer reachable until the subscription is disposed.
  /// </summary>
  internal class RxRadToggleSwitchButtonEvents
  {
    /// <summary>
    /// The control that every stream attaches to. It is read inside the Create lambdas, which means
    /// at subscription time, not when a property is read. Because the field is readonly, all
    /// streams of one instance target the same control.
    /// </summary>
    private readonly RadToggleSwitchButton _data;

    /// <summary>
    /// Does not check for null. The property getters only build observables and never dereference
    /// the control. A null argument therefore goes unnoticed until the first Subscribe, where the
    /// += on a null reference throws NullReferenceException.
    /// </summary>
    public RxRadToggleSwitchButtonEvents(RadToggleSwitchButton data)
    {
      _data = data;
    }

    /// <summary>
    /// Each read of a property builds a new observable, but the instances are interchangeable.
    /// Reading the property twice and subscribing to each result behaves the same as subscribing
    /// twice to one result, so caching the returned value is optional.
    /// </summary>
    public IObservable<RoutedEventArgs> GotFocus => Observable.Create<RoutedEventArgs>((obs) =>
    {
      // Created inside the subscribe lambda, so each subscription gets its own delegate. The
      // sender argument is dropped; a subscriber that needs the element can use the control given
      // to the constructor. OnNext runs synchronously on the thread raising the event, before the
      // event's later handlers run.
      RoutedEventHandler handler = (sender, e) => obs.OnNext(e);
      // The handler is attached here, during Subscribe, not when the property is read. With two
      // subscriptions, two separate handlers are attached, so one focus change produces one OnNext
      // on each observer, two calls in total.
      _data.GotFocus += handler;
      // -= removes only a delegate equal to one that was added, so it has to use the captured
      // handler; removing a newly written lambda would leave this one attached. Rx runs the
      // Disposable.Create action at most once, so disposing a subscription twice does not try to
      // detach twice.
      return Disposable.Create(() => _data.GotFocus -= handler);
    });
    /// <summary>
    /// GotFocus and LostFocus are bubbling routed events. A focus change on a descendant of the
    /// control therefore also arrives here, and e.OriginalSource tells which element actually
    /// gained or lost focus.
    /// </summary>
    public IObservable<RoutedEventArgs> LostFocus => Observable.Create<RoutedEventArgs>((obs) =>
    {
      RoutedEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.LostFocus += handler;
      return Disposable.Create(() => _data.LostFocus -= handler);
    });
    /// <summary>
    /// WPF raises the drag-and-drop events only on elements whose AllowDrop is true. This stream
    /// and the other drag streams stay silent unless AllowDrop is set on the control.
    /// </summary>
    public IObservable<DragEventArgs> DragEnter => Observable.Create<DragEventArgs>((obs) =>
    {
      DragEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.DragEnter += handler;
      return Disposable.Create(() => _data.DragEnter -= handler);
    });
    public IObservable<DragEventArgs> DragLeave => Observable.Create<DragEventArgs>((obs) =>
    {
      DragEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.DragLeave += handler;
      return Disposable.Create(() => _data.DragLeave -= handler);
    });
    /// <summary>
    /// The args are passed by reference, so a subscriber can set e.Effects or e.Handled to steer
    /// the drop cursor. The write only counts while OnNext is running. A subscriber that first
    /// moves to another scheduler changes the args after WPF has already read them.
    /// </summary>
    public IObservable<DragEventArgs> DragOver => Observable.Create<DragEventArgs>((obs) =>
    {
      DragEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.DragOver += handler;
      return Disposable.Create(() => _data.DragOver -= handler);
    });
    public IObservable<DragEventArgs> Drop => Observable.Create<DragEventArgs>((obs) =>
    {
      DragEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.Drop += handler;
      return Disposable.Create(() => _data.Drop -= handler);
    });
    /// <summary>
    /// Unlike the routed streams, property-change events have no Handled flag and no route, so
    /// every subscriber sees every change. DependencyPropertyChangedEventArgs is a struct, so each
    /// observer receives its own copy holding OldValue and NewValue as object.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> FocusableChanged => Observable.Create<DependencyPropertyChangedEventArgs>((obs) =>
    {
      DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.FocusableChanged += handler;
      return Disposable.Create(() => _data.FocusableChanged -= handler);
    });
    /// <summary>
    /// A subscriber can switch the drag cursor by setting e.UseDefaultCursors. As with other
    /// writable args, the write only counts if it is made inside OnNext, before the handler
    /// returns.
    /// </summary>
    public IObservable<System.Windows.GiveFeedbackEventArgs> GiveFeedback => Observable.Create<System.Windows.GiveFeedbackEventArgs>((obs) =>
    {
      System.Windows.GiveFeedbackEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.GiveFeedback += handler;
      return Disposable.Create(() => _data.GiveFeedback -= handler);
    });
    /// <summary>
    /// KeyboardFocusChangedEventArgs carries OldFocus and NewFocus. One subscription can therefore
    /// tell where focus came from without keeping state between events.
    /// </summary>
    public IObservable<System.Windows.Input.KeyboardFocusChangedEventArgs> GotKeyboardFocus => Observable.Create<System.Windows.Input.KeyboardFocusChangedEventArgs>((obs) =>
    {
      System.Windows.Input.KeyboardFocusChangedEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.GotKeyboardFocus += handler;
      return Disposable.Create(() => _data.GotKeyboardFocus -= handler);
    });
    /// <summary>
    /// The capture streams report changes of capture only. To know whether the control currently
    /// holds capture, read its IsMouseCaptured property or subscribe to IsMouseCapturedChanged
    /// further down.
    /// </summary>
    public IObservable<System.Windows.Input.MouseEventArgs> GotMouseCapture => Observable.Create<System.Windows.Input.MouseEventArgs>((obs) =>
    {
      System.Windows.Input.MouseEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.GotMouseCapture += handler;
      return Disposable.Create(() => _data.GotMouseCapture -= handler);
    });
    public IObservable<System.Windows.Input.StylusEventArgs> GotStylusCapture => Observable.Create<System.Windows.Input.StylusEventArgs>((obs) =>
    {
      System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.GotStylusCapture += handler;
      return Disposable.Create(() => _data.GotStylusCapture -= handler);
    });
    /// <summary>
    /// Touch events use the generic EventHandler&lt;TouchEventArgs&gt; delegate rather than a
    /// dedicated handler type, which is why the local is declared that way. They are still routed,
    /// and e.TouchDevice identifies the touch point so that simultaneous touches can be told apart.
    /// </summary>
    public IObservable<System.Windows.Input.TouchEventArgs> GotTouchCapture => Observable.Create<System.Windows.Input.TouchEventArgs>((obs) =>
    {
      EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
      _data.GotTouchCapture += handler;
      return Disposable.Create(() => _data.GotTouchCapture -= handler);
    });
    /// <summary>
    /// e.NewValue is a boxed bool here, so a subscriber typically writes Select(e =&gt;
    /// (bool)e.NewValue). For example, a change from enabled to disabled arrives as OldValue true
    /// and NewValue false.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsEnabledChanged => Observable.Create<DependencyPropertyChangedEventArgs>((obs) =>
    {
      DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.IsEnabledChanged += handler;
      return Disposable.Create(() => _data.IsEnabledChanged -= handler);
    });
    public IObservable<DependencyPropertyChangedEventArgs> IsHitTestVisibleChanged => Observable.Create<DependencyPropertyChangedEventArgs>((obs) =>
    {
      DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.IsHitTestVisibleChanged += handler;
      return Disposable.Create(() => _data.IsHitTestVisibleChanged -= handler);
    });
    public IObservable<DependencyPropertyChangedEventArgs> IsKeyboardFocusedChanged => Observable.Create<DependencyPropertyChangedEventArgs>((obs) =>
    {
      DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.IsKeyboardFocusedChanged += handler;
      return Disposable.Create(() => _data.IsKeyboardFocusedChanged -= handler);
    });
    public IObservable<DependencyPropertyChangedEventArgs> IsKeyboardFocusWithinChanged => Observable.Create<DependencyPropertyChangedEventArgs>((obs) =>
    {
      DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.IsKeyboardFocusWithinChanged += handler;
      return Disposable.Create(() => _data.IsKeyboardFocusWithinChanged -= handler);
    });
    public IObservable<DependencyPropertyChangedEventArgs> IsMouseCapturedChanged => Observable.Create<DependencyPropertyChangedEventArgs>((obs) =>
    {
      DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.IsMouseCapturedChanged += handler;
      return Disposable.Create(() => _data.IsMouseCapturedChanged -= handler);
    });
    public IObservable<DependencyPropertyChangedEventArgs> IsMouseCaptureWithinChanged => Observable.Create<DependencyPropertyChangedEventArgs>((obs) =>
    {
      DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.IsMouseCaptureWithinChanged += handler;
      return Disposable.Create(() => _data.IsMouseCaptureWithinChanged -= handler);
    });
    /// <summary>
    /// IsMouseDirectlyOver is true only while the pointer is over the control itself and not over
    /// one of its children. This differs from IsMouseOver, which includes children.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsMouseDirectlyOverChanged => Observable.Create<DependencyPropertyChangedEventArgs>((obs) =>
    {
      DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.IsMouseDirectlyOverChanged += handler;
      return Disposable.Create(() => _data.IsMouseDirectlyOverChanged -= handler);
    });
    public IObservable<DependencyPropertyChangedEventArgs> IsStylusCapturedChanged => Observable.Create<DependencyPropertyChangedEventArgs>((obs) =>
    {
      DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.IsStylusCapturedChanged += handler;
      return Disposable.Create(() => _data.IsStylusCapturedChanged -= handler);
    });
    public IObservable<DependencyPropertyChangedEventArgs> IsStylusCaptureWithinChanged => Observable.Create<DependencyPropertyChangedEventArgs>((obs) =>
    {
      DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.IsStylusCaptureWithinChanged += handler;
      return Disposable.Create(() => _data.IsStylusCaptureWithinChanged -= handler);
    });
    public IObservable<DependencyPropertyChangedEventArgs> IsStylusDirectlyOverChanged => Observable.Create<DependencyPropertyChangedEventArgs>((obs) =>
    {
      DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.IsStylusDirectlyOverChanged += handler;
      return Disposable.Create(() => _data.IsStylusDirectlyOverChanged -= handler);
    });
    /// <summary>
    /// IsVisible also turns false when an ancestor is collapsed or the control leaves the visual
    /// tree, not only when the control's own Visibility changes.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsVisibleChanged => Observable.Create<DependencyPropertyChangedEventArgs>((obs) =>
    {
      DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.IsVisibleChanged += handler;
      return Disposable.Create(() => _data.IsVisibleChanged -= handler);
    });
    /// <summary>
    /// Handlers added with += are skipped for routed events already marked Handled. Worked case: a
    /// PreviewKeyDown subscriber sets e.Handled = true for the Space key. Because the tunneling
    /// PreviewKeyDown is raised first, KeyDown subscribers here never see that key press.
    /// </summary>
    public IObservable<System.Windows.Input.KeyEventArgs> KeyDown => Observable.Create<System.Windows.Input.KeyEventArgs>((obs) =>
    {
      System.Windows.Input.KeyEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.KeyDown += handler;
      return Disposable.Create(() => _data.KeyDown -= handler);
    });
    /// <summary>
    /// e.Key reports the key. For system keys such as Alt combinations it is Key.System, and the
    /// real key is in e.SystemKey.
    /// </summary>
    public IObservable<System.Windows.Input.KeyEventArgs> KeyUp => Observable.Create<System.Windows.Input.KeyEventArgs>((obs) =>
    {
      System.Windows.Input.KeyEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.KeyUp += handler;
      return Disposable.Create(() => _data.KeyUp -= handler);
    });
    /// <summary>
    /// A plain CLR event with EventArgs rather than a routed event, so there is no Handled flag.
    /// WPF raises it after layout passes in general, not only when this control's own layout
    /// changed, so the stream can be busy. SizeChanged further down is narrower.
    /// </summary>
    public IObservable<EventArgs> LayoutUpdated => Observable.Create<EventArgs>((obs) =>
    {
      EventHandler handler = (sender, e) => obs.OnNext(e);
      _data.LayoutUpdated += handler;
      return Disposable.Create(() => _data.LayoutUpdated -= handler);
    });
    /// <summary>
    /// Pairs with GotKeyboardFocus. Both bubble, so keyboard focus leaving a child of the control
    /// is reported here as well.
    /// </summary>
    public IObservable<System.Windows.Input.KeyboardFocusChangedEventArgs> LostKeyboardFocus => Observable.Create<System.Windows.Input.KeyboardFocusChangedEventArgs>((obs) =>
    {
      System.Windows.Input.KeyboardFocusChangedEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.LostKeyboardFocus += handler;
      return Disposable.Create(() => _data.LostKeyboardFocus -= handler);
    });
    public IObservable<System.Windows.Input.MouseEventArgs> LostMouseCapture => Observable.Create<System.Windows.Input.MouseEventArgs>((obs) =>
    {
      System.Windows.Input.MouseEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.LostMouseCapture += handler;
      return Disposable.Create(() => _data.LostMouseCapture -= handler);
    });
    public IObservable<System.Windows.Input.StylusEventArgs> LostStylusCapture => Observable.Create<System.Windows.Input.StylusEventArgs>((obs) =>
    {
      System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.LostStylusCapture += handler;
      return Disposable.Create(() => _data.LostStylusCapture -= handler);
    });
    public IObservable<System.Windows.Input.TouchEventArgs> LostTouchCapture => Observable.Create<System.Windows.Input.TouchEventArgs>((obs) =>
    {
      EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
      _data.LostTouchCapture += handler;
      return Disposable.Create(() => _data.LostTouchCapture -= handler);
    });
    /// <summary>
    /// The manipulation streams stay silent unless the control's IsManipulationEnabled is true,
    /// because WPF only raises manipulation events for such elements.
    /// </summary>
    public IObservable<System.Windows.Input.ManipulationBoundaryFeedbackEventArgs> ManipulationBoundaryFeedback => Observable.Create<System.Windows.Input.ManipulationBoundaryFeedbackEventArgs>((obs) =>
    {
      EventHandler<System.Windows.Input.ManipulationBoundaryFeedbackEventArgs> handler = (sender, e) => obs.OnNext(e);
      _data.ManipulationBoundaryFeedback += handler;
      return Disposable.Create(() => _data.ManipulationBoundaryFeedback -= handler);
    });
    public IObservable<System.Windows.Input.ManipulationCompletedEventArgs> ManipulationCompleted => Observable.Create<System.Windows.Input.ManipulationCompletedEventArgs>((obs) =>
    {
      EventHandler<System.Windows.Input.ManipulationCompletedEventArgs> handler = (sender, e) => obs.OnNext(e);
      _data.ManipulationCompleted += handler;
      return Disposable.Create(() => _data.ManipulationCompleted -= handler);
    });
    public IObservable<System.Windows.Input.ManipulationDeltaEventArgs> ManipulationDelta => Observable.Create<System.Windows.Input.ManipulationDeltaEventArgs>((obs) =>
    {
      EventHandler<System.Windows.Input.ManipulationDeltaEventArgs> handler = (sender, e) => obs.OnNext(e);
      _data.ManipulationDelta += handler;
      return Disposable.Create(() => _data.ManipulationDelta -= handler);
    });
    /// <summary>
    /// Inertia settings such as e.TranslationBehavior.DesiredDeceleration must be written inside
    /// OnNext, because they are read once the event returns.
    /// </summary>
    public IObservable<System.Windows.Input.ManipulationInertiaStartingEventArgs> ManipulationInertiaStarting => Observable.Create<System.Windows.Input.ManipulationInertiaStartingEventArgs>((obs) =>
    {
      EventHandler<System.Windows.Input.ManipulationInertiaStartingEventArgs> handler = (sender, e) => obs.OnNext(e);
      _data.ManipulationInertiaStarting += handler;
      return Disposable.Create(() => _data.ManipulationInertiaStarting -= handler);
    });
    public IObservable<System.Windows.Input.ManipulationStartedEventArgs> ManipulationStarted => Observable.Create<System.Windows.Input.ManipulationStartedEventArgs>((obs) =>
    {
      EventHandler<System.Windows.Input.ManipulationStartedEventArgs> handler = (sender, e) => obs.OnNext(e);
      _data.ManipulationStarted += handler;
      return Disposable.Create(() => _data.ManipulationStarted -= handler);
    });
    /// <summary>
    /// A subscriber can set e.ManipulationContainer and e.Mode to choose the reference element and
    /// the allowed manipulations. Again, this only works synchronously within OnNext.
    /// </summary>
    public IObservable<System.Windows.Input.ManipulationStartingEventArgs> ManipulationStarting => Observable.Create<System.Windows.Input.ManipulationStartingEventArgs>((obs) =>
    {
      EventHandler<System.Windows.Input.ManipulationStartingEventArgs> handler = (sender, e) => obs.OnNext(e);
      _data.ManipulationStarting += handler;
      return Disposable.Create(() => _data.ManipulationStarting -= handler);
    });
    /// <summary>
    /// Raised for any mouse button, and e.ChangedButton tells which one. For example, Where(e =&gt;
    /// e.ChangedButton == MouseButton.Middle) isolates a button that has no dedicated stream.
    /// </summary>
    public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseDown => Observable.Create<System.Windows.Input.MouseButtonEventArgs>((obs) =>
    {
      System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.MouseDown += handler;
      return Disposable.Create(() => _data.MouseDown -= handler);
    });
    /// <summary>
    /// MouseEnter and MouseLeave are direct events, raised on this control only and not bubbled
    /// from children. Moving the pointer from the control onto a child does not raise MouseLeave.
    /// </summary>
    public IObservable<System.Windows.Input.MouseEventArgs> MouseEnter => Observable.Create<System.Windows.Input.MouseEventArgs>((obs) =>
    {
      System.Windows.Input.MouseEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.MouseEnter += handler;
      return Disposable.Create(() => _data.MouseEnter -= handler);
    });
    public IObservable<System.Windows.Input.MouseEventArgs> MouseLeave => Observable.Create<System.Windows.Input.MouseEventArgs>((obs) =>
    {
      System.Windows.Input.MouseEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.MouseLeave += handler;
      return Disposable.Create(() => _data.MouseLeave -= handler);
    });
    /// <summary>
    /// If the control marks a left-button press as handled while processing it, this stream never
    /// receives that press. PreviewMouseLeftButtonDown is raised first and does receive it.
    /// </summary>
    public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseLeftButtonDown => Observable.Create<System.Windows.Input.MouseButtonEventArgs>((obs) =>
    {
      System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.MouseLeftButtonDown += handler;
      return Disposable.Create(() => _data.MouseLeftButtonDown -= handler);
    });
    public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseLeftButtonUp => Observable.Create<System.Windows.Input.MouseButtonEventArgs>((obs) =>
    {
      System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.MouseLeftButtonUp += handler;
      return Disposable.Create(() => _data.MouseLeftButtonUp -= handler);
    });
    /// <summary>
    /// Can fire many times per second. OnNext runs on the UI thread inside the event, so expensive
    /// subscriber work delays input handling. Operators such as Sample or Throttle can reduce the
    /// rate before that work runs.
    /// </summary>
    public IObservable<System.Windows.Input.MouseEventArgs> MouseMove => Observable.Create<System.Windows.Input.MouseEventArgs>((obs) =>
    {
      System.Windows.Input.MouseEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.MouseMove += handler;
      return Disposable.Create(() => _data.MouseMove -= handler);
    });
    public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseRightButtonDown => Observable.Create<System.Windows.Input.MouseButtonEventArgs>((obs) =>
    {
      System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.MouseRightButtonDown += handler;
      return Disposable.Create(() => _data.MouseRightButtonDown -= handler);
    });
    public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseRightButtonUp => Observable.Create<System.Windows.Input.MouseButtonEventArgs>((obs) =>
    {
      System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.MouseRightButtonUp += handler;
      return Disposable.Create(() => _data.MouseRightButtonUp -= handler);
    });
    public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseUp => Observable.Create<System.Windows.Input.MouseButtonEventArgs>((obs) =>
    {
      System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.MouseUp += handler;
      return Disposable.Create(() => _data.MouseUp -= handler);
    });
    /// <summary>
    /// e.Delta is positive when the wheel turns away from the user and negative when it turns
    /// toward the user. One notch on a standard wheel commonly arrives as a delta of 120.
    /// </summary>
    public IObservable<System.Windows.Input.MouseWheelEventArgs> MouseWheel => Observable.Create<System.Windows.Input.MouseWheelEventArgs>((obs) =>
    {
      System.Windows.Input.MouseWheelEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.MouseWheel += handler;
      return Disposable.Create(() => _data.MouseWheel -= handler);
    });
    /// <summary>
    /// The Preview streams carry the tunneling counterparts of the events above. WPF raises them
    /// from the root down to the target before the bubbling events. Setting e.Handled on a preview
    /// args object stops the paired bubbling event from reaching += handlers.
    /// </summary>
    public IObservable<DragEventArgs> PreviewDragEnter => Observable.Create<DragEventArgs>((obs) =>
    {
      DragEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.PreviewDragEnter += handler;
      return Disposable.Create(() => _data.PreviewDragEnter -= handler);
    });
    public IObservable<DragEventArgs> PreviewDragLeave => Observable.Create<DragEventArgs>((obs) =>
    {
      DragEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.PreviewDragLeave += handler;
      return Disposable.Create(() => _data.PreviewDragLeave -= handler);
    });
    public IObservable<DragEventArgs> PreviewDragOver => Observable.Create<DragEventArgs>((obs) =>
    {
      DragEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.PreviewDragOver += handler;
      return Disposable.Create(() => _data.PreviewDragOver -= handler);
    });
    public IObservable<DragEventArgs> PreviewDrop => Observable.Create<DragEventArgs>((obs) =>
    {
      DragEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.PreviewDrop += handler;
      return Disposable.Create(() => _data.PreviewDrop -= handler);
    });
    public IObservable<System.Windows.GiveFeedbackEventArgs> PreviewGiveFeedback => Observable.Create<System.Windows.GiveFeedbackEventArgs>((obs) =>
    {
      System.Windows.GiveFeedbackEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.PreviewGiveFeedback += handler;
      return Disposable.Create(() => _data.PreviewGiveFeedback -= handler);
    });
    public IObservable<System.Windows.Input.KeyboardFocusChangedEventArgs> PreviewGotKeyboardFocus => Observable.Create<System.Windows.Input.KeyboardFocusChangedEventArgs>((obs) =>
    {
      System.Windows.Input.KeyboardFocusChangedEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.PreviewGotKeyboardFocus += handler;
      return Disposable.Create(() => _data.PreviewGotKeyboardFocus -= handler);
    });
    public IObservable<System.Windows.Input.KeyEventArgs> PreviewKeyDown => Observable.Create<System.Windows.Input.KeyEventArgs>((obs) =>
    {
      System.Windows.Input.KeyEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.PreviewKeyDown += handler;
      return Disposable.Create(() => _data.PreviewKeyDown -= handler);
    });
    public IObservable<System.Windows.Input.KeyEventArgs> PreviewKeyUp => Observable.Create<System.Windows.Input.KeyEventArgs>((obs) =>
    {
      System.Windows.Input.KeyEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.PreviewKeyUp += handler;
      return Disposable.Create(() => _data.PreviewKeyUp -= handler);
    });
    public IObservable<System.Windows.Input.KeyboardFocusChangedEventArgs> PreviewLostKeyboardFocus => Observable.Create<System.Windows.Input.KeyboardFocusChangedEventArgs>((obs) =>
    {
      System.Windows.Input.KeyboardFocusChangedEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.PreviewLostKeyboardFocus += handler;
      return Disposable.Create(() => _data.PreviewLostKeyboardFocus -= handler);
    });
    public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseDown => Observable.Create<System.Windows.Input.MouseButtonEventArgs>((obs) =>
    {
      System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.PreviewMouseDown += handler;
      return Disposable.Create(() => _data.PreviewMouseDown -= handler);
    });
    public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseLeftButtonDown => Observable.Create<System.Windows.Input.MouseButtonEventArgs>((obs) =>
    {
      System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.PreviewMouseLeftButtonDown += handler;
      return Disposable.Create(() => _data.PreviewMouseLeftButtonDown -= handler);
    });
    public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseLeftButtonUp => Observable.Create<System.Windows.Input.MouseButtonEventArgs>((obs) =>
    {
      System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.PreviewMouseLeftButtonUp += handler;
      return Disposable.Create(() => _data.PreviewMouseLeftButtonUp -= handler);
    });
    public IObservable<System.Windows.Input.MouseEventArgs> PreviewMouseMove => Observable.Create<System.Windows.Input.MouseEventArgs>((obs) =>
    {
      System.Windows.Input.MouseEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.PreviewMouseMove += handler;
      return Disposable.Create(() => _data.PreviewMouseMove -= handler);
    });
    public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseRightButtonDown => Observable.Create<System.Windows.Input.MouseButtonEventArgs>((obs) =>
    {
      System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.PreviewMouseRightButtonDown += handler;
      return Disposable.Create(() => _data.PreviewMouseRightButtonDown -= handler);
    });
    public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseRightButtonUp => Observable.Create<System.Windows.Input.MouseButtonEventArgs>((obs) =>
    {
      System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.PreviewMouseRightButtonUp += handler;
      return Disposable.Create(() => _data.PreviewMouseRightButtonUp -= handler);
    });
    public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseUp => Observable.Create<System.Windows.Input.MouseButtonEventArgs>((obs) =>
    {
      System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.PreviewMouseUp += handler;
      return Disposable.Create(() => _data.PreviewMouseUp -= handler);
    });
    public IObservable<System.Windows.Input.MouseWheelEventArgs> PreviewMouseWheel => Observable.Create<System.Windows.Input.MouseWheelEventArgs>((obs) =>
    {
      System.Windows.Input.MouseWheelEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.PreviewMouseWheel += handler;
      return Disposable.Create(() => _data.PreviewMouseWheel -= handler);
    });
    /// <summary>
    /// Raised repeatedly on the drag source while a drag runs. A subscriber can set e.Action to
    /// DragAction.Cancel, for example when e.EscapePressed is true.
    /// </summary>
    public IObservable<System.Windows.QueryContinueDragEventArgs> PreviewQueryContinueDrag => Observable.Create<System.Windows.QueryContinueDragEventArgs>((obs) =>
    {
      System.Windows.QueryContinueDragEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.PreviewQueryContinueDrag += handler;
      return Disposable.Create(() => _data.PreviewQueryContinueDrag -= handler);
    });
    /// <summary>
    /// The stylus streams report pen input. WPF also promotes stylus and touch input to mouse
    /// events, so a subscriber to both families can see a single pen tap twice, once in each
    /// family.
    /// </summary>
    public IObservable<System.Windows.Input.StylusButtonEventArgs> PreviewStylusButtonDown => Observable.Create<System.Windows.Input.StylusButtonEventArgs>((obs) =>
    {
      System.Windows.Input.StylusButtonEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.PreviewStylusButtonDown += handler;
      return Disposable.Create(() => _data.PreviewStylusButtonDown -= handler);
    });
    public IObservable<System.Windows.Input.StylusButtonEventArgs> PreviewStylusButtonUp => Observable.Create<System.Windows.Input.StylusButtonEventArgs>((obs) =>
    {
      System.Windows.Input.StylusButtonEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.PreviewStylusButtonUp += handler;
      return Disposable.Create(() => _data.PreviewStylusButtonUp -= handler);
    });
    public IObservable<System.Windows.Input.StylusDownEventArgs> PreviewStylusDown => Observable.Create<System.Windows.Input.StylusDownEventArgs>((obs) =>
    {
      System.Windows.Input.StylusDownEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.PreviewStylusDown += handler;
      return Disposable.Create(() => _data.PreviewStylusDown -= handler);
    });
    public IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusInAirMove => Observable.Create<System.Windows.Input.StylusEventArgs>((obs) =>
    {
      System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.PreviewStylusInAirMove += handler;
      return Disposable.Create(() => _data.PreviewStylusInAirMove -= handler);
    });
    public IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusInRange => Observable.Create<System.Windows.Input.StylusEventArgs>((obs) =>
    {
      System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.PreviewStylusInRange += handler;
      return Disposable.Create(() => _data.PreviewStylusInRange -= handler);
    });
    public IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusMove => Observable.Create<System.Windows.Input.StylusEventArgs>((obs) =>
    {
      System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.PreviewStylusMove += handler;
      return Disposable.Create(() => _data.PreviewStylusMove -= handler);
    });
    public IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusOutOfRange => Observable.Create<System.Windows.Input.StylusEventArgs>((obs) =>
    {
      System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.PreviewStylusOutOfRange += handler;
      return Disposable.Create(() => _data.PreviewStylusOutOfRange -= handler);
    });
    /// <summary>
    /// e.SystemGesture names the recognized gesture, such as a tap or a hold. Filter on it to react
    /// to one gesture only.
    /// </summary>
    public IObservable<System.Windows.Input.StylusSystemGestureEventArgs> PreviewStylusSystemGesture => Observable.Create<System.Windows.Input.StylusSystemGestureEventArgs>((obs) =>
    {
      System.Windows.Input.StylusSystemGestureEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.PreviewStylusSystemGesture += handler;
      return Disposable.Create(() => _data.PreviewStylusSystemGesture -= handler);
    });
    public IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusUp => Observable.Create<System.Windows.Input.StylusEventArgs>((obs) =>
    {
      System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.PreviewStylusUp += handler;
      return Disposable.Create(() => _data.PreviewStylusUp -= handler);
    });
    /// <summary>
    /// e.Text holds the composed characters, which need not come from a single key; one event may
    /// carry several characters from an input method. Setting e.Handled here stops TextInput from
    /// reaching += handlers.
    /// </summary>
    public IObservable<System.Windows.Input.TextCompositionEventArgs> PreviewTextInput => Observable.Create<System.Windows.Input.TextCompositionEventArgs>((obs) =>
    {
      System.Windows.Input.TextCompositionEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.PreviewTextInput += handler;
      return Disposable.Create(() => _data.PreviewTextInput -= handler);
    });
    public IObservable<System.Windows.Input.TouchEventArgs> PreviewTouchDown => Observable.Create<System.Windows.Input.TouchEventArgs>((obs) =>
    {
      EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
      _data.PreviewTouchDown += handler;
      return Disposable.Create(() => _data.PreviewTouchDown -= handler);
    });
    public IObservable<System.Windows.Input.TouchEventArgs> PreviewTouchMove => Observable.Create<System.Windows.Input.TouchEventArgs>((obs) =>
    {
      EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
      _data.PreviewTouchMove += handler;
      return Disposable.Create(() => _data.PreviewTouchMove -= handler);
    });
    public IObservable<System.Windows.Input.TouchEventArgs> PreviewTouchUp => Observable.Create<System.Windows.Input.TouchEventArgs>((obs) =>
    {
      EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
      _data.PreviewTouchUp += handler;
      return Disposable.Create(() => _data.PreviewTouchUp -= handler);
    });
    /// <summary>
    /// The bubbling counterpart of PreviewQueryContinueDrag. Writes to e.Action count only during
    /// OnNext. If a preview subscriber marked the args handled, this stream is skipped.
    /// </summary>
    public IObservable<System.Windows.QueryContinueDragEventArgs> QueryContinueDrag => Observable.Create<System.Windows.QueryContinueDragEventArgs>((obs) =>
    {
      System.Windows.QueryContinueDragEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.QueryContinueDrag += handler;
      return Disposable.Create(() => _data.QueryContinueDrag -= handler);
    });
    /// <summary>
    /// A subscriber chooses the pointer by assigning e.Cursor and setting e.Handled = true. Without
    /// Handled, the query keeps bubbling, and an ancestor can replace the cursor.
    /// </summary>
    public IObservable<System.Windows.Input.QueryCursorEventArgs> QueryCursor => Observable.Create<System.Windows.Input.QueryCursorEventArgs>((obs) =>
    {
      System.Windows.Input.QueryCursorEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.QueryCursor += handler;
      return Disposable.Create(() => _data.QueryCursor -= handler);
    });
    public IObservable<System.Windows.Input.StylusButtonEventArgs> StylusButtonDown => Observable.Create<System.Windows.Input.StylusButtonEventArgs>((obs) =>
    {
      System.Windows.Input.StylusButtonEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.StylusButtonDown += handler;
      return Disposable.Create(() => _data.StylusButtonDown -= handler);
    });
    public IObservable<System.Windows.Input.StylusButtonEventArgs> StylusButtonUp => Observable.Create<System.Windows.Input.StylusButtonEventArgs>((obs) =>
    {
      System.Windows.Input.StylusButtonEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.StylusButtonUp += handler;
      return Disposable.Create(() => _data.StylusButtonUp -= handler);
    });
    /// <summary>
    /// StylusDownEventArgs adds e.TapCount, so a double tap arrives as an event whose TapCount is
    /// 2.
    /// </summary>
    public IObservable<System.Windows.Input.StylusDownEventArgs> StylusDown => Observable.Create<System.Windows.Input.StylusDownEventArgs>((obs) =>
    {
      System.Windows.Input.StylusDownEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.StylusDown += handler;
      return Disposable.Create(() => _data.StylusDown -= handler);
    });
    public IObservable<System.Windows.Input.StylusEventArgs> StylusEnter => Observable.Create<System.Windows.Input.StylusEventArgs>((obs) =>
    {
      System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.StylusEnter += handler;
      return Disposable.Create(() => _data.StylusEnter -= handler);
    });
    public IObservable<System.Windows.Input.StylusEventArgs> StylusInAirMove => Observable.Create<System.Windows.Input.StylusEventArgs>((obs) =>
    {
      System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.StylusInAirMove += handler;
      return Disposable.Create(() => _data.StylusInAirMove -= handler);
    });
    public IObservable<System.Windows.Input.StylusEventArgs> StylusInRange => Observable.Create<System.Windows.Input.StylusEventArgs>((obs) =>
    {
      System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.StylusInRange += handler;
      return Disposable.Create(() => _data.StylusInRange -= handler);
    });
    public IObservable<System.Windows.Input.StylusEventArgs> StylusLeave => Observable.Create<System.Windows.Input.StylusEventArgs>((obs) =>
    {
      System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.StylusLeave += handler;
      return Disposable.Create(() => _data.StylusLeave -= handler);
    });
    public IObservable<System.Windows.Input.StylusEventArgs> StylusMove => Observable.Create<System.Windows.Input.StylusEventArgs>((obs) =>
    {
      System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.StylusMove += handler;
      return Disposable.Create(() => _data.StylusMove -= handler);
    });
    public IObservable<System.Windows.Input.StylusEventArgs> StylusOutOfRange => Observable.Create<System.Windows.Input.StylusEventArgs>((obs) =>
    {
      System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.StylusOutOfRange += handler;
      return Disposable.Create(() => _data.StylusOutOfRange -= handler);
    });
    public IObservable<System.Windows.Input.StylusSystemGestureEventArgs> StylusSystemGesture => Observable.Create<System.Windows.Input.StylusSystemGestureEventArgs>((obs) =>
    {
      System.Windows.Input.StylusSystemGestureEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.StylusSystemGesture += handler;
      return Disposable.Create(() => _data.StylusSystemGesture -= handler);
    });
    public IObservable<System.Windows.Input.StylusEventArgs> StylusUp => Observable.Create<System.Windows.Input.StylusEventArgs>((obs) =>
    {
      System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.StylusUp += handler;
      return Disposable.Create(() => _data.StylusUp -= handler);
    });
    public IObservable<System.Windows.Input.TextCompositionEventArgs> TextInput => Observable.Create<System.Windows.Input.TextCompositionEventArgs>((obs) =>
    {
      System.Windows.Input.TextCompositionEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.TextInput += handler;
      return Disposable.Create(() => _data.TextInput -= handler);
    });
    /// <summary>
    /// Each finger raises its own TouchDown with a distinct e.TouchDevice. Grouping on
    /// e.TouchDevice.Id separates two fingers into two inner streams.
    /// </summary>
    public IObservable<System.Windows.Input.TouchEventArgs> TouchDown => Observable.Create<System.Windows.Input.TouchEventArgs>((obs) =>
    {
      EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
      _data.TouchDown += handler;
      return Disposable.Create(() => _data.TouchDown -= handler);
    });
    public IObservable<System.Windows.Input.TouchEventArgs> TouchEnter => Observable.Create<System.Windows.Input.TouchEventArgs>((obs) =>
    {
      EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
      _data.TouchEnter += handler;
      return Disposable.Create(() => _data.TouchEnter -= handler);
    });
    public IObservable<System.Windows.Input.TouchEventArgs> TouchLeave => Observable.Create<System.Windows.Input.TouchEventArgs>((obs) =>
    {
      EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
      _data.TouchLeave += handler;
      return Disposable.Create(() => _data.TouchLeave -= handler);
    });
    public IObservable<System.Windows.Input.TouchEventArgs> TouchMove => Observable.Create<System.Windows.Input.TouchEventArgs>((obs) =>
    {
      EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
      _data.TouchMove += handler;
      return Disposable.Create(() => _data.TouchMove -= handler);
    });
    public IObservable<System.Windows.Input.TouchEventArgs> TouchUp => Observable.Create<System.Windows.Input.TouchEventArgs>((obs) =>
    {
      EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e);
      _data.TouchUp += handler;
      return Disposable.Create(() => _data.TouchUp -= handler);
    });
    public IObservable<System.Windows.Controls.ContextMenuEventArgs> ContextMenuClosing => Observable.Create<System.Windows.Controls.ContextMenuEventArgs>((obs) =>
    {
      ContextMenuEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.ContextMenuClosing += handler;
      return Disposable.Create(() => _data.ContextMenuClosing -= handler);
    });
    /// <summary>
    /// Setting e.Handled = true inside OnNext keeps the context menu from opening. This lets a
    /// subscriber veto the menu, for example depending on the control's current state.
    /// </summary>
    public IObservable<System.Windows.Controls.ContextMenuEventArgs> ContextMenuOpening => Observable.Create<System.Windows.Controls.ContextMenuEventArgs>((obs) =>
    {
      ContextMenuEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.ContextMenuOpening += handler;
      return Disposable.Create(() => _data.ContextMenuOpening -= handler);
    });
    /// <summary>
    /// Another property-change stream without Handled. OldValue and NewValue are the previous and
    /// new DataContext, and a change inherited from a parent is reported here too.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> DataContextChanged => Observable.Create<DependencyPropertyChangedEventArgs>((obs) =>
    {
      DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.DataContextChanged += handler;
      return Disposable.Create(() => _data.DataContextChanged -= handler);
    });
    /// <summary>
    /// Nothing is replayed: the handler exists only from Subscribe onward. Subscribing after the
    /// control has already initialized therefore yields no item, even though the stream stays open.
    /// Check the control's IsInitialized before relying on this stream.
    /// </summary>
    public IObservable<EventArgs> Initialized => Observable.Create<EventArgs>((obs) =>
    {
      EventHandler handler = (sender, e) => obs.OnNext(e);
      _data.Initialized += handler;
      return Disposable.Create(() => _data.Initialized -= handler);
    });
    /// <summary>
    /// Loaded can be raised again when the control is removed from a tree and added back. Use
    /// Take(1) when only the first occurrence matters, which also detaches the handler after it.
    /// </summary>
    public IObservable<RoutedEventArgs> Loaded => Observable.Create<RoutedEventArgs>((obs) =>
    {
      RoutedEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.Loaded += handler;
      return Disposable.Create(() => _data.Loaded -= handler);
    });
    /// <summary>
    /// Bubbles toward enclosing elements such as a ScrollViewer. Marking e.Handled inside OnNext
    /// stops those ancestors from acting on the request.
    /// </summary>
    public IObservable<System.Windows.RequestBringIntoViewEventArgs> RequestBringIntoView => Observable.Create<System.Windows.RequestBringIntoViewEventArgs>((obs) =>
    {
      RequestBringIntoViewEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.RequestBringIntoView += handler;
      return Disposable.Create(() => _data.RequestBringIntoView -= handler);
    });
    /// <summary>
    /// e.PreviousSize and e.NewSize give both sizes, and e.WidthChanged and e.HeightChanged say
    /// which dimension moved. For example, a change from 100x20 to 120x20 reports WidthChanged true
    /// and HeightChanged false.
    /// </summary>
    public IObservable<System.Windows.SizeChangedEventArgs> SizeChanged => Observable.Create<System.Windows.SizeChangedEventArgs>((obs) =>
    {
      SizeChangedEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.SizeChanged += handler;
      return Disposable.Create(() => _data.SizeChanged -= handler);
    });
    /// <summary>
    /// Raised only for bindings whose NotifyOnSourceUpdated is true. Likewise, TargetUpdated below
    /// needs NotifyOnTargetUpdated. Without those flags, both streams stay empty.
    /// </summary>
    public IObservable<System.Windows.Data.DataTransferEventArgs> SourceUpdated => Observable.Create<System.Windows.Data.DataTransferEventArgs>((obs) =>
    {
      EventHandler<System.Windows.Data.DataTransferEventArgs> handler = (sender, e) => obs.OnNext(e);
      _data.SourceUpdated += handler;
      return Disposable.Create(() => _data.SourceUpdated -= handler);
    });
    public IObservable<System.Windows.Data.DataTransferEventArgs> TargetUpdated => Observable.Create<System.Windows.Data.DataTransferEventArgs>((obs) =>
    {
      EventHandler<System.Windows.Data.DataTransferEventArgs> handler = (sender, e) => obs.OnNext(e);
      _data.TargetUpdated += handler;
      return Disposable.Create(() => _data.TargetUpdated -= handler);
    });
    public IObservable<System.Windows.Controls.ToolTipEventArgs> ToolTipClosing => Observable.Create<System.Windows.Controls.ToolTipEventArgs>((obs) =>
    {
      ToolTipEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.ToolTipClosing += handler;
      return Disposable.Create(() => _data.ToolTipClosing -= handler);
    });
    /// <summary>
    /// As with ContextMenuOpening, marking the args handled inside OnNext keeps the tooltip from
    /// showing.
    /// </summary>
    public IObservable<System.Windows.Controls.ToolTipEventArgs> ToolTipOpening => Observable.Create<System.Windows.Controls.ToolTipEventArgs>((obs) =>
    {
      ToolTipEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.ToolTipOpening += handler;
      return Disposable.Create(() => _data.ToolTipOpening -= handler);
    });
    /// <summary>
    /// A common way to bound the other streams is TakeUntil(Unloaded). Since none of the streams
    /// ends by itself, this ends a subscription and detaches its handler when the control leaves
    /// the tree.
    /// </summary>
    public IObservable<RoutedEventArgs> Unloaded => Observable.Create<RoutedEventArgs>((obs) =>
    {
      RoutedEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.Unloaded += handler;
      return Disposable.Create(() => _data.Unloaded -= handler);
    });
    /// <summary>
    /// e.ChangedButton tells which button was double-clicked. The clicks that make up the double
    /// click are still reported by MouseDown and Click, so a subscriber to both sees both.
    /// </summary>
    public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseDoubleClick => Observable.Create<System.Windows.Input.MouseButtonEventArgs>((obs) =>
    {
      System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.MouseDoubleClick += handler;
      return Disposable.Create(() => _data.MouseDoubleClick -= handler);
    });
    public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseDoubleClick => Observable.Create<System.Windows.Input.MouseButtonEventArgs>((obs) =>
    {
      System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.PreviewMouseDoubleClick += handler;
      return Disposable.Create(() => _data.PreviewMouseDoubleClick -= handler);
    });
    /// <summary>
    /// Worked case: with two subscriptions active, one click calls each observer once. After one
    /// subscription is disposed, the next click reaches only the other, because disposal removed
    /// exactly that subscriber's handler.
    /// </summary>
    public IObservable<RoutedEventArgs> Click => Observable.Create<RoutedEventArgs>((obs) =>
    {
      RoutedEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.Click += handler;
      return Disposable.Create(() => _data.Click -= handler);
    });
    /// <summary>
    /// Checked, Indeterminate and Unchecked each report only the transition into their own state.
    /// Merging Checked.Select(_ =&gt; true) with Unchecked.Select(_ =&gt; false) gives a single
    /// stream of the on/off state.
    /// </summary>
    public IObservable<RoutedEventArgs> Checked => Observable.Create<RoutedEventArgs>((obs) =>
    {
      RoutedEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.Checked += handler;
      return Disposable.Create(() => _data.Checked -= handler);
    });
    public IObservable<RoutedEventArgs> Indeterminate => Observable.Create<RoutedEventArgs>((obs) =>
    {
      RoutedEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.Indeterminate += handler;
      return Disposable.Create(() => _data.Indeterminate -= handler);
    });
    public IObservable<RoutedEventArgs> Unchecked => Observable.Create<RoutedEventArgs>((obs) =>
    {
      RoutedEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.Unchecked += handler;
      return Disposable.Create(() => _data.Unchecked -= handler);
    });
    /// <summary>
    /// Its delegate is EventHandler&lt;RadRoutedEventArgs&gt;, not RoutedEventHandler, so the local
    /// handler is typed to match. The subscribe-and-detach steps are otherwise the same as in the
    /// other properties.
    /// </summary>
    public IObservable<Telerik.Windows.RadRoutedEventArgs> Activate => Observable.Create<Telerik.Windows.RadRoutedEventArgs>((obs) =>
    {
      EventHandler<Telerik.Windows.RadRoutedEventArgs> handler = (sender, e) => obs.OnNext(e);
      _data.Activate += handler;
      return Disposable.Create(() => _data.Activate -= handler);
    });
    /// <summary>
    /// Like the other streams, this one only emits while subscribed and never completes on its own.
    /// Keep the subscription and dispose it when it is no longer needed; until then, the control
    /// keeps the observer alive.
    /// </summary>
    public IObservable<RoutedEventArgs> PreviewClick => Observable.Create<RoutedEventArgs>((obs) =>
    {
      RoutedEventHandler handler = (sender, e) => obs.OnNext(e);
      _data.PreviewClick += handler;
      return Disposable.Create(() => _data.PreviewClick -= handler);
    });
  }
}
