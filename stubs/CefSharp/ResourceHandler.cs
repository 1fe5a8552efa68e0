// Stand-in for CefSharp's ResourceHandler: a response (status, MIME type, body stream) for a custom-scheme request.
using System.IO;
using System.Net;
using System.Text;

namespace CefSharp;

public class ResourceHandler : IResourceHandler
{
    private static readonly Dictionary<string, string> MimeTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        [".html"] = "text/html", [".htm"] = "text/html", [".js"] = "text/javascript", [".mjs"] = "text/javascript",
        [".css"] = "text/css", [".json"] = "application/json", [".wasm"] = "application/wasm", [".pdf"] = "application/pdf",
        [".png"] = "image/png", [".jpg"] = "image/jpeg", [".jpeg"] = "image/jpeg", [".gif"] = "image/gif",
        [".svg"] = "image/svg+xml", [".ico"] = "image/x-icon", [".woff"] = "font/woff", [".woff2"] = "font/woff2",
        [".ttf"] = "font/ttf", [".txt"] = "text/plain", [".xml"] = "text/xml",
    };

    public ResourceHandler(string mimeType, Stream stream, bool autoDisposeStream = false)
    {
        MimeType = mimeType;
        Stream = stream;
        AutoDisposeStream = autoDisposeStream;
    }

    public string MimeType { get; }

    public Stream Stream { get; }

    public bool AutoDisposeStream { get; }

    public HttpStatusCode StatusCode { get; set; } = HttpStatusCode.OK;

    public static string GetMimeType(string extension)
    {
        if (!extension.StartsWith('.'))
            extension = "." + extension;
        return MimeTypes.TryGetValue(extension, out var mime) ? mime : "application/octet-stream";
    }

    public static IResourceHandler FromFilePath(string fileName, string? mimeType = null, bool autoDisposeStream = false)
        => new ResourceHandler(mimeType ?? GetMimeType(Path.GetExtension(fileName)), File.OpenRead(fileName), autoDisposeStream);

    public static IResourceHandler ForErrorMessage(string error, HttpStatusCode statusCode)
        => new ResourceHandler("text/html", new MemoryStream(Encoding.UTF8.GetBytes(error)), true) { StatusCode = statusCode };

    public void Dispose()
    {
        if (AutoDisposeStream)
            Stream.Dispose();
    }
}
