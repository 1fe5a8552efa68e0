/*
 * Lists all asset attributes: NewAllEntitiesRequest builds a GET on AssetAttribute, and
 * AllEntities sends it through Call as a list of AssetAttribute_MDTO.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

#nullable enable

public sealed class AssetAttributeResource : RestResource
{
    internal AssetAttributeResource(ImmsClient client) : base(client) { }

    public HttpRequestMessage NewAllEntitiesRequest()
    {
        Uri uri = new Uri(Client.BaseUri, $"AssetAttribute");
        return new HttpRequestMessage(HttpMethod.Get, uri);
    }

    /// <summary>
    /// Passing the builder rather than a built message gives each call its own request.
    /// </summary>
    public Task<HttpResult<MobileListResult<AssetAttribute_MDTO>>> AllEntities(CancellationToken ct = default) =>
        Call<MobileListResult<AssetAttribute_MDTO>>(
            () => NewAllEntitiesRequest(), ct);
}
