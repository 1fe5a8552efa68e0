/*
 * Extends SkiaScene's ISKScene with inertial moves, animated zoom to a point, a way to stop
 * movement, and snapshot drawing onto a given canvas. The animation methods take a callback for
 * surface changes.
 */
using System;
using SkiaScene;
using SkiaSharp;

namespace LordaLin.Imms.Renderers
{
    public interface ISplnxScene : ISKScene
    {
        void FinishMoveWithInertia(double swipeDuration, bool enableSwipeAcceleration, Action onSurfaceChangedCallback);
        void ZoomAnimated(SKPoint zoomInPoint, float scale, Action onSurfaceChangedCallback);
        void StopMoveAnimation();
        void RenderSnapshot(SKCanvas canvas);
    }
}
