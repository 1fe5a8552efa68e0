/*
 * Exposes the events of one RadButton as Rx observables, so callers can compose button input with
 * LINQ operators instead of attaching handlers by hand. The constructor stores the button, and
 * each property getter returns a new cold observable built with Observable.Create. Subscribing
 * attaches a fresh delegate to the matching event, the delegate pushes the event args to that
 * subscriber with OnNext, and disposing the subscription detaches the same delegate. Subscriptions
 * share nothing but the button, and no sequence here calls OnCompleted or OnError, so a
 * subscription lasts until it is disposed. The sender argument is dropped and only the args are
 * forwarded.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Telerik.Windows.Controls;

#pragma warning disable
#nullable disable
/// <summary>
/// Bound to a single button for its lifetime. It holds no subscription state itself, so dropping
/// the wrapper does not detach subscriptions that are still live; those stay attached to the
/// button's events.
/// </summary>
internal class RxRadButtonEvents
{
    /// <summary>
    /// The only state, and every observable closes over it. A null button passes construction but
    /// fails with NullReferenceException at the first Subscribe, not when a property is read.
    /// </summary>
    private readonly RadButton _data;

    /// <summary>
    /// Stores the button without checking it or attaching anything; events are hooked only later,
    /// once per subscription.
    /// </summary>
    public RxRadButtonEvents(RadButton data)
    {
        _data = data;
    }

    /// <summary>
    /// DragEnter arrives when a drag enters the button's bounds; WPF raises drop-target events only
    /// while the element's AllowDrop is true.
    /// </summary>
    public IObservable<DragEventArgs> DragEnter
    {
        get
        {
            // Observable.Create defers all work to Subscribe, so reading the property is cheap and
            // attaches nothing. Two subscriptions attach two separate handlers, and each sees
            // every event once.
            return Observable.Create<DragEventArgs>(delegate(IObserver<DragEventArgs> obs)
            {
                // The handler is held in a local so the dispose action below removes exactly this
                // delegate; a newly created lambda would not compare equal, and the -= would leave
                // this one attached.
                DragEventHandler handler = delegate(object sender, DragEventArgs e)
                {
                    // OnNext runs synchronously inside the event raise, normally on the UI thread.
                    // Any change the subscriber makes to the args, such as Effects or Handled, is
                    // seen by the routing that continues after it returns, and an exception thrown
                    // by a subscriber propagates back into that raise.
                    obs.OnNext(e);
                };
                // Attaching through the CLR event accessor registers the handler without
                // handledEventsToo, so a routed event already marked Handled by an earlier handler
                // on its route is not delivered here.
                _data.DragEnter += handler;

                // Disposal is the only way the handler leaves the button. Until then the button's
                // event list references the handler, its closure and the observer, and keeps them
                // alive as long as the button lives.
                return Disposable.Create(delegate
                {
                    _data.DragEnter -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Paired with DragEnter. A drag that leaves the bounds or is cancelled ends with this event
    /// rather than Drop, so a highlight set on DragEnter should be cleared on both streams.
    /// </summary>
    public IObservable<DragEventArgs> DragLeave
    {
        get
        {
            return Observable.Create<DragEventArgs>(delegate(IObserver<DragEventArgs> obs)
            {
                DragEventHandler handler = delegate(object sender, DragEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.DragLeave += handler;

                return Disposable.Create(delegate
                {
                    _data.DragLeave -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Raised repeatedly while the pointer moves over the button during a drag. The effect shown to
    /// the user is read from e.Effects after handlers return, so it must be set in the subscriber
    /// itself; setting it after ObserveOn or another scheduler hop would come too late.
    /// </summary>
    public IObservable<DragEventArgs> DragOver
    {
        get
        {
            return Observable.Create<DragEventArgs>(delegate(IObserver<DragEventArgs> obs)
            {
                DragEventHandler handler = delegate(object sender, DragEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.DragOver += handler;

                return Disposable.Create(delegate
                {
                    _data.DragOver -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Delivers the drop itself. e.Data holds the dragged payload, and the Effects value left on
    /// the args when handlers return is reported back to the drag source as the result.
    /// </summary>
    public IObservable<DragEventArgs> Drop
    {
        get
        {
            return Observable.Create<DragEventArgs>(delegate(IObserver<DragEventArgs> obs)
            {
                DragEventHandler handler = delegate(object sender, DragEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.Drop += handler;

                return Disposable.Create(delegate
                {
                    _data.Drop -= handler;
                });
            });
        }
    }

    /// <summary>
    /// A plain CLR property-change event, not routed. The args are a
    /// DependencyPropertyChangedEventArgs struct with OldValue and NewValue boxed as object, so a
    /// change from true to false arrives as OldValue true and NewValue false and needs a cast.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> FocusableChanged
    {
        get
        {
            return Observable.Create<DependencyPropertyChangedEventArgs>(delegate(IObserver<DependencyPropertyChangedEventArgs> obs)
            {
                DependencyPropertyChangedEventHandler handler = delegate(object sender, DependencyPropertyChangedEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.FocusableChanged += handler;

                return Disposable.Create(delegate
                {
                    _data.FocusableChanged -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Raised on the drag source, not the target, during a drag started from this button. A
    /// subscriber that wants its own cursor sets e.UseDefaultCursors to false and Handled to true
    /// before OnNext returns.
    /// </summary>
    public IObservable<GiveFeedbackEventArgs> GiveFeedback
    {
        get
        {
            return Observable.Create<GiveFeedbackEventArgs>(delegate(IObserver<GiveFeedbackEventArgs> obs)
            {
                GiveFeedbackEventHandler handler = delegate(object sender, GiveFeedbackEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.GiveFeedback += handler;

                return Disposable.Create(delegate
                {
                    _data.GiveFeedback -= handler;
                });
            });
        }
    }

    /// <summary>
    /// GotFocus reports logical focus and bubbles, so it also arrives when focus lands on an
    /// element inside the button's content or template. Comparing e.OriginalSource with the button
    /// filters those out.
    /// </summary>
    public IObservable<RoutedEventArgs> GotFocus
    {
        get
        {
            return Observable.Create<RoutedEventArgs>(delegate(IObserver<RoutedEventArgs> obs)
            {
                RoutedEventHandler handler = delegate(object sender, RoutedEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.GotFocus += handler;

                return Disposable.Create(delegate
                {
                    _data.GotFocus -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Keyboard focus is tracked apart from logical focus; e.OldFocus and e.NewFocus name the
    /// elements on each side of the move, and either may be null.
    /// </summary>
    public IObservable<KeyboardFocusChangedEventArgs> GotKeyboardFocus
    {
        get
        {
            return Observable.Create<KeyboardFocusChangedEventArgs>(delegate(IObserver<KeyboardFocusChangedEventArgs> obs)
            {
                KeyboardFocusChangedEventHandler handler = delegate(object sender, KeyboardFocusChangedEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.GotKeyboardFocus += handler;

                return Disposable.Create(delegate
                {
                    _data.GotKeyboardFocus -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Raised when the mouse is captured to the button or, because the event bubbles, to an element
    /// inside it. While captured, later mouse events go to the captor even when the pointer is
    /// outside its bounds.
    /// </summary>
    public IObservable<MouseEventArgs> GotMouseCapture
    {
        get
        {
            return Observable.Create<MouseEventArgs>(delegate(IObserver<MouseEventArgs> obs)
            {
                MouseEventHandler handler = delegate(object sender, MouseEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.GotMouseCapture += handler;

                return Disposable.Create(delegate
                {
                    _data.GotMouseCapture -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Stylus counterpart of mouse capture. e.StylusDevice tells which stylus took capture when
    /// more than one is present.
    /// </summary>
    public IObservable<StylusEventArgs> GotStylusCapture
    {
        get
        {
            return Observable.Create<StylusEventArgs>(delegate(IObserver<StylusEventArgs> obs)
            {
                StylusEventHandler handler = delegate(object sender, StylusEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.GotStylusCapture += handler;

                return Disposable.Create(delegate
                {
                    _data.GotStylusCapture -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Touch events use the generic EventHandler&lt;TouchEventArgs&gt; delegate rather than a
    /// dedicated delegate type, which is why the handler local has that type. e.TouchDevice
    /// identifies the finger that took capture.
    /// </summary>
    public IObservable<TouchEventArgs> GotTouchCapture
    {
        get
        {
            return Observable.Create<TouchEventArgs>(delegate(IObserver<TouchEventArgs> obs)
            {
                EventHandler<TouchEventArgs> handler = delegate(object sender, TouchEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.GotTouchCapture += handler;

                return Disposable.Create(delegate
                {
                    _data.GotTouchCapture -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Fires on the effective IsEnabled value, which also changes when an ancestor is disabled, so
    /// it can arrive without any code touching the button's own property.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsEnabledChanged
    {
        get
        {
            return Observable.Create<DependencyPropertyChangedEventArgs>(delegate(IObserver<DependencyPropertyChangedEventArgs> obs)
            {
                DependencyPropertyChangedEventHandler handler = delegate(object sender, DependencyPropertyChangedEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.IsEnabledChanged += handler;

                return Disposable.Create(delegate
                {
                    _data.IsEnabledChanged -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Reports changes of the hit-test flag. While it is false the button is not hit-tested, so
    /// pointer input aimed at it is not routed to it.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsHitTestVisibleChanged
    {
        get
        {
            return Observable.Create<DependencyPropertyChangedEventArgs>(delegate(IObserver<DependencyPropertyChangedEventArgs> obs)
            {
                DependencyPropertyChangedEventHandler handler = delegate(object sender, DependencyPropertyChangedEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.IsHitTestVisibleChanged += handler;

                return Disposable.Create(delegate
                {
                    _data.IsHitTestVisibleChanged -= handler;
                });
            });
        }
    }

    /// <summary>
    /// True only while the button itself holds keyboard focus. NewValue is a boxed bool, so
    /// Select(e =&gt; (bool)e.NewValue) turns the stream into a sequence of focus states.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsKeyboardFocusedChanged
    {
        get
        {
            return Observable.Create<DependencyPropertyChangedEventArgs>(delegate(IObserver<DependencyPropertyChangedEventArgs> obs)
            {
                DependencyPropertyChangedEventHandler handler = delegate(object sender, DependencyPropertyChangedEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.IsKeyboardFocusedChanged += handler;

                return Disposable.Create(delegate
                {
                    _data.IsKeyboardFocusedChanged -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Unlike IsKeyboardFocusedChanged, this stays true while focus sits on the button or anything
    /// inside it, so moving focus between two inner elements raises nothing.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsKeyboardFocusWithinChanged
    {
        get
        {
            return Observable.Create<DependencyPropertyChangedEventArgs>(delegate(IObserver<DependencyPropertyChangedEventArgs> obs)
            {
                DependencyPropertyChangedEventHandler handler = delegate(object sender, DependencyPropertyChangedEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.IsKeyboardFocusWithinChanged += handler;

                return Disposable.Create(delegate
                {
                    _data.IsKeyboardFocusWithinChanged -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Covers only capture held by the button itself; a capture taken by a child element does not
    /// change this value.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsMouseCapturedChanged
    {
        get
        {
            return Observable.Create<DependencyPropertyChangedEventArgs>(delegate(IObserver<DependencyPropertyChangedEventArgs> obs)
            {
                DependencyPropertyChangedEventHandler handler = delegate(object sender, DependencyPropertyChangedEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.IsMouseCapturedChanged += handler;

                return Disposable.Create(delegate
                {
                    _data.IsMouseCapturedChanged -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Covers capture held by the button or any element in its subtree; capture moving from the
    /// button to one of its children leaves the value true and raises nothing.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsMouseCaptureWithinChanged
    {
        get
        {
            return Observable.Create<DependencyPropertyChangedEventArgs>(delegate(IObserver<DependencyPropertyChangedEventArgs> obs)
            {
                DependencyPropertyChangedEventHandler handler = delegate(object sender, DependencyPropertyChangedEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.IsMouseCaptureWithinChanged += handler;

                return Disposable.Create(delegate
                {
                    _data.IsMouseCaptureWithinChanged -= handler;
                });
            });
        }
    }

    /// <summary>
    /// True only when the button is the topmost element under the pointer. Moving onto a child
    /// inside the button flips it to false even though the pointer is still within the button's
    /// area.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsMouseDirectlyOverChanged
    {
        get
        {
            return Observable.Create<DependencyPropertyChangedEventArgs>(delegate(IObserver<DependencyPropertyChangedEventArgs> obs)
            {
                DependencyPropertyChangedEventHandler handler = delegate(object sender, DependencyPropertyChangedEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.IsMouseDirectlyOverChanged += handler;

                return Disposable.Create(delegate
                {
                    _data.IsMouseDirectlyOverChanged -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Stylus analogue of IsMouseCapturedChanged, limited to capture held by the button itself.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsStylusCapturedChanged
    {
        get
        {
            return Observable.Create<DependencyPropertyChangedEventArgs>(delegate(IObserver<DependencyPropertyChangedEventArgs> obs)
            {
                DependencyPropertyChangedEventHandler handler = delegate(object sender, DependencyPropertyChangedEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.IsStylusCapturedChanged += handler;

                return Disposable.Create(delegate
                {
                    _data.IsStylusCapturedChanged -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Includes stylus capture held by any element inside the button, so it changes only when
    /// capture enters or leaves the subtree as a whole.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsStylusCaptureWithinChanged
    {
        get
        {
            return Observable.Create<DependencyPropertyChangedEventArgs>(delegate(IObserver<DependencyPropertyChangedEventArgs> obs)
            {
                DependencyPropertyChangedEventHandler handler = delegate(object sender, DependencyPropertyChangedEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.IsStylusCaptureWithinChanged += handler;

                return Disposable.Create(delegate
                {
                    _data.IsStylusCaptureWithinChanged -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Tracks whether the stylus is over the button itself rather than over a child element drawn
    /// on top of it.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsStylusDirectlyOverChanged
    {
        get
        {
            return Observable.Create<DependencyPropertyChangedEventArgs>(delegate(IObserver<DependencyPropertyChangedEventArgs> obs)
            {
                DependencyPropertyChangedEventHandler handler = delegate(object sender, DependencyPropertyChangedEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.IsStylusDirectlyOverChanged += handler;

                return Disposable.Create(delegate
                {
                    _data.IsStylusDirectlyOverChanged -= handler;
                });
            });
        }
    }

    /// <summary>
    /// IsVisible is computed, not set. It turns false when the button or an ancestor is collapsed
    /// or hidden, or when the button is not connected to a presentation source, so it also fires
    /// when the button leaves the visual tree.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsVisibleChanged
    {
        get
        {
            return Observable.Create<DependencyPropertyChangedEventArgs>(delegate(IObserver<DependencyPropertyChangedEventArgs> obs)
            {
                DependencyPropertyChangedEventHandler handler = delegate(object sender, DependencyPropertyChangedEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.IsVisibleChanged += handler;

                return Disposable.Create(delegate
                {
                    _data.IsVisibleChanged -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Bubbling key press, delivered only while keyboard focus is on the button or inside it. A key
    /// that an earlier handler marks handled never reaches this stream; PreviewKeyDown still sees
    /// it.
    /// </summary>
    public IObservable<KeyEventArgs> KeyDown
    {
        get
        {
            return Observable.Create<KeyEventArgs>(delegate(IObserver<KeyEventArgs> obs)
            {
                KeyEventHandler handler = delegate(object sender, KeyEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.KeyDown += handler;

                return Disposable.Create(delegate
                {
                    _data.KeyDown -= handler;
                });
            });
        }
    }

    /// <summary>
    /// e.Key gives the released key. For system keys such as Alt combinations e.Key is System and
    /// the real key is in e.SystemKey, which matters when filtering with Where.
    /// </summary>
    public IObservable<KeyEventArgs> KeyUp
    {
        get
        {
            return Observable.Create<KeyEventArgs>(delegate(IObserver<KeyEventArgs> obs)
            {
                KeyEventHandler handler = delegate(object sender, KeyEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.KeyUp += handler;

                return Disposable.Create(delegate
                {
                    _data.KeyUp -= handler;
                });
            });
        }
    }

    /// <summary>
    /// LayoutUpdated is not tied to this button: WPF raises it on each listener after any layout
    /// pass in the dispatcher, so the stream can be very busy and is best throttled or filtered by
    /// the subscriber.
    /// </summary>
    public IObservable<EventArgs> LayoutUpdated
    {
        get
        {
            return Observable.Create<EventArgs>(delegate(IObserver<EventArgs> obs)
            {
                EventHandler handler = delegate(object sender, EventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.LayoutUpdated += handler;

                return Disposable.Create(delegate
                {
                    _data.LayoutUpdated -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Raised when the button or an element inside it loses logical focus, which need not coincide
    /// with losing keyboard focus; LostKeyboardFocus covers the latter.
    /// </summary>
    public IObservable<RoutedEventArgs> LostFocus
    {
        get
        {
            return Observable.Create<RoutedEventArgs>(delegate(IObserver<RoutedEventArgs> obs)
            {
                RoutedEventHandler handler = delegate(object sender, RoutedEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.LostFocus += handler;

                return Disposable.Create(delegate
                {
                    _data.LostFocus -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Fires once the focus move is final. Only the matching PreviewLostKeyboardFocus stream can
    /// still keep focus here, by setting Handled.
    /// </summary>
    public IObservable<KeyboardFocusChangedEventArgs> LostKeyboardFocus
    {
        get
        {
            return Observable.Create<KeyboardFocusChangedEventArgs>(delegate(IObserver<KeyboardFocusChangedEventArgs> obs)
            {
                KeyboardFocusChangedEventHandler handler = delegate(object sender, KeyboardFocusChangedEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.LostKeyboardFocus += handler;

                return Disposable.Create(delegate
                {
                    _data.LostKeyboardFocus -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Also raised when capture is taken away by the system, for example when the window loses
    /// activation, so a press gesture started on capture should also end here, not only on button
    /// release.
    /// </summary>
    public IObservable<MouseEventArgs> LostMouseCapture
    {
        get
        {
            return Observable.Create<MouseEventArgs>(delegate(IObserver<MouseEventArgs> obs)
            {
                MouseEventHandler handler = delegate(object sender, MouseEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.LostMouseCapture += handler;

                return Disposable.Create(delegate
                {
                    _data.LostMouseCapture -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Ends a stylus capture. It can arrive without a matching StylusUp, so stylus gestures should
    /// be cleaned up on either stream.
    /// </summary>
    public IObservable<StylusEventArgs> LostStylusCapture
    {
        get
        {
            return Observable.Create<StylusEventArgs>(delegate(IObserver<StylusEventArgs> obs)
            {
                StylusEventHandler handler = delegate(object sender, StylusEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.LostStylusCapture += handler;

                return Disposable.Create(delegate
                {
                    _data.LostStylusCapture -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Raised when a touch device releases or loses capture. Each finger has its own device, so
    /// with two fingers down this can arrive twice, once per e.TouchDevice.
    /// </summary>
    public IObservable<TouchEventArgs> LostTouchCapture
    {
        get
        {
            return Observable.Create<TouchEventArgs>(delegate(IObserver<TouchEventArgs> obs)
            {
                EventHandler<TouchEventArgs> handler = delegate(object sender, TouchEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.LostTouchCapture += handler;

                return Disposable.Create(delegate
                {
                    _data.LostTouchCapture -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Manipulation events come only while the button's IsManipulationEnabled is true. This one
    /// reports that a manipulation ran past a container boundary, and e.BoundaryFeedback carries
    /// the overshoot.
    /// </summary>
    public IObservable<ManipulationBoundaryFeedbackEventArgs> ManipulationBoundaryFeedback
    {
        get
        {
            return Observable.Create<ManipulationBoundaryFeedbackEventArgs>(delegate(IObserver<ManipulationBoundaryFeedbackEventArgs> obs)
            {
                EventHandler<ManipulationBoundaryFeedbackEventArgs> handler = delegate(object sender, ManipulationBoundaryFeedbackEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.ManipulationBoundaryFeedback += handler;

                return Disposable.Create(delegate
                {
                    _data.ManipulationBoundaryFeedback -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Ends a manipulation, after any inertia phase; e.TotalManipulation holds the summed
    /// translation, scale and rotation since ManipulationStarted.
    /// </summary>
    public IObservable<ManipulationCompletedEventArgs> ManipulationCompleted
    {
        get
        {
            return Observable.Create<ManipulationCompletedEventArgs>(delegate(IObserver<ManipulationCompletedEventArgs> obs)
            {
                EventHandler<ManipulationCompletedEventArgs> handler = delegate(object sender, ManipulationCompletedEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.ManipulationCompleted += handler;

                return Disposable.Create(delegate
                {
                    _data.ManipulationCompleted -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Raised many times per gesture. e.DeltaManipulation is the change since the previous event
    /// and e.CumulativeManipulation the running total, so for moves of 10 and then 15 pixels the
    /// second event reports a delta of 15 and a total of 25.
    /// </summary>
    public IObservable<ManipulationDeltaEventArgs> ManipulationDelta
    {
        get
        {
            return Observable.Create<ManipulationDeltaEventArgs>(delegate(IObserver<ManipulationDeltaEventArgs> obs)
            {
                EventHandler<ManipulationDeltaEventArgs> handler = delegate(object sender, ManipulationDeltaEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.ManipulationDelta += handler;

                return Disposable.Create(delegate
                {
                    _data.ManipulationDelta -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Raised when the fingers lift while still moving. Behaviors such as e.TranslationBehavior
    /// must be set before OnNext returns, because inertia is configured from the args once handlers
    /// finish.
    /// </summary>
    public IObservable<ManipulationInertiaStartingEventArgs> ManipulationInertiaStarting
    {
        get
        {
            return Observable.Create<ManipulationInertiaStartingEventArgs>(delegate(IObserver<ManipulationInertiaStartingEventArgs> obs)
            {
                EventHandler<ManipulationInertiaStartingEventArgs> handler = delegate(object sender, ManipulationInertiaStartingEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.ManipulationInertiaStarting += handler;

                return Disposable.Create(delegate
                {
                    _data.ManipulationInertiaStarting -= handler;
                });
            });
        }
    }

    /// <summary>
    /// e.ManipulationOrigin gives the starting point. Calling e.Complete or e.Cancel here ends the
    /// gesture at once, again only when done synchronously inside the subscriber.
    /// </summary>
    public IObservable<ManipulationStartedEventArgs> ManipulationStarted
    {
        get
        {
            return Observable.Create<ManipulationStartedEventArgs>(delegate(IObserver<ManipulationStartedEventArgs> obs)
            {
                EventHandler<ManipulationStartedEventArgs> handler = delegate(object sender, ManipulationStartedEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.ManipulationStarted += handler;

                return Disposable.Create(delegate
                {
                    _data.ManipulationStarted -= handler;
                });
            });
        }
    }

    /// <summary>
    /// First manipulation event. Setting e.ManipulationContainer here fixes which element's
    /// coordinates later events use, and e.Mode can limit the gesture, for example to translation
    /// only.
    /// </summary>
    public IObservable<ManipulationStartingEventArgs> ManipulationStarting
    {
        get
        {
            return Observable.Create<ManipulationStartingEventArgs>(delegate(IObserver<ManipulationStartingEventArgs> obs)
            {
                EventHandler<ManipulationStartingEventArgs> handler = delegate(object sender, ManipulationStartingEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.ManipulationStarting += handler;

                return Disposable.Create(delegate
                {
                    _data.ManipulationStarting -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Covers every mouse button. e.ChangedButton says which one, and e.ClickCount counts rapid
    /// presses, so a quick double press reports 1 and then 2.
    /// </summary>
    public IObservable<MouseButtonEventArgs> MouseDown
    {
        get
        {
            return Observable.Create<MouseButtonEventArgs>(delegate(IObserver<MouseButtonEventArgs> obs)
            {
                MouseButtonEventHandler handler = delegate(object sender, MouseButtonEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.MouseDown += handler;

                return Disposable.Create(delegate
                {
                    _data.MouseDown -= handler;
                });
            });
        }
    }

    /// <summary>
    /// A direct event raised on the button itself, not bubbled from children; moving the pointer
    /// between child elements inside the button raises nothing here.
    /// </summary>
    public IObservable<MouseEventArgs> MouseEnter
    {
        get
        {
            return Observable.Create<MouseEventArgs>(delegate(IObserver<MouseEventArgs> obs)
            {
                MouseEventHandler handler = delegate(object sender, MouseEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.MouseEnter += handler;

                return Disposable.Create(delegate
                {
                    _data.MouseEnter -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Counterpart of MouseEnter. While the button holds mouse capture, leaving its bounds may not
    /// raise this until capture is released.
    /// </summary>
    public IObservable<MouseEventArgs> MouseLeave
    {
        get
        {
            return Observable.Create<MouseEventArgs>(delegate(IObserver<MouseEventArgs> obs)
            {
                MouseEventHandler handler = delegate(object sender, MouseEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.MouseLeave += handler;

                return Disposable.Create(delegate
                {
                    _data.MouseLeave -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Left button only. Because handlers added with += skip handled events, a control that handles
    /// the left press for its own click logic hides it from this stream, and
    /// PreviewMouseLeftButtonDown is then needed.
    /// </summary>
    public IObservable<MouseButtonEventArgs> MouseLeftButtonDown
    {
        get
        {
            return Observable.Create<MouseButtonEventArgs>(delegate(IObserver<MouseButtonEventArgs> obs)
            {
                MouseButtonEventHandler handler = delegate(object sender, MouseButtonEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.MouseLeftButtonDown += handler;

                return Disposable.Create(delegate
                {
                    _data.MouseLeftButtonDown -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Release of the left button. With mouse capture held by the button it arrives even when
    /// released outside the bounds, so comparing e.GetPosition(button) with the button's size tells
    /// a release inside from one outside.
    /// </summary>
    public IObservable<MouseButtonEventArgs> MouseLeftButtonUp
    {
        get
        {
            return Observable.Create<MouseButtonEventArgs>(delegate(IObserver<MouseButtonEventArgs> obs)
            {
                MouseButtonEventHandler handler = delegate(object sender, MouseButtonEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.MouseLeftButtonUp += handler;

                return Disposable.Create(delegate
                {
                    _data.MouseLeftButtonUp -= handler;
                });
            });
        }
    }

    /// <summary>
    /// High-frequency stream. e.GetPosition with the button as argument gives coordinates relative
    /// to its top-left corner, so (0,0) is that corner and (ActualWidth, ActualHeight) the opposite
    /// one.
    /// </summary>
    public IObservable<MouseEventArgs> MouseMove
    {
        get
        {
            return Observable.Create<MouseEventArgs>(delegate(IObserver<MouseEventArgs> obs)
            {
                MouseEventHandler handler = delegate(object sender, MouseEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.MouseMove += handler;

                return Disposable.Create(delegate
                {
                    _data.MouseMove -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Right-button press; WPF requests the context menu on the release, so this stream fires
    /// before ContextMenuOpening.
    /// </summary>
    public IObservable<MouseButtonEventArgs> MouseRightButtonDown
    {
        get
        {
            return Observable.Create<MouseButtonEventArgs>(delegate(IObserver<MouseButtonEventArgs> obs)
            {
                MouseButtonEventHandler handler = delegate(object sender, MouseButtonEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.MouseRightButtonDown += handler;

                return Disposable.Create(delegate
                {
                    _data.MouseRightButtonDown -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Right-button release. WPF opens the context menu from this release when it is not handled,
    /// so a subscriber that sets Handled suppresses ContextMenuOpening.
    /// </summary>
    public IObservable<MouseButtonEventArgs> MouseRightButtonUp
    {
        get
        {
            return Observable.Create<MouseButtonEventArgs>(delegate(IObserver<MouseButtonEventArgs> obs)
            {
                MouseButtonEventHandler handler = delegate(object sender, MouseButtonEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.MouseRightButtonUp += handler;

                return Disposable.Create(delegate
                {
                    _data.MouseRightButtonUp -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Release of any button. e.ChangedButton names it and e.ButtonState is Released, while the
    /// other buttons' states can still be read from e.LeftButton, e.MiddleButton and e.RightButton.
    /// </summary>
    public IObservable<MouseButtonEventArgs> MouseUp
    {
        get
        {
            return Observable.Create<MouseButtonEventArgs>(delegate(IObserver<MouseButtonEventArgs> obs)
            {
                MouseButtonEventHandler handler = delegate(object sender, MouseButtonEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.MouseUp += handler;

                return Disposable.Create(delegate
                {
                    _data.MouseUp -= handler;
                });
            });
        }
    }

    /// <summary>
    /// e.Delta is positive when the wheel turns away from the user and moves in steps of 120 per
    /// notch on common mice, so dividing by 120 counts notches: a delta of -240 means two notches
    /// toward the user.
    /// </summary>
    public IObservable<MouseWheelEventArgs> MouseWheel
    {
        get
        {
            return Observable.Create<MouseWheelEventArgs>(delegate(IObserver<MouseWheelEventArgs> obs)
            {
                MouseWheelEventHandler handler = delegate(object sender, MouseWheelEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.MouseWheel += handler;

                return Disposable.Create(delegate
                {
                    _data.MouseWheel -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Tunneling twin of DragEnter, raised on ancestors first and then the button, before any
    /// bubbling handler, so it sees the drag even if the bubbling event is later marked handled.
    /// </summary>
    public IObservable<DragEventArgs> PreviewDragEnter
    {
        get
        {
            return Observable.Create<DragEventArgs>(delegate(IObserver<DragEventArgs> obs)
            {
                DragEventHandler handler = delegate(object sender, DragEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.PreviewDragEnter += handler;

                return Disposable.Create(delegate
                {
                    _data.PreviewDragEnter -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Tunneling form of DragLeave, delivered before it on the same drag.
    /// </summary>
    public IObservable<DragEventArgs> PreviewDragLeave
    {
        get
        {
            return Observable.Create<DragEventArgs>(delegate(IObserver<DragEventArgs> obs)
            {
                DragEventHandler handler = delegate(object sender, DragEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.PreviewDragLeave += handler;

                return Disposable.Create(delegate
                {
                    _data.PreviewDragLeave -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Tunneling DragOver; the Effects set here can still be overwritten by DragOver handlers that
    /// run afterwards on the bubbling route.
    /// </summary>
    public IObservable<DragEventArgs> PreviewDragOver
    {
        get
        {
            return Observable.Create<DragEventArgs>(delegate(IObserver<DragEventArgs> obs)
            {
                DragEventHandler handler = delegate(object sender, DragEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.PreviewDragOver += handler;

                return Disposable.Create(delegate
                {
                    _data.PreviewDragOver -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Tunneling Drop; it runs before Drop handlers, so a subscriber can inspect e.Data and claim
    /// the drop first.
    /// </summary>
    public IObservable<DragEventArgs> PreviewDrop
    {
        get
        {
            return Observable.Create<DragEventArgs>(delegate(IObserver<DragEventArgs> obs)
            {
                DragEventHandler handler = delegate(object sender, DragEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.PreviewDrop += handler;

                return Disposable.Create(delegate
                {
                    _data.PreviewDrop -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Source-side feedback in tunneling order, reaching this button before any GiveFeedback
    /// handler during a drag it started.
    /// </summary>
    public IObservable<GiveFeedbackEventArgs> PreviewGiveFeedback
    {
        get
        {
            return Observable.Create<GiveFeedbackEventArgs>(delegate(IObserver<GiveFeedbackEventArgs> obs)
            {
                GiveFeedbackEventHandler handler = delegate(object sender, GiveFeedbackEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.PreviewGiveFeedback += handler;

                return Disposable.Create(delegate
                {
                    _data.PreviewGiveFeedback -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Raised before keyboard focus moves to the button or into it; setting Handled here cancels
    /// the move, so a subscriber can veto focus synchronously.
    /// </summary>
    public IObservable<KeyboardFocusChangedEventArgs> PreviewGotKeyboardFocus
    {
        get
        {
            return Observable.Create<KeyboardFocusChangedEventArgs>(delegate(IObserver<KeyboardFocusChangedEventArgs> obs)
            {
                KeyboardFocusChangedEventHandler handler = delegate(object sender, KeyboardFocusChangedEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.PreviewGotKeyboardFocus += handler;

                return Disposable.Create(delegate
                {
                    _data.PreviewGotKeyboardFocus -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Tunneling key press. Paired preview and bubbling input events share one args object, so
    /// setting Handled here also stops KeyDown handlers that do not ask for handled events.
    /// </summary>
    public IObservable<KeyEventArgs> PreviewKeyDown
    {
        get
        {
            return Observable.Create<KeyEventArgs>(delegate(IObserver<KeyEventArgs> obs)
            {
                KeyEventHandler handler = delegate(object sender, KeyEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.PreviewKeyDown += handler;

                return Disposable.Create(delegate
                {
                    _data.PreviewKeyDown -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Tunneling key release; e.IsRepeat is false here, while a key held down shows up on
    /// PreviewKeyDown repeatedly with IsRepeat true after the first press.
    /// </summary>
    public IObservable<KeyEventArgs> PreviewKeyUp
    {
        get
        {
            return Observable.Create<KeyEventArgs>(delegate(IObserver<KeyEventArgs> obs)
            {
                KeyEventHandler handler = delegate(object sender, KeyEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.PreviewKeyUp += handler;

                return Disposable.Create(delegate
                {
                    _data.PreviewKeyUp -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Raised before keyboard focus leaves; setting Handled cancels the loss and keeps focus on the
    /// button, which keeps the user from tabbing away if done on every event.
    /// </summary>
    public IObservable<KeyboardFocusChangedEventArgs> PreviewLostKeyboardFocus
    {
        get
        {
            return Observable.Create<KeyboardFocusChangedEventArgs>(delegate(IObserver<KeyboardFocusChangedEventArgs> obs)
            {
                KeyboardFocusChangedEventHandler handler = delegate(object sender, KeyboardFocusChangedEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.PreviewLostKeyboardFocus += handler;

                return Disposable.Create(delegate
                {
                    _data.PreviewLostKeyboardFocus -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Tunneling press of any mouse button, delivered before the control's own press handling, so
    /// it sees presses that MouseDown may not.
    /// </summary>
    public IObservable<MouseButtonEventArgs> PreviewMouseDown
    {
        get
        {
            return Observable.Create<MouseButtonEventArgs>(delegate(IObserver<MouseButtonEventArgs> obs)
            {
                MouseButtonEventHandler handler = delegate(object sender, MouseButtonEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.PreviewMouseDown += handler;

                return Disposable.Create(delegate
                {
                    _data.PreviewMouseDown -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Runs on the tunneling route before any bubbling handler can mark the left press handled, so
    /// it observes left presses that MouseLeftButtonDown can miss.
    /// </summary>
    public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonDown
    {
        get
        {
            return Observable.Create<MouseButtonEventArgs>(delegate(IObserver<MouseButtonEventArgs> obs)
            {
                MouseButtonEventHandler handler = delegate(object sender, MouseButtonEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.PreviewMouseLeftButtonDown += handler;

                return Disposable.Create(delegate
                {
                    _data.PreviewMouseLeftButtonDown -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Tunneling left release; setting Handled here can keep later handlers on the route, including
    /// the control's own, from running.
    /// </summary>
    public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonUp
    {
        get
        {
            return Observable.Create<MouseButtonEventArgs>(delegate(IObserver<MouseButtonEventArgs> obs)
            {
                MouseButtonEventHandler handler = delegate(object sender, MouseButtonEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.PreviewMouseLeftButtonUp += handler;

                return Disposable.Create(delegate
                {
                    _data.PreviewMouseLeftButtonUp -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Tunneling move, raised before MouseMove for each pointer movement and sharing its args, so
    /// marking it handled silences the bubbling stream for that movement.
    /// </summary>
    public IObservable<MouseEventArgs> PreviewMouseMove
    {
        get
        {
            return Observable.Create<MouseEventArgs>(delegate(IObserver<MouseEventArgs> obs)
            {
                MouseEventHandler handler = delegate(object sender, MouseEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.PreviewMouseMove += handler;

                return Disposable.Create(delegate
                {
                    _data.PreviewMouseMove -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Tunneling right press, delivered ahead of MouseRightButtonDown with the same args.
    /// </summary>
    public IObservable<MouseButtonEventArgs> PreviewMouseRightButtonDown
    {
        get
        {
            return Observable.Create<MouseButtonEventArgs>(delegate(IObserver<MouseButtonEventArgs> obs)
            {
                MouseButtonEventHandler handler = delegate(object sender, MouseButtonEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.PreviewMouseRightButtonDown += handler;

                return Disposable.Create(delegate
                {
                    _data.PreviewMouseRightButtonDown -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Tunneling right release; handling it here also marks the bubbling release handled and so
    /// suppresses the context menu that an unhandled right release would request.
    /// </summary>
    public IObservable<MouseButtonEventArgs> PreviewMouseRightButtonUp
    {
        get
        {
            return Observable.Create<MouseButtonEventArgs>(delegate(IObserver<MouseButtonEventArgs> obs)
            {
                MouseButtonEventHandler handler = delegate(object sender, MouseButtonEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.PreviewMouseRightButtonUp += handler;

                return Disposable.Create(delegate
                {
                    _data.PreviewMouseRightButtonUp -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Tunneling release of any mouse button, delivered ahead of MouseUp with the same
    /// e.ChangedButton.
    /// </summary>
    public IObservable<MouseButtonEventArgs> PreviewMouseUp
    {
        get
        {
            return Observable.Create<MouseButtonEventArgs>(delegate(IObserver<MouseButtonEventArgs> obs)
            {
                MouseButtonEventHandler handler = delegate(object sender, MouseButtonEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.PreviewMouseUp += handler;

                return Disposable.Create(delegate
                {
                    _data.PreviewMouseUp -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Tunneling wheel event. A ScrollViewer handles the bubbling MouseWheel, so this is the stream
    /// that still sees wheel input over the button when it sits inside one.
    /// </summary>
    public IObservable<MouseWheelEventArgs> PreviewMouseWheel
    {
        get
        {
            return Observable.Create<MouseWheelEventArgs>(delegate(IObserver<MouseWheelEventArgs> obs)
            {
                MouseWheelEventHandler handler = delegate(object sender, MouseWheelEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.PreviewMouseWheel += handler;

                return Disposable.Create(delegate
                {
                    _data.PreviewMouseWheel -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Asked repeatedly on the drag source during a drag. Setting e.Action to Cancel or Drop here
    /// decides the outcome before QueryContinueDrag handlers run, while e.EscapePressed and
    /// e.KeyStates report the input behind the query.
    /// </summary>
    public IObservable<QueryContinueDragEventArgs> PreviewQueryContinueDrag
    {
        get
        {
            return Observable.Create<QueryContinueDragEventArgs>(delegate(IObserver<QueryContinueDragEventArgs> obs)
            {
                QueryContinueDragEventHandler handler = delegate(object sender, QueryContinueDragEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.PreviewQueryContinueDrag += handler;

                return Disposable.Create(delegate
                {
                    _data.PreviewQueryContinueDrag -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Press of a barrel button on the stylus rather than the tip; e.StylusButton identifies which
    /// one.
    /// </summary>
    public IObservable<StylusButtonEventArgs> PreviewStylusButtonDown
    {
        get
        {
            return Observable.Create<StylusButtonEventArgs>(delegate(IObserver<StylusButtonEventArgs> obs)
            {
                StylusButtonEventHandler handler = delegate(object sender, StylusButtonEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.PreviewStylusButtonDown += handler;

                return Disposable.Create(delegate
                {
                    _data.PreviewStylusButtonDown -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Tunneling release of a stylus barrel button, paired with PreviewStylusButtonDown.
    /// </summary>
    public IObservable<StylusButtonEventArgs> PreviewStylusButtonUp
    {
        get
        {
            return Observable.Create<StylusButtonEventArgs>(delegate(IObserver<StylusButtonEventArgs> obs)
            {
                StylusButtonEventHandler handler = delegate(object sender, StylusButtonEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.PreviewStylusButtonUp += handler;

                return Disposable.Create(delegate
                {
                    _data.PreviewStylusButtonUp -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Tip contact in tunneling order; StylusDownEventArgs adds e.TapCount, which counts rapid taps
    /// much as ClickCount does for the mouse.
    /// </summary>
    public IObservable<StylusDownEventArgs> PreviewStylusDown
    {
        get
        {
            return Observable.Create<StylusDownEventArgs>(delegate(IObserver<StylusDownEventArgs> obs)
            {
                StylusDownEventHandler handler = delegate(object sender, StylusDownEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.PreviewStylusDown += handler;

                return Disposable.Create(delegate
                {
                    _data.PreviewStylusDown -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Movement of a stylus hovering within range without touching the screen; it needs hardware
    /// that reports hover.
    /// </summary>
    public IObservable<StylusEventArgs> PreviewStylusInAirMove
    {
        get
        {
            return Observable.Create<StylusEventArgs>(delegate(IObserver<StylusEventArgs> obs)
            {
                StylusEventHandler handler = delegate(object sender, StylusEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.PreviewStylusInAirMove += handler;

                return Disposable.Create(delegate
                {
                    _data.PreviewStylusInAirMove -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Raised when a stylus comes close enough to be detected over the button, before any contact.
    /// </summary>
    public IObservable<StylusEventArgs> PreviewStylusInRange
    {
        get
        {
            return Observable.Create<StylusEventArgs>(delegate(IObserver<StylusEventArgs> obs)
            {
                StylusEventHandler handler = delegate(object sender, StylusEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.PreviewStylusInRange += handler;

                return Disposable.Create(delegate
                {
                    _data.PreviewStylusInRange -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Tunneling move while the tip touches the screen; e.GetStylusPoints returns the points
    /// sampled since the previous event, often more than one.
    /// </summary>
    public IObservable<StylusEventArgs> PreviewStylusMove
    {
        get
        {
            return Observable.Create<StylusEventArgs>(delegate(IObserver<StylusEventArgs> obs)
            {
                StylusEventHandler handler = delegate(object sender, StylusEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.PreviewStylusMove += handler;

                return Disposable.Create(delegate
                {
                    _data.PreviewStylusMove -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Raised when the stylus moves away far enough to stop being detected.
    /// </summary>
    public IObservable<StylusEventArgs> PreviewStylusOutOfRange
    {
        get
        {
            return Observable.Create<StylusEventArgs>(delegate(IObserver<StylusEventArgs> obs)
            {
                StylusEventHandler handler = delegate(object sender, StylusEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.PreviewStylusOutOfRange += handler;

                return Disposable.Create(delegate
                {
                    _data.PreviewStylusOutOfRange -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Reports gestures the platform recognised from stylus or touch input; e.SystemGesture names
    /// the gesture, for example Tap or HoldEnter.
    /// </summary>
    public IObservable<StylusSystemGestureEventArgs> PreviewStylusSystemGesture
    {
        get
        {
            return Observable.Create<StylusSystemGestureEventArgs>(delegate(IObserver<StylusSystemGestureEventArgs> obs)
            {
                StylusSystemGestureEventHandler handler = delegate(object sender, StylusSystemGestureEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.PreviewStylusSystemGesture += handler;

                return Disposable.Create(delegate
                {
                    _data.PreviewStylusSystemGesture -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Tunneling tip lift, paired with PreviewStylusDown.
    /// </summary>
    public IObservable<StylusEventArgs> PreviewStylusUp
    {
        get
        {
            return Observable.Create<StylusEventArgs>(delegate(IObserver<StylusEventArgs> obs)
            {
                StylusEventHandler handler = delegate(object sender, StylusEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.PreviewStylusUp += handler;

                return Disposable.Create(delegate
                {
                    _data.PreviewStylusUp -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Carries composed text, not keys: e.Text holds the characters produced, so Shift+A yields "A"
    /// here while PreviewKeyDown reports Key.A, and an input method may deliver several characters
    /// in one event.
    /// </summary>
    public IObservable<TextCompositionEventArgs> PreviewTextInput
    {
        get
        {
            return Observable.Create<TextCompositionEventArgs>(delegate(IObserver<TextCompositionEventArgs> obs)
            {
                TextCompositionEventHandler handler = delegate(object sender, TextCompositionEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.PreviewTextInput += handler;

                return Disposable.Create(delegate
                {
                    _data.PreviewTextInput -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Tunneling touch contact; e.GetTouchPoint(button) gives the contact position relative to the
    /// button.
    /// </summary>
    public IObservable<TouchEventArgs> PreviewTouchDown
    {
        get
        {
            return Observable.Create<TouchEventArgs>(delegate(IObserver<TouchEventArgs> obs)
            {
                EventHandler<TouchEventArgs> handler = delegate(object sender, TouchEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.PreviewTouchDown += handler;

                return Disposable.Create(delegate
                {
                    _data.PreviewTouchDown -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Tunneling touch movement, one event per moving finger, told apart by e.TouchDevice.Id.
    /// </summary>
    public IObservable<TouchEventArgs> PreviewTouchMove
    {
        get
        {
            return Observable.Create<TouchEventArgs>(delegate(IObserver<TouchEventArgs> obs)
            {
                EventHandler<TouchEventArgs> handler = delegate(object sender, TouchEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.PreviewTouchMove += handler;

                return Disposable.Create(delegate
                {
                    _data.PreviewTouchMove -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Tunneling touch release for a single finger.
    /// </summary>
    public IObservable<TouchEventArgs> PreviewTouchUp
    {
        get
        {
            return Observable.Create<TouchEventArgs>(delegate(IObserver<TouchEventArgs> obs)
            {
                EventHandler<TouchEventArgs> handler = delegate(object sender, TouchEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.PreviewTouchUp += handler;

                return Disposable.Create(delegate
                {
                    _data.PreviewTouchUp -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Bubbling form of the source-side query. If no handler sets e.Action, WPF applies its default
    /// rule, cancelling on Escape and dropping once the mouse button is released.
    /// </summary>
    public IObservable<QueryContinueDragEventArgs> QueryContinueDrag
    {
        get
        {
            return Observable.Create<QueryContinueDragEventArgs>(delegate(IObserver<QueryContinueDragEventArgs> obs)
            {
                QueryContinueDragEventHandler handler = delegate(object sender, QueryContinueDragEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.QueryContinueDrag += handler;

                return Disposable.Create(delegate
                {
                    _data.QueryContinueDrag -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Asked whenever WPF needs the cursor over the button; setting e.Cursor and Handled chooses
    /// it, otherwise the Cursor property of the button or an ancestor decides.
    /// </summary>
    public IObservable<QueryCursorEventArgs> QueryCursor
    {
        get
        {
            return Observable.Create<QueryCursorEventArgs>(delegate(IObserver<QueryCursorEventArgs> obs)
            {
                QueryCursorEventHandler handler = delegate(object sender, QueryCursorEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.QueryCursor += handler;

                return Disposable.Create(delegate
                {
                    _data.QueryCursor -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Bubbling barrel button press, raised after PreviewStylusButtonDown.
    /// </summary>
    public IObservable<StylusButtonEventArgs> StylusButtonDown
    {
        get
        {
            return Observable.Create<StylusButtonEventArgs>(delegate(IObserver<StylusButtonEventArgs> obs)
            {
                StylusButtonEventHandler handler = delegate(object sender, StylusButtonEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.StylusButtonDown += handler;

                return Disposable.Create(delegate
                {
                    _data.StylusButtonDown -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Bubbling barrel button release.
    /// </summary>
    public IObservable<StylusButtonEventArgs> StylusButtonUp
    {
        get
        {
            return Observable.Create<StylusButtonEventArgs>(delegate(IObserver<StylusButtonEventArgs> obs)
            {
                StylusButtonEventHandler handler = delegate(object sender, StylusButtonEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.StylusButtonUp += handler;

                return Disposable.Create(delegate
                {
                    _data.StylusButtonUp -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Bubbling tip contact. WPF also promotes unhandled stylus input to mouse events, so one tap
    /// can appear both here and on MouseDown.
    /// </summary>
    public IObservable<StylusDownEventArgs> StylusDown
    {
        get
        {
            return Observable.Create<StylusDownEventArgs>(delegate(IObserver<StylusDownEventArgs> obs)
            {
                StylusDownEventHandler handler = delegate(object sender, StylusDownEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.StylusDown += handler;

                return Disposable.Create(delegate
                {
                    _data.StylusDown -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Direct event for the stylus entering the button's bounds, the stylus analogue of MouseEnter.
    /// </summary>
    public IObservable<StylusEventArgs> StylusEnter
    {
        get
        {
            return Observable.Create<StylusEventArgs>(delegate(IObserver<StylusEventArgs> obs)
            {
                StylusEventHandler handler = delegate(object sender, StylusEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.StylusEnter += handler;

                return Disposable.Create(delegate
                {
                    _data.StylusEnter -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Bubbling hover movement without contact.
    /// </summary>
    public IObservable<StylusEventArgs> StylusInAirMove
    {
        get
        {
            return Observable.Create<StylusEventArgs>(delegate(IObserver<StylusEventArgs> obs)
            {
                StylusEventHandler handler = delegate(object sender, StylusEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.StylusInAirMove += handler;

                return Disposable.Create(delegate
                {
                    _data.StylusInAirMove -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Bubbling detection of a nearby stylus, after PreviewStylusInRange.
    /// </summary>
    public IObservable<StylusEventArgs> StylusInRange
    {
        get
        {
            return Observable.Create<StylusEventArgs>(delegate(IObserver<StylusEventArgs> obs)
            {
                StylusEventHandler handler = delegate(object sender, StylusEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.StylusInRange += handler;

                return Disposable.Create(delegate
                {
                    _data.StylusInRange -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Direct event for the stylus leaving the button's bounds.
    /// </summary>
    public IObservable<StylusEventArgs> StylusLeave
    {
        get
        {
            return Observable.Create<StylusEventArgs>(delegate(IObserver<StylusEventArgs> obs)
            {
                StylusEventHandler handler = delegate(object sender, StylusEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.StylusLeave += handler;

                return Disposable.Create(delegate
                {
                    _data.StylusLeave -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Bubbling move while touching; as with the preview form, one event can carry several sampled
    /// points.
    /// </summary>
    public IObservable<StylusEventArgs> StylusMove
    {
        get
        {
            return Observable.Create<StylusEventArgs>(delegate(IObserver<StylusEventArgs> obs)
            {
                StylusEventHandler handler = delegate(object sender, StylusEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.StylusMove += handler;

                return Disposable.Create(delegate
                {
                    _data.StylusMove -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Bubbling loss of stylus detection.
    /// </summary>
    public IObservable<StylusEventArgs> StylusOutOfRange
    {
        get
        {
            return Observable.Create<StylusEventArgs>(delegate(IObserver<StylusEventArgs> obs)
            {
                StylusEventHandler handler = delegate(object sender, StylusEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.StylusOutOfRange += handler;

                return Disposable.Create(delegate
                {
                    _data.StylusOutOfRange -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Bubbling form of the recognised-gesture event, after PreviewStylusSystemGesture.
    /// </summary>
    public IObservable<StylusSystemGestureEventArgs> StylusSystemGesture
    {
        get
        {
            return Observable.Create<StylusSystemGestureEventArgs>(delegate(IObserver<StylusSystemGestureEventArgs> obs)
            {
                StylusSystemGestureEventHandler handler = delegate(object sender, StylusSystemGestureEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.StylusSystemGesture += handler;

                return Disposable.Create(delegate
                {
                    _data.StylusSystemGesture -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Bubbling tip lift, paired with StylusDown.
    /// </summary>
    public IObservable<StylusEventArgs> StylusUp
    {
        get
        {
            return Observable.Create<StylusEventArgs>(delegate(IObserver<StylusEventArgs> obs)
            {
                StylusEventHandler handler = delegate(object sender, StylusEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.StylusUp += handler;

                return Disposable.Create(delegate
                {
                    _data.StylusUp -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Bubbling text event. Text-editing controls usually mark it handled, so text typed into an
    /// inner editor tends to appear only on PreviewTextInput.
    /// </summary>
    public IObservable<TextCompositionEventArgs> TextInput
    {
        get
        {
            return Observable.Create<TextCompositionEventArgs>(delegate(IObserver<TextCompositionEventArgs> obs)
            {
                TextCompositionEventHandler handler = delegate(object sender, TextCompositionEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.TextInput += handler;

                return Disposable.Create(delegate
                {
                    _data.TextInput -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Bubbling touch contact. Unhandled touch input is promoted to mouse events, so a subscriber
    /// to both TouchDown and MouseDown may see one tap twice.
    /// </summary>
    public IObservable<TouchEventArgs> TouchDown
    {
        get
        {
            return Observable.Create<TouchEventArgs>(delegate(IObserver<TouchEventArgs> obs)
            {
                EventHandler<TouchEventArgs> handler = delegate(object sender, TouchEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.TouchDown += handler;

                return Disposable.Create(delegate
                {
                    _data.TouchDown -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Raised when a touch contact moves into the button's bounds.
    /// </summary>
    public IObservable<TouchEventArgs> TouchEnter
    {
        get
        {
            return Observable.Create<TouchEventArgs>(delegate(IObserver<TouchEventArgs> obs)
            {
                EventHandler<TouchEventArgs> handler = delegate(object sender, TouchEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.TouchEnter += handler;

                return Disposable.Create(delegate
                {
                    _data.TouchEnter -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Raised when a touch contact moves out of the button's bounds.
    /// </summary>
    public IObservable<TouchEventArgs> TouchLeave
    {
        get
        {
            return Observable.Create<TouchEventArgs>(delegate(IObserver<TouchEventArgs> obs)
            {
                EventHandler<TouchEventArgs> handler = delegate(object sender, TouchEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.TouchLeave += handler;

                return Disposable.Create(delegate
                {
                    _data.TouchLeave -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Bubbling touch movement, one event per moving finger.
    /// </summary>
    public IObservable<TouchEventArgs> TouchMove
    {
        get
        {
            return Observable.Create<TouchEventArgs>(delegate(IObserver<TouchEventArgs> obs)
            {
                EventHandler<TouchEventArgs> handler = delegate(object sender, TouchEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.TouchMove += handler;

                return Disposable.Create(delegate
                {
                    _data.TouchMove -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Bubbling lift of one finger; with several fingers down, a multi-touch gesture is over only
    /// after the last TouchUp.
    /// </summary>
    public IObservable<TouchEventArgs> TouchUp
    {
        get
        {
            return Observable.Create<TouchEventArgs>(delegate(IObserver<TouchEventArgs> obs)
            {
                EventHandler<TouchEventArgs> handler = delegate(object sender, TouchEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.TouchUp += handler;

                return Disposable.Create(delegate
                {
                    _data.TouchUp -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Raised when the menu attached through the button's ContextMenu property closes.
    /// </summary>
    public IObservable<ContextMenuEventArgs> ContextMenuClosing
    {
        get
        {
            return Observable.Create<ContextMenuEventArgs>(delegate(IObserver<ContextMenuEventArgs> obs)
            {
                ContextMenuEventHandler handler = delegate(object sender, ContextMenuEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.ContextMenuClosing += handler;

                return Disposable.Create(delegate
                {
                    _data.ContextMenuClosing -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Raised before the context menu opens. Setting Handled cancels the opening, and assigning
    /// ContextMenu here builds the menu on demand; e.CursorLeft and e.CursorTop give the position,
    /// or -1 when opened from the keyboard.
    /// </summary>
    public IObservable<ContextMenuEventArgs> ContextMenuOpening
    {
        get
        {
            return Observable.Create<ContextMenuEventArgs>(delegate(IObserver<ContextMenuEventArgs> obs)
            {
                ContextMenuEventHandler handler = delegate(object sender, ContextMenuEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.ContextMenuOpening += handler;

                return Disposable.Create(delegate
                {
                    _data.ContextMenuOpening -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Plain CLR event on the effective DataContext, which is inherited, so setting it on an
    /// ancestor raises this too; OldValue and NewValue may be null.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> DataContextChanged
    {
        get
        {
            return Observable.Create<DependencyPropertyChangedEventArgs>(delegate(IObserver<DependencyPropertyChangedEventArgs> obs)
            {
                DependencyPropertyChangedEventHandler handler = delegate(object sender, DependencyPropertyChangedEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.DataContextChanged += handler;

                return Disposable.Create(delegate
                {
                    _data.DataContextChanged -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Raised once when initialization ends. The observable does not replay it, so subscribing
    /// after IsInitialized is already true gives a stream that never emits and never completes.
    /// </summary>
    public IObservable<EventArgs> Initialized
    {
        get
        {
            return Observable.Create<EventArgs>(delegate(IObserver<EventArgs> obs)
            {
                EventHandler handler = delegate(object sender, EventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.Initialized += handler;

                return Disposable.Create(delegate
                {
                    _data.Initialized -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Raised when the button joins a rendered tree, and again each time it is re-attached after
    /// Unloaded, so a subscriber should not expect a single value.
    /// </summary>
    public IObservable<RoutedEventArgs> Loaded
    {
        get
        {
            return Observable.Create<RoutedEventArgs>(delegate(IObserver<RoutedEventArgs> obs)
            {
                RoutedEventHandler handler = delegate(object sender, RoutedEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.Loaded += handler;

                return Disposable.Create(delegate
                {
                    _data.Loaded -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Raised when the button or something inside it asks to be scrolled into view; a scrolling
    /// ancestor acts on it, and setting Handled here stops that scroll.
    /// </summary>
    public IObservable<RequestBringIntoViewEventArgs> RequestBringIntoView
    {
        get
        {
            return Observable.Create<RequestBringIntoViewEventArgs>(delegate(IObserver<RequestBringIntoViewEventArgs> obs)
            {
                RequestBringIntoViewEventHandler handler = delegate(object sender, RequestBringIntoViewEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.RequestBringIntoView += handler;

                return Disposable.Create(delegate
                {
                    _data.RequestBringIntoView -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Raised after layout changes the rendered size; e.PreviousSize and e.NewSize give both, so
    /// for 100 by 30 becoming 120 by 30, WidthChanged is true and HeightChanged false.
    /// </summary>
    public IObservable<SizeChangedEventArgs> SizeChanged
    {
        get
        {
            return Observable.Create<SizeChangedEventArgs>(delegate(IObserver<SizeChangedEventArgs> obs)
            {
                SizeChangedEventHandler handler = delegate(object sender, SizeChangedEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.SizeChanged += handler;

                return Disposable.Create(delegate
                {
                    _data.SizeChanged -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Raised only by bindings created with NotifyOnSourceUpdated set to true, after they write a
    /// value from the button back to the source; e.Property names the bound property.
    /// </summary>
    public IObservable<DataTransferEventArgs> SourceUpdated
    {
        get
        {
            return Observable.Create<DataTransferEventArgs>(delegate(IObserver<DataTransferEventArgs> obs)
            {
                EventHandler<DataTransferEventArgs> handler = delegate(object sender, DataTransferEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.SourceUpdated += handler;

                return Disposable.Create(delegate
                {
                    _data.SourceUpdated -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Counterpart for bindings with NotifyOnTargetUpdated true, raised after a source value is
    /// written into the button.
    /// </summary>
    public IObservable<DataTransferEventArgs> TargetUpdated
    {
        get
        {
            return Observable.Create<DataTransferEventArgs>(delegate(IObserver<DataTransferEventArgs> obs)
            {
                EventHandler<DataTransferEventArgs> handler = delegate(object sender, DataTransferEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.TargetUpdated += handler;

                return Disposable.Create(delegate
                {
                    _data.TargetUpdated -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Raised when the tooltip set on the button closes.
    /// </summary>
    public IObservable<ToolTipEventArgs> ToolTipClosing
    {
        get
        {
            return Observable.Create<ToolTipEventArgs>(delegate(IObserver<ToolTipEventArgs> obs)
            {
                ToolTipEventHandler handler = delegate(object sender, ToolTipEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.ToolTipClosing += handler;

                return Disposable.Create(delegate
                {
                    _data.ToolTipClosing -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Raised only while the button has a ToolTip set. Setting Handled cancels showing it, and the
    /// ToolTip can be replaced here to build it on demand.
    /// </summary>
    public IObservable<ToolTipEventArgs> ToolTipOpening
    {
        get
        {
            return Observable.Create<ToolTipEventArgs>(delegate(IObserver<ToolTipEventArgs> obs)
            {
                ToolTipEventHandler handler = delegate(object sender, ToolTipEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.ToolTipOpening += handler;

                return Disposable.Create(delegate
                {
                    _data.ToolTipOpening -= handler;
                });
            });
        }
    }

    /// <summary>
    /// A natural point to dispose subscriptions taken in Loaded, because nothing in this class ends
    /// them and their handlers otherwise keep subscribers reachable from the button.
    /// </summary>
    public IObservable<RoutedEventArgs> Unloaded
    {
        get
        {
            return Observable.Create<RoutedEventArgs>(delegate(IObserver<RoutedEventArgs> obs)
            {
                RoutedEventHandler handler = delegate(object sender, RoutedEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.Unloaded += handler;

                return Disposable.Create(delegate
                {
                    _data.Unloaded -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Defined by Control and raised for the press whose ClickCount is 2. The first press still
    /// produced its own MouseDown, so a single-click reaction runs before the double-click one.
    /// </summary>
    public IObservable<MouseButtonEventArgs> MouseDoubleClick
    {
        get
        {
            return Observable.Create<MouseButtonEventArgs>(delegate(IObserver<MouseButtonEventArgs> obs)
            {
                MouseButtonEventHandler handler = delegate(object sender, MouseButtonEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.MouseDoubleClick += handler;

                return Disposable.Create(delegate
                {
                    _data.MouseDoubleClick -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Preview form from Control, raised for the same press as MouseDoubleClick and before it.
    /// </summary>
    public IObservable<MouseButtonEventArgs> PreviewMouseDoubleClick
    {
        get
        {
            return Observable.Create<MouseButtonEventArgs>(delegate(IObserver<MouseButtonEventArgs> obs)
            {
                MouseButtonEventHandler handler = delegate(object sender, MouseButtonEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.PreviewMouseDoubleClick += handler;

                return Disposable.Create(delegate
                {
                    _data.PreviewMouseDoubleClick -= handler;
                });
            });
        }
    }

    /// <summary>
    /// The button's own click. Click bubbles, and no sender is forwarded, so e.Source is what tells
    /// this button's click apart from a Click rising from a nested button.
    /// </summary>
    public IObservable<RoutedEventArgs> Click
    {
        get
        {
            return Observable.Create<RoutedEventArgs>(delegate(IObserver<RoutedEventArgs> obs)
            {
                RoutedEventHandler handler = delegate(object sender, RoutedEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.Click += handler;

                return Disposable.Create(delegate
                {
                    _data.Click -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Event from the control library itself, carrying RadRoutedEventArgs and attached through an
    /// EventHandler&lt;T&gt; delegate like the touch events; subscribers receive only the args.
    /// </summary>
    public IObservable<Telerik.Windows.RadRoutedEventArgs> Activate
    {
        get
        {
            return Observable.Create<Telerik.Windows.RadRoutedEventArgs>(delegate(IObserver<Telerik.Windows.RadRoutedEventArgs> obs)
            {
                EventHandler<Telerik.Windows.RadRoutedEventArgs> handler = delegate(object sender, Telerik.Windows.RadRoutedEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.Activate += handler;

                return Disposable.Create(delegate
                {
                    _data.Activate -= handler;
                });
            });
        }
    }

    /// <summary>
    /// Same shape as Activate, carrying RadRoutedEventArgs; like every stream here it never
    /// completes, so only the subscriber's Dispose detaches it.
    /// </summary>
    public IObservable<Telerik.Windows.RadRoutedEventArgs> Hover
    {
        get
        {
            return Observable.Create<Telerik.Windows.RadRoutedEventArgs>(delegate(IObserver<Telerik.Windows.RadRoutedEventArgs> obs)
            {
                EventHandler<Telerik.Windows.RadRoutedEventArgs> handler = delegate(object sender, Telerik.Windows.RadRoutedEventArgs e)
                {
                    obs.OnNext(e);
                };
                _data.Hover += handler;

                return Disposable.Create(delegate
                {
                    _data.Hover -= handler;
                });
            });
        }
    }
}
#pragma warning restore
