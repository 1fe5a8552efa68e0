/*
 * Builds and sends GET requests that fetch DeviceLink entities for a set of ids, with the filter
 * flags carried in the query string. NewEntitiesRequest only assembles the message, so it can be
 * inspected or sent separately. Entities passes a lambda that wraps it, together with the
 * cancellation token, to the inherited Call<T>, typed as a MobileListResult of DeviceLink_DTO.
 */
namespace LordaLin.Imms.Client;

/// <summary>
/// Methods for interacting with remote REST resource 'DeviceLink'.
/// </summary>
public sealed class DeviceLinkResource : RestResource
{
    /// <summary>
    /// Creates a resource handler for REST resource 'DeviceLink'.
    /// </summary>
    internal DeviceLinkResource(ImmsClient client)
        : base(client)
    {
    }

    /// <summary>Creates HTTP request for REST operation 'getEntities'.</summary>
        public HttpRequestMessage NewEntitiesRequest([global::System.Diagnostics.CodeAnalysis.DisallowNull] ISet<long> id, [global::System.Diagnostics.CodeAnalysis.DisallowNull] bool fetchDeviceInfo = false, [global::System.Diagnostics.CodeAnalysis.DisallowNull] long? updatedAfter = null, [global::System.Diagnostics.CodeAnalysis.DisallowNull] ISet<string>? metadataLastModified = null, [global::System.Diagnostics.CodeAnalysis.DisallowNull] bool skipDependencies = true, bool isParentId = false)
        {
            // The relative path has no leading slash, so System.Uri resolves it against the last
            // '/' of BaseUri: if BaseUri has no trailing slash, its final segment is replaced by
            // DeviceLink rather than extended.
            var urlBuilder = new UriBuilder(new Uri(Client.BaseUri, "DeviceLink"));

            var query = new HttpQueryBuilder();
            // Every parameter, defaulted ones included, goes to HttpQueryBuilder, and whatever
            // string it produces becomes the query of the final URI.
            query.Add("id", id);
            query.Add("fetchDeviceInfo", fetchDeviceInfo);
            query.Add("updatedAfter", updatedAfter);
            query.Add("metadataLastModified", metadataLastModified);
            query.Add("skipDependencies", skipDependencies);
            query.Add("isParentId", isParentId);
            urlBuilder.Query = query.ToString();
            var uri = urlBuilder.Uri;

            return new HttpRequestMessage(HttpMethod.Get, uri);
        }

    /// <summary>Invokes REST operation 'getEntities'.</summary>
        public Task<HttpResult<MobileListResult<DeviceLink_DTO>>> Entities([global::System.Diagnostics.CodeAnalysis.DisallowNull] ISet<long> id, [global::System.Diagnostics.CodeAnalysis.DisallowNull] bool fetchDeviceInfo = false, [global::System.Diagnostics.CodeAnalysis.DisallowNull] long? updatedAfter = null, [global::System.Diagnostics.CodeAnalysis.DisallowNull] ISet<string>? metadataLastModified = null, [global::System.Diagnostics.CodeAnalysis.DisallowNull] bool skipDependencies = true, CancellationToken ct = default, bool isParentId = false)
        {
            // Entities declares ct before isParentId, unlike NewEntitiesRequest, so the flag is
            // forwarded by name; callers passing arguments by position must allow for this
            // difference in order.
            return Call<MobileListResult<DeviceLink_DTO>>(() => NewEntitiesRequest(id, fetchDeviceInfo, updatedAfter, metadataLastModified, skipDependencies, isParentId: isParentId), ct);
        }
}
