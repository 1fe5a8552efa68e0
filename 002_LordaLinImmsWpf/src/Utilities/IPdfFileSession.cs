using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Wpf.Utilities;

/// <summary>
/// Scoped access to the temp directory used for a single PDF rendering.
/// Disposing releases the session.
/// </summary>
public interface IPdfFileSession: IDisposable {
    /// <summary>Absolute path of the temp directory for this session.</summary>
    string PdfFormDirectory { get; }

    /// <summary>Full path of the copied PDF.</summary>
    string PdfFormPath { get; }

    /// <summary>Full path of the index HTML file.</summary>
    string IndexFilePath { get; }

    /// <summary>URL of the index file, for use by the browser.</summary>
    string IndexFileUrl { get; }

    /// <summary>
    /// Copies a source file asynchronously into the session directory.
    /// </summary>
    /// <param name="sourceFullPath">Full path to the source PDF file.</param>
    /// <param name="ct">Cancellation token.</param>
    Task CopyPdfFileAsync(string sourceFullPath, CancellationToken ct);

    /// <summary>
    /// Writes the index HTML file asynchronously.
    /// </summary>
    /// <param name="content">HTML content to write.</param>
    /// <param name="ct">Cancellation token.</param>
    Task WriteIndexFileAsync(string content, CancellationToken ct);
}
