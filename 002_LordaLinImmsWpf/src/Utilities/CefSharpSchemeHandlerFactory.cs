/*
 * Serves local files to the embedded browser for one host over the https scheme, and rejects any
 * request that does not map to an existing file under the asset root. Create checks the request
 * host, then TryResolveAssetFilePath turns the URL path into a full file path, then the file must
 * exist. Every failure returns the same 404 handler and logs the reason. The asset root is read
 * from pathProvider on each request, so it may change between requests.
 */
using CefSharp;
using Microsoft.Extensions.Logging;
using System.IO;
using System.Net;

namespace LordaLin.Imms.Wpf.Utilities;

public sealed class CefSharpSchemeHandlerFactory : ISchemeHandlerFactory {
    public const string SchemeName = "https";

    private const string NotFoundMessage = "Not found";

    private string host;
    /// <summary>
    /// Called for every request that passes the host check; its result is made absolute and given a
    /// trailing separator before use.
    /// </summary>
    private Func<string> pathProvider;
    private readonly ILogger logger;

    public CefSharpSchemeHandlerFactory(string host, Func<string> pathProvider) {
        this.host = host;
        this.pathProvider = pathProvider;
        this.logger = Diagnostics.Logging.GetLogger<CefSharpSchemeHandlerFactory>();
    }

    public IResourceHandler Create(CefSharp.IBrowser browser, IFrame frame, string schemeName, IRequest request) {
        ArgumentNullException.ThrowIfNull(browser);
        ArgumentNullException.ThrowIfNull(frame);
        ArgumentNullException.ThrowIfNull(schemeName);
        ArgumentNullException.ThrowIfNull(request);

        var uri = new Uri(request.Url);
        // The host match ignores case. Other hosts get a 404 without their path being examined.
        if (!uri.Host.Equals(host, StringComparison.OrdinalIgnoreCase)) {
            this.logger.LogWarning("Rejected CefSharp asset request for unexpected host '{Host}' from '{Url}'", uri.Host, request.Url);
            return NotFound();
        }

        if (!TryResolveAssetFilePath(uri, request.Url, out string filePath, out string requestPath)) {
            return NotFound();
        }

        if (!File.Exists(filePath)) {
            this.logger.LogWarning("CefSharp asset request '{RequestPath}' from '{Url}' was not found under the asset root", requestPath, request.Url);
            return NotFound();
        }

        string extension = Path.GetExtension(filePath);

        // The stream is auto-disposed here; CefSharp's resource handler owns the stream it
        // opens from the file path.
        return ResourceHandler.FromFilePath(filePath, ResourceHandler.GetMimeType(extension), autoDisposeStream: true);
    }

    private bool TryResolveAssetFilePath(Uri uri, string requestUrl, out string filePath, out string requestPath) {
        filePath = null;
        requestPath = null;

        try {
            string assetRootPath = EnsureTrailingDirectorySeparator(Path.GetFullPath(this.pathProvider()));
            // Unescaping happens before the checks below, so encoded forms such as %2e%2e or %5c
            // are seen as .. and a backslash and are rejected.
            string decodedPath = Uri.UnescapeDataString(uri.AbsolutePath);

            if (String.IsNullOrWhiteSpace(decodedPath)) {
                this.logger.LogWarning("Rejected CefSharp asset request with an empty path from '{Url}'", requestUrl);
                return false;
            }

            requestPath = decodedPath;
            string relativePath = decodedPath.TrimStart('/');

            if (String.IsNullOrWhiteSpace(relativePath)) {
                this.logger.LogWarning("Rejected CefSharp asset request for the asset root from '{Url}'", requestUrl);
                return false;
            }

            if (relativePath.Contains('\\')) {
                this.logger.LogWarning("Rejected CefSharp asset request '{RequestPath}' from '{Url}' because it used alternate separators", requestPath, requestUrl);
                return false;
            }

            string normalizedRelativePath = relativePath.Replace('/', Path.DirectorySeparatorChar);

            if (Path.IsPathRooted(normalizedRelativePath)) {
                this.logger.LogWarning("Rejected CefSharp asset request '{RequestPath}' from '{Url}' because it was rooted", requestPath, requestUrl);
                return false;
            }

            string[] segments = normalizedRelativePath.Split(Path.DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries);
            // Any literal .. segment is refused outright instead of relying on GetFullPath to
            // collapse it.
            if (segments.Length == 0 || Array.Exists(segments, static segment => segment == "..")) {
                this.logger.LogWarning("Rejected CefSharp asset request '{RequestPath}' from '{Url}' because it attempted traversal", requestPath, requestUrl);
                return false;
            }

            string candidate = Path.GetFullPath(Path.Combine(assetRootPath, normalizedRelativePath));

            // The root carries a trailing separator, so a sibling folder such as C:\assets2 cannot
            // pass this prefix test.
            if (!candidate.StartsWith(assetRootPath, StringComparison.OrdinalIgnoreCase)) {
                this.logger.LogWarning("Rejected CefSharp asset request '{RequestPath}' from '{Url}' because it resolved outside the asset root", requestPath, requestUrl);
                return false;
            }

            filePath = candidate;
            return true;
        } catch (Exception ex) when (ex is ArgumentException or NotSupportedException or PathTooLongException) {
            this.logger.LogWarning(ex, "Rejected malformed CefSharp asset request from '{Url}'", requestUrl);
            return false;
        }
    }

    private static string EnsureTrailingDirectorySeparator(string path) {
        if (!path.EndsWith(Path.DirectorySeparatorChar) && !path.EndsWith(Path.AltDirectorySeparatorChar)) {
            return path + Path.DirectorySeparatorChar;
        }

        return path;
    }

    private static IResourceHandler NotFound() {
        return ResourceHandler.ForErrorMessage(NotFoundMessage, HttpStatusCode.NotFound);
    }

}
