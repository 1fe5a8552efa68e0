/*
 * Retries an HTTP send with exponential backoff. Each pass of the loop builds a fresh request from
 * the factory, runs the executor and asks ShouldRetry whether the failed response or the thrown
 * exception deserves another try. A response that will be retried is disposed before the wait.
 * ShouldRetry allows a retry only when all of these hold: the method is allowed, the content is
 * replayable, the status code or exception type counts as recoverable, and attempts remain.
 * Truncated JSON errors are retried only for GET, HEAD, or POSTs to a short list of resource
 * paths.
 */
using System.Collections.Immutable;
using System.ComponentModel;
using System.Net;
using System.Text.Json;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Client;

public sealed class HttpRetryPolicy : HttpRequestExecutionPolicy
{
    private readonly ILogger logger = Logging.GetLogger<HttpRetryPolicy>();

    /// <summary>
    /// Total number of tries, including the first; both setters clamp to at least 1, so setting
    /// MaxAttempts to 0 still makes one attempt.
    /// </summary>
    private int maxAttempts = 5;

    /// <summary>
    /// Base backoff in milliseconds, doubled for each later attempt.
    /// </summary>
    private int retryDelay = 1000;

    public int MaxAttempts
    {
        get => maxAttempts;
        set => maxAttempts = Math.Max(1, value);
    }

    public int RetryDelay
    {
        get => retryDelay;
        set => retryDelay = Math.Max(1, value);
    }

    /// <summary>
    /// An empty set makes every method eligible; a non-empty set limits retries to the methods it
    /// contains.
    /// </summary>
    public IImmutableSet<HttpMethod> RetryableHttpMethods { get; set; } = ImmutableHashSet<HttpMethod>.Empty;

    public static readonly HttpRequestExecutionPolicy Default = new HttpRetryPolicy();

    public override async Task<T> SendAsync<T>(Func<HttpRequestMessage> requestFactory,
        Func<HttpRequestMessage, CancellationToken, Task<T>> requestExecutor, CancellationToken ct = default)
        where T : default
    {
        var response = default(T);
        var attempt = 0;
        while (attempt < MaxAttempts)
        {
            var request = requestFactory();
            try
            {
                response = await requestExecutor(request, ct);
                // Results that are not an HttpResponseMessage are returned without any retry
                // check.
                if (response is not HttpResponseMessage httpResponse ||
                    !ShouldRetry(request, httpResponse, null, attempt))
                    return response;
                httpResponse.Dispose();
            }
            catch (Exception e) when (!ct.IsCancellationRequested && ShouldRetry(request, null, e, attempt))
            {
                // The filter lets the exception propagate when the token is cancelled or when
                // ShouldRetry declines, which includes the last attempt; caught exceptions are
                // reported and the loop moves on to the wait.
                ExceptionHandler.OnIgnoredException(e);
            }

            // Example with the defaults: the waits after attempts 0 to 3 are 1000, 2000, 4000 and
            // 8000 ms; attempt 4 is the fifth and last, because ShouldRetry then finds 4 + 1 < 5
            // false.
            var delay = (int)(Math.Pow(2.0, attempt) * retryDelay);
            logger.LogInformation("{Method} {RequestUri} -- Retry #{Attempt} of {MaxAttempts} in {Delay}ms ...",
                request.Method, request.RequestUri, attempt + 1, MaxAttempts, delay);
            // Cancelling the token during the wait ends the loop with a cancellation exception.
            await Task.Delay(delay, ct);
            attempt++;
        }

        return response;
    }

    private bool ShouldRetry(HttpRequestMessage request, HttpResponseMessage? response,
        Exception? e, int attempt)
    {
        // Checks run in this order: the method set, replayable content, the response status, the
        // exception kind, and then the remaining attempts.
        if (RetryableHttpMethods.Count > 0 && !RetryableHttpMethods.Contains(request.Method))
            return false;

        if (HttpRetryContentClassifier.HasNonReplayableContent(request.Content))
            return false;

        if (response is not null)
            if (response.IsSuccessStatusCode || !IsRecoverable(response.StatusCode))
                return false;

        if (e is not null)
            if (!IsRecoverable(request, e))
                return false;

        return attempt + 1 < MaxAttempts;
    }

