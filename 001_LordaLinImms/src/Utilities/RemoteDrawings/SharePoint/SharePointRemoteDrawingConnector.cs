/*
 * Downloads a drawing from a SharePoint share link through Microsoft Graph. DownloadAsync first
 * checks the link with CanHandle. GetDriveItemAsync then turns the link into a share ID and reads
 * the drive item's download URL. DownloadFileAsync fetches that URL into a memory stream capped at
 * 10 MiB, without sending the bearer token. Redirects are never followed, and any non-2xx status,
 * bad download URL, or caught HTTP, JSON or IO error becomes a failure result; cancellation by the
 * caller still propagates.
 */
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Utilities.RemoteDrawings.SharePoint;

public sealed class SharePointRemoteDrawingConnector : IRemoteDrawingConnector
{
    private static readonly Uri GraphApiBaseUri = new("https://graph.microsoft.com/v1.0/");
    /// <summary>
    /// Redirects are turned off so that 3xx responses reach the status checks below and are
    /// reported as failures instead of being followed to another host.
    /// </summary>
    private static readonly HttpClient DefaultHttpClient = new(new HttpClientHandler
    {
        AllowAutoRedirect = false
    });
    private const string SharePointHostSuffix = ".sharepoint.com";

    private readonly HttpClient httpClient;

    public SharePointRemoteDrawingConnector(
        RemoteDrawingProviderConfiguration configuration,
        HttpClient? httpClient = null)
    {
        // The injected client is used when given; otherwise every connector built without one
        // shares this single static instance.
        this.httpClient = httpClient ?? DefaultHttpClient;
        Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
    }

    public RemoteDrawingProviderConfiguration Configuration { get; }

    public bool CanHandle(Uri? uri)
    {
        // A link must pass both the SharePoint-host test and the configured allowed-hosts policy;
        // the null-forgiving operator holds because CanRouteShareLink returns false for null.
        return CanRouteShareLink(uri) &&
               RemoteDrawingUriPolicy.TryCreate(uri!.OriginalString, Configuration.AllowedHosts).IsSuccess;
    }

    internal static bool CanRouteShareLink(Uri? uri)
    {
        // Only absolute HTTPS links on the default port with no user info are routed.
        if (uri is null
            || !uri.IsAbsoluteUri
            || uri.Scheme != Uri.UriSchemeHttps
            || !uri.IsDefaultPort
            || !string.IsNullOrEmpty(uri.UserInfo))
        {
            return false;
        }

        // Trimming a trailing dot makes a fully qualified host such as "example.sharepoint.com."
        // match. The length test rejects the bare "sharepoint.com" itself, so a subdomain is
        // required.
        string host = uri.IdnHost.TrimEnd('.');
        return host.Length > SharePointHostSuffix.Length
               && host.EndsWith(SharePointHostSuffix, StringComparison.OrdinalIgnoreCase);
    }

