/*
 * Runs an HTTP call again when it fails in a way judged temporary, pausing longer after each
 * failure. IncrementalBackoffAsync calls the caller's factory in a loop, and ShouldRetry decides
 * after each result or exception whether to go on. The two IsRecoverable overloads classify status
 * codes and exceptions. One instance keeps its MaxAttempts and RetryDelay limits for all of its
 * calls.
 */
using System.ComponentModel;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions.Helpers;

public sealed class HttpRetryHelper
{
    private readonly ILogger logger = Logging.GetLogger<HttpRetryHelper>();

    private int maxAttempts = 3;
    private int retryDelay = 1000;

    /// <summary>
    /// Created on first use, and shared: changing the limits on Default changes them for every
    /// caller of Default.
    /// </summary>
    private static readonly Lazy<HttpRetryHelper> DefaultBackoff = new(() => new());

    public static HttpRetryHelper Default => DefaultBackoff.Value;

    public int MaxAttempts
    {
        get => maxAttempts;
        // Values below 1 become 1, so the factory always runs at least once; a value of 1 means no
        // retry.
        set => maxAttempts = Math.Max(1, value);
    }

    public int RetryDelay
    {
        get => retryDelay;
        set => retryDelay = Math.Max(1, value);
    }

    public async Task<HttpResult<T>?> IncrementalBackoffAsync<T>(
        Func<Task<HttpResult<T>>> factory,
        CancellationToken ct
    )
    {
        HttpResult<T>? result = null;
        var attempt = 1;

        while (attempt <= maxAttempts)
        {
            try
            {
                result = await factory();
                // On the last attempt ShouldRetry returns false, so that result goes back to the
                // caller whatever its status.
                if (!ShouldRetry(result, null, attempt))
                {
                    return result;
                }
            }
            catch (Exception e) when (!ct.IsCancellationRequested && ShouldRetry(result, e, attempt))
            {
                // Reached only when the token is not cancelled and the exception is recoverable
                // before the last attempt; otherwise the filter lets the exception propagate
                // unchanged.
                if (e is UploadFileFailedException)
                {
                    // Must never suppress.
                    throw;
                }

                ExceptionHandler.OnIgnoredException(e);
            }

            // The pause grows linearly. With the default 1000 ms unit, the pauses are 1000 and
            // then 2000 ms.
            var delay = attempt * retryDelay;
            logger.LogInformation(
                "Retry #{Attempt} of {MaxAttempts} in {Delay}ms ...",
                attempt,
                maxAttempts,
                delay
            );
            // Cancellation during the pause throws out of the loop instead of returning a result.
            await Task.Delay(delay, ct);

            attempt++;
        }

        return result;
    }

    public static bool IsRecoverable(HttpStatusCode code) =>
        code switch
        {
            HttpStatusCode.RequestTimeout
            or HttpStatusCode.BadGateway
            or HttpStatusCode.ServiceUnavailable
            or HttpStatusCode.GatewayTimeout => true,
            _ => false,
        };

    /// <summary>
    /// Returns true if a retry should happen, false to return the result to the caller.
    /// </summary>
    private bool ShouldRetry<T>(HttpResult<T>? result, Exception? e, int attempt)
    {
        // Checks run in this order: success, then a non-recoverable status, then a non-recoverable
        // exception, and only then the attempt count. With 3 attempts, a 503 on attempt 2 retries,
        // while a 404 returns at once.
        if (result is not null && result.StatusCode is >= (HttpStatusCode)200 and <= (HttpStatusCode)299)
        {
            return false;
        }

        if (result is not null && !IsRecoverable(result.StatusCode))
        {
            return false;
        }

        if (e is not null && !IsRecoverable(e))
        {
            return false;
        }

        return attempt < maxAttempts;
    }

    /// <summary>
    /// Translates the unwrapped cause first. A translated status code is judged by the same four
    /// codes as the status overload, and transport-level failures count as recoverable.
    /// </summary>
    private static bool IsRecoverable(Exception e) =>
        ExceptionTranslator.TranslateException(e.GetExceptionCause()) switch
        {
            HttpStatusCodeException { StatusCode: { } code } => IsRecoverable(code),
            HttpRequestException => true,
            IOException => true,
            WebException => true,
            SocketException => true,
            Win32Exception { } w32 when w32.IsRecoverable() => true,
            _ => false,
        };
}
