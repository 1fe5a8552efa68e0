/*
 * Fetches every asset condition code with a parameterless GET, handed to the base Call as a
 * factory so the request is built inside that call.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

#nullable enable

public sealed class AssetConditionCodeResource : RestResource
{
    internal AssetConditionCodeResource(ImmsClient client) : base(client) { }

    public HttpRequestMessage NewAllEntitiesRequest()
    {
        // No query string is sent; the URI is the base plus AssetConditionCode.
        Uri uri = new Uri(Client.BaseUri, $"AssetConditionCode");
        return new HttpRequestMessage(HttpMethod.Get, uri);
    }

    public Task<HttpResult<MobileListResult<AssetConditionCode_DTO>>> AllEntities(CancellationToken ct = default) =>
        Call<MobileListResult<AssetConditionCode_DTO>>(
            () => NewAllEntitiesRequest(), ct);
}
