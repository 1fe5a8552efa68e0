using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

#nullable enable

public sealed class AssetModelPublicResource : RestResource
{
    internal AssetModelPublicResource(ImmsClient client) : base(client) { }

    public HttpRequestMessage NewCreateRequest(AssetModel_PIDTO arg0)
    {
        Uri uri = new Uri(Client.BaseUri, $"public/assetmodels/create");
        return new HttpRequestMessage(HttpMethod.Post, uri)
        {
            Content = NewJsonContent(arg0),
        };
    }

    /// <summary>
    /// Create posts the same AssetModel_PIDTO shape that Update posts; only the path differs.
    /// </summary>
    public Task<HttpResult<string>> Create(AssetModel_PIDTO arg0, CancellationToken ct = default) =>
        CallVoid(
            () => NewCreateRequest(arg0), ct);


    /// <summary>
    /// Update is a POST, not a PUT. The id is formatted with the invariant culture, so 42 yields
    /// "public/assetmodels/update/42".
    /// </summary>
    public HttpRequestMessage NewUpdateRequest(long id, AssetModel_PIDTO arg1)
    {
        Uri uri = new Uri(Client.BaseUri, FormattableString.Invariant($"public/assetmodels/update/{id}"));
        return new HttpRequestMessage(HttpMethod.Post, uri)
        {
            Content = NewJsonContent(arg1),
        };
    }

    public Task<HttpResult<string>> Update(long id, AssetModel_PIDTO arg1, CancellationToken ct = default) =>
        CallVoid(
            () => NewUpdateRequest(id, arg1), ct);
}
