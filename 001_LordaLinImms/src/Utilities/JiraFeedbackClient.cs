/*
 * Talks to a Jira REST v3 site over one HttpClient configured once in the constructor. The
 * constructor sets the base address, the Basic credentials and the JSON Accept header. The client
 * can look up an issue, create one, or upload files to it. Requests use relative paths resolved
 * against the base address. Issue lookup and creation serialize with shared JSON options and read
 * the JiraIssueResponse shape. Attachments go out as one multipart POST whose part and content
 * classes depend on a branch flag. The client disposes the HttpClient only if it created that
 * client itself.
 */
using System.Linq;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using LordaLin.Imms.Actions;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Jira Cloud REST API v3 client for creating issues and attaching files.
/// </summary>
public sealed class JiraFeedbackClient : IJiraFeedbackClient
{
    /// <summary>
    /// Buffer size in bytes, used both for reading attachment files and for the synchronous stream
    /// content that copies them.
    /// </summary>
    private const int AttachmentCopyBufferSize = 81920;

    /// <summary>
    /// Null properties are skipped when writing, so optional fields such as description, labels or
    /// priority are left out instead of being sent as null. Explicit JsonPropertyName attributes
    /// take precedence over the camel-case policy.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
    };

    private readonly HttpClient httpClient;
    /// <summary>
    /// Records ownership: true only when the constructor created the HttpClient, so an injected
    /// client is left for its owner to dispose.
    /// </summary>
    private readonly bool disposeHttpClient;

    /// <summary>
    /// Initializes a client for a Jira site (e.g. https://your-domain.atlassian.net).
    /// </summary>
    public JiraFeedbackClient(FeedBackClientConfig config, HttpClient? httpClient = null)
    {
        ArgumentNullException.ThrowIfNull(config);
        if (string.IsNullOrWhiteSpace(config.Url))
        {
            throw new ArgumentException("Url is required", nameof(config));
        }

        if (string.IsNullOrWhiteSpace(config.Username))
        {
            throw new ArgumentException("Username is required", nameof(config));
        }

        if (string.IsNullOrWhiteSpace(config.Password))
        {
            throw new ArgumentException("Password is required", nameof(config));
        }

        disposeHttpClient = httpClient is null;
        this.httpClient = httpClient ?? new HttpClient();

        // An injected client that already has a base address keeps it, and config.Url is then only
        // validated, not used.
        if (this.httpClient.BaseAddress is null)
        {
            this.httpClient.BaseAddress = EnsureBaseUri(config.Url);
        }

        // Username and password are joined as "user:password", UTF-8 encoded and Base64 encoded.
        // The result replaces any Authorization header already on an injected client.
        var authValue = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{config.Username}:{config.Password}"));
        this.httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", authValue);
        // The check prevents adding a second JSON Accept entry when a shared client is passed in
        // more than once.
        if (!this.httpClient.DefaultRequestHeaders.Accept.Any(static x => x.MediaType == "application/json"))
        {
            this.httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }
    }

    /// <summary>
    /// Returns an existing issue (no body), or null when the issue key was not found.
    /// </summary>
    public async Task<JiraIssueResponse?> GetIssueAsync(string issueKey, CancellationToken ct = default)
    {
        // A blank key is treated the same as a missing issue instead of sending a request.
        if (string.IsNullOrWhiteSpace(issueKey))
        {
            return null;
        }

        // Escaping keeps characters such as '/' from changing the path, and fields=id,key keeps
        // the response body small.
        var response = await httpClient.GetAsync($"rest/api/3/issue/{Uri.EscapeDataString(issueKey)}?fields=id,key", ct)
            .ConfigureAwait(false);

        // Only 404 maps to null. Any other non-success status throws HttpRequestException on the
        // next call.
        if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            return null;
        }

        response.EnsureSuccessStatusCode();

        await using var stream = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
        var result = await JsonSerializer.DeserializeAsync<JiraIssueResponse>(stream, JsonOptions, ct)
            .ConfigureAwait(false);
        return result ?? throw new InvalidOperationException("Unable to parse Jira issue response.");
    }

    /// <summary>
    /// Creates an issue and returns the key/id of created issue.
    /// </summary>
    public async Task<JiraIssueResponse?> CreateIssueAsync(JiraIssueCreateRequest request, CancellationToken ct = default)
    {
        // Both the request and its Fields are required; Fields is checked separately because its
        // default value is null.
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(request.Fields);

        var json = JsonSerializer.Serialize(request, JsonOptions);
        using var content = new StringContent(json, Encoding.UTF8, "application/json");
        var response = await httpClient.PostAsync("rest/api/3/issue", content, ct)
            .ConfigureAwait(false);

        response.EnsureSuccessStatusCode();

        await using var stream = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
        var result = await JsonSerializer.DeserializeAsync<JiraIssueResponse>(stream, JsonOptions, ct)
            .ConfigureAwait(false);
        return result ?? throw new InvalidOperationException("Unable to parse Jira issue response.");
    }

    /// <summary>
    /// Uploads files to an issue (attachments endpoint).
    /// </summary>
    public async Task AttachFilesAsync(
        string issueKey,
        IEnumerable<JiraAttachment>? attachments,
        CancellationToken ct = default)
    {
        // A null sequence is a no-op. The multipart body is built first, and nothing is sent when
        // no files are added.
        ArgumentException.ThrowIfNullOrEmpty(issueKey);
        if (attachments is null)
        {
            return;
        }

        using var request = new HttpRequestMessage(HttpMethod.Post, $"rest/api/3/issue/{Uri.EscapeDataString(issueKey)}/attachments");
        // Jira's attachments endpoint rejects uploads that do not carry this header.
        request.Headers.Add("X-Atlassian-Token", "no-check");

        // Disposing the multipart content also disposes every added part and the file streams
        // inside them. Files opened before an exception in the loop are therefore closed too.
        using var content = CreateUploadMultipartFormDataContent();
        var hasFile = false;

        foreach (var attachment in attachments)
        {
            ArgumentNullException.ThrowIfNull(attachment);
            ArgumentException.ThrowIfNullOrEmpty(attachment.FileName);
            ArgumentException.ThrowIfNullOrEmpty(attachment.SourcePath);

            // An invalid content type throws FormatException here, before that attachment's file
            // is opened.
            var mediaType = MediaTypeHeaderValue.Parse(attachment.ContentType);
            ct.ThrowIfCancellationRequested();
            var stream = OpenAttachmentStream(attachment.SourcePath);
            HttpContent fileContent = BranchBehaviors.IsSynchronousStreamContentEnabled
                ? new SynchronousStreamContent(stream, AttachmentCopyBufferSize)
                : new StreamContent(stream);
            fileContent.Headers.ContentType = mediaType;
            // Every file uses the form field name "file", and the display name comes from the
            // attachment rather than the local path.
            content.Add(fileContent, "file", attachment.FileName);
            hasFile = true;
        }

        // An empty sequence returns here without sending anything.
        if (!hasFile)
        {
            return;
        }

        // Cancellation is checked again after all files are opened and before the request is sent.
        ct.ThrowIfCancellationRequested();
        request.Content = content;
        using var response = await httpClient.SendAsync(request, ct).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
    }

    /// <inheritdoc />
    public void Dispose()
    {
        if (disposeHttpClient)
        {
            httpClient.Dispose();
        }
    }

    private static Uri EnsureBaseUri(string url)
    {
        var normalized = url?.Trim();
        if (string.IsNullOrWhiteSpace(normalized))
        {
            throw new ArgumentException("Url is required", nameof(url));
        }

        // The trailing slash matters for relative paths. With a base path of /jira,
        // "rest/api/3/issue" resolves to /jira/rest/api/3/issue. Without the slash, the last
        // segment would be replaced and the request would go to /rest/api/3/issue.
        return normalized.EndsWith("/", StringComparison.Ordinal)
            ? new Uri(normalized, UriKind.Absolute)
            : new Uri(normalized + "/", UriKind.Absolute);
    }

    private static MultipartFormDataContent CreateUploadMultipartFormDataContent()
    {
        // Selected by the same flag as the per-file content type, so the disk-backed multipart is
        // always paired with the synchronous stream parts.
        return BranchBehaviors.IsSynchronousStreamContentEnabled
            ? new DiskBackedMultipartFormDataContent()
            : new MultipartFormDataContent();
    }

    /// <summary>
    /// Opens for read with FileShare.Read, so other readers are allowed but writers are not. A
    /// missing file throws during the attachment loop.
    /// </summary>
    private static FileStream OpenAttachmentStream(string path)
    {
        return new FileStream(
            path,
            FileMode.Open,
            FileAccess.Read,
            FileShare.Read,
            AttachmentCopyBufferSize,
            FileOptions.SequentialScan);
    }
}
