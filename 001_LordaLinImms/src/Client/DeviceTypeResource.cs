/*
 * Fetches every device type as one list. NewAllEntitiesRequest builds a GET for the DeviceType
 * route, and AllEntities passes that builder to the inherited Call along with the cancellation
 * token.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Client;

public sealed class DeviceTypeResource : RestResource
{
    internal DeviceTypeResource(ImmsClient client) : base(client)
    {
    }

    #region AllEntities

    public HttpRequestMessage NewAllEntitiesRequest()
    {
        Uri requestUri = new Uri(Client.BaseUri, $"DeviceType");
        return new HttpRequestMessage(HttpMethod.Get, requestUri);
    }

    public async Task<HttpResult<MobileListResult<DeviceType_DTO>>> AllEntities(CancellationToken ct = default)
    {
        return await Call<MobileListResult<DeviceType_DTO>>(() => NewAllEntitiesRequest(), ct);
    }
    #endregion
}
