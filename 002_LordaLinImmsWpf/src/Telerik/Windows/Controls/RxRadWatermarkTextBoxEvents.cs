/*
 * Exposes the events of one RadWatermarkTextBox as Rx observable sequences, so callers can compose
 * input, focus, drag, layout and text events with LINQ operators instead of attaching handlers by
 * hand. Every property follows the same pattern: its getter builds a cold sequence with
 * Observable.Create, and nothing touches the control until Subscribe is called, at which point a
 * fresh handler that forwards only the event arguments is attached with +=. The disposable handed
 * back to the subscriber detaches that same handler instance with -=. No sequence ever calls
 * OnCompleted or OnError, so each one ends only when its subscription is disposed, and the single
 * piece of shared state is the control passed to the constructor.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
#pragma warning disable 1591
namespace Telerik.Windows.Controls
{
	/// <summary>
	/// This class provides properties which returns observable wrappers around
	/// the .NET events of an instance of the <see cref="RadWatermarkTextBox"/> class.
	/// Each subscription removes its event handler when it is disposed.
	/// </summary>
	internal class RxRadWatermarkTextBoxEvents
	{
		/// <summary>
		/// The control every property attaches to; it is read inside each Subscribe call rather
		/// than at construction, and the wrapper keeps the control reachable for as long as the
		/// wrapper itself is referenced.
		/// </summary>
		private readonly RadWatermarkTextBox _data;

		/// <summary>
		/// Stores the control without checking it, so a null argument is accepted here and only
		/// surfaces as a NullReferenceException when a sequence from any property is first
		/// subscribed, because that is when the += on _data runs.
		/// </summary>
		public RxRadWatermarkTextBoxEvents(RadWatermarkTextBox data)
		{
			// Assigned once into a readonly field, so a wrapper always targets the same control;
			// observing another control takes a new wrapper.
			_data = data;
		}

		/// <summary>
		/// Each call to this getter returns a new, independent observable; two Subscribe calls
		/// attach two separate handlers, and each disposal removes only its own, so one subscriber
		/// leaving never silences another.
		/// </summary>
		public IObservable<System.Windows.DragEventArgs> DragEnter
		{
			// The lambda is kept in a local so the exact same delegate instance reaches -= on
			// disposal; a freshly written lambda there would match nothing and leave the handler
			// attached. The sender is dropped, so e.Source or e.OriginalSource must be used to
			// tell which element under the text box raised the drag.
			get { return Observable.Create<System.Windows.DragEventArgs>(obs => { System.Windows.DragEventHandler handler = (sender, e) => obs.OnNext(e); _data.DragEnter += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.DragEnter -= handler); }); }
		}
		/// <summary>
		/// OnNext runs synchronously inside the event raise, so a subscriber that sets e.Effects or
		/// e.Handled before any thread hop such as ObserveOn still affects the drag; after a hop
		/// those writes arrive after routing has moved on and change nothing.
		/// </summary>
		public IObservable<System.Windows.DragEventArgs> DragLeave
		{
			get { return Observable.Create<System.Windows.DragEventArgs>(obs => { System.Windows.DragEventHandler handler = (sender, e) => obs.OnNext(e); _data.DragLeave += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.DragLeave -= handler); }); }
		}
		/// <summary>
		/// Raised repeatedly while a drag moves across the control, so this sequence can be busy;
		/// operators such as Sample or Throttle downstream reduce the work without changing how the
		/// handler is attached here.
		/// </summary>
		public IObservable<System.Windows.DragEventArgs> DragOver
		{
			get { return Observable.Create<System.Windows.DragEventArgs>(obs => { System.Windows.DragEventHandler handler = (sender, e) => obs.OnNext(e); _data.DragOver += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.DragOver -= handler); }); }
		}
		/// <summary>
		/// Registered through += without handledEventsToo, so a drop already marked Handled by an
		/// element nearer the source does not reach this sequence; PreviewDrop tunnels first and
		/// sees it earlier.
		/// </summary>
		public IObservable<System.Windows.DragEventArgs> Drop
		{
			get { return Observable.Create<System.Windows.DragEventArgs>(obs => { System.Windows.DragEventHandler handler = (sender, e) => obs.OnNext(e); _data.Drop += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.Drop -= handler); }); }
		}
		/// <summary>
		/// DependencyPropertyChangedEventArgs is a struct, so each OnNext delivers a copy holding
		/// Property, OldValue and NewValue; because the sender is discarded, a subscriber that
		/// needs the control must capture it itself.
		/// </summary>
		public IObservable<System.Windows.DependencyPropertyChangedEventArgs> FocusableChanged
		{
			get { return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => { System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.FocusableChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.FocusableChanged -= handler); }); }
		}
		/// <summary>
		/// During OnNext a subscriber may set e.UseDefaultCursors and e.Handled to take over the
		/// drag cursor; the args object is the one WPF routes, so only synchronous writes count.
		/// </summary>
		public IObservable<System.Windows.GiveFeedbackEventArgs> GiveFeedback
		{
			get { return Observable.Create<System.Windows.GiveFeedbackEventArgs>(obs => { System.Windows.GiveFeedbackEventHandler handler = (sender, e) => obs.OnNext(e); _data.GiveFeedback += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.GiveFeedback -= handler); }); }
		}
		/// <summary>
		/// Routed, so focus landing on any descendant element bubbles here as well; comparing
		/// e.OriginalSource with the control keeps only focus that lands on the control directly.
		/// </summary>
		public IObservable<System.Windows.RoutedEventArgs> GotFocus
		{
			get { return Observable.Create<System.Windows.RoutedEventArgs>(obs => { System.Windows.RoutedEventHandler handler = (sender, e) => obs.OnNext(e); _data.GotFocus += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.GotFocus -= handler); }); }
		}
		/// <summary>
		/// KeyboardFocusChangedEventArgs carries OldFocus and NewFocus, which let a subscriber see
		/// where keyboard focus came from without tracking previous events itself.
		/// </summary>
		public IObservable<System.Windows.Input.KeyboardFocusChangedEventArgs> GotKeyboardFocus
		{
			get { return Observable.Create<System.Windows.Input.KeyboardFocusChangedEventArgs>(obs => { System.Windows.Input.KeyboardFocusChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.GotKeyboardFocus += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.GotKeyboardFocus -= handler); }); }
		}
		/// <summary>
		/// Only the arguments reach the observer; e.OriginalSource names the element that actually
		/// took mouse capture.
		/// </summary>
		public IObservable<System.Windows.Input.MouseEventArgs> GotMouseCapture
		{
			get { return Observable.Create<System.Windows.Input.MouseEventArgs>(obs => { System.Windows.Input.MouseEventHandler handler = (sender, e) => obs.OnNext(e); _data.GotMouseCapture += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.GotMouseCapture -= handler); }); }
		}
		/// <summary>
		/// Stylus capture arrives as StylusEventArgs; e.StylusDevice identifies which stylus took
		/// capture when several are present.
		/// </summary>
		public IObservable<System.Windows.Input.StylusEventArgs> GotStylusCapture
		{
			get { return Observable.Create<System.Windows.Input.StylusEventArgs>(obs => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.GotStylusCapture += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.GotStylusCapture -= handler); }); }
		}
		/// <summary>
		/// Touch events use the generic EventHandler&lt;TouchEventArgs&gt; rather than a dedicated
		/// delegate type, so the local handler is declared with that type to match the event on
		/// both += and -=.
		/// </summary>
		public IObservable<System.Windows.Input.TouchEventArgs> GotTouchCapture
		{
			get { return Observable.Create<System.Windows.Input.TouchEventArgs>(obs => { EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e); _data.GotTouchCapture += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.GotTouchCapture -= handler); }); }
		}
		/// <summary>
		/// Not a routed event, so it reports only this control's own IsEnabled changes; e.NewValue
		/// is a boxed bool that subscribers must cast, for example true to false when the control
		/// is disabled.
		/// </summary>
		public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsEnabledChanged
		{
			get { return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => { System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.IsEnabledChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.IsEnabledChanged -= handler); }); }
		}
		/// <summary>
		/// Reports only this control's IsHitTestVisible changes; while that value is false the
		/// mouse and stylus sequences here stop receiving input aimed at the control.
		/// </summary>
		public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsHitTestVisibleChanged
		{
			get { return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => { System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.IsHitTestVisibleChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.IsHitTestVisibleChanged -= handler); }); }
		}
		/// <summary>
		/// True only while the control itself holds keyboard focus; the next sequence also counts
		/// descendants, so the two can disagree when focus sits on an inner element.
		/// </summary>
		public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsKeyboardFocusedChanged
		{
			get { return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => { System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.IsKeyboardFocusedChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.IsKeyboardFocusedChanged -= handler); }); }
		}
		/// <summary>
		/// Fires when focus enters or leaves the control's subtree as a whole, so moving focus
		/// between two inner elements produces no notification here.
		/// </summary>
		public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsKeyboardFocusWithinChanged
		{
			get { return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => { System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.IsKeyboardFocusWithinChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.IsKeyboardFocusWithinChanged -= handler); }); }
		}
		/// <summary>
		/// Tracks whether this exact element holds mouse capture; capture taken by a descendant
		/// does not change it.
		/// </summary>
		public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsMouseCapturedChanged
		{
			get { return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => { System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.IsMouseCapturedChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.IsMouseCapturedChanged -= handler); }); }
		}
		/// <summary>
		/// Counts capture held by the control or any descendant, so it stays true while capture
		/// moves between inner elements.
		/// </summary>
		public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsMouseCaptureWithinChanged
		{
			get { return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => { System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.IsMouseCaptureWithinChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.IsMouseCaptureWithinChanged -= handler); }); }
		}
		/// <summary>
		/// Changes only when the control is the topmost element under the pointer; hovering an
		/// inner element flips it to false even though the pointer is still inside the control.
		/// </summary>
		public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsMouseDirectlyOverChanged
		{
			get { return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => { System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.IsMouseDirectlyOverChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.IsMouseDirectlyOverChanged -= handler); }); }
		}
		/// <summary>
		/// Stylus counterpart of IsMouseCapturedChanged, limited to capture held by this exact
		/// element.
		/// </summary>
		public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsStylusCapturedChanged
		{
			get { return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => { System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.IsStylusCapturedChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.IsStylusCapturedChanged -= handler); }); }
		}
		/// <summary>
		/// Stylus counterpart of IsMouseCaptureWithinChanged, so capture held by descendants also
		/// counts.
		/// </summary>
		public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsStylusCaptureWithinChanged
		{
			get { return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => { System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.IsStylusCaptureWithinChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.IsStylusCaptureWithinChanged -= handler); }); }
		}
		/// <summary>
		/// Stylus counterpart of IsMouseDirectlyOverChanged; it turns false when an inner element
		/// is topmost under the pen.
		/// </summary>
		public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsStylusDirectlyOverChanged
		{
			get { return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => { System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.IsStylusDirectlyOverChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.IsStylusDirectlyOverChanged -= handler); }); }
		}
		/// <summary>
		/// IsVisible depends on ancestors as well as the control's own Visibility, so this can fire
		/// when a parent hides or the control leaves the visual tree even though Visibility on the
		/// control never changed.
		/// </summary>
		public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsVisibleChanged
		{
			get { return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => { System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.IsVisibleChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.IsVisibleChanged -= handler); }); }
		}
		/// <summary>
		/// Keys the text box consumes for editing may already be marked Handled when this bubbles
		/// here and are then never delivered; PreviewKeyDown, which tunnels before the control
		/// processes input, still sees them.
		/// </summary>
		public IObservable<System.Windows.Input.KeyEventArgs> KeyDown
		{
			get { return Observable.Create<System.Windows.Input.KeyEventArgs>(obs => { System.Windows.Input.KeyEventHandler handler = (sender, e) => obs.OnNext(e); _data.KeyDown += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.KeyDown -= handler); }); }
		}
		/// <summary>
		/// Pairs with KeyDown; e.Key identifies the released key, and e.IsRepeat stays false here
		/// because repeats only occur while a key is held down.
		/// </summary>
		public IObservable<System.Windows.Input.KeyEventArgs> KeyUp
		{
			get { return Observable.Create<System.Windows.Input.KeyEventArgs>(obs => { System.Windows.Input.KeyEventHandler handler = (sender, e) => obs.OnNext(e); _data.KeyUp += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.KeyUp -= handler); }); }
		}
		/// <summary>
		/// A plain CLR event rather than a routed one, which WPF raises after layout passes
		/// anywhere in the dispatcher's tree, not just for this control; the EventArgs carry no
		/// data, so a subscriber cannot learn from them which element changed and may be notified
		/// often.
		/// </summary>
		public IObservable<EventArgs> LayoutUpdated
		{
			get { return Observable.Create<EventArgs>(obs => { EventHandler handler = (sender, e) => obs.OnNext(e); _data.LayoutUpdated += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.LayoutUpdated -= handler); }); }
		}
		/// <summary>
		/// Bubbles from descendants too, so logical focus leaving an inner element can appear here
		/// while focus stays within the control.
		/// </summary>
		public IObservable<System.Windows.RoutedEventArgs> LostFocus
		{
			get { return Observable.Create<System.Windows.RoutedEventArgs>(obs => { System.Windows.RoutedEventHandler handler = (sender, e) => obs.OnNext(e); _data.LostFocus += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.LostFocus -= handler); }); }
		}
		/// <summary>
		/// e.NewFocus shows where keyboard focus went, which distinguishes tabbing to a sibling
		/// from focus moving inside the control.
		/// </summary>
		public IObservable<System.Windows.Input.KeyboardFocusChangedEventArgs> LostKeyboardFocus
		{
			get { return Observable.Create<System.Windows.Input.KeyboardFocusChangedEventArgs>(obs => { System.Windows.Input.KeyboardFocusChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.LostKeyboardFocus += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.LostKeyboardFocus -= handler); }); }
		}
		/// <summary>
		/// Delivered when capture is released explicitly or taken away, for example when another
		/// element captures the mouse.
		/// </summary>
		public IObservable<System.Windows.Input.MouseEventArgs> LostMouseCapture
		{
			get { return Observable.Create<System.Windows.Input.MouseEventArgs>(obs => { System.Windows.Input.MouseEventHandler handler = (sender, e) => obs.OnNext(e); _data.LostMouseCapture += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.LostMouseCapture -= handler); }); }
		}
		/// <summary>
		/// Stylus version of capture loss; pair with GotStylusCapture to track capture intervals.
		/// </summary>
		public IObservable<System.Windows.Input.StylusEventArgs> LostStylusCapture
		{
			get { return Observable.Create<System.Windows.Input.StylusEventArgs>(obs => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.LostStylusCapture += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.LostStylusCapture -= handler); }); }
		}
		/// <summary>
		/// Touch version of capture loss; e.TouchDevice identifies which finger's capture ended
		/// when several touches are active.
		/// </summary>
		public IObservable<System.Windows.Input.TouchEventArgs> LostTouchCapture
		{
			get { return Observable.Create<System.Windows.Input.TouchEventArgs>(obs => { EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e); _data.LostTouchCapture += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.LostTouchCapture -= handler); }); }
		}
		/// <summary>
		/// Manipulation events are raised only while IsManipulationEnabled is true on the control;
		/// otherwise this and the following manipulation sequences stay silent and touch arrives
		/// only through the Touch sequences.
		/// </summary>
		public IObservable<System.Windows.Input.ManipulationBoundaryFeedbackEventArgs> ManipulationBoundaryFeedback
		{
			get { return Observable.Create<System.Windows.Input.ManipulationBoundaryFeedbackEventArgs>(obs => { EventHandler<System.Windows.Input.ManipulationBoundaryFeedbackEventArgs> handler = (sender, e) => obs.OnNext(e); _data.ManipulationBoundaryFeedback += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.ManipulationBoundaryFeedback -= handler); }); }
		}
		/// <summary>
		/// Carries the final totals of a manipulation, so a subscriber can read the whole gesture
		/// in one notification instead of summing deltas.
		/// </summary>
		public IObservable<System.Windows.Input.ManipulationCompletedEventArgs> ManipulationCompleted
		{
			get { return Observable.Create<System.Windows.Input.ManipulationCompletedEventArgs>(obs => { EventHandler<System.Windows.Input.ManipulationCompletedEventArgs> handler = (sender, e) => obs.OnNext(e); _data.ManipulationCompleted += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.ManipulationCompleted -= handler); }); }
		}
		/// <summary>
		/// Raised for every incremental change while a manipulation runs, so it is high frequency;
		/// each e.DeltaManipulation holds only the change since the previous notification, while
		/// e.CumulativeManipulation holds the running total.
		/// </summary>
		public IObservable<System.Windows.Input.ManipulationDeltaEventArgs> ManipulationDelta
		{
			get { return Observable.Create<System.Windows.Input.ManipulationDeltaEventArgs>(obs => { EventHandler<System.Windows.Input.ManipulationDeltaEventArgs> handler = (sender, e) => obs.OnNext(e); _data.ManipulationDelta += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.ManipulationDelta -= handler); }); }
		}
		/// <summary>
		/// Inertia behaviour such as deceleration must be set on e during OnNext, before WPF starts
		/// the inertia phase; setting it after a thread hop has no effect.
		/// </summary>
		public IObservable<System.Windows.Input.ManipulationInertiaStartingEventArgs> ManipulationInertiaStarting
		{
			get { return Observable.Create<System.Windows.Input.ManipulationInertiaStartingEventArgs>(obs => { EventHandler<System.Windows.Input.ManipulationInertiaStartingEventArgs> handler = (sender, e) => obs.OnNext(e); _data.ManipulationInertiaStarting += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.ManipulationInertiaStarting -= handler); }); }
		}
		/// <summary>
		/// Raised once a manipulation actually begins, after ManipulationStarting;
		/// e.ManipulationOrigin gives the starting point.
		/// </summary>
		public IObservable<System.Windows.Input.ManipulationStartedEventArgs> ManipulationStarted
		{
			get { return Observable.Create<System.Windows.Input.ManipulationStartedEventArgs>(obs => { EventHandler<System.Windows.Input.ManipulationStartedEventArgs> handler = (sender, e) => obs.OnNext(e); _data.ManipulationStarted += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.ManipulationStarted -= handler); }); }
		}
		/// <summary>
		/// The first manipulation event; setting e.ManipulationContainer or e.Mode here
		/// synchronously decides how the rest of the gesture is computed.
		/// </summary>
		public IObservable<System.Windows.Input.ManipulationStartingEventArgs> ManipulationStarting
		{
			get { return Observable.Create<System.Windows.Input.ManipulationStartingEventArgs>(obs => { EventHandler<System.Windows.Input.ManipulationStartingEventArgs> handler = (sender, e) => obs.OnNext(e); _data.ManipulationStarting += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.ManipulationStarting -= handler); }); }
		}
		/// <summary>
		/// Covers every mouse button; e.ChangedButton and e.ClickCount tell a subscriber which
		/// button and how many clicks, so a double click shows ClickCount 2.
		/// </summary>
		public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseDown
		{
			get { return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.MouseDown += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.MouseDown -= handler); }); }
		}
		/// <summary>
		/// Fires when the pointer enters the control's bounds; it is not raised again while moving
		/// between inner elements.
		/// </summary>
		public IObservable<System.Windows.Input.MouseEventArgs> MouseEnter
		{
			get { return Observable.Create<System.Windows.Input.MouseEventArgs>(obs => { System.Windows.Input.MouseEventHandler handler = (sender, e) => obs.OnNext(e); _data.MouseEnter += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.MouseEnter -= handler); }); }
		}
		/// <summary>
		/// Counterpart to MouseEnter; combining both with e.g. Merge gives a simple hover state for
		/// the control.
		/// </summary>
		public IObservable<System.Windows.Input.MouseEventArgs> MouseLeave
		{
			get { return Observable.Create<System.Windows.Input.MouseEventArgs>(obs => { System.Windows.Input.MouseEventHandler handler = (sender, e) => obs.OnNext(e); _data.MouseLeave += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.MouseLeave -= handler); }); }
		}
		/// <summary>
		/// May be missed when the text box's own input handling has already marked the press
		/// Handled; PreviewMouseLeftButtonDown runs before that handling and still sees it.
		/// </summary>
		public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseLeftButtonDown
		{
			get { return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.MouseLeftButtonDown += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.MouseLeftButtonDown -= handler); }); }
		}
		/// <summary>
		/// Like MouseLeftButtonDown, this may already be Handled by the control's own input
		/// handling before reaching this sequence.
		/// </summary>
		public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseLeftButtonUp
		{
			get { return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.MouseLeftButtonUp += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.MouseLeftButtonUp -= handler); }); }
		}
		/// <summary>
		/// Fires on every pointer movement over the control, so it is one of the busiest sequences
		/// here; e.GetPosition(element) gives coordinates relative to any chosen element.
		/// </summary>
		public IObservable<System.Windows.Input.MouseEventArgs> MouseMove
		{
			get { return Observable.Create<System.Windows.Input.MouseEventArgs>(obs => { System.Windows.Input.MouseEventHandler handler = (sender, e) => obs.OnNext(e); _data.MouseMove += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.MouseMove -= handler); }); }
		}
		/// <summary>
		/// Right button presses; a subscriber that sets e.Handled synchronously can stop later
		/// handlers in the route from seeing the press.
		/// </summary>
		public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseRightButtonDown
		{
			get { return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.MouseRightButtonDown += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.MouseRightButtonDown -= handler); }); }
		}
		/// <summary>
		/// Right button release; the context menu opening sequence further below is usually the
		/// simpler hook for menus.
		/// </summary>
		public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseRightButtonUp
		{
			get { return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.MouseRightButtonUp += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.MouseRightButtonUp -= handler); }); }
		}
		/// <summary>
		/// Any button release; e.ChangedButton says which one, and e.ButtonState is Released.
		/// </summary>
		public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseUp
		{
			get { return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.MouseUp += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.MouseUp -= handler); }); }
		}
		/// <summary>
		/// A standard wheel notch reports e.Delta of 120, positive away from the user, so summing
		/// e.Delta / 120 with Scan gives the notches scrolled: two notches up yield 240 in total.
		/// </summary>
		public IObservable<System.Windows.Input.MouseWheelEventArgs> MouseWheel
		{
			get { return Observable.Create<System.Windows.Input.MouseWheelEventArgs>(obs => { System.Windows.Input.MouseWheelEventHandler handler = (sender, e) => obs.OnNext(e); _data.MouseWheel += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.MouseWheel -= handler); }); }
		}
		/// <summary>
		/// Preview drag events tunnel from the root down to the element under the pointer before
		/// the bubbling counterparts run, so setting e.Handled here keeps DragEnter from firing.
		/// </summary>
		public IObservable<System.Windows.DragEventArgs> PreviewDragEnter
		{
			get { return Observable.Create<System.Windows.DragEventArgs>(obs => { System.Windows.DragEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewDragEnter += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewDragEnter -= handler); }); }
		}
		/// <summary>
		/// Tunneling counterpart of DragLeave; it runs before DragLeave for the same pointer exit.
		/// </summary>
		public IObservable<System.Windows.DragEventArgs> PreviewDragLeave
		{
			get { return Observable.Create<System.Windows.DragEventArgs>(obs => { System.Windows.DragEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewDragLeave += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewDragLeave -= handler); }); }
		}
		/// <summary>
		/// Tunneling counterpart of DragOver; setting e.Effects here synchronously decides the
		/// allowed drop effect before inner elements see the event.
		/// </summary>
		public IObservable<System.Windows.DragEventArgs> PreviewDragOver
		{
			get { return Observable.Create<System.Windows.DragEventArgs>(obs => { System.Windows.DragEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewDragOver += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewDragOver -= handler); }); }
		}
		/// <summary>
		/// Tunneling counterpart of Drop; marking e.Handled here prevents the bubbling Drop from
		/// reaching handlers registered without handledEventsToo, including the Drop sequence
		/// above.
		/// </summary>
		public IObservable<System.Windows.DragEventArgs> PreviewDrop
		{
			get { return Observable.Create<System.Windows.DragEventArgs>(obs => { System.Windows.DragEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewDrop += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewDrop -= handler); }); }
		}
		/// <summary>
		/// Tunneling counterpart of GiveFeedback, raised on the drag source before GiveFeedback.
		/// </summary>
		public IObservable<System.Windows.GiveFeedbackEventArgs> PreviewGiveFeedback
		{
			get { return Observable.Create<System.Windows.GiveFeedbackEventArgs>(obs => { System.Windows.GiveFeedbackEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewGiveFeedback += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewGiveFeedback -= handler); }); }
		}
		/// <summary>
		/// Setting e.Handled to true synchronously in OnNext cancels the keyboard focus change, so
		/// this sequence can veto focus arriving at the control.
		/// </summary>
		public IObservable<System.Windows.Input.KeyboardFocusChangedEventArgs> PreviewGotKeyboardFocus
		{
			get { return Observable.Create<System.Windows.Input.KeyboardFocusChangedEventArgs>(obs => { System.Windows.Input.KeyboardFocusChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewGotKeyboardFocus += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewGotKeyboardFocus -= handler); }); }
		}
		/// <summary>
		/// Runs before the text box acts on the key, so a subscriber that synchronously sets
		/// e.Handled stops the key from editing the text.
		/// </summary>
		public IObservable<System.Windows.Input.KeyEventArgs> PreviewKeyDown
		{
			get { return Observable.Create<System.Windows.Input.KeyEventArgs>(obs => { System.Windows.Input.KeyEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewKeyDown += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewKeyDown -= handler); }); }
		}
		/// <summary>
		/// Tunneling counterpart of KeyUp, raised before KeyUp for the same release.
		/// </summary>
		public IObservable<System.Windows.Input.KeyEventArgs> PreviewKeyUp
		{
			get { return Observable.Create<System.Windows.Input.KeyEventArgs>(obs => { System.Windows.Input.KeyEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewKeyUp += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewKeyUp -= handler); }); }
		}
		/// <summary>
		/// Marking e.Handled synchronously keeps keyboard focus on the control, for example to hold
		/// focus while the input is invalid.
		/// </summary>
		public IObservable<System.Windows.Input.KeyboardFocusChangedEventArgs> PreviewLostKeyboardFocus
		{
			get { return Observable.Create<System.Windows.Input.KeyboardFocusChangedEventArgs>(obs => { System.Windows.Input.KeyboardFocusChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewLostKeyboardFocus += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewLostKeyboardFocus -= handler); }); }
		}
		/// <summary>
		/// Tunnels before MouseDown for any button, so it sees presses the control would otherwise
		/// mark Handled.
		/// </summary>
		public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseDown
		{
			get { return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewMouseDown += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewMouseDown -= handler); }); }
		}
		/// <summary>
		/// Tunneling left-press event; it fires even when the bubbling MouseLeftButtonDown is
		/// swallowed by the text box.
		/// </summary>
		public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseLeftButtonDown
		{
			get { return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewMouseLeftButtonDown += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewMouseLeftButtonDown -= handler); }); }
		}
		/// <summary>
		/// Tunneling counterpart of MouseLeftButtonUp.
		/// </summary>
		public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseLeftButtonUp
		{
			get { return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewMouseLeftButtonUp += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewMouseLeftButtonUp -= handler); }); }
		}
		/// <summary>
		/// Tunneling counterpart of MouseMove with the same high frequency; marking it Handled also
		/// stops MouseMove.
		/// </summary>
		public IObservable<System.Windows.Input.MouseEventArgs> PreviewMouseMove
		{
			get { return Observable.Create<System.Windows.Input.MouseEventArgs>(obs => { System.Windows.Input.MouseEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewMouseMove += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewMouseMove -= handler); }); }
		}
		/// <summary>
		/// Tunneling counterpart of MouseRightButtonDown.
		/// </summary>
		public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseRightButtonDown
		{
			get { return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewMouseRightButtonDown += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewMouseRightButtonDown -= handler); }); }
		}
		/// <summary>
		/// Tunneling counterpart of MouseRightButtonUp.
		/// </summary>
		public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseRightButtonUp
		{
			get { return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewMouseRightButtonUp += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewMouseRightButtonUp -= handler); }); }
		}
		/// <summary>
		/// Tunneling counterpart of MouseUp for any button.
		/// </summary>
		public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseUp
		{
			get { return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewMouseUp += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewMouseUp -= handler); }); }
		}
		/// <summary>
		/// Tunneling counterpart of MouseWheel; setting e.Handled keeps the wheel from scrolling
		/// inner elements.
		/// </summary>
		public IObservable<System.Windows.Input.MouseWheelEventArgs> PreviewMouseWheel
		{
			get { return Observable.Create<System.Windows.Input.MouseWheelEventArgs>(obs => { System.Windows.Input.MouseWheelEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewMouseWheel += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewMouseWheel -= handler); }); }
		}
		/// <summary>
		/// Raised on the drag source before QueryContinueDrag; setting e.Action synchronously to
		/// Continue, Drop or Cancel decides how the drag goes on.
		/// </summary>
		public IObservable<System.Windows.QueryContinueDragEventArgs> PreviewQueryContinueDrag
		{
			get { return Observable.Create<System.Windows.QueryContinueDragEventArgs>(obs => { System.Windows.QueryContinueDragEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewQueryContinueDrag += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewQueryContinueDrag -= handler); }); }
		}
		/// <summary>
		/// Tunneling event for a stylus barrel button press; e.StylusButton identifies the button.
		/// </summary>
		public IObservable<System.Windows.Input.StylusButtonEventArgs> PreviewStylusButtonDown
		{
			get { return Observable.Create<System.Windows.Input.StylusButtonEventArgs>(obs => { System.Windows.Input.StylusButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewStylusButtonDown += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewStylusButtonDown -= handler); }); }
		}
		/// <summary>
		/// Tunneling event for a stylus barrel button release.
		/// </summary>
		public IObservable<System.Windows.Input.StylusButtonEventArgs> PreviewStylusButtonUp
		{
			get { return Observable.Create<System.Windows.Input.StylusButtonEventArgs>(obs => { System.Windows.Input.StylusButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewStylusButtonUp += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewStylusButtonUp -= handler); }); }
		}
		/// <summary>
		/// Tunneling stylus contact; StylusDownEventArgs adds e.TapCount, so a double tap shows 2.
		/// </summary>
		public IObservable<System.Windows.Input.StylusDownEventArgs> PreviewStylusDown
		{
			get { return Observable.Create<System.Windows.Input.StylusDownEventArgs>(obs => { System.Windows.Input.StylusDownEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewStylusDown += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewStylusDown -= handler); }); }
		}
		/// <summary>
		/// Tunneling movement of a pen hovering without contact; like mouse move it can be
		/// frequent.
		/// </summary>
		public IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusInAirMove
		{
			get { return Observable.Create<System.Windows.Input.StylusEventArgs>(obs => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewStylusInAirMove += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewStylusInAirMove -= handler); }); }
		}
		/// <summary>
		/// Tunneling notification that a pen came within detection range of the digitizer over the
		/// control.
		/// </summary>
		public IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusInRange
		{
			get { return Observable.Create<System.Windows.Input.StylusEventArgs>(obs => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewStylusInRange += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewStylusInRange -= handler); }); }
		}
		/// <summary>
		/// Tunneling pen movement while in contact; busy like PreviewMouseMove.
		/// </summary>
		public IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusMove
		{
			get { return Observable.Create<System.Windows.Input.StylusEventArgs>(obs => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewStylusMove += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewStylusMove -= handler); }); }
		}
		/// <summary>
		/// Tunneling notification that the pen left detection range.
		/// </summary>
		public IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusOutOfRange
		{
			get { return Observable.Create<System.Windows.Input.StylusEventArgs>(obs => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewStylusOutOfRange += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewStylusOutOfRange -= handler); }); }
		}
		/// <summary>
		/// Tunneling system gesture such as a tap or drag; e.SystemGesture names which one.
		/// </summary>
		public IObservable<System.Windows.Input.StylusSystemGestureEventArgs> PreviewStylusSystemGesture
		{
			get { return Observable.Create<System.Windows.Input.StylusSystemGestureEventArgs>(obs => { System.Windows.Input.StylusSystemGestureEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewStylusSystemGesture += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewStylusSystemGesture -= handler); }); }
		}
		/// <summary>
		/// Tunneling pen lift, raised before StylusUp.
		/// </summary>
		public IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusUp
		{
			get { return Observable.Create<System.Windows.Input.StylusEventArgs>(obs => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewStylusUp += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewStylusUp -= handler); }); }
		}
		/// <summary>
		/// e.Text holds the characters about to be inserted, and setting e.Handled synchronously
		/// rejects them; for example, handling input whose e.Text is "a" keeps that letter out of
		/// the text.
		/// </summary>
		public IObservable<System.Windows.Input.TextCompositionEventArgs> PreviewTextInput
		{
			get { return Observable.Create<System.Windows.Input.TextCompositionEventArgs>(obs => { System.Windows.Input.TextCompositionEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewTextInput += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewTextInput -= handler); }); }
		}
		/// <summary>
		/// Tunneling touch contact; e.TouchDevice tracks one finger across Down, Move and Up.
		/// </summary>
		public IObservable<System.Windows.Input.TouchEventArgs> PreviewTouchDown
		{
			get { return Observable.Create<System.Windows.Input.TouchEventArgs>(obs => { EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e); _data.PreviewTouchDown += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewTouchDown -= handler); }); }
		}
		/// <summary>
		/// Tunneling touch movement; frequent while a finger moves.
		/// </summary>
		public IObservable<System.Windows.Input.TouchEventArgs> PreviewTouchMove
		{
			get { return Observable.Create<System.Windows.Input.TouchEventArgs>(obs => { EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e); _data.PreviewTouchMove += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewTouchMove -= handler); }); }
		}
		/// <summary>
		/// Tunneling touch lift, raised before TouchUp for the same finger.
		/// </summary>
		public IObservable<System.Windows.Input.TouchEventArgs> PreviewTouchUp
		{
			get { return Observable.Create<System.Windows.Input.TouchEventArgs>(obs => { EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e); _data.PreviewTouchUp += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewTouchUp -= handler); }); }
		}
		/// <summary>
		/// Bubbling counterpart of PreviewQueryContinueDrag; e.EscapePressed and e.KeyStates let a
		/// subscriber cancel by setting e.Action to Cancel.
		/// </summary>
		public IObservable<System.Windows.QueryContinueDragEventArgs> QueryContinueDrag
		{
			get { return Observable.Create<System.Windows.QueryContinueDragEventArgs>(obs => { System.Windows.QueryContinueDragEventHandler handler = (sender, e) => obs.OnNext(e); _data.QueryContinueDrag += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.QueryContinueDrag -= handler); }); }
		}
		/// <summary>
		/// A subscriber can choose the pointer shape by setting e.Cursor and e.Handled during
		/// OnNext; without Handled the control's own cursor choice may replace it.
		/// </summary>
		public IObservable<System.Windows.Input.QueryCursorEventArgs> QueryCursor
		{
			get { return Observable.Create<System.Windows.Input.QueryCursorEventArgs>(obs => { System.Windows.Input.QueryCursorEventHandler handler = (sender, e) => obs.OnNext(e); _data.QueryCursor += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.QueryCursor -= handler); }); }
		}
		/// <summary>
		/// Bubbling stylus barrel button press, raised after its Preview counterpart.
		/// </summary>
		public IObservable<System.Windows.Input.StylusButtonEventArgs> StylusButtonDown
		{
			get { return Observable.Create<System.Windows.Input.StylusButtonEventArgs>(obs => { System.Windows.Input.StylusButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.StylusButtonDown += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.StylusButtonDown -= handler); }); }
		}
		/// <summary>
		/// Bubbling stylus barrel button release.
		/// </summary>
		public IObservable<System.Windows.Input.StylusButtonEventArgs> StylusButtonUp
		{
			get { return Observable.Create<System.Windows.Input.StylusButtonEventArgs>(obs => { System.Windows.Input.StylusButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.StylusButtonUp += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.StylusButtonUp -= handler); }); }
		}
		/// <summary>
		/// Bubbling stylus contact; it may already be Handled by the time it arrives, as with the
		/// mouse press events.
		/// </summary>
		public IObservable<System.Windows.Input.StylusDownEventArgs> StylusDown
		{
			get { return Observable.Create<System.Windows.Input.StylusDownEventArgs>(obs => { System.Windows.Input.StylusDownEventHandler handler = (sender, e) => obs.OnNext(e); _data.StylusDown += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.StylusDown -= handler); }); }
		}
		/// <summary>
		/// Raised when the pen enters the control's bounds, the stylus counterpart of MouseEnter.
		/// </summary>
		public IObservable<System.Windows.Input.StylusEventArgs> StylusEnter
		{
			get { return Observable.Create<System.Windows.Input.StylusEventArgs>(obs => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.StylusEnter += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.StylusEnter -= handler); }); }
		}
		/// <summary>
		/// Bubbling hover movement of the pen without contact.
		/// </summary>
		public IObservable<System.Windows.Input.StylusEventArgs> StylusInAirMove
		{
			get { return Observable.Create<System.Windows.Input.StylusEventArgs>(obs => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.StylusInAirMove += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.StylusInAirMove -= handler); }); }
		}
		/// <summary>
		/// Bubbling notification that the pen came into detection range.
		/// </summary>
		public IObservable<System.Windows.Input.StylusEventArgs> StylusInRange
		{
			get { return Observable.Create<System.Windows.Input.StylusEventArgs>(obs => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.StylusInRange += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.StylusInRange -= handler); }); }
		}
		/// <summary>
		/// Raised when the pen leaves the control's bounds.
		/// </summary>
		public IObservable<System.Windows.Input.StylusEventArgs> StylusLeave
		{
			get { return Observable.Create<System.Windows.Input.StylusEventArgs>(obs => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.StylusLeave += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.StylusLeave -= handler); }); }
		}
		/// <summary>
		/// Bubbling pen movement while in contact.
		/// </summary>
		public IObservable<System.Windows.Input.StylusEventArgs> StylusMove
		{
			get { return Observable.Create<System.Windows.Input.StylusEventArgs>(obs => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.StylusMove += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.StylusMove -= handler); }); }
		}
		/// <summary>
		/// Bubbling notification that the pen left detection range.
		/// </summary>
		public IObservable<System.Windows.Input.StylusEventArgs> StylusOutOfRange
		{
			get { return Observable.Create<System.Windows.Input.StylusEventArgs>(obs => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.StylusOutOfRange += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.StylusOutOfRange -= handler); }); }
		}
		/// <summary>
		/// Bubbling system gesture; e.SystemGesture names the recognised gesture.
		/// </summary>
		public IObservable<System.Windows.Input.StylusSystemGestureEventArgs> StylusSystemGesture
		{
			get { return Observable.Create<System.Windows.Input.StylusSystemGestureEventArgs>(obs => { System.Windows.Input.StylusSystemGestureEventHandler handler = (sender, e) => obs.OnNext(e); _data.StylusSystemGesture += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.StylusSystemGesture -= handler); }); }
		}
		/// <summary>
		/// Bubbling pen lift.
		/// </summary>
		public IObservable<System.Windows.Input.StylusEventArgs> StylusUp
		{
			get { return Observable.Create<System.Windows.Input.StylusEventArgs>(obs => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); _data.StylusUp += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.StylusUp -= handler); }); }
		}
		/// <summary>
		/// The text box may handle text input itself, in which case this bubbling event rarely
		/// reaches the sequence; PreviewTextInput or TextChanged are the dependable hooks for typed
		/// text.
		/// </summary>
		public IObservable<System.Windows.Input.TextCompositionEventArgs> TextInput
		{
			get { return Observable.Create<System.Windows.Input.TextCompositionEventArgs>(obs => { System.Windows.Input.TextCompositionEventHandler handler = (sender, e) => obs.OnNext(e); _data.TextInput += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.TextInput -= handler); }); }
		}
		/// <summary>
		/// Bubbling touch contact, raised after PreviewTouchDown unless that was marked Handled.
		/// </summary>
		public IObservable<System.Windows.Input.TouchEventArgs> TouchDown
		{
			get { return Observable.Create<System.Windows.Input.TouchEventArgs>(obs => { EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e); _data.TouchDown += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.TouchDown -= handler); }); }
		}
		/// <summary>
		/// Raised when a touch moves into the control's bounds.
		/// </summary>
		public IObservable<System.Windows.Input.TouchEventArgs> TouchEnter
		{
			get { return Observable.Create<System.Windows.Input.TouchEventArgs>(obs => { EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e); _data.TouchEnter += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.TouchEnter -= handler); }); }
		}
		/// <summary>
		/// Raised when a touch moves out of the control's bounds.
		/// </summary>
		public IObservable<System.Windows.Input.TouchEventArgs> TouchLeave
		{
			get { return Observable.Create<System.Windows.Input.TouchEventArgs>(obs => { EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e); _data.TouchLeave += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.TouchLeave -= handler); }); }
		}
		/// <summary>
		/// Bubbling touch movement; frequent while a finger moves.
		/// </summary>
		public IObservable<System.Windows.Input.TouchEventArgs> TouchMove
		{
			get { return Observable.Create<System.Windows.Input.TouchEventArgs>(obs => { EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e); _data.TouchMove += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.TouchMove -= handler); }); }
		}
		/// <summary>
		/// Bubbling touch lift; it ends the e.TouchDevice sequence that started with TouchDown.
		/// </summary>
		public IObservable<System.Windows.Input.TouchEventArgs> TouchUp
		{
			get { return Observable.Create<System.Windows.Input.TouchEventArgs>(obs => { EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e); _data.TouchUp += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.TouchUp -= handler); }); }
		}
		/// <summary>
		/// Raised as the context menu closes; e.CursorLeft and e.CursorTop report the position the
		/// menu was opened for.
		/// </summary>
		public IObservable<System.Windows.Controls.ContextMenuEventArgs> ContextMenuClosing
		{
			get { return Observable.Create<System.Windows.Controls.ContextMenuEventArgs>(obs => { System.Windows.Controls.ContextMenuEventHandler handler = (sender, e) => obs.OnNext(e); _data.ContextMenuClosing += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.ContextMenuClosing -= handler); }); }
		}
		/// <summary>
		/// Setting e.Handled synchronously in OnNext suppresses the context menu, so a subscriber
		/// can cancel the menu here or show its own instead.
		/// </summary>
		public IObservable<System.Windows.Controls.ContextMenuEventArgs> ContextMenuOpening
		{
			get { return Observable.Create<System.Windows.Controls.ContextMenuEventArgs>(obs => { System.Windows.Controls.ContextMenuEventHandler handler = (sender, e) => obs.OnNext(e); _data.ContextMenuOpening += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.ContextMenuOpening -= handler); }); }
		}
		/// <summary>
		/// Fires when the inherited or local DataContext changes; e.NewValue is the new data object
		/// and may be null when the context is cleared.
		/// </summary>
		public IObservable<System.Windows.DependencyPropertyChangedEventArgs> DataContextChanged
		{
			get { return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs => { System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.DataContextChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.DataContextChanged -= handler); }); }
		}
		/// <summary>
		/// Plain CLR event raised once when the control finishes initialisation; the sequence does
		/// not replay, so a subscription made afterwards never receives it and IsInitialized must
		/// be checked instead.
		/// </summary>
		public IObservable<EventArgs> Initialized
		{
			get { return Observable.Create<EventArgs>(obs => { EventHandler handler = (sender, e) => obs.OnNext(e); _data.Initialized += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.Initialized -= handler); }); }
		}
		/// <summary>
		/// No replay here either, so subscribing after the control is loaded yields nothing until
		/// it is unloaded and loaded again; Loaded can fire more than once as the control leaves
		/// and re-enters a tree.
		/// </summary>
		public IObservable<System.Windows.RoutedEventArgs> Loaded
		{
			get { return Observable.Create<System.Windows.RoutedEventArgs>(obs => { System.Windows.RoutedEventHandler handler = (sender, e) => obs.OnNext(e); _data.Loaded += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.Loaded -= handler); }); }
		}
		/// <summary>
		/// Setting e.Handled synchronously stops ancestors such as a ScrollViewer from scrolling
		/// the control into view.
		/// </summary>
		public IObservable<System.Windows.RequestBringIntoViewEventArgs> RequestBringIntoView
		{
			get { return Observable.Create<System.Windows.RequestBringIntoViewEventArgs>(obs => { System.Windows.RequestBringIntoViewEventHandler handler = (sender, e) => obs.OnNext(e); _data.RequestBringIntoView += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.RequestBringIntoView -= handler); }); }
		}
		/// <summary>
		/// e.PreviousSize and e.NewSize give both sizes; going from 100 by 20 to 150 by 20 reports
		/// WidthChanged true and HeightChanged false.
		/// </summary>
		public IObservable<System.Windows.SizeChangedEventArgs> SizeChanged
		{
			get { return Observable.Create<System.Windows.SizeChangedEventArgs>(obs => { System.Windows.SizeChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.SizeChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.SizeChanged -= handler); }); }
		}
		/// <summary>
		/// Raised only for bindings on the control that set NotifyOnSourceUpdated to true; other
		/// bindings updating their source produce nothing here.
		/// </summary>
		public IObservable<System.Windows.Data.DataTransferEventArgs> SourceUpdated
		{
			get { return Observable.Create<System.Windows.Data.DataTransferEventArgs>(obs => { EventHandler<System.Windows.Data.DataTransferEventArgs> handler = (sender, e) => obs.OnNext(e); _data.SourceUpdated += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.SourceUpdated -= handler); }); }
		}
		/// <summary>
		/// Raised only for bindings on the control that set NotifyOnTargetUpdated to true.
		/// </summary>
		public IObservable<System.Windows.Data.DataTransferEventArgs> TargetUpdated
		{
			get { return Observable.Create<System.Windows.Data.DataTransferEventArgs>(obs => { EventHandler<System.Windows.Data.DataTransferEventArgs> handler = (sender, e) => obs.OnNext(e); _data.TargetUpdated += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.TargetUpdated -= handler); }); }
		}
		/// <summary>
		/// Fires as the tooltip closes; no tooltip set on the control means no notifications.
		/// </summary>
		public IObservable<System.Windows.Controls.ToolTipEventArgs> ToolTipClosing
		{
			get { return Observable.Create<System.Windows.Controls.ToolTipEventArgs>(obs => { System.Windows.Controls.ToolTipEventHandler handler = (sender, e) => obs.OnNext(e); _data.ToolTipClosing += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.ToolTipClosing -= handler); }); }
		}
		/// <summary>
		/// Setting e.Handled synchronously prevents the tooltip from showing, so a subscriber can
		/// suppress it for some states.
		/// </summary>
		public IObservable<System.Windows.Controls.ToolTipEventArgs> ToolTipOpening
		{
			get { return Observable.Create<System.Windows.Controls.ToolTipEventArgs>(obs => { System.Windows.Controls.ToolTipEventHandler handler = (sender, e) => obs.OnNext(e); _data.ToolTipOpening += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.ToolTipOpening -= handler); }); }
		}
		/// <summary>
		/// Unloading ends no subscription; the control keeps each attached handler, and through it
		/// the observer, until that subscription is disposed.
		/// </summary>
		public IObservable<System.Windows.RoutedEventArgs> Unloaded
		{
			get { return Observable.Create<System.Windows.RoutedEventArgs>(obs => { System.Windows.RoutedEventHandler handler = (sender, e) => obs.OnNext(e); _data.Unloaded += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.Unloaded -= handler); }); }
		}
		/// <summary>
		/// Raised by Control when a press reaches a click count of 2; the bubbling MouseDown for
		/// the same press also reports e.ClickCount 2.
		/// </summary>
		public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseDoubleClick
		{
			get { return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.MouseDoubleClick += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.MouseDoubleClick -= handler); }); }
		}
		/// <summary>
		/// Tunneling counterpart of MouseDoubleClick, raised before it.
		/// </summary>
		public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseDoubleClick
		{
			get { return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); _data.PreviewMouseDoubleClick += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.PreviewMouseDoubleClick -= handler); }); }
		}
		/// <summary>
		/// Plain RoutedEventArgs carries no selection data, so subscribers read SelectionStart and
		/// SelectionLength from the control; a caret move with nothing selected also raises it.
		/// </summary>
		public IObservable<System.Windows.RoutedEventArgs> SelectionChanged
		{
			get { return Observable.Create<System.Windows.RoutedEventArgs>(obs => { System.Windows.RoutedEventHandler handler = (sender, e) => obs.OnNext(e); _data.SelectionChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.SelectionChanged -= handler); }); }
		}
		/// <summary>
		/// e.Changes lists each edit with Offset, AddedLength and RemovedLength: typing one
		/// character at the end of "abc" gives Offset 3, AddedLength 1, RemovedLength 0.
		/// Programmatic changes to Text raise it as well.
		/// </summary>
		public IObservable<System.Windows.Controls.TextChangedEventArgs> TextChanged
		{
			get { return Observable.Create<System.Windows.Controls.TextChangedEventArgs>(obs => { System.Windows.Controls.TextChangedEventHandler handler = (sender, e) => obs.OnNext(e); _data.TextChanged += handler; return System.Reactive.Disposables.Disposable.Create(() => _data.TextChanged -= handler); }); }
		}
	}
}
#pragma warning restore 1591
