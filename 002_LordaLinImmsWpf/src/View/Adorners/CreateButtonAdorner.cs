/*
 * Button adorner that draws a plus sign over the base circle, using the default colours and
 * offsets.
 */
using System.Windows;
using System.Windows.Media;

namespace LordaLin.Imms.Wpf.View.Adorners;

public class CreateButtonAdorner : BaseButtonAdorner {
    private const double PlusSize = 8.0;
    private const double DetailPenThickness = 2.0;

    public CreateButtonAdorner(UIElement adornedElement) : base(adornedElement) {
        SetActiveColor();
    }

    protected override void DrawButton(DrawingContext drawingContext, Vector locationVector) {
        // Both strokes run PlusSize to either side of the centre, so the plus is 16 units across,
        // drawn with a 2 unit pen inside the circle of radius 20.
        var location = new Point(locationVector.X, locationVector.Y);
        var detailPen = new Pen(this.DetailBrush, DetailPenThickness);

        // Horizontal Line
        drawingContext.DrawLine(detailPen, new Point(location.X - PlusSize, location.Y), new Point(location.X + PlusSize, location.Y));

        // Vertical Line
        drawingContext.DrawLine(detailPen, new Point(location.X, location.Y - PlusSize), new Point(location.X, location.Y + PlusSize));
    }
}
