/*
 * Retries outgoing HTTP requests by snapshotting them into a replayable form and letting a retry
 * policy send a fresh copy on each attempt. Requests with stream-backed content, including such
 * content nested in multipart content, skip the retry path and are sent once. Bodies with an
 * unknown length, or one over MaxBufferedContentBytes, are also sent once. For every other
 * request, BufferedHttpRequest reads the body bytes and headers once. CreateRequest then rebuilds
 * an independent HttpRequestMessage for each attempt that RetryPolicy makes.
 */
using System.Buffers;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http.Headers;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Client;

public sealed class HttpRetryHandler(HttpMessageHandler innerHandler) : DelegatingHandler(innerHandler)
{
    /// <summary>
    /// Defaults to the shared HttpRetryPolicy.Default instance; assigning another policy affects
    /// only this handler, while changing that instance's properties affects every user of it.
    /// </summary>
    public HttpRequestExecutionPolicy RetryPolicy { get; set; } = HttpRetryPolicy.Default;
    /// <summary>
    /// Upper bound, in bytes, for request bodies that get buffered for retries; 262_144 is 256 KiB.
    /// </summary>
    public int MaxBufferedContentBytes { get; set; } = 262_144;

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(request);

        // Stream-backed content is never buffered and goes out once through the inner handler, so
        // the retry policy never sees it.
        if (HttpRetryContentClassifier.HasNonReplayableContent(request.Content))
            return await base.SendAsync(request, ct);

        if (!ShouldBuffer(request.Content))
            return await base.SendAsync(request, ct);

        // Reads the whole body into memory before the first attempt; every attempt then gets a
        // message rebuilt from these bytes and the copied headers.
        var buffer = await BufferedHttpRequest.CreateAsync(request, ct);
        // The factory gives the policy a new HttpRequestMessage per attempt and the executor sends
        // it down the inner handler; the caller's request object itself is not sent on this path.
        return await RetryPolicy.SendAsync(
            () => buffer.CreateRequest(),
            (request, cancellationToken) => base.SendAsync(request, cancellationToken),
            ct);
    }

    /// <summary>
    /// Null content counts as bufferable, so requests without a body still get retries. Example
    /// with the default limit: ContentLength 1000 passes, 300000 fails, and a null length fails the
    /// pattern, so that body is sent once.
    /// </summary>
    private bool ShouldBuffer(HttpContent? content)
    {
        if (content is null)
            return true;

        var contentLength = content.Headers.ContentLength;
        return contentLength is >= 0
               and <= int.MaxValue
               && contentLength <= MaxBufferedContentBytes;
    }
}

internal static class HttpRetryContentClassifier
{
    /// <summary>
    /// Recurses through multipart parts: a multipart body with one StreamContent part among string
    /// parts counts as non-replayable, while null and all other content types count as replayable.
    /// </summary>
    public static bool HasNonReplayableContent(HttpContent? content)
    {
        return content switch
        {
            null => false,
            StreamContent => true,
            SynchronousStreamContent => true,
            MultipartContent multipartContent => HasNonReplayableContent(multipartContent),
            _ => false
        };
    }

    private static bool HasNonReplayableContent(MultipartContent content)
    {
        foreach (var inner in content)
        {
            if (HasNonReplayableContent(inner))
                return true;
        }

        return false;
    }
}

/// <summary>
/// Immutable snapshot of a request's method, URI, version, version policy, headers and body, from
/// which CreateRequest builds independent copies.
/// </summary>
internal sealed class BufferedHttpRequest
{
    private readonly HttpMethod method;
    private readonly Uri requestUri;
    private readonly Version version;
    private readonly HttpVersionPolicy versionPolicy;
    /// <summary>
    /// CreateAsync always fills this, as an empty array when there are no headers; contentBytes and
    /// contentHeaders stay null together when the request has no body.
    /// </summary>
    private readonly (string name, string[] values)[]? headers;
    private readonly byte[]? contentBytes;
    private readonly (string name, string[] values)[]? contentHeaders;

    private BufferedHttpRequest(HttpMethod method,
        Uri requestUri,
        Version version,
        HttpVersionPolicy versionPolicy,
        (string name, string[] values)[]? headers,
        byte[]? contentBytes,
        (string name, string[] values)[]? contentHeaders)
    {
        this.method = method ?? throw new ArgumentNullException(nameof(method));
        this.requestUri = requestUri ?? throw new ArgumentNullException(nameof(requestUri));
        this.version = version ?? throw new ArgumentNullException(nameof(version));
        this.versionPolicy = versionPolicy;
        this.headers = headers;
        this.contentBytes = contentBytes;
        this.contentHeaders = contentHeaders;
    }

