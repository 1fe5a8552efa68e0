/*
 * Renders a horizontal progress bar whose filled width is proportional to Completed over Total,
 * with the "completed / total" count drawn over its right side. As a dynamic component, it
 * computes the fill at layout time from the width its parent actually offers.
 */
using QuestPDF.Elements;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace LordaLin.Imms.Utilities.PdfGenerator.Components;

public struct ProgressState
{
    public int Completed { get; set; }

    public int Total { get; set; }
}

/// <summary>
/// Must have unconstrained width to calculate correct progress width
/// </summary>
public class ProgressBar : IDynamicComponent<ProgressState>
{
    public ProgressBar(int completed, int total)
    {
        State = new ProgressState
        {
            Completed = completed,
            Total = total
        };
    }

    /// <inheritdoc />
    public ProgressState State { get; set; }

    /// <inheritdoc />
    public DynamicComponentComposeResult Compose(DynamicContext context)
    {
        // Example: with 100 points available and 3 of 4 completed, the fill is 75 points. A zero
        // Total gives no fill instead of dividing by zero. Completed above Total is clamped to the
        // full width.
        var content = context.CreateElement(container =>
        {
            // Get available width
            var availableWidth = context.AvailableSize.Width;

            // Calculate progress width
            var progress = State.Total == 0 ? 0 : availableWidth * State.Completed / State.Total;

            // Constrain to available width;
            var width = progress > availableWidth ? availableWidth : progress;

            // The primary layer paints the gray track across the full space and the green fill
            // only within the computed width; the second layer puts the count text on top.
            container.Layers(layers =>
            {
                layers.PrimaryLayer()
                    .Background("#e0e0e0")
                    .Width(width)
                    .Background("#66bb6a");

                layers
                    .Layer()
                    .PaddingRight(2)
                    .AlignMiddle()
                    .AlignRight()
                    .Text($"{State.Completed} / {State.Total}")
                    .FontSize(10);
            });
        });

        return new DynamicComponentComposeResult
        {
            Content = content,
            HasMoreContent = false
        };
    }
}
