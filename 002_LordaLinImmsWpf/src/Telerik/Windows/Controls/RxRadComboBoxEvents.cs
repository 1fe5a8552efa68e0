/*
 * Turns the events of one RadComboBox into IObservable sequences that attach a handler on
 * subscribe and detach it on dispose. Each getter returns a new Observable.Create sequence, and
 * nothing touches the control until Subscribe runs the inner lambda. That lambda builds a handler,
 * adds it to the event, and returns a Disposable that removes the same handler. Each handler
 * passes only the event arguments to OnNext and drops the sender. The wrapped control is the only
 * shared state. The sequences never call OnCompleted or OnError, so a subscriber stays attached
 * until it disposes its subscription.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Keeps no subscription state of its own, since each handler lives in the closure of one
    /// subscription. One wrapper can therefore serve any number of subscribers to any mix of its
    /// sequences at once.
    /// </summary>
    internal class RxRadComboBoxEvents
    {
        /// <summary>
        /// The control whose events are exposed. It is assigned once and read by every subscribe
        /// and dispose lambda. A null value is not rejected here, so the failure only shows up when
        /// something subscribes and the += dereferences it.
        /// </summary>
        private readonly RadComboBox _data;

        /// <summary>
        /// Only stores the control. No handler is attached at construction, so creating a wrapper
        /// costs nothing until one of its sequences is subscribed.
        /// </summary>
        public RxRadComboBoxEvents(RadComboBox data)
        {
            this._data = data;
        }

        /// <summary>
        /// A drop-target event raised when a drag first moves over the control. DragEventArgs carry
        /// Data, KeyStates and the allowed Effects. OnNext runs inside the handler, so an observer
        /// that reads Data or sets Effects must do it synchronously, not after ObserveOn or any
        /// other scheduler hop.
        /// </summary>
        public IObservable<DragEventArgs> DragEnter
        {
            get
            {
                // Observable.Create defers all work, and its lambda runs once per Subscribe call.
                // Two subscribers to one returned sequence get two separate handlers, and each
                // raised event reaches each subscriber exactly once. Calling the getter twice also
                // yields two independent sequences.
                return Observable.Create((IObserver<DragEventArgs> obs) => {
                    // Passes the args on synchronously, on the thread that raises the event, which
                    // is normally the control's dispatcher thread. The sender is dropped, so an
                    // observer that needs the source reads e.Source or e.OriginalSource instead.
                    DragEventHandler handler = delegate(object sender, DragEventArgs e) {
                        obs.OnNext(e);
                    };
                    // A handler added with += is registered without handledEventsToo. For routed
                    // events it is skipped once an earlier handler on the route marks the event
                    // Handled, and this stream then stays silent for that occurrence.
                    this._data.DragEnter += handler;
                    // The returned disposable removes the exact delegate instance held in handler.
                    // A freshly written lambda here would not match, and the original handler
                    // would stay attached. Disposable.Create runs its action at most once, so
                    // disposing the subscription twice does not remove the handler twice.
                    return Disposable.Create(delegate {
                        this._data.DragEnter -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// The counterpart of DragEnter. Bubbling drag events also arrive from elements inside the
        /// control, so moving between inner parts can produce extra enter and leave pairs.
        /// OriginalSource tells those apart.
        /// </summary>
        public IObservable<DragEventArgs> DragLeave
        {
            get
            {
                return Observable.Create((IObserver<DragEventArgs> obs) => {
                    DragEventHandler handler = delegate(object sender, DragEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.DragLeave += handler;
                    return Disposable.Create(delegate {
                        this._data.DragLeave -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Raised repeatedly while a drag moves over the control. An observer sets e.Effects, for
        /// example to DragDropEffects.None, and marks Handled to choose the effect reported back to
        /// the drag source. Values set after OnNext returns are ignored.
        /// </summary>
        public IObservable<DragEventArgs> DragOver
        {
            get
            {
                return Observable.Create((IObserver<DragEventArgs> obs) => {
                    DragEventHandler handler = delegate(object sender, DragEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.DragOver += handler;
                    return Disposable.Create(delegate {
                        this._data.DragOver -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Raised once when data is released over the control. Observers read e.Data and can set
        /// e.Effects to tell the source which operation happened, which again must happen inside
        /// OnNext.
        /// </summary>
        public IObservable<DragEventArgs> Drop
        {
            get
            {
                return Observable.Create((IObserver<DragEventArgs> obs) => {
                    DragEventHandler handler = delegate(object sender, DragEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.Drop += handler;
                    return Disposable.Create(delegate {
                        this._data.Drop -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// A plain CLR event fed by a dependency property change, not a routed event. It fires only
        /// for this control and has no Handled flag. OldValue and NewValue are boxed booleans, for
        /// example false then true when Focusable is switched on.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> FocusableChanged
        {
            get
            {
                return Observable.Create((IObserver<DependencyPropertyChangedEventArgs> obs) => {
                    DependencyPropertyChangedEventHandler handler = delegate(object sender, DependencyPropertyChangedEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.FocusableChanged += handler;
                    return Disposable.Create(delegate {
                        this._data.FocusableChanged -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Raised on the drag source, not the target, while this control is the element that
        /// started DoDragDrop. An observer can set UseDefaultCursors to false, set its own cursor
        /// and mark Handled, all before OnNext returns.
        /// </summary>
        public IObservable<GiveFeedbackEventArgs> GiveFeedback
        {
            get
            {
                return Observable.Create((IObserver<GiveFeedbackEventArgs> obs) => {
                    GiveFeedbackEventHandler handler = delegate(object sender, GiveFeedbackEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.GiveFeedback += handler;
                    return Disposable.Create(delegate {
                        this._data.GiveFeedback -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// A bubbling routed event for logical focus. Focus moving to an element inside the control
        /// also arrives here. Filtering on OriginalSource keeps only the moves that matter.
        /// </summary>
        public IObservable<RoutedEventArgs> GotFocus
        {
            get
            {
                return Observable.Create((IObserver<RoutedEventArgs> obs) => {
                    RoutedEventHandler handler = delegate(object sender, RoutedEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.GotFocus += handler;
                    return Disposable.Create(delegate {
                        this._data.GotFocus -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// The args carry OldFocus and NewFocus. When focus moves between two elements that are
        /// both inside the control, an observer can compare them and ignore the move.
        /// </summary>
        public IObservable<KeyboardFocusChangedEventArgs> GotKeyboardFocus
        {
            get
            {
                return Observable.Create((IObserver<KeyboardFocusChangedEventArgs> obs) => {
                    KeyboardFocusChangedEventHandler handler = delegate(object sender, KeyboardFocusChangedEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.GotKeyboardFocus += handler;
                    return Disposable.Create(delegate {
                        this._data.GotKeyboardFocus -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// A bubbling event raised when this control or a descendant captures the mouse. The args
        /// are plain MouseEventArgs, so a position comes from e.GetPosition relative to a chosen
        /// element.
        /// </summary>
        public IObservable<MouseEventArgs> GotMouseCapture
        {
            get
            {
                return Observable.Create((IObserver<MouseEventArgs> obs) => {
                    MouseEventHandler handler = delegate(object sender, MouseEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.GotMouseCapture += handler;
                    return Disposable.Create(delegate {
                        this._data.GotMouseCapture -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// The stylus counterpart of GotMouseCapture. StylusEventArgs expose the StylusDevice that
        /// took capture and a GetPosition method.
        /// </summary>
        public IObservable<StylusEventArgs> GotStylusCapture
        {
            get
            {
                return Observable.Create((IObserver<StylusEventArgs> obs) => {
                    StylusEventHandler handler = delegate(object sender, StylusEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.GotStylusCapture += handler;
                    return Disposable.Create(delegate {
                        this._data.GotStylusCapture -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Touch events use the generic EventHandler&lt;TouchEventArgs&gt; rather than a dedicated
        /// delegate, so the handler is declared with that type. The delegate type must match the
        /// event exactly for the += to compile. TouchDevice identifies which contact took capture.
        /// </summary>
        public IObservable<TouchEventArgs> GotTouchCapture
        {
            get
            {
                return Observable.Create((IObserver<TouchEventArgs> obs) => {
                    EventHandler<TouchEventArgs> handler = delegate(object sender, TouchEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.GotTouchCapture += handler;
                    return Disposable.Create(delegate {
                        this._data.GotTouchCapture -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Fires when the effective IsEnabled value changes. That includes an ancestor being
        /// disabled, not only this control's own property being set. NewValue false means the
        /// control no longer takes input.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsEnabledChanged
        {
            get
            {
                return Observable.Create((IObserver<DependencyPropertyChangedEventArgs> obs) => {
                    DependencyPropertyChangedEventHandler handler = delegate(object sender, DependencyPropertyChangedEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.IsEnabledChanged += handler;
                    return Disposable.Create(delegate {
                        this._data.IsEnabledChanged -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Fires when IsHitTestVisible flips. While it is false, hit testing skips the control, so
        /// the mouse-over and mouse-button streams stop receiving pointer input that would have
        /// been hit-tested onto it, without completing.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsHitTestVisibleChanged
        {
            get
            {
                return Observable.Create((IObserver<DependencyPropertyChangedEventArgs> obs) => {
                    DependencyPropertyChangedEventHandler handler = delegate(object sender, DependencyPropertyChangedEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.IsHitTestVisibleChanged += handler;
                    return Disposable.Create(delegate {
                        this._data.IsHitTestVisibleChanged -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// True only while keyboard focus is on the control element itself. Focus on an inner part
        /// counts as false here, which is the difference from IsKeyboardFocusWithinChanged.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsKeyboardFocusedChanged
        {
            get
            {
                return Observable.Create((IObserver<DependencyPropertyChangedEventArgs> obs) => {
                    DependencyPropertyChangedEventHandler handler = delegate(object sender, DependencyPropertyChangedEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.IsKeyboardFocusedChanged += handler;
                    return Disposable.Create(delegate {
                        this._data.IsKeyboardFocusedChanged -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// NewValue becomes true when focus lands on the control or any element inside it. It
        /// becomes false only when focus leaves that whole subtree, so moving between inner parts
        /// raises nothing. This gives a single entered or left signal.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsKeyboardFocusWithinChanged
        {
            get
            {
                return Observable.Create((IObserver<DependencyPropertyChangedEventArgs> obs) => {
                    DependencyPropertyChangedEventHandler handler = delegate(object sender, DependencyPropertyChangedEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.IsKeyboardFocusWithinChanged += handler;
                    return Disposable.Create(delegate {
                        this._data.IsKeyboardFocusWithinChanged -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Reports this control's own IsMouseCaptured value as boxed booleans. GotMouseCapture and
        /// LostMouseCapture give the routed form, which also sees capture by descendants.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsMouseCapturedChanged
        {
            get
            {
                return Observable.Create((IObserver<DependencyPropertyChangedEventArgs> obs) => {
                    DependencyPropertyChangedEventHandler handler = delegate(object sender, DependencyPropertyChangedEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.IsMouseCapturedChanged += handler;
                    return Disposable.Create(delegate {
                        this._data.IsMouseCapturedChanged -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Applies the same subtree rule as IsKeyboardFocusWithinChanged to mouse capture. An inner
        /// element taking capture changes this value while IsMouseCaptured stays false.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsMouseCaptureWithinChanged
        {
            get
            {
                return Observable.Create((IObserver<DependencyPropertyChangedEventArgs> obs) => {
                    DependencyPropertyChangedEventHandler handler = delegate(object sender, DependencyPropertyChangedEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.IsMouseCaptureWithinChanged += handler;
                    return Disposable.Create(delegate {
                        this._data.IsMouseCaptureWithinChanged -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// True only when the mouse is over the control and not over one of its visual children.
        /// Moving onto an inner template element flips it to false even though the pointer never
        /// left the control's bounds.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsMouseDirectlyOverChanged
        {
            get
            {
                return Observable.Create((IObserver<DependencyPropertyChangedEventArgs> obs) => {
                    DependencyPropertyChangedEventHandler handler = delegate(object sender, DependencyPropertyChangedEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.IsMouseDirectlyOverChanged += handler;
                    return Disposable.Create(delegate {
                        this._data.IsMouseDirectlyOverChanged -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// The stylus form of IsMouseCapturedChanged. It is raised only for this element, with
        /// boxed booleans in OldValue and NewValue.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsStylusCapturedChanged
        {
            get
            {
                return Observable.Create((IObserver<DependencyPropertyChangedEventArgs> obs) => {
                    DependencyPropertyChangedEventHandler handler = delegate(object sender, DependencyPropertyChangedEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.IsStylusCapturedChanged += handler;
                    return Disposable.Create(delegate {
                        this._data.IsStylusCapturedChanged -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Stays true while this control or any descendant holds stylus capture. Capture moving
        /// between two inner elements raises nothing.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsStylusCaptureWithinChanged
        {
            get
            {
                return Observable.Create((IObserver<DependencyPropertyChangedEventArgs> obs) => {
                    DependencyPropertyChangedEventHandler handler = delegate(object sender, DependencyPropertyChangedEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.IsStylusCaptureWithinChanged += handler;
                    return Disposable.Create(delegate {
                        this._data.IsStylusCaptureWithinChanged -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Follows the same rule as IsMouseDirectlyOverChanged, for the stylus. A stylus hovering
        /// over an inner part leaves this value false.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsStylusDirectlyOverChanged
        {
            get
            {
                return Observable.Create((IObserver<DependencyPropertyChangedEventArgs> obs) => {
                    DependencyPropertyChangedEventHandler handler = delegate(object sender, DependencyPropertyChangedEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.IsStylusDirectlyOverChanged += handler;
                    return Disposable.Create(delegate {
                        this._data.IsStylusDirectlyOverChanged -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// IsVisible depends on this control's Visibility, the Visibility of every ancestor, and
        /// whether the control sits in a displayed tree. Collapsing a parent panel raises this with
        /// NewValue false even though this control's own Visibility is unchanged.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> IsVisibleChanged
        {
            get
            {
                return Observable.Create((IObserver<DependencyPropertyChangedEventArgs> obs) => {
                    DependencyPropertyChangedEventHandler handler = delegate(object sender, DependencyPropertyChangedEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.IsVisibleChanged += handler;
                    return Disposable.Create(delegate {
                        this._data.IsVisibleChanged -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// A bubbling key event. With Alt held, e.Key reads Key.System and the real key is in
        /// e.SystemKey. If the control or an inner part handles a key first, this stream never sees
        /// it, while PreviewKeyDown still does. Auto-repeat raises it again with e.IsRepeat true.
        /// </summary>
        public IObservable<KeyEventArgs> KeyDown
        {
            get
            {
                return Observable.Create((IObserver<KeyEventArgs> obs) => {
                    KeyEventHandler handler = delegate(object sender, KeyEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.KeyDown += handler;
                    return Disposable.Create(delegate {
                        this._data.KeyDown -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Raised once on release, with no repeats while a key is held. Pairing it with KeyDown by
        /// e.Key therefore measures how long a key was pressed.
        /// </summary>
        public IObservable<KeyEventArgs> KeyUp
        {
            get
            {
                return Observable.Create((IObserver<KeyEventArgs> obs) => {
                    KeyEventHandler handler = delegate(object sender, KeyEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.KeyUp += handler;
                    return Disposable.Create(delegate {
                        this._data.KeyUp -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// A CLR event with no routed data. It is raised after a layout pass on the dispatcher, not
        /// only when this control's own layout changes, so subscribers can be called very often and
        /// should do little work or throttle.
        /// </summary>
        public IObservable<EventArgs> LayoutUpdated
        {
            get
            {
                return Observable.Create((IObserver<EventArgs> obs) => {
                    EventHandler handler = delegate(object sender, EventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.LayoutUpdated += handler;
                    return Disposable.Create(delegate {
                        this._data.LayoutUpdated -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// The bubbling counterpart of GotFocus for logical focus. It also arrives when an inner
        /// element loses focus, so OriginalSource shows which element lost it.
        /// </summary>
        public IObservable<RoutedEventArgs> LostFocus
        {
            get
            {
                return Observable.Create((IObserver<RoutedEventArgs> obs) => {
                    RoutedEventHandler handler = delegate(object sender, RoutedEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.LostFocus += handler;
                    return Disposable.Create(delegate {
                        this._data.LostFocus -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// The args match GotKeyboardFocus. Here NewFocus is where focus went, which can be null
        /// when focus leaves the application's elements.
        /// </summary>
        public IObservable<KeyboardFocusChangedEventArgs> LostKeyboardFocus
        {
            get
            {
                return Observable.Create((IObserver<KeyboardFocusChangedEventArgs> obs) => {
                    KeyboardFocusChangedEventHandler handler = delegate(object sender, KeyboardFocusChangedEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.LostKeyboardFocus += handler;
                    return Disposable.Create(delegate {
                        this._data.LostKeyboardFocus -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Raised when capture is released or taken by another element. A drag gesture built from
        /// MouseLeftButtonDown and MouseMove should also end on this stream, or the gesture stays
        /// open after capture is lost.
        /// </summary>
        public IObservable<MouseEventArgs> LostMouseCapture
        {
            get
            {
                return Observable.Create((IObserver<MouseEventArgs> obs) => {
                    MouseEventHandler handler = delegate(object sender, MouseEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.LostMouseCapture += handler;
                    return Disposable.Create(delegate {
                        this._data.LostMouseCapture -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// The stylus form of LostMouseCapture. Gestures tracked through StylusDown and StylusMove
        /// end here when capture goes elsewhere.
        /// </summary>
        public IObservable<StylusEventArgs> LostStylusCapture
        {
            get
            {
                return Observable.Create((IObserver<StylusEventArgs> obs) => {
                    StylusEventHandler handler = delegate(object sender, StylusEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.LostStylusCapture += handler;
                    return Disposable.Create(delegate {
                        this._data.LostStylusCapture -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Raised per touch device. With several fingers down, each loss arrives separately, and
        /// e.TouchDevice tells which contact released capture.
        /// </summary>
        public IObservable<TouchEventArgs> LostTouchCapture
        {
            get
            {
                return Observable.Create((IObserver<TouchEventArgs> obs) => {
                    EventHandler<TouchEventArgs> handler = delegate(object sender, TouchEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.LostTouchCapture += handler;
                    return Disposable.Create(delegate {
                        this._data.LostTouchCapture -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Raised when a manipulation pushes past a boundary. If the event is not handled, the
        /// containing window shows boundary feedback by moving. Setting e.Handled inside a
        /// synchronous observer suppresses that.
        /// </summary>
        public IObservable<ManipulationBoundaryFeedbackEventArgs> ManipulationBoundaryFeedback
        {
            get
            {
                return Observable.Create((IObserver<ManipulationBoundaryFeedbackEventArgs> obs) => {
                    EventHandler<ManipulationBoundaryFeedbackEventArgs> handler = delegate(object sender, ManipulationBoundaryFeedbackEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.ManipulationBoundaryFeedback += handler;
                    return Disposable.Create(delegate {
                        this._data.ManipulationBoundaryFeedback -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// The last event of a manipulation. FinalVelocities and TotalManipulation summarize it,
        /// and IsInertial tells whether it ended after an inertia phase.
        /// </summary>
        public IObservable<ManipulationCompletedEventArgs> ManipulationCompleted
        {
            get
            {
                return Observable.Create((IObserver<ManipulationCompletedEventArgs> obs) => {
                    EventHandler<ManipulationCompletedEventArgs> handler = delegate(object sender, ManipulationCompletedEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.ManipulationCompleted += handler;
                    return Disposable.Create(delegate {
                        this._data.ManipulationCompleted -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Raised repeatedly during a manipulation. DeltaManipulation holds the change since the
        /// previous event, and CumulativeManipulation holds the total since the start. For example,
        /// three events with Translation.X of 5, 3 and -2 give a cumulative X of 6.
        /// </summary>
        public IObservable<ManipulationDeltaEventArgs> ManipulationDelta
        {
            get
            {
                return Observable.Create((IObserver<ManipulationDeltaEventArgs> obs) => {
                    EventHandler<ManipulationDeltaEventArgs> handler = delegate(object sender, ManipulationDeltaEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.ManipulationDelta += handler;
                    return Disposable.Create(delegate {
                        this._data.ManipulationDelta -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Raised when contacts lift while still moving. Deceleration values such as
        /// TranslationBehavior.DesiredDeceleration must be set inside OnNext, because inertia
        /// starts with whatever values are present when the handler returns.
        /// </summary>
        public IObservable<ManipulationInertiaStartingEventArgs> ManipulationInertiaStarting
        {
            get
            {
                return Observable.Create((IObserver<ManipulationInertiaStartingEventArgs> obs) => {
                    EventHandler<ManipulationInertiaStartingEventArgs> handler = delegate(object sender, ManipulationInertiaStartingEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.ManipulationInertiaStarting += handler;
                    return Disposable.Create(delegate {
                        this._data.ManipulationInertiaStarting -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// The args carry ManipulationOrigin. An observer can call e.Complete() or e.Cancel() to
        /// end the manipulation right away.
        /// </summary>
        public IObservable<ManipulationStartedEventArgs> ManipulationStarted
        {
            get
            {
                return Observable.Create((IObserver<ManipulationStartedEventArgs> obs) => {
                    EventHandler<ManipulationStartedEventArgs> handler = delegate(object sender, ManipulationStartedEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.ManipulationStarted += handler;
                    return Disposable.Create(delegate {
                        this._data.ManipulationStarted -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Raised only when IsManipulationEnabled is true on the control. This is where
        /// ManipulationContainer and Mode are set, for example Mode limited to translation, and
        /// they apply for the rest of that manipulation.
        /// </summary>
        public IObservable<ManipulationStartingEventArgs> ManipulationStarting
        {
            get
            {
                return Observable.Create((IObserver<ManipulationStartingEventArgs> obs) => {
                    EventHandler<ManipulationStartingEventArgs> handler = delegate(object sender, ManipulationStartingEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.ManipulationStarting += handler;
                    return Disposable.Create(delegate {
                        this._data.ManipulationStarting -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// A bubbling event for any mouse button. e.ChangedButton names the button, and
        /// e.ClickCount is 2 on the second press of a double click.
        /// </summary>
        public IObservable<MouseButtonEventArgs> MouseDown
        {
            get
            {
                return Observable.Create((IObserver<MouseButtonEventArgs> obs) => {
                    MouseButtonEventHandler handler = delegate(object sender, MouseButtonEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.MouseDown += handler;
                    return Disposable.Create(delegate {
                        this._data.MouseDown -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// A direct routed event. It is raised on the element the mouse enters and does not bubble
        /// from children, so moving among inner parts of the control raises nothing here.
        /// </summary>
        public IObservable<MouseEventArgs> MouseEnter
        {
            get
            {
                return Observable.Create((IObserver<MouseEventArgs> obs) => {
                    MouseEventHandler handler = delegate(object sender, MouseEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.MouseEnter += handler;
                    return Disposable.Create(delegate {
                        this._data.MouseEnter -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Also direct, so it pairs one to one with MouseEnter for this control. A Merge of the two
        /// streams mapped to true and false tracks hover state.
        /// </summary>
        public IObservable<MouseEventArgs> MouseLeave
        {
            get
            {
                return Observable.Create((IObserver<MouseEventArgs> obs) => {
                    MouseEventHandler handler = delegate(object sender, MouseEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.MouseLeave += handler;
                    return Disposable.Create(delegate {
                        this._data.MouseLeave -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// A left-button form of MouseDown. If the control or an inner part handles the press, this
        /// stream stays silent, while PreviewMouseLeftButtonDown has already been raised by then.
        /// </summary>
        public IObservable<MouseButtonEventArgs> MouseLeftButtonDown
        {
            get
            {
                return Observable.Create((IObserver<MouseButtonEventArgs> obs) => {
                    MouseButtonEventHandler handler = delegate(object sender, MouseButtonEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.MouseLeftButtonDown += handler;
                    return Disposable.Create(delegate {
                        this._data.MouseLeftButtonDown -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// The left-button release. When mouse capture is held, it is delivered to the capturing
        /// element even if the pointer has left the control.
        /// </summary>
        public IObservable<MouseButtonEventArgs> MouseLeftButtonUp
        {
            get
            {
                return Observable.Create((IObserver<MouseButtonEventArgs> obs) => {
                    MouseButtonEventHandler handler = delegate(object sender, MouseButtonEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.MouseLeftButtonUp += handler;
                    return Disposable.Create(delegate {
                        this._data.MouseLeftButtonUp -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Raised for every pointer move over the control or while it holds capture, so it can fire
        /// at a high rate. e.GetPosition(element) gives coordinates, and Sample or Throttle limit
        /// the work.
        /// </summary>
        public IObservable<MouseEventArgs> MouseMove
        {
            get
            {
                return Observable.Create((IObserver<MouseEventArgs> obs) => {
                    MouseEventHandler handler = delegate(object sender, MouseEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.MouseMove += handler;
                    return Disposable.Create(delegate {
                        this._data.MouseMove -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// The right-button press. Handling it does not stop the context-menu events below, which
        /// have their own stream.
        /// </summary>
        public IObservable<MouseButtonEventArgs> MouseRightButtonDown
        {
            get
            {
                return Observable.Create((IObserver<MouseButtonEventArgs> obs) => {
                    MouseButtonEventHandler handler = delegate(object sender, MouseButtonEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.MouseRightButtonDown += handler;
                    return Disposable.Create(delegate {
                        this._data.MouseRightButtonDown -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// The right-button release. Its Handled flag and that of MouseRightButtonDown are
        /// separate, so an observer handling one still lets the other through.
        /// </summary>
        public IObservable<MouseButtonEventArgs> MouseRightButtonUp
        {
            get
            {
                return Observable.Create((IObserver<MouseButtonEventArgs> obs) => {
                    MouseButtonEventHandler handler = delegate(object sender, MouseButtonEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.MouseRightButtonUp += handler;
                    return Disposable.Create(delegate {
                        this._data.MouseRightButtonUp -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// A bubbling release for any button. e.ChangedButton identifies which button, and
        /// e.ButtonState reads Released.
        /// </summary>
        public IObservable<MouseButtonEventArgs> MouseUp
        {
            get
            {
                return Observable.Create((IObserver<MouseButtonEventArgs> obs) => {
                    MouseButtonEventHandler handler = delegate(object sender, MouseButtonEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.MouseUp += handler;
                    return Disposable.Create(delegate {
                        this._data.MouseUp -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// e.Delta is positive when the wheel turns away from the user, and one notch commonly
        /// reports 120. So Delta / 120 counts notches; for example, -240 is two notches toward the
        /// user. Scrolling parts often handle this event.
        /// </summary>
        public IObservable<MouseWheelEventArgs> MouseWheel
        {
            get
            {
                return Observable.Create((IObserver<MouseWheelEventArgs> obs) => {
                    MouseWheelEventHandler handler = delegate(object sender, MouseWheelEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.MouseWheel += handler;
                    return Disposable.Create(delegate {
                        this._data.MouseWheel -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// The tunnelling counterpart of DragEnter, raised before it. If an observer sets Handled
        /// here, DragEnter is skipped for handlers without handledEventsToo, including the
        /// DragEnter stream above.
        /// </summary>
        public IObservable<DragEventArgs> PreviewDragEnter
        {
            get
            {
                return Observable.Create((IObserver<DragEventArgs> obs) => {
                    DragEventHandler handler = delegate(object sender, DragEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.PreviewDragEnter += handler;
                    return Disposable.Create(delegate {
                        this._data.PreviewDragEnter -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Raised before DragLeave. It tunnels from the root, so an ancestor's handler runs before
        /// this one does.
        /// </summary>
        public IObservable<DragEventArgs> PreviewDragLeave
        {
            get
            {
                return Observable.Create((IObserver<DragEventArgs> obs) => {
                    DragEventHandler handler = delegate(object sender, DragEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.PreviewDragLeave += handler;
                    return Disposable.Create(delegate {
                        this._data.PreviewDragLeave -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Raised before each DragOver. Setting Effects here is a place to decide the drop effect
        /// before inner parts of the control get a chance to.
        /// </summary>
        public IObservable<DragEventArgs> PreviewDragOver
        {
            get
            {
                return Observable.Create((IObserver<DragEventArgs> obs) => {
                    DragEventHandler handler = delegate(object sender, DragEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.PreviewDragOver += handler;
                    return Disposable.Create(delegate {
                        this._data.PreviewDragOver -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Tunnels before Drop. If Handled is set here, the bubbling Drop stream of this wrapper
        /// does not fire for that drop.
        /// </summary>
        public IObservable<DragEventArgs> PreviewDrop
        {
            get
            {
                return Observable.Create((IObserver<DragEventArgs> obs) => {
                    DragEventHandler handler = delegate(object sender, DragEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.PreviewDrop += handler;
                    return Disposable.Create(delegate {
                        this._data.PreviewDrop -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// The tunnelling form of GiveFeedback on the drag source. It runs before GiveFeedback, so
        /// cursor choices made here can be overridden there unless Handled is set.
        /// </summary>
        public IObservable<GiveFeedbackEventArgs> PreviewGiveFeedback
        {
            get
            {
                return Observable.Create((IObserver<GiveFeedbackEventArgs> obs) => {
                    GiveFeedbackEventHandler handler = delegate(object sender, GiveFeedbackEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.PreviewGiveFeedback += handler;
                    return Disposable.Create(delegate {
                        this._data.PreviewGiveFeedback -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Setting e.Handled to true here cancels the focus change, so focus stays where it was.
        /// The observer must do this synchronously for the cancel to take effect.
        /// </summary>
        public IObservable<KeyboardFocusChangedEventArgs> PreviewGotKeyboardFocus
        {
            get
            {
                return Observable.Create((IObserver<KeyboardFocusChangedEventArgs> obs) => {
                    KeyboardFocusChangedEventHandler handler = delegate(object sender, KeyboardFocusChangedEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.PreviewGotKeyboardFocus += handler;
                    return Disposable.Create(delegate {
                        this._data.PreviewGotKeyboardFocus -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Tunnels from the root to the focused element before KeyDown. Keys that an inner editable
        /// part would handle still arrive here first. Marking Handled hides the key from the part
        /// and from KeyDown.
        /// </summary>
        public IObservable<KeyEventArgs> PreviewKeyDown
        {
            get
            {
                return Observable.Create((IObserver<KeyEventArgs> obs) => {
                    KeyEventHandler handler = delegate(object sender, KeyEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.PreviewKeyDown += handler;
                    return Disposable.Create(delegate {
                        this._data.PreviewKeyDown -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// The tunnelling form of KeyUp. The same Key versus SystemKey rule applies when Alt is
        /// held.
        /// </summary>
        public IObservable<KeyEventArgs> PreviewKeyUp
        {
            get
            {
                return Observable.Create((IObserver<KeyEventArgs> obs) => {
                    KeyEventHandler handler = delegate(object sender, KeyEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.PreviewKeyUp += handler;
                    return Disposable.Create(delegate {
                        this._data.PreviewKeyUp -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Handling this event keeps focus on the current element, because the pending move is
        /// canceled before LostKeyboardFocus is raised.
        /// </summary>
        public IObservable<KeyboardFocusChangedEventArgs> PreviewLostKeyboardFocus
        {
            get
            {
                return Observable.Create((IObserver<KeyboardFocusChangedEventArgs> obs) => {
                    KeyboardFocusChangedEventHandler handler = delegate(object sender, KeyboardFocusChangedEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.PreviewLostKeyboardFocus += handler;
                    return Disposable.Create(delegate {
                        this._data.PreviewLostKeyboardFocus -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Tunnels before MouseDown for every button. Presses that inner parts consume still reach
        /// this stream.
        /// </summary>
        public IObservable<MouseButtonEventArgs> PreviewMouseDown
        {
            get
            {
                return Observable.Create((IObserver<MouseButtonEventArgs> obs) => {
                    MouseButtonEventHandler handler = delegate(object sender, MouseButtonEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.PreviewMouseDown += handler;
                    return Disposable.Create(delegate {
                        this._data.PreviewMouseDown -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Raised for the left button before MouseLeftButtonDown. It is the usual place to see
        /// clicks on parts that would otherwise handle them.
        /// </summary>
        public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonDown
        {
            get
            {
                return Observable.Create((IObserver<MouseButtonEventArgs> obs) => {
                    MouseButtonEventHandler handler = delegate(object sender, MouseButtonEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.PreviewMouseLeftButtonDown += handler;
                    return Disposable.Create(delegate {
                        this._data.PreviewMouseLeftButtonDown -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Tunnels before MouseLeftButtonUp. Setting Handled here keeps the release from completing
        /// clicks inside the control.
        /// </summary>
        public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonUp
        {
            get
            {
                return Observable.Create((IObserver<MouseButtonEventArgs> obs) => {
                    MouseButtonEventHandler handler = delegate(object sender, MouseButtonEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.PreviewMouseLeftButtonUp += handler;
                    return Disposable.Create(delegate {
                        this._data.PreviewMouseLeftButtonUp -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// The tunnelling move event, raised before MouseMove at the same rate. Observers on both
        /// streams receive every move twice, once from each.
        /// </summary>
        public IObservable<MouseEventArgs> PreviewMouseMove
        {
            get
            {
                return Observable.Create((IObserver<MouseEventArgs> obs) => {
                    MouseEventHandler handler = delegate(object sender, MouseEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.PreviewMouseMove += handler;
                    return Disposable.Create(delegate {
                        this._data.PreviewMouseMove -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// The right-button press, seen before MouseRightButtonDown reaches any inner part.
        /// </summary>
        public IObservable<MouseButtonEventArgs> PreviewMouseRightButtonDown
        {
            get
            {
                return Observable.Create((IObserver<MouseButtonEventArgs> obs) => {
                    MouseButtonEventHandler handler = delegate(object sender, MouseButtonEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.PreviewMouseRightButtonDown += handler;
                    return Disposable.Create(delegate {
                        this._data.PreviewMouseRightButtonDown -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Raised before MouseRightButtonUp, with the same ordering rule as the left-button preview
        /// events.
        /// </summary>
        public IObservable<MouseButtonEventArgs> PreviewMouseRightButtonUp
        {
            get
            {
                return Observable.Create((IObserver<MouseButtonEventArgs> obs) => {
                    MouseButtonEventHandler handler = delegate(object sender, MouseButtonEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.PreviewMouseRightButtonUp += handler;
                    return Disposable.Create(delegate {
                        this._data.PreviewMouseRightButtonUp -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Tunnels before MouseUp for every button. e.ChangedButton distinguishes the buttons.
        /// </summary>
        public IObservable<MouseButtonEventArgs> PreviewMouseUp
        {
            get
            {
                return Observable.Create((IObserver<MouseButtonEventArgs> obs) => {
                    MouseButtonEventHandler handler = delegate(object sender, MouseButtonEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.PreviewMouseUp += handler;
                    return Disposable.Create(delegate {
                        this._data.PreviewMouseUp -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Wheel input before any scrolling part can handle it. Setting Handled here stops the
        /// control from scrolling its items on that notch.
        /// </summary>
        public IObservable<MouseWheelEventArgs> PreviewMouseWheel
        {
            get
            {
                return Observable.Create((IObserver<MouseWheelEventArgs> obs) => {
                    MouseWheelEventHandler handler = delegate(object sender, MouseWheelEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.PreviewMouseWheel += handler;
                    return Disposable.Create(delegate {
                        this._data.PreviewMouseWheel -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// A source-side tunnelling event raised during a drag this control started. It precedes
        /// QueryContinueDrag and can set e.Action first.
        /// </summary>
        public IObservable<QueryContinueDragEventArgs> PreviewQueryContinueDrag
        {
            get
            {
                return Observable.Create((IObserver<QueryContinueDragEventArgs> obs) => {
                    QueryContinueDragEventHandler handler = delegate(object sender, QueryContinueDragEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.PreviewQueryContinueDrag += handler;
                    return Disposable.Create(delegate {
                        this._data.PreviewQueryContinueDrag -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// A stylus barrel button press, tunnelling. StylusButton in the args says which button was
        /// pressed.
        /// </summary>
        public IObservable<StylusButtonEventArgs> PreviewStylusButtonDown
        {
            get
            {
                return Observable.Create((IObserver<StylusButtonEventArgs> obs) => {
                    StylusButtonEventHandler handler = delegate(object sender, StylusButtonEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.PreviewStylusButtonDown += handler;
                    return Disposable.Create(delegate {
                        this._data.PreviewStylusButtonDown -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// The tunnelling release of a stylus button. It pairs with PreviewStylusButtonDown through
        /// the StylusButton value.
        /// </summary>
        public IObservable<StylusButtonEventArgs> PreviewStylusButtonUp
        {
            get
            {
                return Observable.Create((IObserver<StylusButtonEventArgs> obs) => {
                    StylusButtonEventHandler handler = delegate(object sender, StylusButtonEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.PreviewStylusButtonUp += handler;
                    return Disposable.Create(delegate {
                        this._data.PreviewStylusButtonUp -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// The args are StylusDownEventArgs, which add a ClickCount to the usual stylus data. A
        /// second tap in quick succession reports 2.
        /// </summary>
        public IObservable<StylusDownEventArgs> PreviewStylusDown
        {
            get
            {
                return Observable.Create((IObserver<StylusDownEventArgs> obs) => {
                    StylusDownEventHandler handler = delegate(object sender, StylusDownEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.PreviewStylusDown += handler;
                    return Disposable.Create(delegate {
                        this._data.PreviewStylusDown -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Raised while the stylus moves above the surface without touching it, tunnelling before
        /// StylusInAirMove.
        /// </summary>
        public IObservable<StylusEventArgs> PreviewStylusInAirMove
        {
            get
            {
                return Observable.Create((IObserver<StylusEventArgs> obs) => {
                    StylusEventHandler handler = delegate(object sender, StylusEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.PreviewStylusInAirMove += handler;
                    return Disposable.Create(delegate {
                        this._data.PreviewStylusInAirMove -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Raised when the stylus comes close enough to be detected over the control, before it
        /// touches.
        /// </summary>
        public IObservable<StylusEventArgs> PreviewStylusInRange
        {
            get
            {
                return Observable.Create((IObserver<StylusEventArgs> obs) => {
                    StylusEventHandler handler = delegate(object sender, StylusEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.PreviewStylusInRange += handler;
                    return Disposable.Create(delegate {
                        this._data.PreviewStylusInRange -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Raised for stylus movement while it touches the surface. GetStylusPoints on the args
        /// returns the sampled points since the last event.
        /// </summary>
        public IObservable<StylusEventArgs> PreviewStylusMove
        {
            get
            {
                return Observable.Create((IObserver<StylusEventArgs> obs) => {
                    StylusEventHandler handler = delegate(object sender, StylusEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.PreviewStylusMove += handler;
                    return Disposable.Create(delegate {
                        this._data.PreviewStylusMove -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Raised when the stylus leaves detection range. In-air tracking that started with
        /// PreviewStylusInRange ends here.
        /// </summary>
        public IObservable<StylusEventArgs> PreviewStylusOutOfRange
        {
            get
            {
                return Observable.Create((IObserver<StylusEventArgs> obs) => {
                    StylusEventHandler handler = delegate(object sender, StylusEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.PreviewStylusOutOfRange += handler;
                    return Disposable.Create(delegate {
                        this._data.PreviewStylusOutOfRange -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Uses StylusSystemGestureEventArgs, whose SystemGesture value names the recognized
        /// gesture, such as a tap or a drag.
        /// </summary>
        public IObservable<StylusSystemGestureEventArgs> PreviewStylusSystemGesture
        {
            get
            {
                return Observable.Create((IObserver<StylusSystemGestureEventArgs> obs) => {
                    StylusSystemGestureEventHandler handler = delegate(object sender, StylusSystemGestureEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.PreviewStylusSystemGesture += handler;
                    return Disposable.Create(delegate {
                        this._data.PreviewStylusSystemGesture -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Raised when the stylus lifts, tunnelling before StylusUp.
        /// </summary>
        public IObservable<StylusEventArgs> PreviewStylusUp
        {
            get
            {
                return Observable.Create((IObserver<StylusEventArgs> obs) => {
                    StylusEventHandler handler = delegate(object sender, StylusEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.PreviewStylusUp += handler;
                    return Disposable.Create(delegate {
                        this._data.PreviewStylusUp -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// e.Text holds the composed text, which may be several characters from an input method.
        /// Setting Handled blocks that text before an editable part receives it, which is how input
        /// filtering is usually done.
        /// </summary>
        public IObservable<TextCompositionEventArgs> PreviewTextInput
        {
            get
            {
                return Observable.Create((IObserver<TextCompositionEventArgs> obs) => {
                    TextCompositionEventHandler handler = delegate(object sender, TextCompositionEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.PreviewTextInput += handler;
                    return Disposable.Create(delegate {
                        this._data.PreviewTextInput -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// A touch contact going down, tunnelling. Each finger raises its own event with a separate
        /// e.TouchDevice.
        /// </summary>
        public IObservable<TouchEventArgs> PreviewTouchDown
        {
            get
            {
                return Observable.Create((IObserver<TouchEventArgs> obs) => {
                    EventHandler<TouchEventArgs> handler = delegate(object sender, TouchEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.PreviewTouchDown += handler;
                    return Disposable.Create(delegate {
                        this._data.PreviewTouchDown -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Per-contact movement, tunnelling. e.GetTouchPoint(element) gives the position and bounds
        /// of the contact.
        /// </summary>
        public IObservable<TouchEventArgs> PreviewTouchMove
        {
            get
            {
                return Observable.Create((IObserver<TouchEventArgs> obs) => {
                    EventHandler<TouchEventArgs> handler = delegate(object sender, TouchEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.PreviewTouchMove += handler;
                    return Disposable.Create(delegate {
                        this._data.PreviewTouchMove -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// A contact lifting, tunnelling before TouchUp for the same device.
        /// </summary>
        public IObservable<TouchEventArgs> PreviewTouchUp
        {
            get
            {
                return Observable.Create((IObserver<TouchEventArgs> obs) => {
                    EventHandler<TouchEventArgs> handler = delegate(object sender, TouchEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.PreviewTouchUp += handler;
                    return Disposable.Create(delegate {
                        this._data.PreviewTouchUp -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Raised on the drag source. By default a drag cancels when e.EscapePressed is true and
        /// drops when the mouse button is released. An observer that sets e.Action itself must also
        /// mark Handled for its choice to stand.
        /// </summary>
        public IObservable<QueryContinueDragEventArgs> QueryContinueDrag
        {
            get
            {
                return Observable.Create((IObserver<QueryContinueDragEventArgs> obs) => {
                    QueryContinueDragEventHandler handler = delegate(object sender, QueryContinueDragEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.QueryContinueDrag += handler;
                    return Disposable.Create(delegate {
                        this._data.QueryContinueDrag -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Raised when the pointer needs a cursor over the control. Setting e.Cursor and e.Handled
        /// inside OnNext chooses the cursor shown.
        /// </summary>
        public IObservable<QueryCursorEventArgs> QueryCursor
        {
            get
            {
                return Observable.Create((IObserver<QueryCursorEventArgs> obs) => {
                    QueryCursorEventHandler handler = delegate(object sender, QueryCursorEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.QueryCursor += handler;
                    return Disposable.Create(delegate {
                        this._data.QueryCursor -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// The bubbling form of PreviewStylusButtonDown. It is skipped if any earlier handler
        /// marked the button press handled.
        /// </summary>
        public IObservable<StylusButtonEventArgs> StylusButtonDown
        {
            get
            {
                return Observable.Create((IObserver<StylusButtonEventArgs> obs) => {
                    StylusButtonEventHandler handler = delegate(object sender, StylusButtonEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.StylusButtonDown += handler;
                    return Disposable.Create(delegate {
                        this._data.StylusButtonDown -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// The bubbling release of a stylus button. StylusButton identifies which barrel button was
        /// released.
        /// </summary>
        public IObservable<StylusButtonEventArgs> StylusButtonUp
        {
            get
            {
                return Observable.Create((IObserver<StylusButtonEventArgs> obs) => {
                    StylusButtonEventHandler handler = delegate(object sender, StylusButtonEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.StylusButtonUp += handler;
                    return Disposable.Create(delegate {
                        this._data.StylusButtonUp -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// A bubbling stylus contact. The args expose ClickCount like PreviewStylusDown.
        /// </summary>
        public IObservable<StylusDownEventArgs> StylusDown
        {
            get
            {
                return Observable.Create((IObserver<StylusDownEventArgs> obs) => {
                    StylusDownEventHandler handler = delegate(object sender, StylusDownEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.StylusDown += handler;
                    return Disposable.Create(delegate {
                        this._data.StylusDown -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Raised when the stylus moves into the control's bounds. Like MouseEnter, it fires for
        /// this element only as the stylus enters.
        /// </summary>
        public IObservable<StylusEventArgs> StylusEnter
        {
            get
            {
                return Observable.Create((IObserver<StylusEventArgs> obs) => {
                    StylusEventHandler handler = delegate(object sender, StylusEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.StylusEnter += handler;
                    return Disposable.Create(delegate {
                        this._data.StylusEnter -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// The bubbling form of in-air movement, raised after PreviewStylusInAirMove unless that
        /// event was handled.
        /// </summary>
        public IObservable<StylusEventArgs> StylusInAirMove
        {
            get
            {
                return Observable.Create((IObserver<StylusEventArgs> obs) => {
                    StylusEventHandler handler = delegate(object sender, StylusEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.StylusInAirMove += handler;
                    return Disposable.Create(delegate {
                        this._data.StylusInAirMove -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// The bubbling form of PreviewStylusInRange. It signals that a stylus is now detected over
        /// the control.
        /// </summary>
        public IObservable<StylusEventArgs> StylusInRange
        {
            get
            {
                return Observable.Create((IObserver<StylusEventArgs> obs) => {
                    StylusEventHandler handler = delegate(object sender, StylusEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.StylusInRange += handler;
                    return Disposable.Create(delegate {
                        this._data.StylusInRange -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Pairs with StylusEnter when the stylus moves out of the control's bounds.
        /// </summary>
        public IObservable<StylusEventArgs> StylusLeave
        {
            get
            {
                return Observable.Create((IObserver<StylusEventArgs> obs) => {
                    StylusEventHandler handler = delegate(object sender, StylusEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.StylusLeave += handler;
                    return Disposable.Create(delegate {
                        this._data.StylusLeave -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// The bubbling contact movement. GetStylusPoints returns the points since the previous
        /// event, so joining them reconstructs the stroke.
        /// </summary>
        public IObservable<StylusEventArgs> StylusMove
        {
            get
            {
                return Observable.Create((IObserver<StylusEventArgs> obs) => {
                    StylusEventHandler handler = delegate(object sender, StylusEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.StylusMove += handler;
                    return Disposable.Create(delegate {
                        this._data.StylusMove -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// The bubbling signal that the stylus left detection range. No further in-air moves follow
        /// until a new in-range event arrives.
        /// </summary>
        public IObservable<StylusEventArgs> StylusOutOfRange
        {
            get
            {
                return Observable.Create((IObserver<StylusEventArgs> obs) => {
                    StylusEventHandler handler = delegate(object sender, StylusEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.StylusOutOfRange += handler;
                    return Disposable.Create(delegate {
                        this._data.StylusOutOfRange -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// The bubbling form of PreviewStylusSystemGesture. A gesture handled in the preview stage
        /// does not reach this stream.
        /// </summary>
        public IObservable<StylusSystemGestureEventArgs> StylusSystemGesture
        {
            get
            {
                return Observable.Create((IObserver<StylusSystemGestureEventArgs> obs) => {
                    StylusSystemGestureEventHandler handler = delegate(object sender, StylusSystemGestureEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.StylusSystemGesture += handler;
                    return Disposable.Create(delegate {
                        this._data.StylusSystemGesture -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// The bubbling stylus lift. It ends a stroke that began with StylusDown.
        /// </summary>
        public IObservable<StylusEventArgs> StylusUp
        {
            get
            {
                return Observable.Create((IObserver<StylusEventArgs> obs) => {
                    StylusEventHandler handler = delegate(object sender, StylusEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.StylusUp += handler;
                    return Disposable.Create(delegate {
                        this._data.StylusUp -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Receives only text that no inner part has handled. When an editable part consumes
        /// typing, this stream sees nothing, and PreviewTextInput is the one that observes it.
        /// </summary>
        public IObservable<TextCompositionEventArgs> TextInput
        {
            get
            {
                return Observable.Create((IObserver<TextCompositionEventArgs> obs) => {
                    TextCompositionEventHandler handler = delegate(object sender, TextCompositionEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.TextInput += handler;
                    return Disposable.Create(delegate {
                        this._data.TextInput -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// A bubbling touch contact. For multi-touch, group the stream by e.TouchDevice to follow
        /// each finger separately.
        /// </summary>
        public IObservable<TouchEventArgs> TouchDown
        {
            get
            {
                return Observable.Create((IObserver<TouchEventArgs> obs) => {
                    EventHandler<TouchEventArgs> handler = delegate(object sender, TouchEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.TouchDown += handler;
                    return Disposable.Create(delegate {
                        this._data.TouchDown -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Raised when a touch contact moves into the control's bounds, for that contact only.
        /// </summary>
        public IObservable<TouchEventArgs> TouchEnter
        {
            get
            {
                return Observable.Create((IObserver<TouchEventArgs> obs) => {
                    EventHandler<TouchEventArgs> handler = delegate(object sender, TouchEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.TouchEnter += handler;
                    return Disposable.Create(delegate {
                        this._data.TouchEnter -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Pairs with TouchEnter when a contact leaves the bounds or lifts.
        /// </summary>
        public IObservable<TouchEventArgs> TouchLeave
        {
            get
            {
                return Observable.Create((IObserver<TouchEventArgs> obs) => {
                    EventHandler<TouchEventArgs> handler = delegate(object sender, TouchEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.TouchLeave += handler;
                    return Disposable.Create(delegate {
                        this._data.TouchLeave -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Bubbling per-contact movement. Positions come from e.GetTouchPoint relative to a chosen
        /// element.
        /// </summary>
        public IObservable<TouchEventArgs> TouchMove
        {
            get
            {
                return Observable.Create((IObserver<TouchEventArgs> obs) => {
                    EventHandler<TouchEventArgs> handler = delegate(object sender, TouchEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.TouchMove += handler;
                    return Disposable.Create(delegate {
                        this._data.TouchMove -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// The bubbling contact lift. It ends the sequence of TouchMove events for that device.
        /// </summary>
        public IObservable<TouchEventArgs> TouchUp
        {
            get
            {
                return Observable.Create((IObserver<TouchEventArgs> obs) => {
                    EventHandler<TouchEventArgs> handler = delegate(object sender, TouchEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.TouchUp += handler;
                    return Disposable.Create(delegate {
                        this._data.TouchUp -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Raised when the control's context menu closes. The args give the cursor position as
        /// CursorLeft and CursorTop.
        /// </summary>
        public IObservable<ContextMenuEventArgs> ContextMenuClosing
        {
            get
            {
                return Observable.Create((IObserver<ContextMenuEventArgs> obs) => {
                    ContextMenuEventHandler handler = delegate(object sender, ContextMenuEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.ContextMenuClosing += handler;
                    return Disposable.Create(delegate {
                        this._data.ContextMenuClosing -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Setting e.Handled in a synchronous observer stops the context menu from opening. An
        /// observer can also swap the ContextMenu before returning so that a different menu opens.
        /// </summary>
        public IObservable<ContextMenuEventArgs> ContextMenuOpening
        {
            get
            {
                return Observable.Create((IObserver<ContextMenuEventArgs> obs) => {
                    ContextMenuEventHandler handler = delegate(object sender, ContextMenuEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.ContextMenuOpening += handler;
                    return Disposable.Create(delegate {
                        this._data.ContextMenuOpening -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Fires when the effective DataContext changes, including when it is inherited from an
        /// ancestor. OldValue and NewValue give the previous and current objects, and either can be
        /// null.
        /// </summary>
        public IObservable<DependencyPropertyChangedEventArgs> DataContextChanged
        {
            get
            {
                return Observable.Create((IObserver<DependencyPropertyChangedEventArgs> obs) => {
                    DependencyPropertyChangedEventHandler handler = delegate(object sender, DependencyPropertyChangedEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.DataContextChanged += handler;
                    return Disposable.Create(delegate {
                        this._data.DataContextChanged -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Raised once when the control finishes initialization. If it is already initialized when
        /// the subscription starts, this stream never produces a value, so IsInitialized should be
        /// checked first.
        /// </summary>
        public IObservable<EventArgs> Initialized
        {
            get
            {
                return Observable.Create((IObserver<EventArgs> obs) => {
                    EventHandler handler = delegate(object sender, EventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.Initialized += handler;
                    return Disposable.Create(delegate {
                        this._data.Initialized -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Raised when the control enters a loaded tree. It can fire again after an Unloaded when
        /// the control is re-added, and a subscription made after loading misses the first
        /// occurrence.
        /// </summary>
        public IObservable<RoutedEventArgs> Loaded
        {
            get
            {
                return Observable.Create((IObserver<RoutedEventArgs> obs) => {
                    RoutedEventHandler handler = delegate(object sender, RoutedEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.Loaded += handler;
                    return Disposable.Create(delegate {
                        this._data.Loaded -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// The args carry TargetObject and TargetRect. Setting Handled stops ancestors such as a
        /// ScrollViewer from scrolling to bring that area into view.
        /// </summary>
        public IObservable<RequestBringIntoViewEventArgs> RequestBringIntoView
        {
            get
            {
                return Observable.Create((IObserver<RequestBringIntoViewEventArgs> obs) => {
                    RequestBringIntoViewEventHandler handler = delegate(object sender, RequestBringIntoViewEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.RequestBringIntoView += handler;
                    return Disposable.Create(delegate {
                        this._data.RequestBringIntoView -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// The args hold PreviousSize, NewSize, WidthChanged and HeightChanged. For example, going
        /// from 100x20 to 120x20 gives WidthChanged true and HeightChanged false.
        /// </summary>
        public IObservable<SizeChangedEventArgs> SizeChanged
        {
            get
            {
                return Observable.Create((IObserver<SizeChangedEventArgs> obs) => {
                    SizeChangedEventHandler handler = delegate(object sender, SizeChangedEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.SizeChanged += handler;
                    return Disposable.Create(delegate {
                        this._data.SizeChanged -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Raised only for bindings that set NotifyOnSourceUpdated to true, after a value flows
        /// from the control to its source. Other bindings never appear on this stream.
        /// </summary>
        public IObservable<DataTransferEventArgs> SourceUpdated
        {
            get
            {
                return Observable.Create((IObserver<DataTransferEventArgs> obs) => {
                    EventHandler<DataTransferEventArgs> handler = delegate(object sender, DataTransferEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.SourceUpdated += handler;
                    return Disposable.Create(delegate {
                        this._data.SourceUpdated -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Raised only for bindings with NotifyOnTargetUpdated set to true, after a source value is
        /// written into the control's property.
        /// </summary>
        public IObservable<DataTransferEventArgs> TargetUpdated
        {
            get
            {
                return Observable.Create((IObserver<DataTransferEventArgs> obs) => {
                    EventHandler<DataTransferEventArgs> handler = delegate(object sender, DataTransferEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.TargetUpdated += handler;
                    return Disposable.Create(delegate {
                        this._data.TargetUpdated -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Raised when the control's tooltip is about to close, after a matching ToolTipOpening.
        /// </summary>
        public IObservable<ToolTipEventArgs> ToolTipClosing
        {
            get
            {
                return Observable.Create((IObserver<ToolTipEventArgs> obs) => {
                    ToolTipEventHandler handler = delegate(object sender, ToolTipEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.ToolTipClosing += handler;
                    return Disposable.Create(delegate {
                        this._data.ToolTipClosing -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Not raised when ToolTip is null. Setting e.Handled in a synchronous observer keeps the
        /// tooltip from opening, and an observer can assign ToolTip before returning to change its
        /// content.
        /// </summary>
        public IObservable<ToolTipEventArgs> ToolTipOpening
        {
            get
            {
                return Observable.Create((IObserver<ToolTipEventArgs> obs) => {
                    ToolTipEventHandler handler = delegate(object sender, ToolTipEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.ToolTipOpening += handler;
                    return Disposable.Create(delegate {
                        this._data.ToolTipOpening -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Raised when the control leaves a loaded tree. Subscriptions to the other sequences are
        /// not disposed by this event, so any cleanup tied to unloading has to be done by the
        /// observer.
        /// </summary>
        public IObservable<RoutedEventArgs> Unloaded
        {
            get
            {
                return Observable.Create((IObserver<RoutedEventArgs> obs) => {
                    RoutedEventHandler handler = delegate(object sender, RoutedEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.Unloaded += handler;
                    return Disposable.Create(delegate {
                        this._data.Unloaded -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Raised on a second click within the system double-click time. The args are the same
        /// MouseButtonEventArgs type as MouseDown, with ClickCount 2.
        /// </summary>
        public IObservable<MouseButtonEventArgs> MouseDoubleClick
        {
            get
            {
                return Observable.Create((IObserver<MouseButtonEventArgs> obs) => {
                    MouseButtonEventHandler handler = delegate(object sender, MouseButtonEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.MouseDoubleClick += handler;
                    return Disposable.Create(delegate {
                        this._data.MouseDoubleClick -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// The tunnelling counterpart of MouseDoubleClick, raised first. Handling it keeps the
        /// bubbling stream from firing.
        /// </summary>
        public IObservable<MouseButtonEventArgs> PreviewMouseDoubleClick
        {
            get
            {
                return Observable.Create((IObserver<MouseButtonEventArgs> obs) => {
                    MouseButtonEventHandler handler = delegate(object sender, MouseButtonEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.PreviewMouseDoubleClick += handler;
                    return Disposable.Create(delegate {
                        this._data.PreviewMouseDoubleClick -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// AddedItems and RemovedItems list what changed. This is a bubbling routed event, so a
        /// SelectionChanged raised by any nested selector inside the control also arrives here, and
        /// checking OriginalSource separates the two.
        /// </summary>
        public IObservable<SelectionChangedEventArgs> SelectionChanged
        {
            get
            {
                return Observable.Create((IObserver<SelectionChangedEventArgs> obs) => {
                    SelectionChangedEventHandler handler = delegate(object sender, SelectionChangedEventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.SelectionChanged += handler;
                    return Disposable.Create(delegate {
                        this._data.SelectionChanged -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Uses the plain EventHandler shape, so observers receive only an EventArgs with no
        /// selection data. They read the control's state directly if they need it.
        /// </summary>
        public IObservable<EventArgs> DropDownClosed
        {
            get
            {
                return Observable.Create((IObserver<EventArgs> obs) => {
                    EventHandler handler = delegate(object sender, EventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.DropDownClosed += handler;
                    return Disposable.Create(delegate {
                        this._data.DropDownClosed -= handler;
                    });
                });
            }
        }

        /// <summary>
        /// Same shape as DropDownClosed. Merging the two streams, mapped to true and false, gives a
        /// sequence of open and closed states.
        /// </summary>
        public IObservable<EventArgs> DropDownOpened
        {
            get
            {
                return Observable.Create((IObserver<EventArgs> obs) => {
                    EventHandler handler = delegate(object sender, EventArgs e) {
                        obs.OnNext(e);
                    };
                    this._data.DropDownOpened += handler;
                    return Disposable.Create(delegate {
                        this._data.DropDownOpened -= handler;
                    });
                });
            }
        }
    }
}
