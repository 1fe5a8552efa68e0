// A stand-in for SkiaScene's SceneGestureRenderingResponder: moves and zooms a scene from a recognizer's pan and pinch events, then redraws.
using SkiaSharp;
using TouchTracking;

namespace SkiaScene.TouchManipulation;

public class SceneGestureRenderingResponder
{
    private readonly Action? invalidateView;
    private readonly ISKScene? scene;

    protected SceneGestureRenderingResponder()
    {
    }

    /// <summary>
    /// Pinch only zooms here and double taps are ignored, while SkiaScene's responder can also
    /// rotate on pinch and zoom on double tap, depending on its manipulation mode.
    /// </summary>
    public SceneGestureRenderingResponder(Action invalidateView, ISKScene scene, ITouchGestureRecognizer recognizer)
    {
        this.invalidateView = invalidateView;
        this.scene = scene;
        recognizer.OnPan += TouchGestureRecognizerOnPan;
        recognizer.OnPinch += TouchGestureRecognizerOnPinch;
    }

    protected virtual void TouchGestureRecognizerOnPan(object sender, PanEventArgs args)
    {
        if (scene is null || args.TouchActionType != TouchActionType.Moved)
        {
            return;
        }

        scene.MoveByVector(args.NewPoint - args.PreviousPoint);
        invalidateView?.Invoke();
    }

    protected virtual void TouchGestureRecognizerOnPinch(object sender, PinchEventArgs args)
    {
        if (scene is null || args.TouchActionType != TouchActionType.Moved)
        {
            return;
        }

        var previousDistance = Distance(args.PreviousPoint, args.PivotPoint);
        var newDistance = Distance(args.NewPoint, args.PivotPoint);
        if (previousDistance <= 0 || newDistance <= 0)
        {
            return;
        }

        scene.ZoomByScaleFactor(scene.GetCanvasPointFromViewPoint(args.PivotPoint), newDistance / previousDistance);
        invalidateView?.Invoke();
    }

    private static float Distance(SKPoint a, SKPoint b) => (a - b).Length;
}
