/*
 * Turns raw touch events into tap, long-tap, double-tap, single-tap, pan and pinch events. Each
 * finger is tracked by id from press until release or cancel. Moves and releases update that
 * finger's points and counter, then raise a pan or a pinch depending on how many fingers are down.
 * On release, tap classification runs first while the released finger is still counted, and the
 * finger is removed afterwards. A single tap is confirmed only by a timer, after the double-tap
 * window has passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SkiaScene.TouchManipulation;

namespace LordaLin.Imms.Renderers
{
	public class SplnxGestureRecognizer : ITouchGestureRecognizer, IDisposable
	{
		/// <summary>
		/// Active fingers keyed by touch id; an entry exists only between Pressed and Released or
		/// Cancelled.
		/// </summary>
		private readonly Dictionary<long, SplnxTouchManipulationInfo> touchDictionary = new Dictionary<long, SplnxTouchManipulationInfo>();

		/// <summary>
		/// A second tap within this window of the previous one is a double tap; it is also the
		/// delay before a single tap is confirmed.
		/// </summary>
		private readonly TimeSpan doubleTapDelay = TimeSpan.FromMilliseconds(320);
		private readonly TimeSpan longTapDelay = TimeSpan.FromMilliseconds(500);

		private DateTime lastDoubleTapTime = DateTime.MinValue;
		/// <summary>
		/// Reset to MinValue after a double tap, so a third quick tap starts a new pair instead of
		/// chaining.
		/// </summary>
		private DateTime lastTapTime = DateTime.MinValue;

		private Timer singleTapTimer;

		/// <summary>
		/// Set by a pinch and cleared by a one-finger pan; while it is set, releases are not
		/// classified as taps.
		/// </summary>
		public bool IsPinching { get; private set; }

		/// <summary>
		/// A finger reporting more than this many move events before release is a drag, not a tap.
		/// </summary>
		private const int MaxTapMoveCounter = 8;

		public event TapEventHandler OnTap;
		public event TapEventHandler OnLongTap;
		public event TapEventHandler OnDoubleTap;
		public event TapEventHandler OnSingleTap;
		public event PinchEventHandler OnPinch;
		public event PanEventHandler OnPan;

		public void ProcessTouchEvent(long id, TouchTracking.TouchActionType type, SkiaSharp.SKPoint location)
		{
			switch (type)
			{
				case TouchTracking.TouchActionType.Pressed:
					ProcessTouchPressed(id, location);
					break;
				case TouchTracking.TouchActionType.Moved:
					ProcessTouchMove(id, location, type);
					break;
				case TouchTracking.TouchActionType.Released:
					ProcessTouchReleased(id, location, type);
					break;
				case TouchTracking.TouchActionType.Cancelled:
					ProcessTouchCancelled(id);
					break;
				case TouchTracking.TouchActionType.Entered:
				case TouchTracking.TouchActionType.Exited:
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(type), type, null);
			}
		}

		private void ProcessTouchCancelled(long id)
		{
			// Drops the finger without raising any gesture, so a cancelled touch never ends as a
			// tap or a final pan.
			touchDictionary.Remove(id);
		}

		private void ProcessTouchReleased(long id, SkiaSharp.SKPoint location, TouchTracking.TouchActionType type)
		{
			if (!touchDictionary.ContainsKey(id))
			{
				return;
			}

			var touchInfo = touchDictionary[id];
			touchInfo.NewPoint = location;
			// Taps are checked before removal so the released finger still counts; a lone finger
			// gives a count of 1.
			DetectTapGestures();
			// PreviousPoint is not advanced on release, so this pan spans from the last move to
			// the release point.
			DetectPinchAndPanGestures(type);
			touchDictionary.Remove(id);
		}

		private void ProcessTouchMove(long id, SkiaSharp.SKPoint location, TouchTracking.TouchActionType type)
		{
			if (!touchDictionary.ContainsKey(id))
			{
				return;
			}

			var touchInfo = touchDictionary[id];
			touchInfo.NewPoint = location;
			touchInfo.MoveCounter++;

			DetectPinchAndPanGestures(type);

			// Advanced only after detection, so the pan just raised saw the delta and the next
			// move measures from here.
			touchInfo.PreviousPoint = touchInfo.NewPoint;
		}

		private void ProcessTouchPressed(long id, SkiaSharp.SKPoint location)
		{
			var newTouchInfo = new SplnxTouchManipulationInfo
			{
				PreviousPoint = location,
				NewPoint = location,
				MoveCounter = 0,
				PressedTime = DateTime.Now
			};

			// A duplicate id keeps its existing entry.
			touchDictionary.TryAdd(id, newTouchInfo);
		}

		public void Dispose()
		{
			StopTimer();
		}

		private void StopTimer()
		{
			if (singleTapTimer == null)
			{
				return;
			}

			singleTapTimer.Change(Timeout.Infinite, Timeout.Infinite);
			singleTapTimer.Dispose();
			singleTapTimer = null;
		}

		private void DetectTapGestures()
		{
			var values = touchDictionary.Values;

			if (values.Count != 1 || IsPinching)
			{
				return;
			}

			var touchInfo = values.First();
			var point = touchInfo.PreviousPoint;

			if (touchInfo.MoveCounter > MaxTapMoveCounter)
			{
				return;
			}

			var eventArgs = new TapEventArgs(point);

			var now = DateTime.Now;

			var wasLastTapDoubleTap = lastTapTime;
			lastTapTime = now;

			IsPinching = false;

			// Pressed at 0 ms and released at 600 ms: 600 ≥ 500, so only OnLongTap fires and no
			// tap follows.
			if ((now - touchInfo.PressedTime) >= longTapDelay)
			{
				OnLongTap?.Invoke(this, eventArgs);
				return;
			}

			// Fires for every short tap, including both taps of a double tap.
			OnTap?.Invoke(this, eventArgs);

			// Uses the tap time saved before it was overwritten; taps at 0 and 250 ms give 250 <
			// 320, a double tap.
			if ((now - wasLastTapDoubleTap) < doubleTapDelay)
			{
				StopTimer();

				OnDoubleTap?.Invoke(this, eventArgs);

				lastDoubleTapTime = now;
				lastTapTime = DateTime.MinValue;

				return;
			}

			StopTimer();

			// The handler and the last double-tap time are captured now, so the callback reads
			// this snapshot and not the live fields.
			var singleTapTimerState = new SingleTapTimerState(eventArgs, lastDoubleTapTime, doubleTapDelay, OnSingleTap, this);

			// Fires once after 320 ms on a thread-pool thread, so OnSingleTap subscribers are not
			// called on the UI thread.
			singleTapTimer = new Timer(HandleSingleTapTimer, singleTapTimerState, (int)doubleTapDelay.TotalMilliseconds, Timeout.Infinite);
		}

		private void DetectPinchAndPanGestures(TouchTracking.TouchActionType touchActionType)
		{
			if (touchDictionary.Values.Count == 1)
			{
				// 1 finger touched. This is a pan (or a swipe)!
				var touchInfo = touchDictionary.Values.ElementAt(0);

				var previousPoint = touchInfo.PreviousPoint;
				var newPoint = touchInfo.NewPoint;

				OnPan?.Invoke(this, new PanEventArgs(previousPoint, newPoint, touchActionType));

				IsPinching = false;
			}

			if (touchDictionary.Values.Count >= 2)
			{
				// More than one finger touched. Detect scale operation
				var firstIndex = touchDictionary.Values.ElementAt(0).NewPoint != touchDictionary.Values.ElementAt(0).PreviousPoint ? 1 : 0;

				var newScaleCenter = touchDictionary.Values.ElementAt(firstIndex).NewPoint;
				var newPoint = touchDictionary.Values.ElementAt(1 - firstIndex).NewPoint;
				var previousPoint = touchDictionary.Values.ElementAt(1 - firstIndex).PreviousPoint;

				OnPinch?.Invoke(this, new PinchEventArgs(previousPoint, newPoint, newScaleCenter, touchActionType));

				IsPinching = true;
			}
		}

		private static void HandleSingleTapTimer(object state)
		{
			if (!(state is SingleTapTimerState singleTapTimerState))
			{
				return;
			}

			// Suppresses the single tap if a double tap falls within the delay of the captured
			// time.
			if (DateTime.Now - singleTapTimerState.LastDoubleTapTime < singleTapTimerState.DoubleTapDelay)
			{
				return;
			}

			singleTapTimerState.OnSingleTap?.Invoke(singleTapTimerState.Recognizer, singleTapTimerState.EventArgs);
		}

		/// <summary>
		/// Bundle handed to the static timer callback, which cannot reach instance fields.
		/// </summary>
		private class SingleTapTimerState
		{
			public SingleTapTimerState(TapEventArgs eventArgs, DateTime lastDoubleTapTime, TimeSpan doubleTapDelay, TapEventHandler onSingleTap, SplnxGestureRecognizer recognizer)
			{
				EventArgs = eventArgs;
				LastDoubleTapTime = lastDoubleTapTime;
				DoubleTapDelay = doubleTapDelay;
				OnSingleTap = onSingleTap;
				Recognizer = recognizer;
			}

			public TapEventArgs EventArgs { get; }

			public DateTime LastDoubleTapTime { get; }

			public TimeSpan DoubleTapDelay { get; }

			public TapEventHandler OnSingleTap { get; }

			public SplnxGestureRecognizer Recognizer { get; }
		}
	}
}
