using System;
using System.IO;
using LordaLin.Imms.Diagnostics;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Represents a transient file produced by a drawing-snapshot provider.
/// </summary>
public sealed class DrawingSnapshotArtifact : IDisposable
{
    /// <summary>
    /// Gets the absolute path to the generated artifact.
    /// </summary>
    public string FilePath { get; }

    /// <summary>
    /// Gets the pixel width of the artifact.
    /// </summary>
    public int PixelWidth { get; }

    /// <summary>
    /// Gets the pixel height of the artifact.
    /// </summary>
    public int PixelHeight { get; }

    /// <summary>
    /// Gets a value indicating whether this instance owns the underlying file.
    /// </summary>
    public bool OwnsFile { get; }

    /// <summary>
    /// Gets a value indicating whether the artifact exposes a file path.
    /// </summary>
    public bool HasFile => !string.IsNullOrWhiteSpace(FilePath);

    /// <summary>
    /// Initializes a new instance of the <see cref="DrawingSnapshotArtifact"/> class.
    /// </summary>
    public DrawingSnapshotArtifact(string filePath, int pixelWidth, int pixelHeight, bool ownsFile = true)
    {
        // Null is normalised to empty so HasFile and Dispose can treat a missing path uniformly.
        FilePath = filePath ?? string.Empty;
        PixelWidth = pixelWidth;
        PixelHeight = pixelHeight;
        OwnsFile = ownsFile;
    }

    /// <summary>
    /// An empty artifact used when no drawing could be captured.
    /// </summary>
    public static readonly DrawingSnapshotArtifact Empty = new(string.Empty, 0, 0, false);

    /// <summary>
    /// Removes the owned file if one exists.
    /// </summary>
    public void Dispose()
    {
        // Borrowed files and the shared Empty instance are never deleted, so disposing Empty or a
        // non-owning artifact is a no-op.
        if (!OwnsFile || !HasFile)
        {
            return;
        }

        // Deleting is best effort: a locked or already-removed file must not make Dispose throw,
        // so failures are only reported and ignored.
        try
        {
            if (File.Exists(FilePath))
            {
                File.Delete(FilePath);
            }
        }
        catch (Exception ex)
        {
            ExceptionHandler.OnIgnoredException(ex);
        }
    }
}
