/*
 * Lists all asset categories by building a GET on the AssetCategory route and returning it from
 * the base Call as MobileListResult<AssetCategory_DTO>.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

#nullable enable

public sealed class AssetCategoryResource : RestResource
{
    internal AssetCategoryResource(ImmsClient client) : base(client) { }

    public HttpRequestMessage NewAllEntitiesRequest()
    {
        // The route has no leading slash, so it is resolved relative to the path of BaseUri.
        Uri uri = new Uri(Client.BaseUri, $"AssetCategory");
        return new HttpRequestMessage(HttpMethod.Get, uri);
    }

    public Task<HttpResult<MobileListResult<AssetCategory_DTO>>> AllEntities(CancellationToken ct = default) =>
        Call<MobileListResult<AssetCategory_DTO>>(
            () => NewAllEntitiesRequest(), ct);
}
