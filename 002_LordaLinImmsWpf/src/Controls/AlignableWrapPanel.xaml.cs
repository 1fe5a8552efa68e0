/*
 * Lays children out left to right in rows, starting a new row when the next child's desired width
 * would go past the available width, and places each row horizontally according to
 * HorizontalContentAlignment. MeasureOverride and ArrangeOverride walk the children with the same
 * wrapping rule, so a change to the rule must be made in both. ArrangeOverride hands each finished
 * row to ArrangeLine as a half-open range of child indexes. A child wider than the available width
 * is put on a row of its own.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace LordaLin.Imms.Wpf.Controls;

internal class AlignableWrapPanel : Panel
{
    /// <summary>
    /// AffectsArrange is enough because alignment only shifts children sideways within their rows
    /// and never changes any size.
    /// </summary>
    public static readonly DependencyProperty HorizontalContentAlignmentProperty =
        DependencyProperty.Register(nameof(HorizontalContentAlignment),
            typeof(HorizontalAlignment),
            typeof(AlignableWrapPanel),
            new FrameworkPropertyMetadata(HorizontalAlignment.Left, FrameworkPropertyMetadataOptions.AffectsArrange));

    [Bindable(true)]
    public HorizontalAlignment HorizontalContentAlignment
    {
        get { return (HorizontalAlignment)GetValue(HorizontalContentAlignmentProperty); }
        set { SetValue(HorizontalContentAlignmentProperty, value); }
    }

    protected override Size MeasureOverride(Size constraint)
    {
        var line = new Size();
        var panelSize = new Size();
        for (var i = 0; i < InternalChildren.Count; i++)
        {
            var child = InternalChildren[i];

            // Each child is measured against the whole constraint, not against the width left on
            // the current row.
            child.Measure(constraint);

            var sz = child.DesiredSize;

            // Example: with a width of 100, a row already 70 wide and a child 40 wide, 110 > 100
            // starts a new row. The first child breaks only when it is wider than the constraint,
            // and then the closed row is empty and adds no height.
            if (line.Width + sz.Width > constraint.Width)
            {
                //need to switch to another line
                panelSize.Width = Math.Max(line.Width, panelSize.Width);
                panelSize.Height += line.Height;

                line = sz;

                // An oversized child's height is added at once, and the row is reset so the next
                // child starts a fresh row.
                if (sz.Width > constraint.Width)
                {
                    //the element is wider then the constraint - give it a separate line                    
                    panelSize.Width = Math.Max(sz.Width, panelSize.Width);
                    panelSize.Height += sz.Height;
                    line = new Size();
                }
            }
            else //continue to accumulate a line
            {
                line.Width += sz.Width;
                line.Height = Math.Max(sz.Height, line.Height);
            }
        }

        //the last line size, if any need to be added
        panelSize.Width = Math.Max(line.Width, panelSize.Width);
        // The last open row is added here because the loop only adds a row when a later child
        // closes it.
        panelSize.Height += line.Height;

        // The width returned can be larger than the constraint when a child is wider than it.
        return panelSize;
    }

    protected override Size ArrangeOverride(Size arrangeBounds)
    {
        var startOfLineIndex = 0;
        var line = new Size();
        double verticalPosition = 0;
        for (var i = 0; i < InternalChildren.Count; i++)
        {
            var sz = InternalChildren[i].DesiredSize;

            if (line.Width + sz.Width > arrangeBounds.Width) //need to go to the next line
            {
                // Closes the row holding children startOfLineIndex up to i, with i excluded. If
                // the first child is oversized, this range is empty and nothing is placed.
                ArrangeLine(verticalPosition, line, arrangeBounds.Width, startOfLineIndex, i);

                verticalPosition += line.Height;
                line = sz;

                if (sz.Width > arrangeBounds.Width) //the element is wider then the constraint - give it a separate line					
                {
                    ArrangeLine(verticalPosition, sz, arrangeBounds.Width, i, i + 1);
                    verticalPosition += sz.Height;
                    line = new Size();
                    // The row after an oversized child starts with the next child.
                    startOfLineIndex = i + 1;
                    continue;
                }
                // The current child opens the new row, and its size is already in line.
                startOfLineIndex = i;
            }
            else //continue to accumulate a line
            {
                line.Width += sz.Width;
                line.Height = Math.Max(sz.Height, line.Height);
            }
        }

        //arrange the last line, if any
        if (startOfLineIndex < InternalChildren.Count)
            ArrangeLine(verticalPosition, line, arrangeBounds.Width, startOfLineIndex, InternalChildren.Count);

        // The panel always takes the full bounds, whatever height the rows use.
        return arrangeBounds;
    }

    /// <summary>
    /// Places children from start to end, with end excluded, on one row at verticalPosition. Each
    /// child gets its desired width and the row's height.
    /// </summary>
    private void ArrangeLine(double verticalPosition, Size lineSize, double boundsWidth, int start, int end)
    {
        if (start >= InternalChildren.Count || start < 0)
            throw new ArgumentOutOfRangeException(nameof(start));
        // end may equal the child count because it is excluded.
        if (end > InternalChildren.Count || end < 0)
            throw new ArgumentOutOfRangeException(nameof(end));

        double horizontalOffset = 0;
        double horizontalOffsetIncrement = 0;

        switch (HorizontalContentAlignment)
        {
            case HorizontalAlignment.Center:
                // Example: bounds 200 and row width 120 give a left offset of 40. For Right the
                // offset is 80.
                horizontalOffset = (boundsWidth - lineSize.Width) / 2d;
                break;

            case HorizontalAlignment.Right:
                horizontalOffset = boundsWidth - lineSize.Width;
                break;

            case HorizontalAlignment.Stretch:
                double renderedChildrenWidth = 0;
                int renderChildrenCount = 0;
                int currentChildIndex = start;

                // For Stretch, children's widths are summed until they pass the bounds or the
                // range ends.
                while (renderedChildrenWidth <= boundsWidth && currentChildIndex < end)
                {
                    renderedChildrenWidth += InternalChildren[currentChildIndex].DesiredSize.Width;
                    currentChildIndex++;
                    renderChildrenCount++;
                }

                var remainingSpace = boundsWidth - renderedChildrenWidth;
                // The space left over becomes equal gaps between children. Example: three children
                // 150 wide in total within 200 give 50 / 2 = 25 per gap. A single child gets no
                // gap and stays at the left edge.
                horizontalOffsetIncrement = (renderChildrenCount > 1) ? (remainingSpace / (renderChildrenCount - 1)) : 0;
                break;
        }

        for (var i = start; i < end; i++)
        {
            var child = InternalChildren[i];

            child.Arrange(new Rect(horizontalOffset, verticalPosition, child.DesiredSize.Width, lineSize.Height));
            horizontalOffset += child.DesiredSize.Width + horizontalOffsetIncrement;
        }
    }
}
