/*
 * Adds inertia to panning. The time of each move is recorded; on release, the time since the last
 * move goes to the scene as the swipe duration, with view invalidation as the redraw callback. Pan
 * handling then continues in the base class.
 */
using System;
using SkiaScene.TouchManipulation;

namespace LordaLin.Imms.Renderers
{
    public class SplnxSceneGestureRenderingResponder : SceneGestureRenderingResponder
	{
		private readonly Action invalidateViewAction;
		private readonly ISplnxScene skScene;

		private DateTime lastMoveTimeStamp;

		public bool EnableSwipeAcceleration { get; set; }
		public bool SkipPanHandling { get; set; }

		protected override void TouchGestureRecognizerOnPan(object sender, PanEventArgs args)
		{
			if (SkipPanHandling)
			{
				return;
			}

			switch (args.TouchActionType)
			{
				case TouchTracking.TouchActionType.Moved:
					lastMoveTimeStamp = DateTime.Now;
					break;
				case TouchTracking.TouchActionType.Released:
					var currentTimeStamp = DateTime.Now;
					var swipeDuration = currentTimeStamp.Subtract(lastMoveTimeStamp).TotalMilliseconds;

					skScene.FinishMoveWithInertia(swipeDuration, EnableSwipeAcceleration, invalidateViewAction);
					break;
				default:
					break;
			}

			base.TouchGestureRecognizerOnPan(sender, args);
		}
	}
}
