using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Client;

/// <summary>
/// Wraps device updates; the fetch criteria travel as a JSON body, so the fetch uses POST.
/// </summary>
public sealed class DeviceUpdateResource : RestResource
{
    internal DeviceUpdateResource(ImmsClient client) : base(client)
    {
    }

    #region Entities

    public HttpRequestMessage NewEntitiesRequest(DeviceUpdateFetchData arg0)
    {
        Uri requestUri = new Uri(Client.BaseUri, $"DeviceUpdate");
        return new HttpRequestMessage(HttpMethod.Post, requestUri) { Content = NewJsonContent(arg0) };
    }

    /// <summary>
    /// The results depend only on the criteria in arg0; no query parameters are added.
    /// </summary>
    public async Task<HttpResult<MobileListResult<DeviceUpdate_DTO>>> Entities(DeviceUpdateFetchData arg0, CancellationToken ct = default)
    {
        return await Call<MobileListResult<DeviceUpdate_DTO>>(() => NewEntitiesRequest(arg0), ct);
    }
    #endregion
}
