using SkiaSharp;

namespace LordaLin.Imms.Wpf.Utilities.SkiaScene;

/// <summary>
/// Gesture callbacks for a drawn scene.
/// Implementors expose <see cref="OnTapped"/> and <see cref="OnLongTapped"/> events
/// so the host can subscribe to tap notifications.
/// </summary>

public interface ISceneGestureResponder {
    /// <summary>
    /// The callback of ScaleWithCenter
    /// </summary>
    void OnPinch(SKPoint pivotPoint, float scaleFactor);

    /// <summary>
    /// The callback of OnMouseMove
    /// </summary>
    void OnPan(SKPoint moveVector);

    /// <summary>
    /// The callback of MouseClick
    /// </summary>
    void OnTap(SKPoint viewPoint, int tapCount, bool stopMouseMoveInertia);

    /// <summary>
    /// The callback of a long left-button press.
    /// </summary>
    void OnLongTap(SKPoint viewPoint, bool stopMouseMoveInertia);

    /// <summary>
    /// Continues the mouse-move with inertia after the drag ends.
    /// </summary>
    void FinishMouseMoveWithInertia(double swipeDuration);

    /// <summary>
    /// Raised after a tap at the given view coordinate.
    /// </summary>
    event Action<SKPoint> OnTapped;

    /// <summary>
    /// Raised after a long tap at the given view coordinate.
    /// </summary>
    event Action<SKPoint> OnLongTapped;
}
