/*
 * Wraps the public asset routes, all of them POSTs with a JSON body. Searching returns a typed
 * AssetList_PDTO, and the update search returns a list of AssetUpdate_PDTO. Creating or updating
 * an asset type returns only HttpResult<string> through CallVoid. Each wrapper passes a lambda
 * around its New…Request builder to the base helper together with the cancellation token.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

#nullable enable

public sealed class AssetPublicResource : RestResource
{
    internal AssetPublicResource(ImmsClient client) : base(client) { }

    /// <summary>
    /// The filters go in the JSON body, so this read uses POST and sends no query string.
    /// </summary>
    public HttpRequestMessage NewEntitiesRequest(AssetFilters_PIDTO body)
    {
        Uri uri = new Uri(Client.BaseUri, $"public/assets/search");
        return new HttpRequestMessage(HttpMethod.Post, uri)
        {
            Content = NewJsonContent(body),
        };
    }

    public Task<HttpResult<AssetList_PDTO>> Entities(AssetFilters_PIDTO body, CancellationToken ct = default) =>
        Call<AssetList_PDTO>(
            () => NewEntitiesRequest(body), ct);


    public HttpRequestMessage NewCreateTypeRequest(AssetType_PIDTO body)
    {
        Uri uri = new Uri(Client.BaseUri, $"public/assets/types/create");
        return new HttpRequestMessage(HttpMethod.Post, uri)
        {
            Content = NewJsonContent(body),
        };
    }

    public Task<HttpResult<string>> CreateType(AssetType_PIDTO body, CancellationToken ct = default) =>
        CallVoid(
            () => NewCreateTypeRequest(body), ct);


    public HttpRequestMessage NewUpdateTypeRequest(long id, AssetType_PIDTO body)
    {
        // The type id is part of the path, public/assets/types/update/{id}, and the body carries
        // the new type data.
        Uri uri = new Uri(Client.BaseUri, FormattableString.Invariant($"public/assets/types/update/{id}"));
        return new HttpRequestMessage(HttpMethod.Post, uri)
        {
            Content = NewJsonContent(body),
        };
    }

    public Task<HttpResult<string>> UpdateType(long id, AssetType_PIDTO body, CancellationToken ct = default) =>
        CallVoid(
            () => NewUpdateTypeRequest(id, body), ct);


    /// <summary>
    /// Posts field filters to the update search route and expects the reply as a list of
    /// AssetUpdate_PDTO.
    /// </summary>
    public HttpRequestMessage NewUpdateEntitiesRequest(AssetUpdateFieldFilters_PIDTO body)
    {
        Uri uri = new Uri(Client.BaseUri, $"public/assets/update/search");
        return new HttpRequestMessage(HttpMethod.Post, uri)
        {
            Content = NewJsonContent(body),
        };
    }

    public Task<HttpResult<IList<AssetUpdate_PDTO>>> UpdateEntities(AssetUpdateFieldFilters_PIDTO body, CancellationToken ct = default) =>
        Call<IList<AssetUpdate_PDTO>>(
            () => NewUpdateEntitiesRequest(body), ct);
}
