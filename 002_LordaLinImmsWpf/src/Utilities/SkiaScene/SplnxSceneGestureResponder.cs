/*
 * Turns view gestures into operations on an ISplnxScene. A pinch zooms around its pivot and a pan
 * moves the scene. A single tap or a long tap raises an event with the point converted to canvas
 * coordinates. Any other tap count zooms in by a factor of 2 at that point. After each change to
 * the scene, it calls the invalidate callback given at construction so the view redraws. Taps and
 * long taps stop any move animation first.
 */
using LordaLin.Imms.Renderers;
using SkiaScene;
using SkiaSharp;
using System;

namespace LordaLin.Imms.Wpf.Utilities.SkiaScene;

public class SplnxSceneGestureResponder : ISceneGestureResponder
{
    private Action? invalidateView;
    private readonly ISplnxScene skScene;
    /// <summary>
    /// Each double tap doubles the zoom around the tapped point.
    /// </summary>
    private const float DoubleTapScaleFactor = 2f;

    public const int LongTapDelayMilliseconds = 500;

    public event Action<SKPoint>? OnTapped;

    public event Action<SKPoint>? OnLongTapped;

    public SplnxSceneGestureResponder(ISplnxScene skScene, Action invalidateViewAction)
    {
        // The callback may be null, so every use goes through a null-conditional call.
        this.invalidateView = invalidateViewAction;
        this.skScene = skScene ?? throw new ArgumentNullException(nameof(skScene));
    }

    public void OnPinch(SKPoint pivotPoint, float scaleFactor)
    {
        var pivotCanvasPoint = skScene.GetCanvasPointFromViewPoint(pivotPoint);
        // A NaN or infinite factor is ignored, leaving the scene unchanged and not redrawn.
        if (float.IsNaN(scaleFactor) || float.IsInfinity(scaleFactor))
            return;
        skScene.ZoomByScaleFactor(pivotCanvasPoint, scaleFactor);
        invalidateView?.Invoke();
    }

    public void OnPan(SKPoint moveVector)
    {
        skScene.MoveByVector(moveVector);
        invalidateView?.Invoke();
    }

    public void FinishMouseMoveWithInertia(double swipeDuration)
    {
        // The inertia animation gets the invalidate callback so each animated step redraws. Swipe
        // acceleration is turned off for the mouse.
        skScene.FinishMoveWithInertia(swipeDuration, enableSwipeAcceleration: false, onSurfaceChangedCallback: invalidateView);
    }

    public void OnTap(SKPoint viewPoint, int tapCount, bool stopMouseMoveInertia)
    {
        // Only a count of exactly 1 is a single tap. Every other count is handled as a double tap.
        if (tapCount == 1)
        {
            //stop animation first if any running.
            skScene.StopMoveAnimation();
            var canvasPoint = skScene.GetCanvasPointFromViewPoint(viewPoint);
            OnTapped?.Invoke(canvasPoint);
            return;
        }

        OnDoubleTap(viewPoint);
    }

    public void OnLongTap(SKPoint viewPoint, bool stopMouseMoveInertia)
    {
        //stop animation first if any running.
        skScene.StopMoveAnimation();
        var canvasPoint = skScene.GetCanvasPointFromViewPoint(viewPoint);
        OnLongTapped?.Invoke(canvasPoint);
    }

    private void OnDoubleTap(SKPoint viewPoint)
    {
        var canvasPoint = skScene.GetCanvasPointFromViewPoint(viewPoint);

        skScene.ZoomByScaleFactor(canvasPoint, DoubleTapScaleFactor);

        invalidateView?.Invoke();
    }
}
