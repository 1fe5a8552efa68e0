/*
 * Creates and updates asset models through the public routes. Each operation POSTs an
 * AssetModel_PIDTO as JSON and returns only HttpResult<string> via CallVoid.
 */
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

    public HttpRequestMessage NewCreateRequest(AssetModel_PIDTO body)
    {
        Uri uri = new Uri(Client.BaseUri, $"public/assetmodels/create");
        return new HttpRequestMessage(HttpMethod.Post, uri)
        {
            Content = NewJsonContent(body),
        };
    }

    /// <summary>
    /// Create and Update send the same DTO type; only the route and the id differ.
    /// </summary>
    public Task<HttpResult<string>> Create(AssetModel_PIDTO body, CancellationToken ct = default) =>
        CallVoid(
            () => NewCreateRequest(body), ct);


    /// <summary>
    /// Update also uses POST, not PUT, with the id placed in the path as
    /// public/assetmodels/update/{id} and formatted with the invariant culture.
    /// </summary>
    public HttpRequestMessage NewUpdateRequest(long id, AssetModel_PIDTO body)
    {
        Uri uri = new Uri(Client.BaseUri, FormattableString.Invariant($"public/assetmodels/update/{id}"));
        return new HttpRequestMessage(HttpMethod.Post, uri)
        {
            Content = NewJsonContent(body),
        };
    }

    public Task<HttpResult<string>> Update(long id, AssetModel_PIDTO body, CancellationToken ct = default) =>
        CallVoid(
            () => NewUpdateRequest(id, body), ct);
}
