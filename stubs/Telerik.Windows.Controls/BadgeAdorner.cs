// Stand-in for Telerik's badge placement: shows a badge element over the top-right corner of its element.
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Telerik.Windows.Controls;

internal sealed class BadgeAdorner : Adorner
{
    private readonly UIElement badge;

    public BadgeAdorner(UIElement adornedElement, UIElement badge)
        : base(adornedElement)
    {
        this.badge = badge;
        AddVisualChild(badge);
        IsHitTestVisible = false;
    }

    protected override int VisualChildrenCount => 1;

    protected override Visual GetVisualChild(int index) => badge;

    protected override Size MeasureOverride(Size constraint)
    {
        badge.Measure(constraint);
        return AdornedElement.RenderSize;
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        var size = badge.DesiredSize;
        badge.Arrange(new Rect(new Point(finalSize.Width - size.Width / 2, -size.Height / 2), size));
        return finalSize;
    }
}