    public async Task<RemoteDrawingConnectorDownloadResult> DownloadAsync(
        Uri uri,
        RemoteDrawingToken token,
        CancellationToken ct = default)
    {
        // A null uri is not thrown on here; CanHandle returns false for it, giving
        // InvalidRemoteUri.
        ArgumentNullException.ThrowIfNull(token);

        if (!CanHandle(uri))
        {
            return RemoteDrawingConnectorDownloadResult.Failure(RemoteDrawingErrorCode.InvalidRemoteUri);
        }

        try
        {
            SharePointDriveItemResult driveItemResult = await GetDriveItemAsync(uri, token.AccessToken, ct);
            if (!driveItemResult.IsSuccess)
            {
                return RemoteDrawingConnectorDownloadResult.Failure(driveItemResult.ErrorCode, statusCode: driveItemResult.StatusCode);
            }

            // DriveItem is non-null whenever IsSuccess holds; a missing or null download URL fails
            // the URI check instead.
            if (!TryCreateDownloadUri(driveItemResult.DriveItem!.DownloadUrl, out Uri downloadUri))
            {
                return RemoteDrawingConnectorDownloadResult.Failure(RemoteDrawingErrorCode.DownloadFailed);
            }

            return await DownloadFileAsync(downloadUri, ct);
        }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            return RemoteDrawingConnectorDownloadResult.Failure(RemoteDrawingErrorCode.DownloadFailed);
        }
        catch (HttpRequestException exception)
        {
            return RemoteDrawingConnectorDownloadResult.Failure(RemoteDrawingErrorCode.DownloadFailed, statusCode: exception.StatusCode);
        }
        catch (JsonException)
        {
            return RemoteDrawingConnectorDownloadResult.Failure(RemoteDrawingErrorCode.DownloadFailed);
        }
        catch (IOException)
        {
            return RemoteDrawingConnectorDownloadResult.Failure(RemoteDrawingErrorCode.DownloadFailed);
        }
    }

    private async Task<SharePointDriveItemResult> GetDriveItemAsync(
        Uri shareUri,
        string accessToken,
        CancellationToken ct)
    {
        // Graph resolves share links by an ID built from the link exactly as supplied.
        string shareId = CreateShareId(shareUri.OriginalString);
        // The base URI ends in a slash, so the relative path is appended after "v1.0/" rather than
        // replacing it.
        Uri requestUri = new(GraphApiBaseUri, $"shares/{shareId}/driveItem");
        using HttpRequestMessage request = new(HttpMethod.Get, requestUri);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

        using HttpResponseMessage response = await httpClient.SendAsync(
            request,
            HttpCompletionOption.ResponseHeadersRead,
            ct);

        // 401 and 403 are reported as AuthorizationFailed so callers can tell token problems apart
        // from other errors.
        if (response.StatusCode is System.Net.HttpStatusCode.Unauthorized or System.Net.HttpStatusCode.Forbidden)
        {
            return SharePointDriveItemResult.Failure(RemoteDrawingErrorCode.AuthorizationFailed, response.StatusCode);
        }

        int statusCode = (int)response.StatusCode;
        if (statusCode >= 300 && statusCode < 400 || !response.IsSuccessStatusCode)
        {
            return SharePointDriveItemResult.Failure(RemoteDrawingErrorCode.DownloadFailed, response.StatusCode);
        }

        await using Stream content = await response.Content.ReadAsStreamAsync(ct);
        // A JsonException thrown here is caught in DownloadAsync. A literal JSON null body yields
        // a null item and a DownloadFailed result.
        SharePointDriveItem? driveItem = await JsonSerializer.DeserializeAsync<SharePointDriveItem>(content, cancellationToken: ct);
        return driveItem is null
            ? SharePointDriveItemResult.Failure(RemoteDrawingErrorCode.DownloadFailed, response.StatusCode)
            : SharePointDriveItemResult.Success(driveItem);
    }

    private async Task<RemoteDrawingConnectorDownloadResult> DownloadFileAsync(Uri downloadUri, CancellationToken ct)
    {
        using HttpRequestMessage request = new(HttpMethod.Get, downloadUri);
        using HttpResponseMessage response = await httpClient.SendAsync(
            request,
            HttpCompletionOption.ResponseHeadersRead,
            ct);

        int statusCode = (int)response.StatusCode;
        if (statusCode >= 300 && statusCode < 400 || !response.IsSuccessStatusCode)
        {
            return RemoteDrawingConnectorDownloadResult.Failure(
                RemoteDrawingErrorCode.DownloadFailed,
                statusCode: response.StatusCode);
        }

        // 10 MiB, that is 10,485,760 bytes.
        const long maximumDownloadBytes = 10L * 1024L * 1024L;
        // A missing Content-Length compares as false against the limit, so such responses rely on
        // the running count in the copy loop.
        if (response.Content.Headers.ContentLength > maximumDownloadBytes)
        {
            return RemoteDrawingConnectorDownloadResult.Failure(
                RemoteDrawingErrorCode.DownloadFailed,
                statusCode: response.StatusCode);
        }

        await using Stream content = await response.Content.ReadAsStreamAsync(ct);
        MemoryStream stream = new();
        try
        {
            byte[] buffer = new byte[81920];
            long copied = 0;
            int bytesRead;
            // Counting bytes while copying enforces the cap even when the declared length is
            // absent or understated. With the 81,920-byte buffer, the read that pushes the total
            // past 10,485,760 stops the download before that chunk is written.
            while ((bytesRead = await content.ReadAsync(buffer, ct)) > 0)
            {
                copied += bytesRead;
                if (copied > maximumDownloadBytes)
                {
                    await stream.DisposeAsync();
                    return RemoteDrawingConnectorDownloadResult.Failure(
                        RemoteDrawingErrorCode.DownloadFailed,
                        statusCode: response.StatusCode);
                }

                await stream.WriteAsync(buffer.AsMemory(0, bytesRead), ct);
            }

            // Rewinding lets the consumer read from the start. On success the stream belongs to
            // the returned result and is not disposed here.
            stream.Position = 0;
            return RemoteDrawingConnectorDownloadResult.Success(stream);
        }
        catch
        {
            // Any exception during the copy releases the partial buffer before it is rethrown to
            // DownloadAsync's handlers.
            await stream.DisposeAsync();
            throw;
        }
    }

    private static bool TryCreateDownloadUri(string? value, out Uri uri)
    {
        // Unlike share links, the download URL's host and port are not restricted; only an
        // absolute HTTPS URL without user info is accepted.
        if (!Uri.TryCreate(value, UriKind.Absolute, out uri!)
            || uri.Scheme != Uri.UriSchemeHttps
            || !string.IsNullOrEmpty(uri.UserInfo))
        {
            uri = null!;
            return false;
        }

        return true;
    }

    private static string CreateShareId(string shareUrl)
    {
        // The link is UTF-8 encoded and turned into unpadded base64url, with "/" as "_" and "+" as
        // "-", then prefixed with "u!".
        return "u!" + Convert.ToBase64String(Encoding.UTF8.GetBytes(shareUrl))
            .TrimEnd('=')
            .Replace('/', '_')
            .Replace('+', '-');
    }

    /// <summary>
    /// Only the download URL annotation is mapped from the drive item response.
    /// </summary>
    private sealed record SharePointDriveItem(
        [property: JsonPropertyName("@microsoft.graph.downloadUrl")] string? DownloadUrl);

    private sealed record SharePointDriveItemResult(
        SharePointDriveItem? DriveItem,
        RemoteDrawingErrorCode ErrorCode = RemoteDrawingErrorCode.None,
        System.Net.HttpStatusCode? StatusCode = null)
    {
        /// <summary>
        /// Success requires both an item and no error code, so a Failure instance never reports
        /// success.
        /// </summary>
        public bool IsSuccess => DriveItem is not null && ErrorCode == RemoteDrawingErrorCode.None;

        public static SharePointDriveItemResult Success(SharePointDriveItem driveItem)
        {
            return new SharePointDriveItemResult(driveItem);
        }

        public static SharePointDriveItemResult Failure(
            RemoteDrawingErrorCode errorCode,
            System.Net.HttpStatusCode? statusCode)
        {
            return new SharePointDriveItemResult(null, errorCode, statusCode);
        }
    }
}
