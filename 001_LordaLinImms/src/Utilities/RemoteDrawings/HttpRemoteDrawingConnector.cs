/*
 * Downloads a drawing over HTTP GET with a bearer token and returns the body as an in-memory
 * stream, or a failure code. The address is first checked by RemoteDrawingUriPolicy against the
 * configured allowed hosts. CanHandle and DownloadAsync use the same check, and DownloadAsync
 * sends the URI that the policy returns rather than the one it was given.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;

namespace LordaLin.Imms.Utilities.RemoteDrawings;

public sealed class HttpRemoteDrawingConnector : IRemoteDrawingConnector
{
    /// <summary>
    /// Instances built without a client share this one. It does not follow redirects, so a 3xx
    /// reply reaches the status checks in DownloadAsync instead of being followed.
    /// </summary>
    private static readonly HttpClient DefaultClient = new(new HttpClientHandler { AllowAutoRedirect = false });
    private readonly HttpClient client;

    public HttpRemoteDrawingConnector(
        RemoteDrawingProviderConfiguration configuration,
        HttpClient? client = null)
    {
        this.client = client ?? DefaultClient;
        Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
    }

    public RemoteDrawingProviderConfiguration Configuration { get; }
    /// <summary>
    /// A null URI gives false instead of throwing.
    /// </summary>
    public bool CanHandle(Uri uri) =>
        uri != null && RemoteDrawingUriPolicy.TryCreate(uri.ToString(), Configuration.AllowedHosts).IsSuccess;
    public async Task<RemoteDrawingConnectorDownloadResult> DownloadAsync(
        Uri uri,
        RemoteDrawingToken token,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(uri);
        ArgumentNullException.ThrowIfNull(token);
        var pinnedUri = RemoteDrawingUriPolicy.TryCreate(uri.ToString(), Configuration.AllowedHosts);
        if (!pinnedUri.IsSuccess)
            return RemoteDrawingConnectorDownloadResult.Failure(pinnedUri.ErrorCode);
        using var request = new HttpRequestMessage(HttpMethod.Get, pinnedUri.Uri!);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);
        // ResponseHeadersRead returns as soon as the headers arrive, so the status and the
        // declared length are checked before any of the body is read.
        using var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false);
        // 401 and 403 are reported as AuthorizationFailed, apart from other failures, so callers
        // can tell them apart.
        if (response.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
        {
            response.Content.Dispose();
            return RemoteDrawingConnectorDownloadResult.Failure(
                RemoteDrawingErrorCode.AuthorizationFailed,
                statusCode: response.StatusCode);
        }

        // Redirects and every other non-2xx status become DownloadFailed, with the status code
        // attached.
        if ((int)response.StatusCode is >= 300 and < 400 || !response.IsSuccessStatusCode)
        {
            response.Content.Dispose();
            return RemoteDrawingConnectorDownloadResult.Failure(
                RemoteDrawingErrorCode.DownloadFailed,
                statusCode: response.StatusCode);
        }

        // The limit is 10 * 1024 * 1024 = 10,485,760 bytes. When Content-Length is missing the
        // comparison is false, so a body of unknown size is bounded only by the counting loop
        // below.
        if (response.Content.Headers.ContentLength > 10 * 1024 * 1024L)
        {
            return RemoteDrawingConnectorDownloadResult.Failure(
                RemoteDrawingErrorCode.DownloadFailed,
                statusCode: response.StatusCode);
        }

        await using var content = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
        var stream = new MemoryStream();
        var buffer = new byte[81920];
        var copied = 0L;
        int read;
        // Each pass reads at most 81,920 bytes. For a body of 10,485,761 bytes, the read that
        // takes copied past the limit fails the download and discards the partial copy.
        while ((read = await content.ReadAsync(buffer, ct).ConfigureAwait(false)) > 0)
        {
            copied += read;
            if (copied > 10 * 1024 * 1024L)
            {
                await stream.DisposeAsync().ConfigureAwait(false);
                return RemoteDrawingConnectorDownloadResult.Failure(
                    RemoteDrawingErrorCode.DownloadFailed,
                    statusCode: response.StatusCode);
            }
            await stream.WriteAsync(buffer.AsMemory(0, read), ct).ConfigureAwait(false);
        }

        // Rewinds so the caller reads from the start. The returned stream belongs to the caller.
        stream.Position = 0;
        return RemoteDrawingConnectorDownloadResult.Success(stream);
    }


}
