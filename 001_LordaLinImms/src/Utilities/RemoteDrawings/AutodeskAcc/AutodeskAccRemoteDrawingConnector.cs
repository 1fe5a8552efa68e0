/*
 * Downloads a drawing file named by an Autodesk ACC URI into memory. DownloadAsync first checks
 * the URI against the allowed hosts. It then fills in a missing version from the item's tip and
 * finds a storage address. That address comes from the reference itself, then from an existing
 * version download, and last from a newly created download job that is polled until it finishes.
 * The storage address is rewritten into a signed S3 request, sent with the bearer token only to
 * the configured authority, and the signed URL it returns is fetched without the token, with a 10
 * MiB cap. Most failures become result codes, and 401 and 403 map to AuthorizationFailed.
 */
using System.Net;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Utilities.RemoteDrawings.AutodeskAcc;

/// <summary>
/// Optional parameters have defaults and are not range-checked: a 2-second poll interval and 20
/// attempts, so a download job is waited on for roughly 20 × 2 s = 40 s before the connector gives
/// up.
/// </summary>
public sealed class AutodeskAccRemoteDrawingConnector(
    RemoteDrawingProviderConfiguration configuration,
    IAutodeskAccDataManagementClientFactory dataManagementClientFactory,
    IRemoteDrawingAuthorizationService authorizationService,
    HttpClient? httpClient = null,
    TimeSpan? pollInterval = null,
    int maxPollAttempts = 20) : IRemoteDrawingConnector {
    /// <summary>
    /// 10 × 1024 × 1024 = 10,485,760 bytes, the most a downloaded body may hold.
    /// </summary>
    private const long MaxDownloadBytes = 10 * 1024 * 1024;

    /// <summary>
    /// Automatic redirects are off in the shared default client, so a 3xx response reaches the
    /// status checks and is reported as a failure instead of being followed. An injected client
    /// keeps its own redirect setting.
    /// </summary>
    private static readonly HttpClient DefaultHttpClient = new(new HttpClientHandler { AllowAutoRedirect = false });

    private readonly IAutodeskAccDataManagementClientFactory dataManagementClientFactory = dataManagementClientFactory ?? throw new ArgumentNullException(nameof(dataManagementClientFactory));
    private readonly HttpClient httpClient = httpClient ?? DefaultHttpClient;
    private readonly TimeSpan pollInterval = pollInterval ?? TimeSpan.FromSeconds(2);

    public RemoteDrawingProviderConfiguration Configuration { get; } = configuration ?? throw new ArgumentNullException(nameof(configuration));
    public IRemoteDrawingAuthorizationService AuthorizationService { get; } = authorizationService ?? throw new ArgumentNullException(nameof(authorizationService));

    /// <summary>
    /// Uses the same parse as the first step of DownloadAsync, so any URI accepted here also passes
    /// that check.
    /// </summary>
    public bool CanHandle(Uri uri) => AutodeskAccDrawingReference.TryParse(uri, Configuration.AllowedHosts, out _);

    public async Task<RemoteDrawingConnectorDownloadResult> DownloadAsync(Uri uri, RemoteDrawingToken token, CancellationToken ct = default) {
        ArgumentNullException.ThrowIfNull(token);

        if (!AutodeskAccDrawingReference.TryParse(uri, Configuration.AllowedHosts, out var reference)) {
            return RemoteDrawingConnectorDownloadResult.Failure(RemoteDrawingErrorCode.InvalidRemoteUri);
        }

        try {
            var client = dataManagementClientFactory.Create(token.AccessToken);
            // Returns null when the reference has neither a version id nor an item whose tip
            // carries one; later calls need VersionId to be set.
            reference = await ResolveVersionReferenceAsync(client, reference, ct);
            if (reference == null) {
                return RemoteDrawingConnectorDownloadResult.Failure(RemoteDrawingErrorCode.DownloadFailed);
            }

            // The ?? chain is evaluated lazily: the existing-download lookup runs only if the
            // reference has no source address, and a new download job is created only if that
            // lookup also yields no URI.
            var sourceDownloadUri = reference.SourceDownloadUri
                ?? (await GetExistingDownloadAsync(client, reference, ct))?.DownloadUri
                ?? (await CreateDownloadAsync(client, reference, ct))?.DownloadUri;
            if (sourceDownloadUri == null) {
                return RemoteDrawingConnectorDownloadResult.Failure(RemoteDrawingErrorCode.DownloadFailed);
            }

            var signedDownload = await GetSignedS3DownloadAsync(sourceDownloadUri, token.AccessToken, ct);
            if (!signedDownload.IsSuccess) {
                return RemoteDrawingConnectorDownloadResult.Failure(signedDownload.ErrorCode, statusCode: signedDownload.StatusCode);
            }

            // The bearer token is deliberately not forwarded to the signed URL. With a null token,
            // DownloadAcceptedUriAsync requires only HTTPS without user info and skips the
            // configured-authority check.
            return await DownloadAcceptedUriAsync(signedDownload.DownloadUri!, accessToken: null, ct);
        } catch (Autodesk.DataManagement.DataManagementApiException ex) when (IsAuthorizationFailure(ex.HttpResponseMessage?.StatusCode)) {
            return RemoteDrawingConnectorDownloadResult.Failure(RemoteDrawingErrorCode.AuthorizationFailed, statusCode: ex.HttpResponseMessage?.StatusCode);
        } catch (Autodesk.DataManagement.DataManagementApiException ex) {
            return RemoteDrawingConnectorDownloadResult.Failure(RemoteDrawingErrorCode.DownloadFailed, statusCode: ex.HttpResponseMessage?.StatusCode);
        } catch (HttpRequestException ex) when (IsAuthorizationFailure(ex.StatusCode)) {
            return RemoteDrawingConnectorDownloadResult.Failure(RemoteDrawingErrorCode.AuthorizationFailed, statusCode: ex.StatusCode);
        }
    }

    private static async Task<AutodeskAccDrawingReference?> ResolveVersionReferenceAsync(
        IAutodeskAccDataManagementClient client,
        AutodeskAccDrawingReference reference,
        CancellationToken ct) {
        // An explicit version id wins, and the reference's own SourceDownloadUri is kept as it is.
        if (!string.IsNullOrWhiteSpace(reference.VersionId)) {
            return reference;
        }
        if (string.IsNullOrWhiteSpace(reference.ItemId)) {
            return null;
        }

        var tip = await client.GetItemTipAsync(reference.ProjectId, reference.ItemId, ct);
        // The tip's SourceDownloadUri may be null, in which case DownloadAsync falls through to
        // the download lookups.
        return string.IsNullOrWhiteSpace(tip?.VersionId)
            ? null
            : reference with { VersionId = tip.VersionId, SourceDownloadUri = tip.SourceDownloadUri };
    }

    private static async Task<AutodeskAccDownloadDescriptor?> GetExistingDownloadAsync(
        IAutodeskAccDataManagementClient client,
        AutodeskAccDrawingReference reference,
        CancellationToken ct) {
        var downloads = await client.GetVersionDownloadsAsync(reference.ProjectId, reference.VersionId!, reference.FileType, ct);
        // Takes the first descriptor whose file type matches, ignoring case. A match without a URI
        // is fetched again by its id, and no match yields null.
        var download = downloads.FirstOrDefault(it => string.Equals(it.FileType, reference.FileType, StringComparison.OrdinalIgnoreCase));
        return download?.DownloadUri != null
            ? download
            : download == null ? null : await client.GetDownloadAsync(reference.ProjectId, download.Id, ct);
    }

    private async Task<AutodeskAccDownloadDescriptor?> CreateDownloadAsync(
        IAutodeskAccDataManagementClient client,
        AutodeskAccDrawingReference reference,
        CancellationToken ct) {
        // A blank or missing job id means no job was started, so null is returned and the caller
        // reports DownloadFailed.
        var jobId = await client.CreateDownloadAsync(reference.ProjectId, reference.VersionId!, reference.FileType, ct);
        if (string.IsNullOrWhiteSpace(jobId)) {
            return null;
        }

        // Each attempt makes one status call and waits only after a job that is still running. A
        // zero or negative interval polls back to back, and maxPollAttempts of 0 or less returns
        // null without polling. Cancellation during the delay throws rather than returning null.
        for (var attempt = 0; attempt < maxPollAttempts; attempt++) {
            var job = await client.GetDownloadJobAsync(reference.ProjectId, jobId, ct);
            if (job.IsFailed) {
                return null;
            }
            if (job.IsComplete) {
                // The job's DownloadId is parsed into a download id; if that yields null, the job
                // id itself is used for the lookup.
                var downloadId = AutodeskAccDownloadIds.FromDownloadDetailsUri(job.DownloadId) ?? jobId;
                return await client.GetDownloadAsync(reference.ProjectId, downloadId, ct);
            }

            if (pollInterval > TimeSpan.Zero) {
                await Task.Delay(pollInterval, ct);
            }
        }

        return null;
    }

    private sealed record AutodeskAccSignedS3DownloadResponse(
        [property: JsonPropertyName("url")] string? Url);

    private async Task<AutodeskAccSignedS3DownloadResult> GetSignedS3DownloadAsync(Uri storageUri, string accessToken, CancellationToken ct) {
        // The signed request carries the bearer token, so its URI must point at the configured
        // authority as well as being well formed.
        if (!TryCreateSignedS3DownloadUri(storageUri, out var signedS3DownloadUri) || !UsesConfiguredAuthority(signedS3DownloadUri!)) {
            return new AutodeskAccSignedS3DownloadResult(null, RemoteDrawingErrorCode.DownloadFailed, null);
        }

        using var request = new HttpRequestMessage(HttpMethod.Get, signedS3DownloadUri);
        request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);
        using var response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct);
        if (response.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden) {
            // The body is not needed on failure, so it is released before returning; the enclosing
            // using still disposes the response.
            response.Content.Dispose();
            return new AutodeskAccSignedS3DownloadResult(null, RemoteDrawingErrorCode.AuthorizationFailed, response.StatusCode);
        }
        if ((int)response.StatusCode is >= 300 and < 400 || !response.IsSuccessStatusCode) {
            response.Content.Dispose();
            return new AutodeskAccSignedS3DownloadResult(null, RemoteDrawingErrorCode.DownloadFailed, response.StatusCode);
        }

        await using var content = await response.Content.ReadAsStreamAsync(ct);
        var responseBody = await System.Text.Json.JsonSerializer.DeserializeAsync<AutodeskAccSignedS3DownloadResponse>(content, cancellationToken: ct);
        // A success response without a usable absolute "url" is reported as DownloadFailed
        // together with that success status code.
        return Uri.TryCreate(responseBody?.Url, UriKind.Absolute, out var signedUri)
            ? new AutodeskAccSignedS3DownloadResult(signedUri, RemoteDrawingErrorCode.None, null)
            : new AutodeskAccSignedS3DownloadResult(null, RemoteDrawingErrorCode.DownloadFailed, response.StatusCode);
    }

    /// <summary>
    /// For example, the path "/oss/v2/buckets/b1/objects/a.dwg" becomes
    /// "/oss/v2/buckets/b1/objects/a.dwg/signeds3download?minutesExpiration=5&amp;public-resource-fallback=true"
    /// on the same scheme and authority. Any query on the storage URI is dropped.
    /// </summary>
    private bool TryCreateSignedS3DownloadUri(Uri storageUri, out Uri? signedS3DownloadUri) {
        signedS3DownloadUri = null;
        if (storageUri == null) {
            return false;
        }

        // A relative storage address is resolved against Configuration.Authority before the HTTPS
        // check.
        if (!storageUri.IsAbsoluteUri && !Uri.TryCreate(Configuration.Authority, storageUri, out storageUri)) {
            return false;
        }

        if (!IsHttpsWithoutUserInfo(storageUri)) {
            return false;
        }

        var path = storageUri.AbsolutePath;
        const string bucketsPrefix = "/oss/v2/buckets/";
        const string objectsSegment = "/objects/";
        if (!path.StartsWith(bucketsPrefix, StringComparison.OrdinalIgnoreCase)) {
            return false;
        }

        // The search starts after the prefix and stops at the first "/objects/", so the object key
        // keeps any further slashes. The path is the escaped AbsolutePath form.
        var objectIndex = path.IndexOf(objectsSegment, bucketsPrefix.Length, StringComparison.OrdinalIgnoreCase);
        if (objectIndex < 0) {
            return false;
        }

        var bucketKey = path[bucketsPrefix.Length..objectIndex];
        var objectKey = path[(objectIndex + objectsSegment.Length)..];
        if (string.IsNullOrWhiteSpace(bucketKey) || string.IsNullOrWhiteSpace(objectKey)) {
            return false;
        }

        var signedPath = $"{bucketsPrefix}{bucketKey}{objectsSegment}{objectKey}/signeds3download?minutesExpiration=5&public-resource-fallback=true";
        return Uri.TryCreate($"{storageUri.Scheme}://{storageUri.Authority}{signedPath}", UriKind.Absolute, out signedS3DownloadUri);
    }

    private async Task<RemoteDrawingConnectorDownloadResult> DownloadAcceptedUriAsync(Uri downloadUri, string? accessToken, CancellationToken ct) {
        // The authority check applies only when a token would be sent; a tokenless request may go
        // to any HTTPS host without user info.
        if (!IsHttpsWithoutUserInfo(downloadUri) || (!string.IsNullOrWhiteSpace(accessToken) && !UsesConfiguredAuthority(downloadUri))) {
            return RemoteDrawingConnectorDownloadResult.Failure(RemoteDrawingErrorCode.DownloadFailed);
        }

        using var request = new HttpRequestMessage(HttpMethod.Get, downloadUri);
        if (!string.IsNullOrWhiteSpace(accessToken)) {
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);
        }

        using var response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct);
        if (response.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden) {
            response.Content.Dispose();
            return RemoteDrawingConnectorDownloadResult.Failure(RemoteDrawingErrorCode.AuthorizationFailed, statusCode: response.StatusCode);
        }
        if ((int)response.StatusCode is >= 300 and < 400 || !response.IsSuccessStatusCode) {
            response.Content.Dispose();
            return RemoteDrawingConnectorDownloadResult.Failure(RemoteDrawingErrorCode.DownloadFailed, statusCode: response.StatusCode);
        }

        // A declared length over the cap is rejected before any body is read. A missing length
        // passes, and the counted copy below enforces the limit instead.
        if (response.Content.Headers.ContentLength > MaxDownloadBytes) {
            return RemoteDrawingConnectorDownloadResult.Failure(RemoteDrawingErrorCode.DownloadFailed, statusCode: response.StatusCode);
        }

        var content = await response.Content.ReadAsStreamAsync(ct);
        await using (content) {
            // On success the caller receives ownership of this stream; on overflow it is disposed
            // here.
            var stream = new MemoryStream();
            var buffer = new byte[81920];
            long copied = 0;
            int read;
            while ((read = await content.ReadAsync(buffer, ct)) > 0) {
                copied += read;
                // A body of exactly 10,485,760 bytes is accepted, and one more byte fails however
                // the reads are split.
                if (copied > MaxDownloadBytes) {
                    await stream.DisposeAsync();
                    return RemoteDrawingConnectorDownloadResult.Failure(RemoteDrawingErrorCode.DownloadFailed, statusCode: response.StatusCode);
                }
                await stream.WriteAsync(buffer.AsMemory(0, read), ct);
            }
            // Rewound so the caller reads from the first byte rather than from the end left by the
            // copy.
            stream.Position = 0;
            return RemoteDrawingConnectorDownloadResult.Success(stream);
        }
    }

    /// <summary>
    /// Compares port and IDN host, ignoring case and a trailing dot, so "Host." matches "host"; the
    /// scheme must be HTTPS.
    /// </summary>
    private bool UsesConfiguredAuthority(Uri uri) =>
        IsHttpsWithoutUserInfo(uri) &&
        uri.Port == Configuration.Authority.Port &&
        string.Equals(uri.IdnHost.TrimEnd('.'), Configuration.Authority.IdnHost.TrimEnd('.'), StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Returns false for null, so callers can pass unchecked values.
    /// </summary>
    private static bool IsHttpsWithoutUserInfo(Uri uri) =>
        uri != null && uri.IsAbsoluteUri && uri.Scheme == Uri.UriSchemeHttps && string.IsNullOrEmpty(uri.UserInfo);

    private static bool IsAuthorizationFailure(HttpStatusCode? statusCode) =>
        statusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden;
}
