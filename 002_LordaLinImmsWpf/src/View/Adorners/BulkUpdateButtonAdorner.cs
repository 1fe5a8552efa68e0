/*
 * Button adorner that draws a glyph from the Segoe glyph font in the default colours, placed
 * further to the left.
 */
using LordaLin.Imms.Wpf.Controls;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace LordaLin.Imms.Wpf.View.Adorners;

public class BulkUpdateButtonAdorner : BaseButtonAdorner {
    private const double FontSize = 20.0;

    public BulkUpdateButtonAdorner(UIElement adornedElement) : base(adornedElement) {
        // Doubles the horizontal offset so the circle sits left of the default position, at 280 on
        // an element 400 wide.
        this.BottomRightXOffset = 120;
        SetActiveColor();
    }

    protected override void DrawButton(DrawingContext drawingContext, Vector locationVector) {
        drawingContext.DrawText(new FormattedText("\uEC74", CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface(SegoeGlyph.SegoeGlyphFont), FontSize, this.DetailBrush, VisualTreeHelper.GetDpi(this).PixelsPerDip), new Point(locationVector.X - 10, locationVector.Y - 10));
    }
}
