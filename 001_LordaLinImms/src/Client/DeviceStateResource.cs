/*
 * Fetches every device state as one list. NewAllEntitiesRequest builds a GET without a body for
 * the DeviceState route, and AllEntities passes that builder to the inherited Call along with the
 * cancellation token.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Client;

public sealed class DeviceStateResource : RestResource
{
    internal DeviceStateResource(ImmsClient client) : base(client)
    {
    }

    #region AllEntities

    public HttpRequestMessage NewAllEntitiesRequest()
    {
        Uri requestUri = new Uri(Client.BaseUri, $"DeviceState");
        return new HttpRequestMessage(HttpMethod.Get, requestUri);
    }

    public async Task<HttpResult<MobileListResult<DeviceState_DTO>>> AllEntities(CancellationToken ct = default)
    {
        return await Call<MobileListResult<DeviceState_DTO>>(() => NewAllEntitiesRequest(), ct);
    }
    #endregion
}