    /// <summary>
    /// A request whose RequestUri is null gets past the null-forgiving operator and then fails in
    /// the constructor with ArgumentNullException.
    /// </summary>
    public static async Task<BufferedHttpRequest> CreateAsync(HttpRequestMessage request, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(request);

        var headers = CopyHeaders(request.Headers);
        if (request.Content is null)
            return new BufferedHttpRequest(
                request.Method,
                request.RequestUri!,
                request.Version,
                request.VersionPolicy,
                headers,
                null,
                null);

        var contentBytes = await request.Content.ReadAsByteArrayAsync(ct);
        var contentHeaders = CopyHeaders(request.Content.Headers);
        return new BufferedHttpRequest(
            request.Method,
            request.RequestUri!,
            request.Version,
            request.VersionPolicy,
            headers,
            contentBytes,
            contentHeaders);
    }

    /// <summary>
    /// Collects headers into a pooled scratch array that doubles when full, then copies them into
    /// an exactly sized array. Example: if the pool hands out 8 slots, the ninth header rents 16,
    /// copies the 8 entries over and returns the old array cleared, so its references do not stay
    /// in the pool.
    /// </summary>
    private static (string name, string[] values)[]? CopyHeaders(HttpHeaders? source)
    {
        if (source is null)
            return null;

        (string name, string[] values)[]? rented = null;
        var count = 0;

        foreach (var header in source)
        {
            rented ??= ArrayPool<(string name, string[] values)>.Shared.Rent(8);
            if (count == rented.Length)
            {
                var larger = ArrayPool<(string name, string[] values)>.Shared.Rent(count * 2);
                Array.Copy(rented, larger, count);
                ArrayPool<(string name, string[] values)>.Shared.Return(rented, true);
                rented = larger;
            }

            rented[count++] = (header.Key, ToArrayFast(header.Value));
        }

        if (count == 0)
            return [];

        // Why: Right-size immutable entries; avoids List<(string,string[])> underutilization
        var values = new (string name, string[] values)[count];
        Array.Copy(rented!, values, count);
        ArrayPool<(string name, string[] values)>.Shared.Return(rented!, true);
        return values;
    }

    private static string[] ToArrayFast(IEnumerable<string>? values)
    {
        // Why: Header values are very often stored as arrays or collections, and IEnumerable materialization
        // would allocate a List and then copy into an array even when the final Headers.TryAddWithoutValidation
        // call would ultimately allocate a tight array anyway.
        if (values is null)
            return [];

        // A string[] is reused as is, so the snapshot holds that same array instead of a copy.
        if (values is string[] array)
            return array;

        // Collections with a known count are copied straight into an array of that size, without
        // touching the pool.
        if (values is ICollection<string> collection)
        {
            if (collection.Count == 0)
                return [];

            var collectionValues = new string[collection.Count];
            var collectionIndex = 0;
            foreach (var value in collection)
                collectionValues[collectionIndex++] = value;

            return collectionValues;
        }

        // Any other sequence uses the same grow-by-doubling pooled buffer as CopyHeaders.
        string[]? rented = null;
        var count = 0;
        foreach (var value in values)
        {
            rented ??= ArrayPool<string>.Shared.Rent(8);
            if (count == rented.Length)
            {
                var larger = ArrayPool<string>.Shared.Rent(count * 2);
                Array.Copy(rented, larger, count);
                ArrayPool<string>.Shared.Return(rented, true);
                rented = larger;
            }

            rented[count++] = value;
        }

        if (count == 0)
            return [];

        var results = new string[count];
        Array.Copy(rented!, results, count);
        ArrayPool<string>.Shared.Return(rented!, true);
        return results;
    }

    /// <summary>
    /// Builds a new, unsent message on every call, so each attempt owns its own request and content
    /// objects; TryAddWithoutValidation adds the stored values without parsing them.
    /// </summary>
    public HttpRequestMessage CreateRequest()
    {
        var request = new HttpRequestMessage(method, requestUri)
        {
            Version = version,
            VersionPolicy = versionPolicy
        };

        if (headers is not null)
        {
            foreach (var header in headers)
            {
                var name = header.name;
                var values = header.values;
                request.Headers.TryAddWithoutValidation(name, values);
            }
        }

        if (contentBytes is null)
            return request;

        request.Content = new ByteArrayContent(contentBytes);
        var requestContentHeaders = request.Content.Headers;
        // Sets Content-Length from the buffered byte count when the new ByteArrayContent reports
        // none, before the copied content headers are added.
        if (requestContentHeaders.ContentLength is null)
            requestContentHeaders.ContentLength = contentBytes.Length;

        if (contentHeaders is not null)
        {
            foreach (var header in contentHeaders)
            {
                var name = header.name;
                var values = header.values;
                request.Content.Headers.TryAddWithoutValidation(name, values);
            }
        }

        return request;
    }
}
