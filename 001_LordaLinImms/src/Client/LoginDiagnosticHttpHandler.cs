/*
 * Wraps an inner HTTP handler and logs metadata only for requests whose path ends in one of three
 * login-related suffixes; all other requests pass straight through with no logging or timing. Each
 * matched request gets a numeric id that ties together its request line and either a response line
 * or a failure warning. Elapsed time is measured from just before the request is logged until the
 * response arrives or the send throws.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Diagnostics;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Client;

/// <summary>
/// Records only metadata for the three requests involved in login discovery.
/// Request bodies and credentials are not read or stored; only the presence of authorization and cookie headers is noted.
/// </summary>
public sealed class LoginDiagnosticHttpHandler(HttpMessageHandler innerHandler) : DelegatingHandler(innerHandler) {
    /// <summary>
    /// Static, so one counter is shared by every handler instance; Interlocked.Increment keeps ids
    /// unique under concurrent sends, and the first id is 1.
    /// </summary>
    private static long nextRequestId;
    private readonly ILogger logger = Logging.GetLogger<LoginDiagnosticHttpHandler>();

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct) {
        var endpoint = GetEndpoint(request.RequestUri);
        // Unmatched requests use no id, so ids stay consecutive across logged login requests only.
        if (endpoint is null) return await base.SendAsync(request, ct);

        var id = Interlocked.Increment(ref nextRequestId);
        var timer = Stopwatch.StartNew();
        // Logged before sending, so a request that hangs still leaves a record; headers are
        // reduced to presence booleans.
        logger.LogInformation(LoginDiagnosticLog.DetailEvent,
            "HTTP request #{Id}: server={Server} endpoint={Endpoint} method={Method} authorizationPresent={Authorization} cookieHeaderPresent={Cookie}",
            id,
            LoginDiagnosticFacts.GetServer(request.RequestUri),
            endpoint,
            request.Method,
            request.Headers.Authorization != null,
            request.Headers.Contains("Cookie"));

        try {
            var response = await base.SendAsync(request, ct);
            // Redirected is true when the response's request message carries a different URI than
            // the one sent, as when the inner handler followed a redirect; content length may be
            // null when the server sent none.
            logger.LogInformation(LoginDiagnosticLog.DetailEvent,
                "HTTP response #{Id}: status={Status} content={Content} bytes={Bytes} elapsedMs={Elapsed} finalServer={Server} redirected={Redirected} locationPresent={Location}",
                id,
                (int)response.StatusCode,
                GetContentKind(response.Content?.Headers.ContentType?.MediaType),
                response.Content?.Headers.ContentLength,
                timer.ElapsedMilliseconds,
                LoginDiagnosticFacts.GetServer(response.RequestMessage?.RequestUri),
                response.RequestMessage?.RequestUri != request.RequestUri,
                response.Headers.Location != null);
            return response;
        } catch (Exception ex) {
            logger.LogWarning(LoginDiagnosticLog.DetailEvent,
                "HTTP failed #{Id}: elapsedMs={Elapsed} cancellationRequested={Cancelled} failure={Failure}",
                id,
                timer.ElapsedMilliseconds,
                ct.IsCancellationRequested,
                LoginDiagnosticFacts.GetFailure(ex));
            // Rethrowing keeps the original exception and stack, so logging never changes what the
            // caller sees; cancellations are logged as warnings too.
            throw;
        }
    }

    /// <summary>
    /// Matches only the end of the path, case-insensitively, so a query string is ignored;
    /// "/api/auth/login" gives "backend-login", but a trailing slash gives null.
    /// </summary>
    private static string? GetEndpoint(Uri? uri) {
        var path = uri?.AbsolutePath;
        if (path is null) return null;
        if (path.EndsWith("/AuthenticationProvider", StringComparison.OrdinalIgnoreCase)) return "providers";
        if (path.EndsWith("/auth/login", StringComparison.OrdinalIgnoreCase)) return "backend-login";
        if (path.EndsWith("/InstanceSetting/LogonBanner", StringComparison.OrdinalIgnoreCase)) return "logon-banner";
        return null;
    }

    /// <summary>
    /// Checks run in order, so "text/html" yields "html" before the "text/" check,
    /// "application/problem+json" yields "json", and "image/png" yields "other".
    /// </summary>
    private static string GetContentKind(string? mediaType) {
        if (string.IsNullOrEmpty(mediaType)) return "missing";
        if (mediaType.Contains("json", StringComparison.OrdinalIgnoreCase)) return "json";
        if (mediaType.Contains("html", StringComparison.OrdinalIgnoreCase)) return "html";
        if (mediaType.StartsWith("text/", StringComparison.OrdinalIgnoreCase)) return "text";
        return "other";
    }
}