    private static bool IsRecoverable(HttpStatusCode code)
    {
        // Only 408, 502, 503 and 504 are retried; any other non-success status is returned to the
        // caller as is.
        return code switch
        {
            HttpStatusCode.RequestTimeout => true,
            HttpStatusCode.BadGateway => true,
            HttpStatusCode.ServiceUnavailable => true,
            HttpStatusCode.GatewayTimeout => true,
            _ => false
        };
    }

    private static bool IsRecoverable(HttpRequestMessage request, Exception e)
    {
        // A direct IOException is retried at once; otherwise the exception's cause is translated
        // and judged by its type, and an HttpStatusCodeException reuses the status-code rule.
        return
            e is IOException
            || e.GetExceptionCause().TranslateException() is { } exception &&
            (exception switch
            {
                HttpStatusCodeException { StatusCode: { } httpStatusCode } => IsRecoverable(httpStatusCode),
                HttpRequestException => true,
                IOException => true,
                WebException => true,
                System.Net.Sockets.SocketException => true,
                UploadFileFailedException => true,
                JsonException jsonException when IsTruncatedJsonPayload(jsonException) => IsTruncatedJsonRetrySafeRequest(request),
                Win32Exception win32 when win32.IsRecoverable() => true,
                _ => false
            });
    }

    /// <summary>
    /// Classifies a JsonException as a truncated payload purely by its message text, matching any
    /// of three phrases while ignoring case.
    /// </summary>
    internal static bool IsTruncatedJsonPayload(JsonException exception)
    {
        return exception.Message.Contains("reached end of data", StringComparison.OrdinalIgnoreCase)
            || exception.Message.Contains("Expected end of string", StringComparison.OrdinalIgnoreCase)
            || exception.Message.Contains("Truncated JSON payload", StringComparison.OrdinalIgnoreCase);
    }

    private static readonly string[] TruncatedJsonRetryablePostPaths =
    [
        "User/SR/openWork",
        "User/WT/openWork"
    ];

    /// <summary>
    /// Truncated JSON is retried for GET and HEAD, never for methods other than POST, and for POST
    /// only when the resource path equals a listed entry, ignoring case.
    /// </summary>
    private static bool IsTruncatedJsonRetrySafeRequest(HttpRequestMessage request)
    {
        if (request is null)
        {
            return false;
        }

        if (request.Method == HttpMethod.Get || request.Method == HttpMethod.Head)
        {
            return true;
        }

        if (request.Method != HttpMethod.Post)
        {
            return false;
        }

        var resourcePath = GetRequestResourcePath(request.RequestUri);
        foreach (var whitelistedPath in TruncatedJsonRetryablePostPaths)
        {
            if (string.Equals(resourcePath, whitelistedPath, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    private static string? GetRequestResourcePath(Uri? requestUri)
    {
        var path = GetRequestPath(requestUri);
        if (string.IsNullOrEmpty(path))
        {
            return path;
        }

        var resourceIndex = path.IndexOf("/resources/", StringComparison.OrdinalIgnoreCase);
        if (resourceIndex >= 0)
        {
            return path.Substring(resourceIndex + "/resources/".Length);
        }

        var trimmedPath = path.TrimStart('/');
        if (trimmedPath.StartsWith("resources/", StringComparison.OrdinalIgnoreCase))
        {
            return trimmedPath.Substring("resources/".Length);
        }

        return trimmedPath;
    }

    /// <summary>
    /// An absolute URI gives its AbsolutePath, which leaves out the query; a relative URI gives its
    /// OriginalString cut at the first question mark.
    /// </summary>
    private static string? GetRequestPath(Uri? requestUri)
    {
        if (requestUri == null)
        {
            return null;
        }

        if (requestUri.IsAbsoluteUri)
        {
            return requestUri.AbsolutePath;
        }

        var uriString = requestUri.OriginalString;
        var queryIndex = uriString.IndexOf('?', StringComparison.Ordinal);
        return queryIndex >= 0 ? uriString[..queryIndex] : uriString;
    }
}
