using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace LordaLin.Imms.Client;

/// <summary>
/// Exception thrown when the server returns an unsuccessful HTTP response.
/// </summary>
public sealed class HttpStatusCodeException : HttpRequestException
{
    /// <summary>
    /// Holds the extracted user message or the raw body, and is null when that text is empty or
    /// whitespace.
    /// </summary>
    public string Content { get; }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="code">Status code.</param>
    public HttpStatusCodeException(HttpStatusCode code)
        : this(code, code.ToString())
    {
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="code">Status code.</param>
    /// <param name="message">Message that describes the exception.</param>
    /// <param name="content">Content, if any, that provides further details.</param>
    public HttpStatusCodeException(HttpStatusCode code, string message, string? content = null)
        : base(FormatMessage(code, message, content), null, code)
    {
        Content = !string.IsNullOrWhiteSpace(content) ? content : null;
    }

    /// <summary>
    /// Given an HTTP response, create an HttpStatusCodeException instance.
    /// </summary>
    /// <param name="response">Response.</param>
    /// <param name="ct">Cancellation.</param>
    /// <returns></returns>
    /// <exception cref="ArgumentNullException"><paramref name="response"/> is null.</exception>
    public static async Task<HttpStatusCodeException> CreateFromAsync(HttpResponseMessage response, CancellationToken ct = default)
    {
        if (response == null)
            throw new ArgumentNullException(nameof(response));

        // This gives text such as "Not Found -- GET /api/asset". The status name stands in when
        // the reason phrase is blank.
        var message = new StringBuilder()
            .Append(!string.IsNullOrWhiteSpace(response.ReasonPhrase) ? response.ReasonPhrase : response.StatusCode.ToString())
            .Append(" -- ")
            .Append(response.RequestMessage!.Method)
            .Append(' ')
            .Append(response.RequestMessage.RequestUri)
            .ToString();

        string? content = null;

        try
        {
            // Only a body made of a single flat object is parsed; a nested closing brace fails the
            // pattern and keeps the raw text. A parsed object without a user message leaves
            // content null.
            content = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);

            // is the content a JSON object?
            if (!string.IsNullOrWhiteSpace(content) && Regex.IsMatch(content, @"^\s*{[^}]+}\s*$"))
                content = JsonSerializer.Deserialize<ResourceError>(content)?.UserMessage;
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // Only the caller's own cancellation propagates. A read or parse failure keeps
            // whatever content was set before the failure.
            throw;
        }
        catch
        {
            // other exceptions are just ignored...
        }

        return new HttpStatusCodeException(response.StatusCode, message, content);
    }

    /// <summary>
    /// Create a message for an exception.
    /// </summary>
    /// <param name="code">Status code.</param>
    /// <param name="message">Error message.</param>
    /// <param name="content">Content.</param>
    /// <returns></returns>
    private static string FormatMessage(HttpStatusCode code, string message, string? content = null)
    {
        // Long content is cut: a 300-character body becomes its first 255 characters followed by "
        // ...".
        if (!string.IsNullOrWhiteSpace(content))
            return $"{(int)code} {message} -- {(content.Length < 256 ? content : content.Substring(0, 255) + " ...")}";
        else
            return $"{(int)code} {message}";
    }
}
