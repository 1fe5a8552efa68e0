/*
 * Fetches device type attribute state behaviors in two ways. AllEntities sends a plain GET for
 * every record. Entities sends a POST whose JSON body carries
 * DeviceTypeAttributeStateBehaviorGetData selection data. Both return the same MobileListResult
 * element type, so callers can handle either result alike.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Client;

public sealed class DeviceTypeAttributeStateBehaviorResource : RestResource
{
    internal DeviceTypeAttributeStateBehaviorResource(ImmsClient client) : base(client)
    {
    }

    #region AllEntities

    public HttpRequestMessage NewAllEntitiesRequest()
    {
        Uri requestUri = new Uri(Client.BaseUri, $"DeviceTypeAttributeStateBehavior");
        return new HttpRequestMessage(HttpMethod.Get, requestUri);
    }

    public async Task<HttpResult<MobileListResult<DeviceTypeAttributeStateBehavior_DTO>>> AllEntities(CancellationToken ct = default)
    {
        return await Call<MobileListResult<DeviceTypeAttributeStateBehavior_DTO>>(() => NewAllEntitiesRequest(), ct);
    }
    #endregion

    #region Entities

    /// <summary>
    /// A POST is used instead of a GET with a query, so the selection data travels as a serialized
    /// JSON body to the entities sub-route.
    /// </summary>
    public HttpRequestMessage NewEntitiesRequest(DeviceTypeAttributeStateBehaviorGetData body)
    {
        Uri requestUri = new Uri(Client.BaseUri, $"DeviceTypeAttributeStateBehavior/entities");
        return new HttpRequestMessage(HttpMethod.Post, requestUri) { Content = NewJsonContent(body) };
    }

    public async Task<HttpResult<MobileListResult<DeviceTypeAttributeStateBehavior_DTO>>> Entities(DeviceTypeAttributeStateBehaviorGetData body, CancellationToken ct = default)
    {
        return await Call<MobileListResult<DeviceTypeAttributeStateBehavior_DTO>>(() => NewEntitiesRequest(body), ct);
    }
    #endregion
}
