/*
 * Writes a text trace of each request and response to a log callback, with detail set by an
 * ordered log level. It writes a summary line, then headers, body sizes and text bodies as the
 * level rises. The log levels are compared by order, so every check means "at or above". The
 * response is handed back unchanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Client;

internal sealed class HttpLoggingHandler : DelegatingHandler
{
    private long requestId;
    private readonly Action<string> log;
    private readonly HttpLogLevel logLevel;

    internal HttpLoggingHandler(HttpMessageHandler innerHandler, Action<string> log, HttpLogLevel logLevel)
        : base(innerHandler)
    {
        // A null callback becomes a no-op, so later calls never need a null check.
        this.log = log ?? (static it => { });
        this.logLevel = logLevel;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        // With logging off, no id is taken and nothing is timed or buffered.
        if (logLevel == HttpLogLevel.None)
            return await base.SendAsync(request, ct);

        // Interlocked gives each concurrent send its own id, starting at 1, which tags every line
        // of that exchange.
        var id = Interlocked.Increment(ref requestId);

        var requestInfo = new StringBuilder();
        requestInfo.Append($"[#{id}] --> {request.Method} {request.RequestUri} {request.RequestUri!.Scheme.ToUpper()}/{request.Version}");
        if (request.Content?.Headers.ContentLength.HasValue == true)
        {
            requestInfo.Append($" ({request.Content.Headers.ContentLength}-byte body)");
        }
        log(requestInfo.ToString());

        if (logLevel >= HttpLogLevel.Headers)
        {
            LogHeaders(id, request.Headers);
            if (request.Content != null)
            {
                LogHeaders(id, request.Content.Headers);
                if (logLevel >= HttpLogLevel.BodyHeaders)
                    await LogBody(id, request.Content);
            }
            log($"[#{id}] --> END {request.Method}");
        }

        var stopwatch = Stopwatch.StartNew();
        var response = await base.SendAsync(request, ct);

        // On a 409 Conflict the request body is written even below BodyContent, since overrideCheck
        // skips the level check in LogBody.
        if (response.StatusCode == System.Net.HttpStatusCode.Conflict && logLevel < HttpLogLevel.BodyContent && request.Content != null)
            await LogBody(id, request.Content, true);

        // The stopwatch is still running while the response body is buffered, so at BodyHeaders
        // and above the elapsed time includes the download. Buffering also lets LogBody read
        // content that the caller reads again.
        if (logLevel >= HttpLogLevel.BodyHeaders)
            await response.Content.LoadIntoBufferAsync();

        stopwatch.Stop();

        requestInfo.Clear();
        requestInfo.Append($"[#{id}] <-- {(int)response.StatusCode}");
        // When the reason phrase is blank, the enum name is used instead: a 404 without a phrase
        // shows "404 NotFound".
        requestInfo.Append(!string.IsNullOrWhiteSpace(response.ReasonPhrase) ? $" {response.ReasonPhrase}" : $" {response.StatusCode}");
        requestInfo.Append($" {response.RequestMessage!.RequestUri} [{stopwatch.ElapsedMilliseconds}ms]");
        if (response.Content.Headers.ContentLength.HasValue)
        {
            requestInfo.Append($" ({response.Content.Headers.ContentLength}-byte body)");
        }
        log(requestInfo.ToString());

        if (logLevel >= HttpLogLevel.Headers)
        {
            LogHeaders(id, response.Headers);
            LogHeaders(id, response.Content.Headers);
            if (logLevel >= HttpLogLevel.BodyHeaders)
                await LogBody(id, response.Content);
            log($"[#{id}] <-- END {request.RequestUri.Scheme.ToUpper()}/{request.Version}");
        }

        return response;
    }

    private static readonly HashSet<string> SensitiveHeaders = new(StringComparer.OrdinalIgnoreCase)
    {
        "Authorization", "Proxy-Authorization", "Cookie", "Set-Cookie"
    };

    private void LogHeaders(long id, System.Net.Http.Headers.HttpHeaders headers)
    {
        foreach (var header in headers)
        {
            // Matching ignores case, so "cookie" is also redacted. A header with several values is
            // joined with ", ".
            var value = SensitiveHeaders.Contains(header.Key) ? "<redacted>" : string.Join(", ", header.Value);
            log($"[#{id}] {header.Key}: {value}");
        }
    }

    /// <summary>
    /// These entries are matched as substrings of Content-Type, so "application/problem+json;
    /// charset=utf-8" counts as text through "json".
    /// </summary>
    private static readonly string[] TextContentTypes = { "html", "text", "xml", "json", "txt", "x-www-form-urlencoded" };
    /// <summary>
    /// Writes the stream length when Content-Length is missing and the stream can report it; text bodies are written only
    /// at BodyContent or with overrideCheck.
    /// </summary>
    private async Task LogBody(long id, HttpContent content, bool overrideCheck = false)
    {
        var stream = await content.ReadAsStreamAsync();

        // A length is written only when no Content-Length header exists and the stream can seek.
        if (!content.Headers.ContentLength.HasValue && stream.CanSeek)
        {
            log($"[#{id}] Content-Length: {stream.Length}");
        }

        if (!overrideCheck &&
            logLevel < HttpLogLevel.BodyContent)
        {
            return;
        }

        // Non-text bodies, such as image/png without StringContent, are never written, even at
        // BodyContent.
        if (content is StringContent ||
            content.Headers.TryGetValues("Content-Type", out var types) &&
            types.Any(it => TextContentTypes.Any(type => it.Contains(type, System.StringComparison.OrdinalIgnoreCase))))
        {
            var body = await content.ReadAsStringAsync();
            // An empty or whitespace-only body writes nothing, not even the blank separator line.
            if (!string.IsNullOrWhiteSpace(body))
            {
                log($"[#{id}]");
                log($"[#{id}] {body}");
            }
        }
    }
}
