using System;
using LordaLin.Imms.Models;
using PageSize = QuestPDF.Helpers.PageSize;
using PageSizeExtensions = QuestPDF.Helpers.PageSizeExtensions;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Defines pixel dimensions for PDF-sized drawing snapshots.
/// </summary>
public readonly record struct DrawingSnapshotDimensions(int Width, int Height);

/// <summary>
/// Calculates bounded PDF raster dimensions from physical page size and image size.
/// Uniform scaling prevents stretching and repeated expansion stays memory-safe.
/// </summary>
public static class DrawingSnapshotSizing
{
    /// <summary>
    /// Target raster density used for an 11×17 in page: 3300×5100 px.
    /// </summary>
    public const int TargetDpi = 300;

    /// <summary>
    /// Absolute maximum width or height for a snapshot bitmap.
    /// </summary>
    public const int MaxEdgePixels = 8192;

    /// <summary>
    /// Maximum 32-bit ARGB bitmap size in bytes (128 MiB).
    /// </summary>
    public const long MaxBitmapBytes = 128L * 1024 * 1024;

    private const float PointsPerInch = 72f;

    /// <summary>
    /// Calculates snapshot dimensions for a configured PDF page.
    /// </summary>
    public static DrawingSnapshotDimensions Calculate(
        int drawingWidth,
        int drawingHeight,
        PdfExportConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        if (drawingWidth <= 0) throw new ArgumentOutOfRangeException(nameof(drawingWidth));
        if (drawingHeight <= 0) throw new ArgumentOutOfRangeException(nameof(drawingHeight));

        PageSize pageSize = configuration.IsPortrait
            ? PageSizeExtensions.Portrait(configuration.PaperSize.PageSize)
            : PageSizeExtensions.Landscape(configuration.PaperSize.PageSize);

        return Calculate(drawingWidth, drawingHeight, pageSize);
    }

    /// <summary>
    /// Calculates snapshot dimensions for explicit physical page geometry.
    /// </summary>
    public static DrawingSnapshotDimensions Calculate(
        int drawingWidth,
        int drawingHeight,
        PageSize pageSize)
    {
        if (drawingWidth <= 0) throw new ArgumentOutOfRangeException(nameof(drawingWidth));
        if (drawingHeight <= 0) throw new ArgumentOutOfRangeException(nameof(drawingHeight));
        ArgumentNullException.ThrowIfNull(pageSize);

        // Convert page points to pixels at the target density, e.g. a 792×1224 pt (11×17 in) page
        // gives 3300×5100 px; the floor of 1 keeps degenerate pages from yielding zero.
        int targetWidth = Math.Max(1, (int)Math.Round(pageSize.Width / PointsPerInch * TargetDpi));
        int targetHeight = Math.Max(1, (int)Math.Round(pageSize.Height / PointsPerInch * TargetDpi));

        // The cap at 1 means a drawing is only ever shrunk to fit the page, never enlarged, and
        // the shared factor keeps the aspect ratio.
        double fitScale = Math.Min(
            1d,
            Math.Min((double)targetWidth / drawingWidth, (double)targetHeight / drawingHeight));

        int width = Math.Max(1, (int)Math.Round(drawingWidth * fitScale));
        int height = Math.Max(1, (int)Math.Round(drawingHeight * fitScale));

        // The edge and memory limits are applied after fitting, so a page target larger than them
        // still yields a bitmap within both.
        double edgeScale = Math.Min(1d, MaxEdgePixels / (double)Math.Max(width, height));
        double bytes = (double)width * height * 4d;
        // Square root because the byte count grows with width times height; scaling both edges by
        // sqrt(limit/bytes) brings the area down to the limit.
        double memoryScale = bytes <= MaxBitmapBytes
            ? 1d
            : Math.Sqrt(MaxBitmapBytes / bytes);

        double scale = Math.Min(edgeScale, memoryScale);
        if (scale < 1d)
        {
            // Floor rather than round so the result cannot creep back over the edge or byte limit.
            width = Math.Max(1, (int)Math.Floor(width * scale));
            height = Math.Max(1, (int)Math.Floor(height * scale));
        }

        return new DrawingSnapshotDimensions(width, height);
    }
}
