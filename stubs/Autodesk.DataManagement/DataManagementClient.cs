// A stand-in for the APS SDK's DataManagementClient: the Data Management calls the drawing connector makes (/data/v1 under the SDK manager's base address).
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Autodesk.DataManagement.Model;
using Autodesk.SDKManager;

namespace Autodesk.DataManagement;

public class DataManagementClient(SDKManager.SDKManager sdkManager, IAuthenticationProvider? authenticationProvider = null)
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase) },
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    public Task<JsonApiDocument<VersionData>?> GetItemTipAsync(string projectId, string itemId, string? xUserId = null,
        string? accessToken = null, bool throwOnError = true) =>
        SendAsync<VersionData>(HttpMethod.Get, $"projects/{E(projectId)}/items/{E(itemId)}/tip", null, xUserId, accessToken, throwOnError);

    public Task<JsonApiDocument<List<DownloadData>>?> GetVersionDownloadsAsync(string projectId, string versionId, string? xUserId = null,
        List<string>? filterFormatFileType = null, string? accessToken = null, bool throwOnError = true)
    {
        var filter = filterFormatFileType is { Count: > 0 }
            ? "?" + string.Join("&", filterFormatFileType.Select(it => "filter[format.fileType]=" + E(it)))
            : string.Empty;
        return SendAsync<List<DownloadData>>(HttpMethod.Get, $"projects/{E(projectId)}/versions/{E(versionId)}/downloads{filter}", null, xUserId, accessToken, throwOnError);
    }

    public Task<JsonApiDocument<DownloadData>?> GetDownloadAsync(string projectId, string downloadId, string? xUserId = null,
        string? accessToken = null, bool throwOnError = true) =>
        SendAsync<DownloadData>(HttpMethod.Get, $"projects/{E(projectId)}/downloads/{E(downloadId)}", null, xUserId, accessToken, throwOnError);

    public Task<JsonApiDocument<List<DownloadData>>?> CreateDownloadAsync(string projectId, DownloadPayload downloadPayload, string? xUserId = null,
        string? accessToken = null, bool throwOnError = true) =>
        SendAsync<List<DownloadData>>(HttpMethod.Post, $"projects/{E(projectId)}/downloads", downloadPayload, xUserId, accessToken, throwOnError);

    private static string E(string value) => Uri.EscapeDataString(value);

    private async Task<JsonApiDocument<T>?> SendAsync<T>(HttpMethod method, string path, object? body, string? xUserId,
        string? accessToken, bool throwOnError)
    {
        using var request = new HttpRequestMessage(method, new Uri(sdkManager.BaseAddress, "/data/v1/" + path));
        var token = accessToken ?? (authenticationProvider is null ? null : await authenticationProvider.GetAccessToken());
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/vnd.api+json"));
        if (xUserId != null) request.Headers.Add("x-user-id", xUserId);
        if (body != null)
            request.Content = new StringContent(JsonSerializer.Serialize(body, JsonOptions), Encoding.UTF8, "application/vnd.api+json");

        var response = await sdkManager.HttpClient.SendAsync(request);
        if (!response.IsSuccessStatusCode)
        {
            if (throwOnError)
                throw new DataManagementApiException($"{method} {path} failed with {(int)response.StatusCode}", response);
            response.Dispose();
            return null;
        }

        using (response)
        {
            await using var stream = await response.Content.ReadAsStreamAsync();
            return await JsonSerializer.DeserializeAsync<JsonApiDocument<T>>(stream, JsonOptions);
        }
    }
}
