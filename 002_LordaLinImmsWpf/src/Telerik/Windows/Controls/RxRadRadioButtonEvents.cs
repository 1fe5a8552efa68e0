/*
 * Turns each event of a wrapped RadRadioButton into an Rx IObservable, so callers can compose
 * control events with LINQ operators instead of writing handlers. Every property builds a new cold
 * observable with Observable.Create. Subscribing creates one handler that passes only the event
 * args to OnNext and attaches it to the control. Disposing the subscription detaches that same
 * handler instance. The only shared state is the control reference in _data; nothing tracks
 * subscribers, so two subscriptions mean two attached handlers, and no sequence ever completes or
 * errors on its own.
 */
#pragma warning disable IDE0300
#pragma warning disable IDE0305
#pragma warning disable IDE0090
using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// This adapter has no lifecycle of its own and does not implement IDisposable. Whoever
    /// subscribes owns each returned subscription and must dispose it. Until then, the control
    /// holds the handler and, through it, the observer, for as long as the control itself lives.
    /// </summary>
    internal class RxRadRadioButtonEvents
    {
        /// <summary>
        /// This is the single event source for every property. It is assigned once and never
        /// null-checked, so a null control fails only at the first subscription, when += on a null
        /// reference throws NullReferenceException.
        /// </summary>
        private readonly RadRadioButton _data;
        
        /// <summary>
        /// Stores the control and subscribes to nothing. No handler is attached until one of the
        /// observables below is subscribed, so building the wrapper has no cost per event.
        /// </summary>
        public RxRadRadioButtonEvents(RadRadioButton data)
        {
            // The reference is strong, so the wrapper keeps the control reachable for as long as
            // the wrapper itself is reachable.
            this._data = data;
        }
        
        /// <summary>
        /// The getter runs on every access and returns a new observable; nothing is attached until
        /// Subscribe. Each Subscribe repeats the attach step. The cast to UIElement binds += to the
        /// event declared on that base class. The global:: prefixes make every type resolve from
        /// the root namespace, so names under the enclosing Telerik.Windows namespace cannot
        /// capture them.
        /// </summary>
        public IObservable<global::System.Windows.DragEventArgs> DragEnter => global::System.Reactive.Linq.Observable.Create<global::System.Windows.DragEventArgs>(obs =>
        {
            // The variable is declared with null! so that it exists before the closures below
            // capture it. The null-forgiving operator only silences the nullable warning, and the
            // next line assigns the variable before anything reads it.
            global::System.Windows.DragEventHandler eventHandler = null!;
            // The sender is dropped and only the DragEventArgs reach the observer, so a subscriber
            // that needs the source reads e.Source. OnNext runs synchronously inside the raise, so
            // setting e.Effects or e.Handled in the subscriber still affects the drag.
            eventHandler = new global::System.Windows.DragEventHandler((object? sender, global::System.Windows.DragEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).DragEnter += eventHandler;
            // Removal uses the same delegate instance that was added; a freshly written lambda
            // would not compare equal, and the handler would stay attached. Rx's Disposable.Create
            // runs this action at most once, so a second Dispose does nothing.
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).DragEnter -= eventHandler);
        });
        
        /// <summary>
        /// Forwards DragLeave with the same attach-on-subscribe, detach-on-dispose contract. The +=
        /// goes through the routed-event wrapper, which registers without handledEventsToo. A raise
        /// already marked handled by an earlier handler on the route therefore never reaches
        /// OnNext.
        /// </summary>
        public IObservable<global::System.Windows.DragEventArgs> DragLeave => global::System.Reactive.Linq.Observable.Create<global::System.Windows.DragEventArgs>(obs =>
        {
            global::System.Windows.DragEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.DragEventHandler((object? sender, global::System.Windows.DragEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).DragLeave += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).DragLeave -= eventHandler);
        });
        
        /// <summary>
        /// DragOver repeats as the pointer moves during a drag. Putting ObserveOn or Throttle ahead
        /// of the subscriber moves its work to after the handler has returned, so any e.Effects set
        /// there arrives too late for the drag source.
        /// </summary>
        public IObservable<global::System.Windows.DragEventArgs> DragOver => global::System.Reactive.Linq.Observable.Create<global::System.Windows.DragEventArgs>(obs =>
        {
            global::System.Windows.DragEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.DragEventHandler((object? sender, global::System.Windows.DragEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).DragOver += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).DragOver -= eventHandler);
        });
        
        /// <summary>
        /// Drop delivers the dragged payload in e.Data. Nothing is buffered or replayed, so a
        /// subscription made after a drop has finished receives nothing for that drop.
        /// </summary>
        public IObservable<global::System.Windows.DragEventArgs> Drop => global::System.Reactive.Linq.Observable.Create<global::System.Windows.DragEventArgs>(obs =>
        {
            global::System.Windows.DragEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.DragEventHandler((object? sender, global::System.Windows.DragEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).Drop += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).Drop -= eventHandler);
        });
        
        /// <summary>
        /// FocusableChanged is a plain CLR event, not a routed one, so no Handled flag can hide it.
        /// Its args type is a struct, and each OnNext receives a copy that holds a boxed OldValue
        /// and NewValue.
        /// </summary>
        public IObservable<global::System.Windows.DependencyPropertyChangedEventArgs> FocusableChanged => global::System.Reactive.Linq.Observable.Create<global::System.Windows.DependencyPropertyChangedEventArgs>(obs =>
        {
            // The local must have the exact delegate type that the event uses. A different
            // delegate with the same signature would not compile against the += below.
            global::System.Windows.DependencyPropertyChangedEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.DependencyPropertyChangedEventHandler((object? sender, global::System.Windows.DependencyPropertyChangedEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).FocusableChanged += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).FocusableChanged -= eventHandler);
        });
        
        /// <summary>
        /// GiveFeedback is raised on the drag source while a drag started from this control is
        /// running. A subscriber that sets e.UseDefaultCursors to false and marks e.Handled must do
        /// so inside OnNext, because the args are read when the handler returns.
        /// </summary>
        public IObservable<global::System.Windows.GiveFeedbackEventArgs> GiveFeedback => global::System.Reactive.Linq.Observable.Create<global::System.Windows.GiveFeedbackEventArgs>(obs =>
        {
            global::System.Windows.GiveFeedbackEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.GiveFeedbackEventHandler((object? sender, global::System.Windows.GiveFeedbackEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).GiveFeedback += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).GiveFeedback -= eventHandler);
        });
        
        /// <summary>
        /// GotFocus is a bubbling routed event, so this stream also fires when logical focus lands
        /// on an element inside the control. Compare e.OriginalSource with the control to tell the
        /// two cases apart.
        /// </summary>
        public IObservable<global::System.Windows.RoutedEventArgs> GotFocus => global::System.Reactive.Linq.Observable.Create<global::System.Windows.RoutedEventArgs>(obs =>
        {
            global::System.Windows.RoutedEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.RoutedEventHandler((object? sender, global::System.Windows.RoutedEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).GotFocus += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).GotFocus -= eventHandler);
        });
        
        /// <summary>
        /// Carries e.OldFocus and e.NewFocus. Like GotFocus it bubbles, so a descendant that
        /// receives keyboard focus also produces a value here.
        /// </summary>
        public IObservable<global::System.Windows.Input.KeyboardFocusChangedEventArgs> GotKeyboardFocus => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.KeyboardFocusChangedEventArgs>(obs =>
        {
            global::System.Windows.Input.KeyboardFocusChangedEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.KeyboardFocusChangedEventHandler((object? sender, global::System.Windows.Input.KeyboardFocusChangedEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).GotKeyboardFocus += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).GotKeyboardFocus -= eventHandler);
        });
        
        /// <summary>
        /// Values arrive only while a subscription is live, so capture taken before subscribing is
        /// not reported. Code that needs the current state should also read IsMouseCaptured.
        /// </summary>
        public IObservable<global::System.Windows.Input.MouseEventArgs> GotMouseCapture => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.MouseEventArgs>(obs =>
        {
            global::System.Windows.Input.MouseEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.MouseEventHandler((object? sender, global::System.Windows.Input.MouseEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).GotMouseCapture += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).GotMouseCapture -= eventHandler);
        });
        
        /// <summary>
        /// Same pattern with StylusEventHandler. Each event family uses its own delegate type,
        /// which is why the local's type changes from block to block while the body stays the same.
        /// </summary>
        public IObservable<global::System.Windows.Input.StylusEventArgs> GotStylusCapture => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.StylusEventArgs>(obs =>
        {
            global::System.Windows.Input.StylusEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.StylusEventHandler((object? sender, global::System.Windows.Input.StylusEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).GotStylusCapture += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).GotStylusCapture -= eventHandler);
        });
        
        /// <summary>
        /// Touch events use the generic EventHandler&lt;TouchEventArgs&gt; rather than a dedicated
        /// delegate, so the local is typed System.EventHandler&lt;T&gt;. The lambda's (object?,
        /// TouchEventArgs) parameter list still matches it.
        /// </summary>
        public IObservable<global::System.Windows.Input.TouchEventArgs> GotTouchCapture => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.TouchEventArgs>(obs =>
        {
            System.EventHandler<global::System.Windows.Input.TouchEventArgs> eventHandler = null!;
            eventHandler = new global::System.EventHandler<global::System.Windows.Input.TouchEventArgs>((object? sender, global::System.Windows.Input.TouchEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).GotTouchCapture += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).GotTouchCapture -= eventHandler);
        });
        
        /// <summary>
        /// OldValue and NewValue are boxed bools here, so a subscriber reads them with
        /// (bool)e.NewValue. Values appear only for changes after subscribing, never for the state
        /// at subscription time.
        /// </summary>
        public IObservable<global::System.Windows.DependencyPropertyChangedEventArgs> IsEnabledChanged => global::System.Reactive.Linq.Observable.Create<global::System.Windows.DependencyPropertyChangedEventArgs>(obs =>
        {
            global::System.Windows.DependencyPropertyChangedEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.DependencyPropertyChangedEventHandler((object? sender, global::System.Windows.DependencyPropertyChangedEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).IsEnabledChanged += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).IsEnabledChanged -= eventHandler);
        });
        
        /// <summary>
        /// The forwarding lambda has no try/catch. An exception thrown while an observer handles a
        /// value leaves the handler and reaches the code that changed IsHitTestVisible.
        /// </summary>
        public IObservable<global::System.Windows.DependencyPropertyChangedEventArgs> IsHitTestVisibleChanged => global::System.Reactive.Linq.Observable.Create<global::System.Windows.DependencyPropertyChangedEventArgs>(obs =>
        {
            global::System.Windows.DependencyPropertyChangedEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.DependencyPropertyChangedEventHandler((object? sender, global::System.Windows.DependencyPropertyChangedEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).IsHitTestVisibleChanged += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).IsHitTestVisibleChanged -= eventHandler);
        });
        
        /// <summary>
        /// Reports keyboard focus on the control itself only, unlike GotKeyboardFocus, which also
        /// bubbles up from descendants. NewValue is a boxed bool.
        /// </summary>
        public IObservable<global::System.Windows.DependencyPropertyChangedEventArgs> IsKeyboardFocusedChanged => global::System.Reactive.Linq.Observable.Create<global::System.Windows.DependencyPropertyChangedEventArgs>(obs =>
        {
            global::System.Windows.DependencyPropertyChangedEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.DependencyPropertyChangedEventHandler((object? sender, global::System.Windows.DependencyPropertyChangedEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).IsKeyboardFocusedChanged += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).IsKeyboardFocusedChanged -= eventHandler);
        });
        
        /// <summary>
        /// NewValue is true while keyboard focus is on the control or on any element inside it.
        /// Moving focus between two children therefore yields no value here.
        /// </summary>
        public IObservable<global::System.Windows.DependencyPropertyChangedEventArgs> IsKeyboardFocusWithinChanged => global::System.Reactive.Linq.Observable.Create<global::System.Windows.DependencyPropertyChangedEventArgs>(obs =>
        {
            global::System.Windows.DependencyPropertyChangedEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.DependencyPropertyChangedEventHandler((object? sender, global::System.Windows.DependencyPropertyChangedEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).IsKeyboardFocusWithinChanged += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).IsKeyboardFocusWithinChanged -= eventHandler);
        });
        
        /// <summary>
        /// Change stream for mouse capture on the control itself. Got/LostMouseCapture are routed
        /// and can be hidden by Handled, but this CLR event cannot be.
        /// </summary>
        public IObservable<global::System.Windows.DependencyPropertyChangedEventArgs> IsMouseCapturedChanged => global::System.Reactive.Linq.Observable.Create<global::System.Windows.DependencyPropertyChangedEventArgs>(obs =>
        {
            global::System.Windows.DependencyPropertyChangedEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.DependencyPropertyChangedEventHandler((object? sender, global::System.Windows.DependencyPropertyChangedEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).IsMouseCapturedChanged += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).IsMouseCapturedChanged -= eventHandler);
        });
        
        /// <summary>
        /// Flips when capture moves into or out of the control's subtree. Capture moving between
        /// two descendants leaves the value unchanged and produces nothing.
        /// </summary>
        public IObservable<global::System.Windows.DependencyPropertyChangedEventArgs> IsMouseCaptureWithinChanged => global::System.Reactive.Linq.Observable.Create<global::System.Windows.DependencyPropertyChangedEventArgs>(obs =>
        {
            global::System.Windows.DependencyPropertyChangedEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.DependencyPropertyChangedEventHandler((object? sender, global::System.Windows.DependencyPropertyChangedEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).IsMouseCaptureWithinChanged += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).IsMouseCaptureWithinChanged -= eventHandler);
        });
        
        /// <summary>
        /// IsMouseDirectlyOver is true only when the control itself, not a child in its template,
        /// is the topmost element under the pointer. Moving over template parts can toggle it even
        /// while the pointer stays inside the control's bounds.
        /// </summary>
        public IObservable<global::System.Windows.DependencyPropertyChangedEventArgs> IsMouseDirectlyOverChanged => global::System.Reactive.Linq.Observable.Create<global::System.Windows.DependencyPropertyChangedEventArgs>(obs =>
        {
            global::System.Windows.DependencyPropertyChangedEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.DependencyPropertyChangedEventHandler((object? sender, global::System.Windows.DependencyPropertyChangedEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).IsMouseDirectlyOverChanged += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).IsMouseDirectlyOverChanged -= eventHandler);
        });
        
        /// <summary>
        /// Stylus counterpart of IsMouseCapturedChanged. The boxed NewValue says whether this
        /// control now holds stylus capture.
        /// </summary>
        public IObservable<global::System.Windows.DependencyPropertyChangedEventArgs> IsStylusCapturedChanged => global::System.Reactive.Linq.Observable.Create<global::System.Windows.DependencyPropertyChangedEventArgs>(obs =>
        {
            global::System.Windows.DependencyPropertyChangedEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.DependencyPropertyChangedEventHandler((object? sender, global::System.Windows.DependencyPropertyChangedEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).IsStylusCapturedChanged += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).IsStylusCapturedChanged -= eventHandler);
        });
        
        /// <summary>
        /// Subtree variant: NewValue becomes true when the control or any descendant takes stylus
        /// capture.
        /// </summary>
        public IObservable<global::System.Windows.DependencyPropertyChangedEventArgs> IsStylusCaptureWithinChanged => global::System.Reactive.Linq.Observable.Create<global::System.Windows.DependencyPropertyChangedEventArgs>(obs =>
        {
            global::System.Windows.DependencyPropertyChangedEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.DependencyPropertyChangedEventHandler((object? sender, global::System.Windows.DependencyPropertyChangedEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).IsStylusCaptureWithinChanged += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).IsStylusCaptureWithinChanged -= eventHandler);
        });
        
        /// <summary>
        /// Stylus counterpart of IsMouseDirectlyOverChanged, tracking only the control itself and
        /// not its children.
        /// </summary>
        public IObservable<global::System.Windows.DependencyPropertyChangedEventArgs> IsStylusDirectlyOverChanged => global::System.Reactive.Linq.Observable.Create<global::System.Windows.DependencyPropertyChangedEventArgs>(obs =>
        {
            global::System.Windows.DependencyPropertyChangedEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.DependencyPropertyChangedEventHandler((object? sender, global::System.Windows.DependencyPropertyChangedEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).IsStylusDirectlyOverChanged += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).IsStylusDirectlyOverChanged -= eventHandler);
        });
        
        /// <summary>
        /// IsVisible also depends on the visibility of the control's ancestors and on whether it is
        /// in a presentation tree. Collapsing an ancestor therefore produces a value here even
        /// though the control's own Visibility never changed.
        /// </summary>
        public IObservable<global::System.Windows.DependencyPropertyChangedEventArgs> IsVisibleChanged => global::System.Reactive.Linq.Observable.Create<global::System.Windows.DependencyPropertyChangedEventArgs>(obs =>
        {
            global::System.Windows.DependencyPropertyChangedEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.DependencyPropertyChangedEventHandler((object? sender, global::System.Windows.DependencyPropertyChangedEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).IsVisibleChanged += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).IsVisibleChanged -= eventHandler);
        });
        
        /// <summary>
        /// Key events start at the focused element and bubble up, so this stream sees keys only
        /// while focus is on the control or inside it. Keys a descendant has already marked handled
        /// are skipped.
        /// </summary>
        public IObservable<global::System.Windows.Input.KeyEventArgs> KeyDown => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.KeyEventArgs>(obs =>
        {
            global::System.Windows.Input.KeyEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.KeyEventHandler((object? sender, global::System.Windows.Input.KeyEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).KeyDown += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).KeyDown -= eventHandler);
        });
        
        /// <summary>
        /// Pairs with KeyDown. A subscriber that combines both to track held keys must dispose both
        /// subscriptions, since each one owns its own attached handler.
        /// </summary>
        public IObservable<global::System.Windows.Input.KeyEventArgs> KeyUp => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.KeyEventArgs>(obs =>
        {
            global::System.Windows.Input.KeyEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.KeyEventHandler((object? sender, global::System.Windows.Input.KeyEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).KeyUp += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).KeyUp -= eventHandler);
        });
        
        /// <summary>
        /// LayoutUpdated is a plain EventHandler, so each value is a bare EventArgs with no data.
        /// It can fire for layout passes anywhere in the tree, so consumers that do real work per
        /// value may need Throttle or Sample.
        /// </summary>
        public IObservable<System.EventArgs> LayoutUpdated => global::System.Reactive.Linq.Observable.Create<System.EventArgs>(obs =>
        {
            // The non-generic System.EventHandler is the delegate type of LayoutUpdated, which is
            // why no EventArgs subtype appears in this block.
            System.EventHandler eventHandler = null!;
            eventHandler = new System.EventHandler((object? sender, System.EventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).LayoutUpdated += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).LayoutUpdated -= eventHandler);
        });
        
        /// <summary>
        /// Bubbles like GotFocus. Logical focus is separate from keyboard focus: a control can keep
        /// logical focus within its focus scope while keyboard focus moves elsewhere, so this
        /// stream may stay silent when LostKeyboardFocus fires.
        /// </summary>
        public IObservable<global::System.Windows.RoutedEventArgs> LostFocus => global::System.Reactive.Linq.Observable.Create<global::System.Windows.RoutedEventArgs>(obs =>
        {
            global::System.Windows.RoutedEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.RoutedEventHandler((object? sender, global::System.Windows.RoutedEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).LostFocus += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).LostFocus -= eventHandler);
        });
        
        /// <summary>
        /// e.OldFocus and e.NewFocus let a subscriber tell whether focus merely moved to another
        /// element inside the control, in which case IsKeyboardFocusWithin stays true.
        /// </summary>
        public IObservable<global::System.Windows.Input.KeyboardFocusChangedEventArgs> LostKeyboardFocus => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.KeyboardFocusChangedEventArgs>(obs =>
        {
            global::System.Windows.Input.KeyboardFocusChangedEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.KeyboardFocusChangedEventHandler((object? sender, global::System.Windows.Input.KeyboardFocusChangedEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).LostKeyboardFocus += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).LostKeyboardFocus -= eventHandler);
        });
        
        /// <summary>
        /// Raised whenever capture ends, including when another element or the system takes it, not
        /// only on an explicit release. Gesture logic built on GotMouseCapture should treat this
        /// value as the end of the gesture.
        /// </summary>
        public IObservable<global::System.Windows.Input.MouseEventArgs> LostMouseCapture => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.MouseEventArgs>(obs =>
        {
            global::System.Windows.Input.MouseEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.MouseEventHandler((object? sender, global::System.Windows.Input.MouseEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).LostMouseCapture += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).LostMouseCapture -= eventHandler);
        });
        
        /// <summary>
        /// Stylus counterpart of LostMouseCapture; e.StylusDevice identifies which stylus lost
        /// capture.
        /// </summary>
        public IObservable<global::System.Windows.Input.StylusEventArgs> LostStylusCapture => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.StylusEventArgs>(obs =>
        {
            global::System.Windows.Input.StylusEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.StylusEventHandler((object? sender, global::System.Windows.Input.StylusEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).LostStylusCapture += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).LostStylusCapture -= eventHandler);
        });
        
        /// <summary>
        /// Touch capture is held per TouchDevice, so with several fingers down each release
        /// produces its own value; e.TouchDevice tells them apart.
        /// </summary>
        public IObservable<global::System.Windows.Input.TouchEventArgs> LostTouchCapture => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.TouchEventArgs>(obs =>
        {
            System.EventHandler<global::System.Windows.Input.TouchEventArgs> eventHandler = null!;
            eventHandler = new global::System.EventHandler<global::System.Windows.Input.TouchEventArgs>((object? sender, global::System.Windows.Input.TouchEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).LostTouchCapture += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).LostTouchCapture -= eventHandler);
        });
        
        /// <summary>
        /// Manipulation events are raised only when manipulation is enabled through
        /// IsManipulationEnabled; otherwise this and the following manipulation streams stay silent
        /// without error. The overshoot is carried in e.BoundaryFeedback.
        /// </summary>
        public IObservable<global::System.Windows.Input.ManipulationBoundaryFeedbackEventArgs> ManipulationBoundaryFeedback => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.ManipulationBoundaryFeedbackEventArgs>(obs =>
        {
            System.EventHandler<global::System.Windows.Input.ManipulationBoundaryFeedbackEventArgs> eventHandler = null!;
            eventHandler = new global::System.EventHandler<global::System.Windows.Input.ManipulationBoundaryFeedbackEventArgs>((object? sender, global::System.Windows.Input.ManipulationBoundaryFeedbackEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).ManipulationBoundaryFeedback += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).ManipulationBoundaryFeedback -= eventHandler);
        });
        
        /// <summary>
        /// The last event of a manipulation, raised after any inertia. e.TotalManipulation holds
        /// the accumulated transform, so a subscriber that needs only the final result can skip
        /// ManipulationDelta.
        /// </summary>
        public IObservable<global::System.Windows.Input.ManipulationCompletedEventArgs> ManipulationCompleted => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.ManipulationCompletedEventArgs>(obs =>
        {
            System.EventHandler<global::System.Windows.Input.ManipulationCompletedEventArgs> eventHandler = null!;
            eventHandler = new global::System.EventHandler<global::System.Windows.Input.ManipulationCompletedEventArgs>((object? sender, global::System.Windows.Input.ManipulationCompletedEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).ManipulationCompleted += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).ManipulationCompleted -= eventHandler);
        });
        
        /// <summary>
        /// Fires repeatedly while the manipulation runs. Each value carries e.DeltaManipulation
        /// since the previous raise and e.CumulativeManipulation since the start. Calling
        /// e.Complete() inside OnNext ends the manipulation early.
        /// </summary>
        public IObservable<global::System.Windows.Input.ManipulationDeltaEventArgs> ManipulationDelta => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.ManipulationDeltaEventArgs>(obs =>
        {
            System.EventHandler<global::System.Windows.Input.ManipulationDeltaEventArgs> eventHandler = null!;
            eventHandler = new global::System.EventHandler<global::System.Windows.Input.ManipulationDeltaEventArgs>((object? sender, global::System.Windows.Input.ManipulationDeltaEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).ManipulationDelta += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).ManipulationDelta -= eventHandler);
        });
        
        /// <summary>
        /// A subscriber's only chance to configure inertia, through e.TranslationBehavior and
        /// related properties. Those settings count only if they are written inside OnNext, before
        /// the handler returns.
        /// </summary>
        public IObservable<global::System.Windows.Input.ManipulationInertiaStartingEventArgs> ManipulationInertiaStarting => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.ManipulationInertiaStartingEventArgs>(obs =>
        {
            System.EventHandler<global::System.Windows.Input.ManipulationInertiaStartingEventArgs> eventHandler = null!;
            eventHandler = new global::System.EventHandler<global::System.Windows.Input.ManipulationInertiaStartingEventArgs>((object? sender, global::System.Windows.Input.ManipulationInertiaStartingEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).ManipulationInertiaStarting += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).ManipulationInertiaStarting -= eventHandler);
        });
        
        /// <summary>
        /// e.ManipulationOrigin gives the starting point. This value follows ManipulationStarting,
        /// which has already settled the container and mode.
        /// </summary>
        public IObservable<global::System.Windows.Input.ManipulationStartedEventArgs> ManipulationStarted => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.ManipulationStartedEventArgs>(obs =>
        {
            System.EventHandler<global::System.Windows.Input.ManipulationStartedEventArgs> eventHandler = null!;
            eventHandler = new global::System.EventHandler<global::System.Windows.Input.ManipulationStartedEventArgs>((object? sender, global::System.Windows.Input.ManipulationStartedEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).ManipulationStarted += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).ManipulationStarted -= eventHandler);
        });
        
        /// <summary>
        /// The first manipulation event. Setting e.ManipulationContainer or e.Mode here shapes
        /// every later manipulation value, and e.Cancel() stops the manipulation so that the touch
        /// is promoted to mouse input instead.
        /// </summary>
        public IObservable<global::System.Windows.Input.ManipulationStartingEventArgs> ManipulationStarting => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.ManipulationStartingEventArgs>(obs =>
        {
            System.EventHandler<global::System.Windows.Input.ManipulationStartingEventArgs> eventHandler = null!;
            eventHandler = new global::System.EventHandler<global::System.Windows.Input.ManipulationStartingEventArgs>((object? sender, global::System.Windows.Input.ManipulationStartingEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).ManipulationStarting += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).ManipulationStarting -= eventHandler);
        });
        
        /// <summary>
        /// Covers every button; e.ChangedButton and e.ClickCount say which button and how many
        /// rapid presses. One subscription with a filter can replace the separate left- and
        /// right-button streams.
        /// </summary>
        public IObservable<global::System.Windows.Input.MouseButtonEventArgs> MouseDown => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.MouseButtonEventArgs>(obs =>
        {
            global::System.Windows.Input.MouseButtonEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.MouseButtonEventHandler((object? sender, global::System.Windows.Input.MouseButtonEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).MouseDown += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).MouseDown -= eventHandler);
        });
        
        /// <summary>
        /// MouseEnter is a direct routed event, raised on this element only and not bubbled from
        /// children. Entering a child within the control's bounds produces no extra value.
        /// </summary>
        public IObservable<global::System.Windows.Input.MouseEventArgs> MouseEnter => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.MouseEventArgs>(obs =>
        {
            global::System.Windows.Input.MouseEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.MouseEventHandler((object? sender, global::System.Windows.Input.MouseEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).MouseEnter += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).MouseEnter -= eventHandler);
        });
        
        /// <summary>
        /// Direct event, like MouseEnter. Mapping MouseEnter to true and MouseLeave to false and
        /// merging them yields a hover-state stream, and disposing the merged subscription detaches
        /// both handlers.
        /// </summary>
        public IObservable<global::System.Windows.Input.MouseEventArgs> MouseLeave => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.MouseEventArgs>(obs =>
        {
            global::System.Windows.Input.MouseEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.MouseEventHandler((object? sender, global::System.Windows.Input.MouseEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).MouseLeave += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).MouseLeave -= eventHandler);
        });
        
        /// <summary>
        /// Registration omits handledEventsToo, so this stream stays silent for any press that the
        /// control's own input handling marks handled before the bubble reaches this handler.
        /// PreviewMouseLeftButtonDown is raised before that handling runs.
        /// </summary>
        public IObservable<global::System.Windows.Input.MouseButtonEventArgs> MouseLeftButtonDown => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.MouseButtonEventArgs>(obs =>
        {
            global::System.Windows.Input.MouseButtonEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.MouseButtonEventHandler((object? sender, global::System.Windows.Input.MouseButtonEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).MouseLeftButtonDown += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).MouseLeftButtonDown -= eventHandler);
        });
        
        /// <summary>
        /// The same handled caveat applies to the release. The Click stream further down is the
        /// direct way to observe activation, rather than rebuilding it from presses and releases.
        /// </summary>
        public IObservable<global::System.Windows.Input.MouseButtonEventArgs> MouseLeftButtonUp => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.MouseButtonEventArgs>(obs =>
        {
            global::System.Windows.Input.MouseButtonEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.MouseButtonEventHandler((object? sender, global::System.Windows.Input.MouseButtonEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).MouseLeftButtonUp += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).MouseLeftButtonUp -= eventHandler);
        });
        
        /// <summary>
        /// Raised at input rate while the pointer moves over the control or while the control holds
        /// capture. e.GetPosition reads the device's position at the moment it is called, so it
        /// must be called inside OnNext, not after a scheduler hop.
        /// </summary>
        public IObservable<global::System.Windows.Input.MouseEventArgs> MouseMove => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.MouseEventArgs>(obs =>
        {
            global::System.Windows.Input.MouseEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.MouseEventHandler((object? sender, global::System.Windows.Input.MouseEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).MouseMove += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).MouseMove -= eventHandler);
        });
        
        /// <summary>
        /// Right-button press only. e.ClickCount counts rapid repeated presses, starting at 1.
        /// </summary>
        public IObservable<global::System.Windows.Input.MouseButtonEventArgs> MouseRightButtonDown => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.MouseButtonEventArgs>(obs =>
        {
            global::System.Windows.Input.MouseButtonEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.MouseButtonEventHandler((object? sender, global::System.Windows.Input.MouseButtonEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).MouseRightButtonDown += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).MouseRightButtonDown -= eventHandler);
        });
        
        /// <summary>
        /// Right-button release; e.ButtonState is Released here. e.GetPosition follows the same
        /// read-inside-OnNext rule as MouseMove.
        /// </summary>
        public IObservable<global::System.Windows.Input.MouseButtonEventArgs> MouseRightButtonUp => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.MouseButtonEventArgs>(obs =>
        {
            global::System.Windows.Input.MouseButtonEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.MouseButtonEventHandler((object? sender, global::System.Windows.Input.MouseButtonEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).MouseRightButtonUp += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).MouseRightButtonUp -= eventHandler);
        });
        
        /// <summary>
        /// Release of any button. Paired with MouseDown it brackets a press, but compare
        /// e.ChangedButton, because a second button can go down while the first is held.
        /// </summary>
        public IObservable<global::System.Windows.Input.MouseButtonEventArgs> MouseUp => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.MouseButtonEventArgs>(obs =>
        {
            global::System.Windows.Input.MouseButtonEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.MouseButtonEventHandler((object? sender, global::System.Windows.Input.MouseButtonEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).MouseUp += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).MouseUp -= eventHandler);
        });
        
        /// <summary>
        /// e.Delta is signed, 120 per notch on a standard wheel, so two notches forward sum to 240
        /// over a buffer. Marking e.Handled inside OnNext stops an enclosing ScrollViewer from
        /// scrolling.
        /// </summary>
        public IObservable<global::System.Windows.Input.MouseWheelEventArgs> MouseWheel => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.MouseWheelEventArgs>(obs =>
        {
            global::System.Windows.Input.MouseWheelEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.MouseWheelEventHandler((object? sender, global::System.Windows.Input.MouseWheelEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).MouseWheel += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).MouseWheel -= eventHandler);
        });
        
        /// <summary>
        /// Tunnelling counterpart of DragEnter: it travels from the root down before DragEnter
        /// bubbles up, so a value here arrives first. Setting e.Handled keeps DragEnter away from
        /// handlers registered without handledEventsToo, including the DragEnter stream above.
        /// </summary>
        public IObservable<global::System.Windows.DragEventArgs> PreviewDragEnter => global::System.Reactive.Linq.Observable.Create<global::System.Windows.DragEventArgs>(obs =>
        {
            global::System.Windows.DragEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.DragEventHandler((object? sender, global::System.Windows.DragEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).PreviewDragEnter += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).PreviewDragEnter -= eventHandler);
        });
        
        /// <summary>
        /// Tunnel phase of DragLeave. The same args object is then bubbled as DragLeave, so changes
        /// made here are visible to DragLeave subscribers.
        /// </summary>
        public IObservable<global::System.Windows.DragEventArgs> PreviewDragLeave => global::System.Reactive.Linq.Observable.Create<global::System.Windows.DragEventArgs>(obs =>
        {
            global::System.Windows.DragEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.DragEventHandler((object? sender, global::System.Windows.DragEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).PreviewDragLeave += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).PreviewDragLeave -= eventHandler);
        });
        
        /// <summary>
        /// Sees every drag-over step before DragOver. Setting e.Effects to None and marking the
        /// args handled rejects the drop at this level.
        /// </summary>
        public IObservable<global::System.Windows.DragEventArgs> PreviewDragOver => global::System.Reactive.Linq.Observable.Create<global::System.Windows.DragEventArgs>(obs =>
        {
            global::System.Windows.DragEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.DragEventHandler((object? sender, global::System.Windows.DragEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).PreviewDragOver += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).PreviewDragOver -= eventHandler);
        });
        
        /// <summary>
        /// Fires before Drop. A subscriber that consumes the data here and sets e.Handled keeps the
        /// Drop stream silent for that drop.
        /// </summary>
        public IObservable<global::System.Windows.DragEventArgs> PreviewDrop => global::System.Reactive.Linq.Observable.Create<global::System.Windows.DragEventArgs>(obs =>
        {
            global::System.Windows.DragEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.DragEventHandler((object? sender, global::System.Windows.DragEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).PreviewDrop += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).PreviewDrop -= eventHandler);
        });
        
        /// <summary>
        /// Tunnel phase of GiveFeedback on the drag source. Cursor choices made here can be
        /// overridden by bubbling GiveFeedback handlers unless e.Handled is set.
        /// </summary>
        public IObservable<global::System.Windows.GiveFeedbackEventArgs> PreviewGiveFeedback => global::System.Reactive.Linq.Observable.Create<global::System.Windows.GiveFeedbackEventArgs>(obs =>
        {
            global::System.Windows.GiveFeedbackEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.GiveFeedbackEventHandler((object? sender, global::System.Windows.GiveFeedbackEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).PreviewGiveFeedback += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).PreviewGiveFeedback -= eventHandler);
        });
        
        /// <summary>
        /// Raised before focus actually moves, and setting e.Handled inside OnNext cancels the
        /// change. A delayed subscriber, for example one behind ObserveOn, cannot veto it.
        /// </summary>
        public IObservable<global::System.Windows.Input.KeyboardFocusChangedEventArgs> PreviewGotKeyboardFocus => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.KeyboardFocusChangedEventArgs>(obs =>
        {
            global::System.Windows.Input.KeyboardFocusChangedEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.KeyboardFocusChangedEventHandler((object? sender, global::System.Windows.Input.KeyboardFocusChangedEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).PreviewGotKeyboardFocus += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).PreviewGotKeyboardFocus -= eventHandler);
        });
        
        /// <summary>
        /// Tunnels from the root down to the focused element, so this stream sees keys before any
        /// KeyDown handling below. Marking e.Handled suppresses the KeyDown stream for that key.
        /// </summary>
        public IObservable<global::System.Windows.Input.KeyEventArgs> PreviewKeyDown => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.KeyEventArgs>(obs =>
        {
            global::System.Windows.Input.KeyEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.KeyEventHandler((object? sender, global::System.Windows.Input.KeyEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).PreviewKeyDown += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).PreviewKeyDown -= eventHandler);
        });
        
        /// <summary>
        /// Tunnel phase of KeyUp. e.Key reports Key.System while Alt is held, with the real key in
        /// e.SystemKey.
        /// </summary>
        public IObservable<global::System.Windows.Input.KeyEventArgs> PreviewKeyUp => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.KeyEventArgs>(obs =>
        {
            global::System.Windows.Input.KeyEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.KeyEventHandler((object? sender, global::System.Windows.Input.KeyEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).PreviewKeyUp += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).PreviewKeyUp -= eventHandler);
        });
        
        /// <summary>
        /// Raised on the element that is losing focus, before the change, and handling it cancels
        /// the move. An observer that marks every value handled traps keyboard focus in the control
        /// until its subscription is disposed.
        /// </summary>
        public IObservable<global::System.Windows.Input.KeyboardFocusChangedEventArgs> PreviewLostKeyboardFocus => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.KeyboardFocusChangedEventArgs>(obs =>
        {
            global::System.Windows.Input.KeyboardFocusChangedEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.KeyboardFocusChangedEventHandler((object? sender, global::System.Windows.Input.KeyboardFocusChangedEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).PreviewLostKeyboardFocus += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).PreviewLostKeyboardFocus -= eventHandler);
        });
        
        /// <summary>
        /// Tunnel phase for any button. It reaches this control even when the control's own
        /// processing later marks the bubbling MouseDown handled, so it is the dependable place to
        /// observe presses on a button.
        /// </summary>
        public IObservable<global::System.Windows.Input.MouseButtonEventArgs> PreviewMouseDown => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.MouseButtonEventArgs>(obs =>
        {
            global::System.Windows.Input.MouseButtonEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.MouseButtonEventHandler((object? sender, global::System.Windows.Input.MouseButtonEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).PreviewMouseDown += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).PreviewMouseDown -= eventHandler);
        });
        
        /// <summary>
        /// Left press seen before the bubbling MouseLeftButtonDown. Marking e.Handled here also
        /// marks that bubbling press handled, because both phases share one args object.
        /// </summary>
        public IObservable<global::System.Windows.Input.MouseButtonEventArgs> PreviewMouseLeftButtonDown => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.MouseButtonEventArgs>(obs =>
        {
            global::System.Windows.Input.MouseButtonEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.MouseButtonEventHandler((object? sender, global::System.Windows.Input.MouseButtonEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).PreviewMouseLeftButtonDown += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).PreviewMouseLeftButtonDown -= eventHandler);
        });
        
        /// <summary>
        /// Left release in the tunnel phase. Comparing e.GetPosition relative to the control with
        /// its ActualWidth and ActualHeight tells whether the release happened inside the control.
        /// </summary>
        public IObservable<global::System.Windows.Input.MouseButtonEventArgs> PreviewMouseLeftButtonUp => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.MouseButtonEventArgs>(obs =>
        {
            global::System.Windows.Input.MouseButtonEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.MouseButtonEventHandler((object? sender, global::System.Windows.Input.MouseButtonEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).PreviewMouseLeftButtonUp += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).PreviewMouseLeftButtonUp -= eventHandler);
        });
        
        /// <summary>
        /// Tunnel phase of MouseMove, at the same high rate. It reaches the control even if a
        /// descendant handles MouseMove, so heavy work in OnNext sits on the input path for every
        /// move.
        /// </summary>
        public IObservable<global::System.Windows.Input.MouseEventArgs> PreviewMouseMove => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.MouseEventArgs>(obs =>
        {
            global::System.Windows.Input.MouseEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.MouseEventHandler((object? sender, global::System.Windows.Input.MouseEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).PreviewMouseMove += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).PreviewMouseMove -= eventHandler);
        });
        
        /// <summary>
        /// Right press in the tunnel phase. e.ChangedButton is always Right for this event, so
        /// filtering on it adds nothing.
        /// </summary>
        public IObservable<global::System.Windows.Input.MouseButtonEventArgs> PreviewMouseRightButtonDown => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.MouseButtonEventArgs>(obs =>
        {
            global::System.Windows.Input.MouseButtonEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.MouseButtonEventHandler((object? sender, global::System.Windows.Input.MouseButtonEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).PreviewMouseRightButtonDown += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).PreviewMouseRightButtonDown -= eventHandler);
        });
        
        /// <summary>
        /// Right release in the tunnel phase. Its args object is reused for MouseRightButtonUp, so
        /// marking it handled here is seen by that stream too.
        /// </summary>
        public IObservable<global::System.Windows.Input.MouseButtonEventArgs> PreviewMouseRightButtonUp => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.MouseButtonEventArgs>(obs =>
        {
            global::System.Windows.Input.MouseButtonEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.MouseButtonEventHandler((object? sender, global::System.Windows.Input.MouseButtonEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).PreviewMouseRightButtonUp += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).PreviewMouseRightButtonUp -= eventHandler);
        });
        
        /// <summary>
        /// Release of any button in the tunnel phase. While the control holds mouse capture it
        /// receives the release even when the pointer is outside its bounds, which lets
        /// press-and-drag logic end cleanly.
        /// </summary>
        public IObservable<global::System.Windows.Input.MouseButtonEventArgs> PreviewMouseUp => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.MouseButtonEventArgs>(obs =>
        {
            global::System.Windows.Input.MouseButtonEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.MouseButtonEventHandler((object? sender, global::System.Windows.Input.MouseButtonEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).PreviewMouseUp += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).PreviewMouseUp -= eventHandler);
        });
        
        /// <summary>
        /// Tunnel phase of the wheel. Handling it here keeps the bubbling MouseWheel from scrolling
        /// ancestors, which is one way to stop an inner control from passing wheel input on.
        /// </summary>
        public IObservable<global::System.Windows.Input.MouseWheelEventArgs> PreviewMouseWheel => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.MouseWheelEventArgs>(obs =>
        {
            global::System.Windows.Input.MouseWheelEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.MouseWheelEventHandler((object? sender, global::System.Windows.Input.MouseWheelEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).PreviewMouseWheel += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).PreviewMouseWheel -= eventHandler);
        });
        
        /// <summary>
        /// Raised repeatedly on the drag source during a drag. A subscriber reads e.EscapePressed
        /// and e.KeyStates and can set e.Action to Cancel or Drop before the bubbling
        /// QueryContinueDrag runs.
        /// </summary>
        public IObservable<global::System.Windows.QueryContinueDragEventArgs> PreviewQueryContinueDrag => global::System.Reactive.Linq.Observable.Create<global::System.Windows.QueryContinueDragEventArgs>(obs =>
        {
            global::System.Windows.QueryContinueDragEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.QueryContinueDragEventHandler((object? sender, global::System.Windows.QueryContinueDragEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).PreviewQueryContinueDrag += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).PreviewQueryContinueDrag -= eventHandler);
        });
        
        /// <summary>
        /// Stylus button press in the tunnel phase; e.StylusButton names which button.
        /// </summary>
        public IObservable<global::System.Windows.Input.StylusButtonEventArgs> PreviewStylusButtonDown => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.StylusButtonEventArgs>(obs =>
        {
            global::System.Windows.Input.StylusButtonEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.StylusButtonEventHandler((object? sender, global::System.Windows.Input.StylusButtonEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).PreviewStylusButtonDown += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).PreviewStylusButtonDown -= eventHandler);
        });
        
        /// <summary>
        /// Stylus button release in the tunnel phase; match it to the press through e.StylusButton.
        /// </summary>
        public IObservable<global::System.Windows.Input.StylusButtonEventArgs> PreviewStylusButtonUp => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.StylusButtonEventArgs>(obs =>
        {
            global::System.Windows.Input.StylusButtonEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.StylusButtonEventHandler((object? sender, global::System.Windows.Input.StylusButtonEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).PreviewStylusButtonUp += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).PreviewStylusButtonUp -= eventHandler);
        });
        
        /// <summary>
        /// Uses StylusDownEventArgs, which adds e.TapCount to the usual stylus data, so the
        /// delegate is StylusDownEventHandler.
        /// </summary>
        public IObservable<global::System.Windows.Input.StylusDownEventArgs> PreviewStylusDown => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.StylusDownEventArgs>(obs =>
        {
            global::System.Windows.Input.StylusDownEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.StylusDownEventHandler((object? sender, global::System.Windows.Input.StylusDownEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).PreviewStylusDown += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).PreviewStylusDown -= eventHandler);
        });
        
        /// <summary>
        /// Stylus moving above the digitizer without touching it; e.GetStylusPoints returns the
        /// points collected for this raise.
        /// </summary>
        public IObservable<global::System.Windows.Input.StylusEventArgs> PreviewStylusInAirMove => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.StylusEventArgs>(obs =>
        {
            global::System.Windows.Input.StylusEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.StylusEventHandler((object? sender, global::System.Windows.Input.StylusEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).PreviewStylusInAirMove += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).PreviewStylusInAirMove -= eventHandler);
        });
        
        /// <summary>
        /// Stylus entering detection range over the control, tunnel phase; paired with
        /// PreviewStylusOutOfRange.
        /// </summary>
        public IObservable<global::System.Windows.Input.StylusEventArgs> PreviewStylusInRange => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.StylusEventArgs>(obs =>
        {
            global::System.Windows.Input.StylusEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.StylusEventHandler((object? sender, global::System.Windows.Input.StylusEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).PreviewStylusInRange += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).PreviewStylusInRange -= eventHandler);
        });
        
        /// <summary>
        /// Stylus moving while in contact. One raise can batch several points, so read
        /// e.GetStylusPoints(element) rather than a single position.
        /// </summary>
        public IObservable<global::System.Windows.Input.StylusEventArgs> PreviewStylusMove => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.StylusEventArgs>(obs =>
        {
            global::System.Windows.Input.StylusEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.StylusEventHandler((object? sender, global::System.Windows.Input.StylusEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).PreviewStylusMove += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).PreviewStylusMove -= eventHandler);
        });
        
        /// <summary>
        /// Stylus leaving detection range, tunnel phase; closes what PreviewStylusInRange opened.
        /// </summary>
        public IObservable<global::System.Windows.Input.StylusEventArgs> PreviewStylusOutOfRange => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.StylusEventArgs>(obs =>
        {
            global::System.Windows.Input.StylusEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.StylusEventHandler((object? sender, global::System.Windows.Input.StylusEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).PreviewStylusOutOfRange += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).PreviewStylusOutOfRange -= eventHandler);
        });
        
        /// <summary>
        /// Recognised system gestures, such as Tap or Drag, arrive as e.SystemGesture values; the
        /// delegate type is StylusSystemGestureEventHandler.
        /// </summary>
        public IObservable<global::System.Windows.Input.StylusSystemGestureEventArgs> PreviewStylusSystemGesture => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.StylusSystemGestureEventArgs>(obs =>
        {
            global::System.Windows.Input.StylusSystemGestureEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.StylusSystemGestureEventHandler((object? sender, global::System.Windows.Input.StylusSystemGestureEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).PreviewStylusSystemGesture += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).PreviewStylusSystemGesture -= eventHandler);
        });
        
        /// <summary>
        /// Stylus lifted, tunnel phase. It carries plain StylusEventArgs, unlike the down event
        /// with its tap count.
        /// </summary>
        public IObservable<global::System.Windows.Input.StylusEventArgs> PreviewStylusUp => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.StylusEventArgs>(obs =>
        {
            global::System.Windows.Input.StylusEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.StylusEventHandler((object? sender, global::System.Windows.Input.StylusEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).PreviewStylusUp += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).PreviewStylusUp -= eventHandler);
        });
        
        /// <summary>
        /// Receives composed text in e.Text before TextInput. Because text arrives through
        /// composition, e.Text can hold more than one character per raise, for example after an
        /// input-method commit.
        /// </summary>
        public IObservable<global::System.Windows.Input.TextCompositionEventArgs> PreviewTextInput => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.TextCompositionEventArgs>(obs =>
        {
            global::System.Windows.Input.TextCompositionEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.TextCompositionEventHandler((object? sender, global::System.Windows.Input.TextCompositionEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).PreviewTextInput += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).PreviewTextInput -= eventHandler);
        });
        
        /// <summary>
        /// First contact of a finger, tunnel phase. Each finger has its own e.TouchDevice, and
        /// e.GetTouchPoint(element) must be read inside OnNext to get the position at this raise.
        /// </summary>
        public IObservable<global::System.Windows.Input.TouchEventArgs> PreviewTouchDown => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.TouchEventArgs>(obs =>
        {
            System.EventHandler<global::System.Windows.Input.TouchEventArgs> eventHandler = null!;
            eventHandler = new global::System.EventHandler<global::System.Windows.Input.TouchEventArgs>((object? sender, global::System.Windows.Input.TouchEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).PreviewTouchDown += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).PreviewTouchDown -= eventHandler);
        });
        
        /// <summary>
        /// Per-finger movement, tunnel phase. Grouping by e.TouchDevice.Id splits simultaneous
        /// fingers into separate sequences.
        /// </summary>
        public IObservable<global::System.Windows.Input.TouchEventArgs> PreviewTouchMove => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.TouchEventArgs>(obs =>
        {
            System.EventHandler<global::System.Windows.Input.TouchEventArgs> eventHandler = null!;
            eventHandler = new global::System.EventHandler<global::System.Windows.Input.TouchEventArgs>((object? sender, global::System.Windows.Input.TouchEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).PreviewTouchMove += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).PreviewTouchMove -= eventHandler);
        });
        
        /// <summary>
        /// Finger lifted, tunnel phase. Since none of these observables complete, this value is
        /// what marks the end of a per-device group that a GroupBy on the move stream would
        /// otherwise keep open.
        /// </summary>
        public IObservable<global::System.Windows.Input.TouchEventArgs> PreviewTouchUp => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.TouchEventArgs>(obs =>
        {
            System.EventHandler<global::System.Windows.Input.TouchEventArgs> eventHandler = null!;
            eventHandler = new global::System.EventHandler<global::System.Windows.Input.TouchEventArgs>((object? sender, global::System.Windows.Input.TouchEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).PreviewTouchUp += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).PreviewTouchUp -= eventHandler);
        });
        
        /// <summary>
        /// Bubbling phase after PreviewQueryContinueDrag. If neither phase sets e.Action or marks
        /// the args handled, WPF's default decides whether the drag continues.
        /// </summary>
        public IObservable<global::System.Windows.QueryContinueDragEventArgs> QueryContinueDrag => global::System.Reactive.Linq.Observable.Create<global::System.Windows.QueryContinueDragEventArgs>(obs =>
        {
            global::System.Windows.QueryContinueDragEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.QueryContinueDragEventHandler((object? sender, global::System.Windows.QueryContinueDragEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).QueryContinueDrag += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).QueryContinueDrag -= eventHandler);
        });
        
        /// <summary>
        /// Asks which cursor to show over the control; setting e.Cursor and e.Handled inside OnNext
        /// chooses it. It is raised often while the pointer moves, so the work per value should
        /// stay small.
        /// </summary>
        public IObservable<global::System.Windows.Input.QueryCursorEventArgs> QueryCursor => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.QueryCursorEventArgs>(obs =>
        {
            global::System.Windows.Input.QueryCursorEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.QueryCursorEventHandler((object? sender, global::System.Windows.Input.QueryCursorEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).QueryCursor += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).QueryCursor -= eventHandler);
        });
        
        /// <summary>
        /// Bubbling stylus-button press. It also reaches this stream from descendants, so
        /// e.OriginalSource shows where the stylus actually was.
        /// </summary>
        public IObservable<global::System.Windows.Input.StylusButtonEventArgs> StylusButtonDown => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.StylusButtonEventArgs>(obs =>
        {
            global::System.Windows.Input.StylusButtonEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.StylusButtonEventHandler((object? sender, global::System.Windows.Input.StylusButtonEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).StylusButtonDown += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).StylusButtonDown -= eventHandler);
        });
        
        /// <summary>
        /// Bubbling stylus-button release, the counterpart of StylusButtonDown.
        /// </summary>
        public IObservable<global::System.Windows.Input.StylusButtonEventArgs> StylusButtonUp => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.StylusButtonEventArgs>(obs =>
        {
            global::System.Windows.Input.StylusButtonEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.StylusButtonEventHandler((object? sender, global::System.Windows.Input.StylusButtonEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).StylusButtonUp += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).StylusButtonUp -= eventHandler);
        });
        
        /// <summary>
        /// Bubbling stylus contact with e.TapCount. WPF also promotes stylus input to mouse events,
        /// so a subscriber to both StylusDown and MouseDown can see one contact twice.
        /// </summary>
        public IObservable<global::System.Windows.Input.StylusDownEventArgs> StylusDown => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.StylusDownEventArgs>(obs =>
        {
            global::System.Windows.Input.StylusDownEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.StylusDownEventHandler((object? sender, global::System.Windows.Input.StylusDownEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).StylusDown += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).StylusDown -= eventHandler);
        });
        
        /// <summary>
        /// Stylus moving into the control's bounds; like MouseEnter it is not bubbled from
        /// children.
        /// </summary>
        public IObservable<global::System.Windows.Input.StylusEventArgs> StylusEnter => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.StylusEventArgs>(obs =>
        {
            global::System.Windows.Input.StylusEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.StylusEventHandler((object? sender, global::System.Windows.Input.StylusEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).StylusEnter += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).StylusEnter -= eventHandler);
        });
        
        /// <summary>
        /// Bubbling in-air stylus movement, after PreviewStylusInAirMove.
        /// </summary>
        public IObservable<global::System.Windows.Input.StylusEventArgs> StylusInAirMove => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.StylusEventArgs>(obs =>
        {
            global::System.Windows.Input.StylusEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.StylusEventHandler((object? sender, global::System.Windows.Input.StylusEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).StylusInAirMove += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).StylusInAirMove -= eventHandler);
        });
        
        /// <summary>
        /// Bubbling notice that the stylus came into range over the control.
        /// </summary>
        public IObservable<global::System.Windows.Input.StylusEventArgs> StylusInRange => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.StylusEventArgs>(obs =>
        {
            global::System.Windows.Input.StylusEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.StylusEventHandler((object? sender, global::System.Windows.Input.StylusEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).StylusInRange += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).StylusInRange -= eventHandler);
        });
        
        /// <summary>
        /// Direct counterpart of StylusEnter. Merging the two as booleans gives a stylus hover
        /// state.
        /// </summary>
        public IObservable<global::System.Windows.Input.StylusEventArgs> StylusLeave => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.StylusEventArgs>(obs =>
        {
            global::System.Windows.Input.StylusEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.StylusEventHandler((object? sender, global::System.Windows.Input.StylusEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).StylusLeave += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).StylusLeave -= eventHandler);
        });
        
        /// <summary>
        /// Bubbling stylus movement in contact, after PreviewStylusMove; the same batched-points
        /// rule applies.
        /// </summary>
        public IObservable<global::System.Windows.Input.StylusEventArgs> StylusMove => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.StylusEventArgs>(obs =>
        {
            global::System.Windows.Input.StylusEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.StylusEventHandler((object? sender, global::System.Windows.Input.StylusEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).StylusMove += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).StylusMove -= eventHandler);
        });
        
        /// <summary>
        /// Bubbling notice that the stylus left detection range.
        /// </summary>
        public IObservable<global::System.Windows.Input.StylusEventArgs> StylusOutOfRange => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.StylusEventArgs>(obs =>
        {
            global::System.Windows.Input.StylusEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.StylusEventHandler((object? sender, global::System.Windows.Input.StylusEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).StylusOutOfRange += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).StylusOutOfRange -= eventHandler);
        });
        
        /// <summary>
        /// Bubbling system-gesture notice. Once a preview handler marks the shared args handled,
        /// this stream gets nothing for that gesture.
        /// </summary>
        public IObservable<global::System.Windows.Input.StylusSystemGestureEventArgs> StylusSystemGesture => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.StylusSystemGestureEventArgs>(obs =>
        {
            global::System.Windows.Input.StylusSystemGestureEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.StylusSystemGestureEventHandler((object? sender, global::System.Windows.Input.StylusSystemGestureEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).StylusSystemGesture += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).StylusSystemGesture -= eventHandler);
        });
        
        /// <summary>
        /// Bubbling stylus lift, the closing event of a StylusDown contact.
        /// </summary>
        public IObservable<global::System.Windows.Input.StylusEventArgs> StylusUp => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.StylusEventArgs>(obs =>
        {
            global::System.Windows.Input.StylusEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.StylusEventHandler((object? sender, global::System.Windows.Input.StylusEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).StylusUp += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).StylusUp -= eventHandler);
        });
        
        /// <summary>
        /// Bubbling text composition. An element that consumes the text can mark it handled first,
        /// leaving this stream silent, so PreviewTextInput is where to observe it reliably.
        /// </summary>
        public IObservable<global::System.Windows.Input.TextCompositionEventArgs> TextInput => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.TextCompositionEventArgs>(obs =>
        {
            global::System.Windows.Input.TextCompositionEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.TextCompositionEventHandler((object? sender, global::System.Windows.Input.TextCompositionEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).TextInput += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).TextInput -= eventHandler);
        });
        
        /// <summary>
        /// Bubbling first contact. Touch that is not handled is promoted to mouse input, so
        /// TouchDown and MouseDown subscribers may both see the same press.
        /// </summary>
        public IObservable<global::System.Windows.Input.TouchEventArgs> TouchDown => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.TouchEventArgs>(obs =>
        {
            System.EventHandler<global::System.Windows.Input.TouchEventArgs> eventHandler = null!;
            eventHandler = new global::System.EventHandler<global::System.Windows.Input.TouchEventArgs>((object? sender, global::System.Windows.Input.TouchEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).TouchDown += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).TouchDown -= eventHandler);
        });
        
        /// <summary>
        /// A finger moving into the control's bounds; e.TouchDevice separates several fingers
        /// entering together.
        /// </summary>
        public IObservable<global::System.Windows.Input.TouchEventArgs> TouchEnter => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.TouchEventArgs>(obs =>
        {
            System.EventHandler<global::System.Windows.Input.TouchEventArgs> eventHandler = null!;
            eventHandler = new global::System.EventHandler<global::System.Windows.Input.TouchEventArgs>((object? sender, global::System.Windows.Input.TouchEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).TouchEnter += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).TouchEnter -= eventHandler);
        });
        
        /// <summary>
        /// A finger leaving the control's bounds; pair it with TouchEnter per e.TouchDevice to
        /// track which contacts are inside.
        /// </summary>
        public IObservable<global::System.Windows.Input.TouchEventArgs> TouchLeave => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.TouchEventArgs>(obs =>
        {
            System.EventHandler<global::System.Windows.Input.TouchEventArgs> eventHandler = null!;
            eventHandler = new global::System.EventHandler<global::System.Windows.Input.TouchEventArgs>((object? sender, global::System.Windows.Input.TouchEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).TouchLeave += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).TouchLeave -= eventHandler);
        });
        
        /// <summary>
        /// Bubbling per-finger movement, after PreviewTouchMove; read positions through
        /// e.GetTouchPoint inside OnNext.
        /// </summary>
        public IObservable<global::System.Windows.Input.TouchEventArgs> TouchMove => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.TouchEventArgs>(obs =>
        {
            System.EventHandler<global::System.Windows.Input.TouchEventArgs> eventHandler = null!;
            eventHandler = new global::System.EventHandler<global::System.Windows.Input.TouchEventArgs>((object? sender, global::System.Windows.Input.TouchEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).TouchMove += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).TouchMove -= eventHandler);
        });
        
        /// <summary>
        /// Bubbling finger lift that ends a TouchDown contact; promoted mouse input may follow it.
        /// </summary>
        public IObservable<global::System.Windows.Input.TouchEventArgs> TouchUp => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.TouchEventArgs>(obs =>
        {
            System.EventHandler<global::System.Windows.Input.TouchEventArgs> eventHandler = null!;
            eventHandler = new global::System.EventHandler<global::System.Windows.Input.TouchEventArgs>((object? sender, global::System.Windows.Input.TouchEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.UIElement)this._data).TouchUp += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.UIElement)this._data).TouchUp -= eventHandler);
        });
        
        /// <summary>
        /// From here on the casts change to FrameworkElement, the class that declares this event
        /// and the ones after it. The closing args include e.CursorLeft and e.CursorTop.
        /// </summary>
        public IObservable<global::System.Windows.Controls.ContextMenuEventArgs> ContextMenuClosing => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Controls.ContextMenuEventArgs>(obs =>
        {
            global::System.Windows.Controls.ContextMenuEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Controls.ContextMenuEventHandler((object? sender, global::System.Windows.Controls.ContextMenuEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.FrameworkElement)this._data).ContextMenuClosing += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.FrameworkElement)this._data).ContextMenuClosing -= eventHandler);
        });
        
        /// <summary>
        /// Raised before a context menu opens. Marking e.Handled inside OnNext cancels the opening,
        /// which a delayed subscriber cannot do.
        /// </summary>
        public IObservable<global::System.Windows.Controls.ContextMenuEventArgs> ContextMenuOpening => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Controls.ContextMenuEventArgs>(obs =>
        {
            global::System.Windows.Controls.ContextMenuEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Controls.ContextMenuEventHandler((object? sender, global::System.Windows.Controls.ContextMenuEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.FrameworkElement)this._data).ContextMenuOpening += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.FrameworkElement)this._data).ContextMenuOpening -= eventHandler);
        });
        
        /// <summary>
        /// A CLR event with a boxed OldValue and NewValue. It also fires when an inherited
        /// DataContext changes on an ancestor, not only when the control's own DataContext is
        /// assigned.
        /// </summary>
        public IObservable<global::System.Windows.DependencyPropertyChangedEventArgs> DataContextChanged => global::System.Reactive.Linq.Observable.Create<global::System.Windows.DependencyPropertyChangedEventArgs>(obs =>
        {
            global::System.Windows.DependencyPropertyChangedEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.DependencyPropertyChangedEventHandler((object? sender, global::System.Windows.DependencyPropertyChangedEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.FrameworkElement)this._data).DataContextChanged += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.FrameworkElement)this._data).DataContextChanged -= eventHandler);
        });
        
        /// <summary>
        /// Raised once, when the element finishes initialization. Nothing is replayed, so
        /// subscribing afterwards yields nothing; check IsInitialized before subscribing and
        /// combine the two.
        /// </summary>
        public IObservable<System.EventArgs> Initialized => global::System.Reactive.Linq.Observable.Create<System.EventArgs>(obs =>
        {
            System.EventHandler eventHandler = null!;
            eventHandler = new System.EventHandler((object? sender, System.EventArgs e) => obs.OnNext(e));
            ((global::System.Windows.FrameworkElement)this._data).Initialized += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.FrameworkElement)this._data).Initialized -= eventHandler);
        });
        
        /// <summary>
        /// Can be raised again when the control is removed from a tree and added back, so one-shot
        /// work needs Take(1). Like every stream here it never completes on its own.
        /// </summary>
        public IObservable<global::System.Windows.RoutedEventArgs> Loaded => global::System.Reactive.Linq.Observable.Create<global::System.Windows.RoutedEventArgs>(obs =>
        {
            global::System.Windows.RoutedEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.RoutedEventHandler((object? sender, global::System.Windows.RoutedEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.FrameworkElement)this._data).Loaded += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.FrameworkElement)this._data).Loaded -= eventHandler);
        });
        
        /// <summary>
        /// Bubbling request for ancestors such as a ScrollViewer to bring the control into view.
        /// Marking e.Handled inside OnNext stops the scroll, and e.TargetRect names the area
        /// requested.
        /// </summary>
        public IObservable<global::System.Windows.RequestBringIntoViewEventArgs> RequestBringIntoView => global::System.Reactive.Linq.Observable.Create<global::System.Windows.RequestBringIntoViewEventArgs>(obs =>
        {
            global::System.Windows.RequestBringIntoViewEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.RequestBringIntoViewEventHandler((object? sender, global::System.Windows.RequestBringIntoViewEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.FrameworkElement)this._data).RequestBringIntoView += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.FrameworkElement)this._data).RequestBringIntoView -= eventHandler);
        });
        
        /// <summary>
        /// e.PreviousSize and e.NewSize give the old and new sizes, with the e.WidthChanged and
        /// e.HeightChanged flags. For example, width 100 to 120 with height kept at 30 yields
        /// WidthChanged true and HeightChanged false.
        /// </summary>
        public IObservable<global::System.Windows.SizeChangedEventArgs> SizeChanged => global::System.Reactive.Linq.Observable.Create<global::System.Windows.SizeChangedEventArgs>(obs =>
        {
            global::System.Windows.SizeChangedEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.SizeChangedEventHandler((object? sender, global::System.Windows.SizeChangedEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.FrameworkElement)this._data).SizeChanged += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.FrameworkElement)this._data).SizeChanged -= eventHandler);
        });
        
        /// <summary>
        /// Raised only for bindings on the control that set NotifyOnSourceUpdated; without that
        /// flag this observable stays silent. e.Property names the bound property.
        /// </summary>
        public IObservable<global::System.Windows.Data.DataTransferEventArgs> SourceUpdated => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Data.DataTransferEventArgs>(obs =>
        {
            System.EventHandler<global::System.Windows.Data.DataTransferEventArgs> eventHandler = null!;
            eventHandler = new global::System.EventHandler<global::System.Windows.Data.DataTransferEventArgs>((object? sender, global::System.Windows.Data.DataTransferEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.FrameworkElement)this._data).SourceUpdated += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.FrameworkElement)this._data).SourceUpdated -= eventHandler);
        });
        
        /// <summary>
        /// Counterpart for NotifyOnTargetUpdated, raised when such a binding pushes a new value
        /// into the control.
        /// </summary>
        public IObservable<global::System.Windows.Data.DataTransferEventArgs> TargetUpdated => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Data.DataTransferEventArgs>(obs =>
        {
            System.EventHandler<global::System.Windows.Data.DataTransferEventArgs> eventHandler = null!;
            eventHandler = new global::System.EventHandler<global::System.Windows.Data.DataTransferEventArgs>((object? sender, global::System.Windows.Data.DataTransferEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.FrameworkElement)this._data).TargetUpdated += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.FrameworkElement)this._data).TargetUpdated -= eventHandler);
        });
        
        /// <summary>
        /// Raised as the control's tooltip closes; pairs with ToolTipOpening to track whether a
        /// tooltip is shown.
        /// </summary>
        public IObservable<global::System.Windows.Controls.ToolTipEventArgs> ToolTipClosing => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Controls.ToolTipEventArgs>(obs =>
        {
            global::System.Windows.Controls.ToolTipEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Controls.ToolTipEventHandler((object? sender, global::System.Windows.Controls.ToolTipEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.FrameworkElement)this._data).ToolTipClosing += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.FrameworkElement)this._data).ToolTipClosing -= eventHandler);
        });
        
        /// <summary>
        /// Marking e.Handled inside OnNext cancels showing the tooltip. The subscriber runs before
        /// the tooltip appears, so it can also set the ToolTip content here.
        /// </summary>
        public IObservable<global::System.Windows.Controls.ToolTipEventArgs> ToolTipOpening => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Controls.ToolTipEventArgs>(obs =>
        {
            global::System.Windows.Controls.ToolTipEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Controls.ToolTipEventHandler((object? sender, global::System.Windows.Controls.ToolTipEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.FrameworkElement)this._data).ToolTipOpening += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.FrameworkElement)this._data).ToolTipOpening -= eventHandler);
        });
        
        /// <summary>
        /// Raised when the control leaves the tree, possibly more than once over its life.
        /// Disposing other subscriptions here releases their handlers, but this subscription must
        /// be disposed as well.
        /// </summary>
        public IObservable<global::System.Windows.RoutedEventArgs> Unloaded => global::System.Reactive.Linq.Observable.Create<global::System.Windows.RoutedEventArgs>(obs =>
        {
            global::System.Windows.RoutedEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.RoutedEventHandler((object? sender, global::System.Windows.RoutedEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.FrameworkElement)this._data).Unloaded += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.FrameworkElement)this._data).Unloaded -= eventHandler);
        });
        
        /// <summary>
        /// Casts to Control, which declares MouseDoubleClick. A double click still produces two
        /// presses on the MouseDown streams, so a subscriber to both sees all three values.
        /// </summary>
        public IObservable<global::System.Windows.Input.MouseButtonEventArgs> MouseDoubleClick => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.MouseButtonEventArgs>(obs =>
        {
            global::System.Windows.Input.MouseButtonEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.MouseButtonEventHandler((object? sender, global::System.Windows.Input.MouseButtonEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.Controls.Control)this._data).MouseDoubleClick += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.Controls.Control)this._data).MouseDoubleClick -= eventHandler);
        });
        
        /// <summary>
        /// Tunnel phase of the double click on Control, seen before MouseDoubleClick.
        /// </summary>
        public IObservable<global::System.Windows.Input.MouseButtonEventArgs> PreviewMouseDoubleClick => global::System.Reactive.Linq.Observable.Create<global::System.Windows.Input.MouseButtonEventArgs>(obs =>
        {
            global::System.Windows.Input.MouseButtonEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.Input.MouseButtonEventHandler((object? sender, global::System.Windows.Input.MouseButtonEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.Controls.Control)this._data).PreviewMouseDoubleClick += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.Controls.Control)this._data).PreviewMouseDoubleClick -= eventHandler);
        });
        
        /// <summary>
        /// Casts to ButtonBase, which declares Click. It fires once per activation, whether by
        /// mouse or keyboard, so it is the stream to use for the control's action rather than the
        /// raw button events.
        /// </summary>
        public IObservable<global::System.Windows.RoutedEventArgs> Click => global::System.Reactive.Linq.Observable.Create<global::System.Windows.RoutedEventArgs>(obs =>
        {
            global::System.Windows.RoutedEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.RoutedEventHandler((object? sender, global::System.Windows.RoutedEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.Controls.Primitives.ButtonBase)this._data).Click += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.Controls.Primitives.ButtonBase)this._data).Click -= eventHandler);
        });
        
        /// <summary>
        /// Casts to ToggleButton, which declares Checked, Indeterminate and Unchecked. Checked is
        /// raised when IsChecked becomes true, whether by a click or by code or a binding setting
        /// the property.
        /// </summary>
        public IObservable<global::System.Windows.RoutedEventArgs> Checked => global::System.Reactive.Linq.Observable.Create<global::System.Windows.RoutedEventArgs>(obs =>
        {
            global::System.Windows.RoutedEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.RoutedEventHandler((object? sender, global::System.Windows.RoutedEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.Controls.Primitives.ToggleButton)this._data).Checked += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.Controls.Primitives.ToggleButton)this._data).Checked -= eventHandler);
        });
        
        /// <summary>
        /// Raised when IsChecked becomes null. Merging it with Checked and Unchecked, mapped to
        /// null, true and false, gives a three-state stream.
        /// </summary>
        public IObservable<global::System.Windows.RoutedEventArgs> Indeterminate => global::System.Reactive.Linq.Observable.Create<global::System.Windows.RoutedEventArgs>(obs =>
        {
            global::System.Windows.RoutedEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.RoutedEventHandler((object? sender, global::System.Windows.RoutedEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.Controls.Primitives.ToggleButton)this._data).Indeterminate += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.Controls.Primitives.ToggleButton)this._data).Indeterminate -= eventHandler);
        });
        
        /// <summary>
        /// Raised when IsChecked becomes false. With no initial value, a subscriber needing the
        /// state at subscription time should start with the current IsChecked.
        /// </summary>
        public IObservable<global::System.Windows.RoutedEventArgs> Unchecked => global::System.Reactive.Linq.Observable.Create<global::System.Windows.RoutedEventArgs>(obs =>
        {
            global::System.Windows.RoutedEventHandler eventHandler = null!;
            eventHandler = new global::System.Windows.RoutedEventHandler((object? sender, global::System.Windows.RoutedEventArgs e) => obs.OnNext(e));
            ((global::System.Windows.Controls.Primitives.ToggleButton)this._data).Unchecked += eventHandler;
            return Disposable.Create(() => ((global::System.Windows.Controls.Primitives.ToggleButton)this._data).Unchecked -= eventHandler);
        });
        
        /// <summary>
        /// Activate is declared on the Telerik control itself, so here no base-class cast is
        /// needed. It uses the generic EventHandler with Telerik's RadRoutedEventArgs.
        /// </summary>
        public IObservable<global::Telerik.Windows.RadRoutedEventArgs> Activate => global::System.Reactive.Linq.Observable.Create<global::Telerik.Windows.RadRoutedEventArgs>(obs =>
        {
            System.EventHandler<global::Telerik.Windows.RadRoutedEventArgs> eventHandler = null!;
            eventHandler = new System.EventHandler<global::Telerik.Windows.RadRoutedEventArgs>((object? sender, global::Telerik.Windows.RadRoutedEventArgs e) => obs.OnNext(e));
            this._data.Activate += eventHandler;
            return Disposable.Create(() => this._data.Activate -= eventHandler);
        });
        
    }
}
