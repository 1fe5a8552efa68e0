/*
 * Wraps the Autodesk Data Management SDK to read an item's tip version, list, fetch and create
 * version downloads, and poll download jobs, turning SDK models into small descriptor records. The
 * SDK client and the job-polling HttpClient both use the token given at construction. Job polling
 * bypasses the SDK. It sends its own GET, treats a 303 redirect as completion, and otherwise reads
 * the status string from the JSON body.
 */
using Autodesk.DataManagement;
using Autodesk.DataManagement.Model;
using Autodesk.SDKManager;
using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;

namespace LordaLin.Imms.Utilities.RemoteDrawings.AutodeskAcc;

public sealed class AutodeskAccDataManagementClient : IAutodeskAccDataManagementClient
{
    /// <summary>
    /// Shared by every instance that is not given its own client. Redirects are not followed, so
    /// GetDownloadJobAsync can see a 303 and read its Location header instead of landing on the
    /// target.
    /// </summary>
    private static readonly HttpClient DefaultDownloadJobClient = new(new HttpClientHandler
    {
        AllowAutoRedirect = false
    })
    {
        BaseAddress = new Uri("https://developer.api.autodesk.com")
    };

    private readonly string? accessToken;
    private readonly DataManagementClient client;
    private readonly HttpClient downloadJobClient;

    public AutodeskAccDataManagementClient(string accessToken, HttpClient? downloadJobClient = null)
    {
        // Blank or whitespace tokens are rejected before any SDK objects are built.
        this.accessToken = string.IsNullOrWhiteSpace(accessToken)
            ? throw new ArgumentException(nameof(accessToken))
            : accessToken;
        var sdkManager = SdkManagerBuilder.Create().Build();
        client = new DataManagementClient(sdkManager, new StaticAuthenticationProvider(accessToken));
        // The job request uses a relative path and expects to see the redirect itself, so an
        // injected client needs a base address and auto-redirect turned off.
        this.downloadJobClient = downloadJobClient ?? DefaultDownloadJobClient;
    }

    public async Task<AutodeskAccVersionDescriptor?> GetItemTipAsync(string projectId, string itemId,
        CancellationToken ct = default)
    {
        // On cancellation, WaitAsync only stops waiting; the SDK call itself gets no token and may
        // keep running. A null response yields null.
        var tip = await client.GetItemTipAsync(projectId, itemId, null, accessToken, true).WaitAsync(ct);
        return CreateVersionDescriptor(tip?.Data);
    }

    public async Task<IReadOnlyList<AutodeskAccDownloadDescriptor>> GetVersionDownloadsAsync(string projectId,
        string versionId, string fileType, CancellationToken ct = default)
    {
        var downloads = await client.GetVersionDownloadsAsync(
                projectId,
                versionId,
                null,
                [fileType],
                accessToken,
                true)
            .WaitAsync(ct);
        // A null response or data list gives an empty array, and items for which CreateDescriptor
        // returns null are dropped.
        return downloads?.Data?.Select(CreateDescriptor).Where(it => it != null).ToArray() ??
               Array.Empty<AutodeskAccDownloadDescriptor>();
    }

    public async Task<AutodeskAccDownloadDescriptor?> GetDownloadAsync(string projectId, string downloadId,
        CancellationToken ct = default)
    {
        var download = await client.GetDownloadAsync(projectId, downloadId, null, accessToken, true).WaitAsync(ct);
        return CreateDescriptor(download?.Data);
    }

    public async Task<string?> CreateDownloadAsync(
        string projectId,
        string versionId,
        string fileType,
        CancellationToken ct = default)
    {
        var payload = new DownloadPayload
        {
            Data = new DownloadPayloadData
            {
                Type = TypeDownloads.Downloads,
                Attributes = new DownloadPayloadDataAttributes
                {
                    Format = new DownloadPayloadDataAttributesFormat { FileType = fileType }
                },
                Relationships = new DownloadPayloadDataRelationships
                {
                    Source = new DownloadPayloadDataRelationshipsSource
                    {
                        Data = new DownloadPayloadDataRelationshipsSourceData
                        {
                            Type = TypeVersion.Versions,
                            Id = versionId
                        }
                    }
                }
            }
        };

        var created = await client.CreateDownloadAsync(projectId, payload, null, accessToken, true).WaitAsync(ct);
        // Only the first returned item's id is kept. A null response or an empty data list gives
        // null.
        return created?.Data?.FirstOrDefault()?.Id;
    }

