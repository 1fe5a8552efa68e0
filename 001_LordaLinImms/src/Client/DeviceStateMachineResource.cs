/*
 * Fetches every device state machine as one list. NewAllEntitiesRequest builds a GET without a
 * body for the DeviceStateMachine route under the client's base address, and AllEntities passes
 * that builder and the cancellation token to the inherited Call.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Client;

public sealed class DeviceStateMachineResource : RestResource
{
    internal DeviceStateMachineResource(ImmsClient client) : base(client)
    {
    }

    #region AllEntities

    public HttpRequestMessage NewAllEntitiesRequest()
    {
        Uri requestUri = new Uri(Client.BaseUri, $"DeviceStateMachine");
        return new HttpRequestMessage(HttpMethod.Get, requestUri);
    }

    public async Task<HttpResult<MobileListResult<DeviceStateMachine_DTO>>> AllEntities(CancellationToken ct = default)
    {
        return await Call<MobileListResult<DeviceStateMachine_DTO>>(() => NewAllEntitiesRequest(), ct);
    }
    #endregion
}
