namespace LordaLin.Imms.Client;

/// <summary>
/// Methods for interacting with remote REST resource 'DeviceLinkType'.
/// </summary>
public sealed class DeviceLinkTypeResource : RestResource
{
    /// <summary>
    /// Creates a resource handler for REST resource 'DeviceLinkType'.
    /// </summary>
    internal DeviceLinkTypeResource(ImmsClient client)
        : base(client)
    {
    }

    /// <summary>Creates HTTP request for REST operation 'getAllEntities'.</summary>
        public HttpRequestMessage NewAllEntitiesRequest()
        {
            // The relative path is resolved against BaseUri, so a base without a trailing slash
            // loses its last segment.
            var uri = new Uri(Client.BaseUri, "DeviceLinkType");

            return new HttpRequestMessage(HttpMethod.Get, uri);
        }

    /// <summary>Invokes REST operation 'getAllEntities'.</summary>
        public Task<HttpResult<MobileListResult<DeviceLinkType_DTO>>> AllEntities(CancellationToken ct = default)
        {
            // The operation takes no filters, so every call asks for the whole list of link types.
            return Call<MobileListResult<DeviceLinkType_DTO>>(() => NewAllEntitiesRequest(), ct);
        }
}
