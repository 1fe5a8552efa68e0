/*
 * Button adorner with its own normal and pressed colours that draws a single glyph from the Segoe
 * glyph font.
 */
using LordaLin.Imms.Wpf.Controls;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace LordaLin.Imms.Wpf.View.Adorners;

public class CaseCreateButtonAdorner : BaseButtonAdorner {
    private const double FontSize = 20.0;

    public CaseCreateButtonAdorner(UIElement adornedElement) : base(adornedElement) {
        // The colours are assigned before SetActiveColor, so the first render already uses them
        // instead of the base defaults.
        BackgroundColor = Color.FromRgb(255, 0, 0);
        PressedBackgroundColor = Color.FromRgb(191, 0, 0);
        SetActiveColor();
    }

    protected override void DrawButton(DrawingContext drawingContext, Vector locationVector) {
        drawingContext.DrawText(new FormattedText("\uEA8F", CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface(SegoeGlyph.SegoeGlyphFont), FontSize, this.DetailBrush, VisualTreeHelper.GetDpi(this).PixelsPerDip), new Point(locationVector.X - 10, locationVector.Y - 10));
    }
}