    public async Task<AutodeskAccDownloadJobStatus> GetDownloadJobAsync(string projectId, string jobId,
        CancellationToken ct = default)
    {
        // Both ids are escaped so that characters such as '/' stay inside one path segment. The
        // path is resolved against the client's base address.
        using var request = new HttpRequestMessage(
            HttpMethod.Get,
            $"/data/v1/projects/{Uri.EscapeDataString(projectId)}/jobs/{Uri.EscapeDataString(jobId)}");
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        request.Headers.TryAddWithoutValidation("User-Agent", "APS SDK/DATA MANAGEMENT/C#/2.0.3");
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

        using var response = await downloadJobClient.SendAsync(
            request,
            HttpCompletionOption.ResponseHeadersRead,
            ct);

        // A 303 See Other counts as a finished job. The download id is the Location path segment
        // after 'downloads', or the whole location if there is no such segment.
        if (response.StatusCode == HttpStatusCode.RedirectMethod && response.Headers.Location != null)
        {
            return new AutodeskAccDownloadJobStatus(
                true,
                false,
                AutodeskAccDownloadIds.FromDownloadDetailsUri(response.Headers.Location));
        }

        // Any other non-2xx status, including a 303 without a Location, throws
        // HttpRequestException.
        response.EnsureSuccessStatusCode();
        await using var content = await response.Content.ReadAsStreamAsync(ct);
        using var json = await JsonDocument.ParseAsync(content, cancellationToken: ct);
        // A missing 'data' leaves a default element whose ValueKind is Undefined, so the checks
        // below give a null status and fall back to jobId.
        var data = json.RootElement.TryGetProperty("data", out var dataElement) ? dataElement : default;
        var status = data.ValueKind == JsonValueKind.Object &&
                     data.TryGetProperty("attributes", out var attributes) &&
                     attributes.ValueKind == JsonValueKind.Object &&
                     attributes.TryGetProperty("status", out var statusElement)
            ? statusElement.GetString()
            : null;
        // GetString throws if id or status is present but is neither a JSON string nor null.
        var downloadId = data.ValueKind == JsonValueKind.Object &&
                         data.TryGetProperty("id", out var idElement)
            ? idElement.GetString()
            : jobId;
        // Status compares case-insensitively. 'Completed' gives (true, false, id), 'FAILED' gives
        // (false, true, id), and null or any other value, such as 'processing', leaves both flags
        // false.
        return new AutodeskAccDownloadJobStatus(
            string.Equals(status, "finished", StringComparison.OrdinalIgnoreCase)
            || string.Equals(status, "complete", StringComparison.OrdinalIgnoreCase)
            || string.Equals(status, "completed", StringComparison.OrdinalIgnoreCase)
            || string.Equals(status, "success", StringComparison.OrdinalIgnoreCase),
            string.Equals(status, "failed", StringComparison.OrdinalIgnoreCase),
            downloadId);
    }

    private static AutodeskAccDownloadDescriptor? CreateDescriptor(DownloadData? data)
    {
        if (data == null) return null;

        var link = data.Relationships?.Storage?.Meta?.Link?.Href;
        // A null or unparseable link still yields a descriptor with its id and file type, just
        // without a URI. Relative links are kept as relative URIs.
        if (!Uri.TryCreate(link, UriKind.RelativeOrAbsolute, out var downloadUri))
        {
            return new AutodeskAccDownloadDescriptor(data.Id, data.Attributes?.Format?.FileType, null);
        }

        return new AutodeskAccDownloadDescriptor(data.Id, data.Attributes?.Format?.FileType, downloadUri);
    }

    private static AutodeskAccVersionDescriptor? CreateVersionDescriptor(VersionData? data)
    {
        if (data == null) return null;

        var link = data.Relationships?.Storage?.Meta?.Link?.Href;
        // Same rule as CreateDescriptor: an unusable storage link leaves SourceDownloadUri null
        // but keeps the version id.
        return !Uri.TryCreate(link, UriKind.RelativeOrAbsolute, out var sourceDownloadUri)
            ? new AutodeskAccVersionDescriptor(data.Id, null)
            : new AutodeskAccVersionDescriptor(data.Id, sourceDownloadUri);
    }
}
