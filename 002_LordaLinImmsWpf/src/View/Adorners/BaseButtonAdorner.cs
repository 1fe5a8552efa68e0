/*
 * Draws a round floating button over the bottom-right of an adorned element and recolors it on
 * mouse press, release and leave. OnRender draws a filled circle, then calls the subclass overload
 * to paint its icon at the same centre. The mouse handlers swap activeColor and call
 * InvalidateVisual, so the next render uses the new colour. Subclasses set their colours and
 * offsets in the constructor and then call SetActiveColor, since activeColor otherwise starts as
 * the default Color, which is fully transparent.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace LordaLin.Imms.Wpf.View.Adorners;

public abstract class BaseButtonAdorner : Adorner {
    private const double RenderRadius = 20.0;
    private const double OutlinePenThickness = 1.5;

    private readonly DropShadowEffect dropShadowEffect = new() {
        Color = Colors.Black,
        Direction = -45,
        Opacity = 0.2,
        BlurRadius = 6,
        ShadowDepth = 5};

    protected double BottomRightXOffset = 60d;
    protected double BottomRightYOffset = 60d;
    protected readonly Brush DetailBrush = Brushes.White;

    protected Color BackgroundColor = Color.FromRgb(98, 0, 238);
    protected Color PressedBackgroundColor = Color.FromRgb(75, 0, 181);
    private Color activeColor;

    protected BaseButtonAdorner(UIElement adornedElement) : base(adornedElement) {
    }

    protected override void OnRender(DrawingContext drawingContext) {
        DrawButton(drawingContext);
    }

    protected override void OnMouseLeave(MouseEventArgs e) {
        activeColor = this.BackgroundColor;
        InvalidateVisual();
    }

    protected override void OnMouseDown(MouseButtonEventArgs e) {
        activeColor = this.PressedBackgroundColor;
        InvalidateVisual();
    }

    protected override void OnMouseUp(MouseButtonEventArgs e) {
        activeColor = this.BackgroundColor;
        InvalidateVisual();
    }

    protected void SetActiveColor() {
        this.activeColor = BackgroundColor;
    }

    protected abstract void DrawButton(DrawingContext drawingContext, Vector locationVector);

    private void DrawButton(DrawingContext drawingContext) {
        Effect = dropShadowEffect;

        var renderSize = new Rect(this.AdornedElement.RenderSize);
        var circleBackgroundBrush = new SolidColorBrush(this.activeColor);
        var circleBackgroundPen = new Pen(circleBackgroundBrush, OutlinePenThickness);

        // The centre is the render size's bottom-right corner minus the offsets. A 400 by 300
        // element with the default offsets puts it at 340, 240, with a radius of 20.
        Vector locationVector = renderSize.BottomRight - new Point(this.BottomRightXOffset, this.BottomRightYOffset);
        var location = new Point(locationVector.X, locationVector.Y);

        drawingContext.DrawEllipse(circleBackgroundBrush, circleBackgroundPen, location, RenderRadius, RenderRadius);
        DrawButton(drawingContext, locationVector);
    }
}
