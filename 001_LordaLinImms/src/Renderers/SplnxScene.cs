/*
 * Keeps one SKMatrix that maps canvas coordinates to view coordinates, and offers pan, zoom,
 * rotate and animated moves that change it. Each change pre-concatenates a transform, so
 * translations and pivots are given in canvas space. Moves that would put the screen center
 * outside CenterBoundary are rolled back. Render applies the matrix and hands drawing to the scene
 * renderer. Inertial swipes and animated zooms run as fire-and-forget loops that redraw through a
 * callback on the main thread; MoveByVector and ZoomByScaleFactor stop them first.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Renderers;
using LordaLin.Imms.Renderers.Extensions;
using LordaLin.Imms.Renderers.TweenSupport.Betwixt;
using LordaLin.Imms.Utilities;
using SkiaSharp;
using SkiaScene;
using Splat;

namespace LordaLin.Imms.Renderers
{
    public class SplnxScene : ISplnxScene
    {
        private readonly ISKSceneRenderer sceneRenderer;
        private readonly IMainThread mainThread;

        /// <summary>
        /// Bounds used by ZoomByScaleFactor and the animated zoom; Zoom itself does not check them.
        /// </summary>
        private const float DefaultMaxScale = 8f;
        private const float DefaultMinScale = 0.125f;

        public float MaxScale { get; set; } = DefaultMaxScale;
        public float MinScale { get; set; } = DefaultMinScale;
        /// <summary>
        /// Allowed area, in canvas coordinates, for the point under the screen center; an empty
        /// rectangle disables the check.
        /// </summary>
        public SKRect CenterBoundary { get; set; }
        public SKPoint ScreenCenter { get; set; }

        private SKMatrix matrix;
        private const float ComparisonPrecision = 0.0001f;

        private Action onSurfaceChanged;

		private Tweener<float> positionXTweener;
        private Tweener<float> positionYTweener;
        private Tweener<float> scaleTweener;

        /// <summary>
        /// Last pan delta that actually moved the scene, in view units; it is the swipe distance
        /// for inertia.
        /// </summary>
        private SKPoint cachedPanVector;

		private const float SwipeAcceleration = 15;
        private const float SwipeDecelerationFrictionFactor = 0.95f;
        private const float SwipeMaxTrackingTime = 100;

        private const float InertiaMinimumVelocity = 0.01f;
        /// <summary>
        /// Delay between animation steps, 1000/60 ≈ 16.7 ms.
        /// </summary>
        private const float DesiredAnimationFrameRate = 1000.0f / 60.0f;
        private const float ZoomAnimationDuration = 0.05f;
        private const float TweenerUpdateStep = 0.001f;

        /// <summary>
        /// Compared with the squared pan length, so pans shorter than 10 units get no inertia.
        /// </summary>
        private const float VelocityThreshold = 100.0f;

		private CancellationTokenSource inertiaAnimationCancellationTokenSource;

		/// <summary>
		/// Starts untransformed (view point = canvas point); the main thread for animation redraws
		/// comes from the app's service locator.
		/// </summary>
		public SplnxScene(ISKSceneRenderer sceneRenderer)
		{
			this.sceneRenderer = sceneRenderer ?? throw new ArgumentNullException(nameof(sceneRenderer));
			mainThread = Locator.Current.GetService<IMainThread>();
			matrix = SKMatrix.Identity;
		}

		public void Render(SKCanvas canvas)
		{
			// Applies the view transform first, so the renderer draws in canvas coordinates.
			canvas.Concat(ref matrix);

			var center = GetCenter();
			var angle = GetAngleInRadians();
			var scale = GetScale();

			sceneRenderer.Render(canvas, angle, center, scale);
		}

		public void MoveByVector(SKPoint vector)
        {
            StopMoveAnimation();

            if (!TryMoveByVector(vector))
            {
                return;
            }

            cachedPanVector = vector;
        }

		public void MoveToPoint(SKPoint point)
        {
            var center = GetCenter();
            // Translating by center minus point brings point under the screen center: center
            // (100,100) and point (150,100) give diff (-50,0), after which GetCenter returns
            // (150,100).
            var diff = center - point;

            matrix = matrix.PreConcat(SKMatrix.CreateTranslation(diff.X, diff.Y));

            if (CenterBoundary.IsEmpty)
            {
                return;
            }

            center = GetCenter();
            if (CenterBoundary.Contains(center))
            {
                return;
            }

            // Undoes the translation, keeping the previous center, and stops any running animation
            // along with its redraw callback.
            matrix = matrix.PreConcat(SKMatrix.CreateTranslation(-diff.X, -diff.Y));

            StopMoveAnimation();
        }

		public void Rotate(SKPoint point, float radians)
        {
            var angle = GetAngleInRadians();
            // Turns by the difference so the resulting angle equals radians, pivoting about point.
            var radiansDiff = radians - angle;

            matrix = matrix.PreConcat(SKMatrix.CreateRotation(radiansDiff, point.X, point.Y));
        }

		public void RotateByRadiansDelta(SKPoint point, float radiansDelta)
        {
            matrix = matrix.PreConcat(SKMatrix.CreateRotation(radiansDelta, point.X, point.Y));
        }

		public void Zoom(SKPoint point, float scale)
        {
            var currentScale = GetScale();
            // Absolute zoom by the ratio of target to current scale: a target of 2 at a current
            // 0.5 applies a factor of 4.
            var diff = scale / currentScale;

            matrix = matrix.PreConcat(SKMatrix.CreateScale(diff, diff, point.X, point.Y));
        }

		public void ZoomByScaleFactor(SKPoint point, float scaleFactor)
        {
            StopMoveAnimation();

            var scaleCurrent = GetScale();

            scaleCurrent *= scaleFactor;

            // The bounds are strict: with MaxScale 8, a current 7 and a factor of 1.2, the result
            // 8.4 is refused.
            if (scaleCurrent > MinScale && scaleCurrent < MaxScale)
            {
                matrix = matrix.PreConcat(SKMatrix.CreateScale(scaleFactor, scaleFactor, point.X, point.Y));
            }

            if (CenterBoundary.IsEmpty)
            {
                return;
            }

            var center = GetCenter();

            if (!CenterBoundary.Contains(center))
            {
                // It is not possible to stay within CenterBoundary after zooming. Roll back zoom and return
                matrix = matrix.PreConcat(SKMatrix.CreateScale(1.0f / scaleFactor, 1.0f / scaleFactor, point.X, point.Y));
            }
        }

		public SKPoint GetCanvasPointFromViewPoint(SKPoint viewPoint)
        {
            // A non-invertible matrix, such as one with zero scale, yields (0,0).
            return matrix.TryInvert(out var invertedMatrix) ? invertedMatrix.MapPoint(viewPoint) : SKPoint.Empty;
        }

		public SKPoint GetCenter()
        {
            return GetCanvasPointFromViewPoint(ScreenCenter);
        }

		public float GetAngleInRadians()
        {
            // For rotation a with uniform scale s, SkewY is s·sin a and ScaleY is s·cos a, so
            // Atan2 returns a.
            var skewY = matrix.SkewY;
            var scaleY = matrix.ScaleY;

            return (float)Math.Atan2(skewY, scaleY);
        }

		public float GetScale()
        {
            // Length of the transformed x axis: scale 2 rotated 90° has ScaleX 0 and SkewY 2,
            // giving 2.
            var x = matrix.ScaleX;
            var y = matrix.SkewY;

            return (float)Math.Sqrt((x * x) + (y * y));
        }

		public void FinishMoveWithInertia(double swipeDuration, bool enableSwipeAcceleration, Action onSurfaceChangedCallback)
        {
            // swipeDuration is milliseconds since the last move; a release more than 100 ms after
            // it gets no inertia.
            if (swipeDuration > SwipeMaxTrackingTime || cachedPanVector.IsEmpty)
            {
                return;
            }

            if (cachedPanVector.GetMagnitudeSquared() < VelocityThreshold)
            {
                return;
            }

			if (enableSwipeAcceleration)
			{
				swipeDuration /= SwipeAcceleration;
			}

			// Per-frame velocity in view units: a 30-unit pan over 10 ms gives (3,0), or (45,0)
			// with acceleration.
			var decelerationVector = new SKPoint(cachedPanVector.X / (float)swipeDuration, cachedPanVector.Y / (float)swipeDuration);

			if (Math.Abs(decelerationVector.X) < 1.0f && Math.Abs(decelerationVector.Y) < 1.0f)
			{
				return;
			}

			StopMoveAnimation();

			// Assigned after StopMoveAnimation, which clears the callback.
			onSurfaceChanged = onSurfaceChangedCallback;
			inertiaAnimationCancellationTokenSource = new CancellationTokenSource();

			StartMoveByVectorAnimationAsync(decelerationVector, inertiaAnimationCancellationTokenSource.Token).RunAndForget();
		}

		public void ZoomAnimated(SKPoint zoomInPoint, float scale, Action onSurfaceChangedCallback)
        {
            StopMoveAnimation();

            onSurfaceChanged = onSurfaceChangedCallback;

            // No token is passed, so this loop ends only when its tweeners stop running.
            StartMoveToPointAnimationAsync(zoomInPoint, scale).RunAndForget();
        }

		public void StopMoveAnimation()
        {
            positionXTweener?.Stop(true);
            positionYTweener?.Stop(true);
            scaleTweener?.Stop(true);

            // Loops check this before each redraw, so clearing it halts their redraws even before
            // they exit.
            onSurfaceChanged = null;

			inertiaAnimationCancellationTokenSource?.Cancel();
			inertiaAnimationCancellationTokenSource = null;

			// A later FinishMoveWithInertia then does nothing until a new pan moves the scene.
			cachedPanVector = SKPoint.Empty;
        }

        public void RenderSnapshot(SKCanvas canvas)
        {
            // Draws at scale 1 without applying the matrix to the canvas.
            sceneRenderer.Render(canvas, 0, GetCenter(), 1f);
        }

		private Task StartMoveToPointAnimationAsync(SKPoint zoomInPoint, float scale, CancellationToken ct = default)
        {
            var center = GetCenter();

            // ReSharper disable UseObjectOrCollectionInitializer
            positionXTweener = new Tweener<float>(center.X, zoomInPoint.X, ZoomAnimationDuration, Ease.Cubic.InOut, null);
            positionYTweener = new Tweener<float>(center.Y, zoomInPoint.Y, ZoomAnimationDuration, Ease.Cubic.InOut, null);
            // ReSharper restore UseObjectOrCollectionInitializer

            if (scale > 0)
            {
                // Only a positive target scale gets a scale tween; otherwise only the position
                // animates.
                scaleTweener = new Tweener<float>(GetScale(), scale, ZoomAnimationDuration, Ease.Cubic.InOut, null);
            }
            else
            {
                scaleTweener = null;
            }

            return MoveToPointAnimationLoop(ct);
        }

		private async Task StartMoveByVectorAnimationAsync(SKPoint decelerationVector, CancellationToken ct)
        {
            // Each frame moves by the vector and then scales it by 0.95; a start of 3 falls to
            // 0.01 after about 112 frames, roughly 1.9 s.
            while (Math.Abs(decelerationVector.X) > InertiaMinimumVelocity || Math.Abs(decelerationVector.Y) > InertiaMinimumVelocity)
            {
                await Task.Delay(TimeSpan.FromMilliseconds(DesiredAnimationFrameRate), ct);
                ct.ThrowIfCancellationRequested();

                if (!TryMoveByVector(decelerationVector))
                {
                    break;
                }

                decelerationVector = decelerationVector.Scale(SwipeDecelerationFrictionFactor);

                ct.ThrowIfCancellationRequested();

                if (onSurfaceChanged != null)
                {
                    // The redraw is marshalled to the main thread and awaited before the next
                    // frame.
                    await mainThread.InvokeOnMainThreadAsync(onSurfaceChanged);
                }
            }
        }

		private async Task MoveToPointAnimationLoop(CancellationToken ct)
        {
            while (positionXTweener.Running && positionYTweener.Running || scaleTweener?.Running == true)
            {
                await Task.Delay(TimeSpan.FromMilliseconds(DesiredAnimationFrameRate), ct);

                ct.ThrowIfCancellationRequested();

                positionXTweener.Update(TweenerUpdateStep);
                positionYTweener.Update(TweenerUpdateStep);

                var point = new SKPoint(positionXTweener.Value, positionYTweener.Value);

                // At the boundary MoveToPoint rolls back and stops the animations, which clears
                // the redraw callback.
                MoveToPoint(point);

                // A scale tween whose end value is outside the strict bounds is dropped, not
                // clamped.
                if (scaleTweener != null && scaleTweener.EndValue > MinScale && scaleTweener.EndValue < MaxScale)
                {
                    scaleTweener.Update(TweenerUpdateStep);
                    Zoom(point, scaleTweener.Value);
                }
                else
                {
                    scaleTweener = null;
                }

                ct.ThrowIfCancellationRequested();

                if (onSurfaceChanged != null)
                {
                    await mainThread.InvokeOnMainThreadAsync(onSurfaceChanged);
                }
            }
        }

        private bool TryMoveByVector(SKPoint vector)
        {
            // Fails when the matrix cannot be inverted or when both components are within 0.0001.
            if (!matrix.TryInvert(out var invertedMatrix) || !(Math.Abs(vector.X) > ComparisonPrecision) && !(Math.Abs(vector.Y) > ComparisonPrecision))
            {
                return false;
            }

            // Maps the view delta into canvas space while ignoring translation, so the content
            // moves on screen by exactly the vector.
            var panDelta = invertedMatrix.MapVector(vector.X, vector.Y);
            matrix = matrix.PreConcat(SKMatrix.CreateTranslation(panDelta.X, panDelta.Y));

            if (CenterBoundary.IsEmpty || CenterBoundary.Contains(GetCenter()))
            {
                return true;
            }

            matrix = matrix.PreConcat(SKMatrix.CreateTranslation(-panDelta.X, -panDelta.Y));

            return false;
        }
    }
}
