/*
 * Fetches device updates that match fetch criteria. NewEntitiesRequest posts a
 * DeviceUpdateFetchData body to the DeviceUpdate route, and Entities passes that builder to Call.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Client;

public sealed class DeviceUpdateResource : RestResource
{
    internal DeviceUpdateResource(ImmsClient client) : base(client)
    {
    }

    #region Entities

    /// <summary>
    /// The criteria are serialized with NewJsonContent into the POST body, and the route has no
    /// path segments beyond DeviceUpdate.
    /// </summary>
    public HttpRequestMessage NewEntitiesRequest(DeviceUpdateFetchData body)
    {
        Uri requestUri = new Uri(Client.BaseUri, $"DeviceUpdate");
        return new HttpRequestMessage(HttpMethod.Post, requestUri) { Content = NewJsonContent(body) };
    }

    /// <summary>
    /// The results depend only on the criteria in body; no query parameters are added.
    /// </summary>
    public async Task<HttpResult<MobileListResult<DeviceUpdate_DTO>>> Entities(DeviceUpdateFetchData body, CancellationToken ct = default)
    {
        return await Call<MobileListResult<DeviceUpdate_DTO>>(() => NewEntitiesRequest(body), ct);
    }
    #endregion
}
