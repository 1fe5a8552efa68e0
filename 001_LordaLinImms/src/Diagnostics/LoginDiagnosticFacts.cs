using System.Net.Http;
using System.Net.Sockets;

namespace LordaLin.Imms.Diagnostics;

/// <summary>
/// Small pure helpers that describe sign-in failures without exposing private data.
/// </summary>
public static class LoginDiagnosticFacts
{
    /// <summary>Renders the scheme, host, and effective port with no path or query string.</summary>
    public static string GetServer(Uri uri) =>
        uri is null ? "unknown" : $"{uri.Scheme}://{uri.Host}:{uri.Port}";

    /// <summary>Walks the exception chain without reflecting over arbitrary properties, which
    /// could otherwise accidentally include a request body, bearer token, or private data.</summary>
    public static string GetFailure(Exception exception)
    {
        // Stops after eight links so a deep or cyclic inner-exception chain cannot grow the text
        // without bound.
        var parts = new List<string>();
        for (var current = exception; current is not null && parts.Count < 8; current = current.InnerException)
        {
            // Do not print arbitrary exception messages.  They can contain URLs, usernames,
            // bearer tokens or callback data.  Type and infrastructure codes are sufficient
            // to distinguish a timeout from a refused/unreachable authentication server.
            var part = $"{current.GetType().Name}(HResult=0x{current.HResult:X8})";
            // Status code is null when no response arrived, so "none" marks a transport failure
            // rather than an HTTP error.
            if (current is HttpRequestException httpRequestException)
                part += $" HTTP={httpRequestException.StatusCode?.ToString() ?? "none"} requestError={httpRequestException.HttpRequestError}";
            if (current is SocketException socketException)
                part += $" socket={socketException.SocketErrorCode} native={socketException.NativeErrorCode}";
            parts.Add(part);
        }
        // Outermost exception comes first, e.g. "HttpRequestException(...) ->
        // SocketException(...)".
        return string.Join(" -> ", parts);
    }
}
