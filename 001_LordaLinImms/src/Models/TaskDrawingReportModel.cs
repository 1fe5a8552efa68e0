namespace LordaLin.Imms.Models;

/// <summary>
/// Data model for displaying all task history of a drawing in a report.
/// </summary>
public sealed class TaskDrawingReportModel
{
    /// <summary>
    /// Dictionary of colors to apply to the device drawing. Key is the drawing key, value is the color index.
    /// </summary>
    public required IDictionary<long, int> ColoringMap { get; init; }

    /// <summary>
    /// Color reference entries of color name and color hex string.
    /// </summary>
    public required IEnumerable<(string ColorName, string ColorHex)> Legend { get; init; }
}
