using CefSharp;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Wpf.Utilities;

/// <summary>
/// Provides access to the temp directory used to prepare PDF form files
/// before passing them to the PDF reader.
/// </summary>
public interface IPdfFileHandler {
    /// <summary>
    /// Acquires a session over a freshly-cleared temp directory.
    /// The returned session's <c>PdfFormPath</c> is the copied PDF's full path;
    /// <c>IndexFilePath</c> is the index HTML's path (same directory).
    /// </summary>
    /// <param name="indexFileName">Index HTML file name to write (e.g., "index.html").</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>A new session the caller must dispose to release the temp directory.</returns>
    Task<IPdfFileSession> AcquireSessionAsync(string indexFileName, CancellationToken ct);

    /// <summary>
    /// Gets the root temp directory used to host PDF form revisions and temporary files.
    /// This is the directory that the PDF reader scheme handler should serve from.
    /// </summary>
    /// <returns>The full path to the root temp directory.</returns>
    string GetPdfFormDirectory();

    /// <summary>
    /// Gets the custom scheme to which this handler is registered.
    /// </summary>
    CefCustomScheme GetCustomScheme();
}
