/*
 * Wraps the public device endpoints: creating and updating a device, searching devices, their
 * issues, custom fields and update fields, and updating custom fields. Every operation here is a
 * POST whose body comes from the inherited NewJsonContent, searches included, so filters travel in
 * the body rather than in a query string. Each New...Request method builds one message. Its
 * invoking method passes a lambda around it to Call<T>, or to CallVoid for the custom-field
 * update, and returns the resulting HttpResult task.
 */
namespace LordaLin.Imms.Client;

/// <summary>
/// Methods for interacting with remote REST resource 'DevicePublic'.
/// </summary>
public sealed class DevicePublicResource : RestResource
{
    /// <summary>
    /// Creates a resource handler for REST resource 'DevicePublic'.
    /// </summary>
    internal DevicePublicResource(ImmsClient client)
        : base(client)
    {
    }

    /// <summary>Creates HTTP request for REST operation 'createPublicDevice'.</summary>
        public HttpRequestMessage NewCreateRequest([global::System.Diagnostics.CodeAnalysis.DisallowNull] DeviceCreate_PIDTO body)
        {
            // The path has no leading slash, so it is appended under the directory of BaseUri;
            // BaseUri needs a trailing slash for its last segment to survive resolution.
            var uri = new Uri(Client.BaseUri, "public/devices/create");

            return new HttpRequestMessage(HttpMethod.Post, uri)
            {
                Content = NewJsonContent(body),
            };
        }

    /// <summary>Invokes REST operation 'createPublicDevice'.</summary>
        public Task<HttpResult<Device_PDTO>> Create([global::System.Diagnostics.CodeAnalysis.DisallowNull] DeviceCreate_PIDTO body, CancellationToken ct = default)
        {
            // The lambda captures the body variable, so any change made to the same DTO object
            // before Call runs the factory is included in the request.
            return Call<Device_PDTO>(() => NewCreateRequest(body), ct);
        }

    /// <summary>Creates HTTP request for REST operation 'getDeviceCustomFieldsPublic'.</summary>
        public HttpRequestMessage NewCustomFieldsRequest([global::System.Diagnostics.CodeAnalysis.DisallowNull] DeviceCustomFieldFilters_PIDTO body)
        {
            var uri = new Uri(Client.BaseUri, "public/devices/customField/search");

            return new HttpRequestMessage(HttpMethod.Post, uri)
            {
                Content = NewJsonContent(body),
            };
        }

    /// <summary>Invokes REST operation 'getDeviceCustomFieldsPublic'.</summary>
        public Task<HttpResult<DeviceCustomFields_PDTO>> CustomFields([global::System.Diagnostics.CodeAnalysis.DisallowNull] DeviceCustomFieldFilters_PIDTO body, CancellationToken ct = default)
        {
            // The result is a single DeviceCustomFields_PDTO, not a list, even though the
            // operation is a search.
            return Call<DeviceCustomFields_PDTO>(() => NewCustomFieldsRequest(body), ct);
        }

    /// <summary>Creates HTTP request for REST operation 'getDeviceIssuesPublic'.</summary>
        public HttpRequestMessage NewIssuesRequest([global::System.Diagnostics.CodeAnalysis.DisallowNull] DeviceIssueFilters_PIDTO body)
        {
            var uri = new Uri(Client.BaseUri, "public/devices/issue/search");

            return new HttpRequestMessage(HttpMethod.Post, uri)
            {
                Content = NewJsonContent(body),
            };
        }

    /// <summary>Invokes REST operation 'getDeviceIssuesPublic'.</summary>
        public Task<HttpResult<IList<DeviceIssue_PDTO>>> Issues([global::System.Diagnostics.CodeAnalysis.DisallowNull] DeviceIssueFilters_PIDTO body, CancellationToken ct = default)
        {
            // Issue search returns a plain IList of DeviceIssue_PDTO rather than a wrapper object
            // like the DeviceList_PDTO used by Entities.
            return Call<IList<DeviceIssue_PDTO>>(() => NewIssuesRequest(body), ct);
        }

    /// <summary>Creates HTTP request for REST operation 'findDevicesPublic'.</summary>
        public HttpRequestMessage NewEntitiesRequest([global::System.Diagnostics.CodeAnalysis.DisallowNull] DeviceFilters_PIDTO body)
        {
            var uri = new Uri(Client.BaseUri, "public/devices/search");

            return new HttpRequestMessage(HttpMethod.Post, uri)
            {
                Content = NewJsonContent(body),
            };
        }

    /// <summary>Invokes REST operation 'findDevicesPublic'.</summary>
        public Task<HttpResult<DeviceList_PDTO>> Entities([global::System.Diagnostics.CodeAnalysis.DisallowNull] DeviceFilters_PIDTO body, CancellationToken ct = default)
        {
            // Device search returns DeviceList_PDTO. Unlike the Entities method of
            // DeviceLinkResource, which sends GET with query parameters, this one sends its
            // filters in a POST body.
            return Call<DeviceList_PDTO>(() => NewEntitiesRequest(body), ct);
        }

    /// <summary>Creates HTTP request for REST operation 'getDeviceUpdateFieldsPublic'.</summary>
        public HttpRequestMessage NewUpdateEntitiesRequest([global::System.Diagnostics.CodeAnalysis.DisallowNull] DeviceUpdateFieldFilters_PIDTO body)
        {
            // Both this search and Update use the public/devices/update prefix; here the fixed
            // segment search follows it, whereas NewUpdateRequest puts the numeric id in that
            // position.
            var uri = new Uri(Client.BaseUri, "public/devices/update/search");

            return new HttpRequestMessage(HttpMethod.Post, uri)
            {
                Content = NewJsonContent(body),
            };
        }

    /// <summary>Invokes REST operation 'getDeviceUpdateFieldsPublic'.</summary>
        public Task<HttpResult<IList<DeviceUpdate_PDTO>>> UpdateEntities([global::System.Diagnostics.CodeAnalysis.DisallowNull] DeviceUpdateFieldFilters_PIDTO body, CancellationToken ct = default)
        {
            return Call<IList<DeviceUpdate_PDTO>>(() => NewUpdateEntitiesRequest(body), ct);
        }

    /// <summary>Creates HTTP request for REST operation 'updatePublicDevice'.</summary>
        public HttpRequestMessage NewUpdateRequest(long id, [global::System.Diagnostics.CodeAnalysis.DisallowNull] DeviceUpdate_PIDTO body)
        {
            // Invariant formatting keeps the id text independent of the current culture; for
            // example, id 42 yields public/devices/update/42.
            var uri = new Uri(Client.BaseUri, FormattableString.Invariant($"public/devices/update/{id}"));

            // The update is sent as POST, like every other operation in this class, not as PUT or
            // PATCH.
            return new HttpRequestMessage(HttpMethod.Post, uri)
            {
                Content = NewJsonContent(body),
            };
        }

    /// <summary>Invokes REST operation 'updatePublicDevice'.</summary>
        public Task<HttpResult<DeviceUpdate_PDTO>> Update(long id, [global::System.Diagnostics.CodeAnalysis.DisallowNull] DeviceUpdate_PIDTO body, CancellationToken ct = default)
        {
            // Returns a DeviceUpdate_PDTO, the same type that UpdateEntities returns in a list.
            return Call<DeviceUpdate_PDTO>(() => NewUpdateRequest(id, body), ct);
        }

    /// <summary>Creates HTTP request for REST operation 'updateDeviceCustomFieldsPublic'.</summary>
        public HttpRequestMessage NewUpdateCustomFieldsRequest([global::System.Diagnostics.CodeAnalysis.DisallowNull] DeviceCustomFieldUpdate_PIDTO body)
        {
            var uri = new Uri(Client.BaseUri, "public/devices/updateCustomFields");

            return new HttpRequestMessage(HttpMethod.Post, uri)
            {
                Content = NewJsonContent(body),
            };
        }

    /// <summary>Invokes REST operation 'updateDeviceCustomFieldsPublic'.</summary>
        public Task<HttpResult<string>> UpdateCustomFields([global::System.Diagnostics.CodeAnalysis.DisallowNull] DeviceCustomFieldUpdate_PIDTO body, CancellationToken ct = default)
        {
            // CallVoid is used instead of Call<T>, so no DTO type is requested, and the task
            // yields an HttpResult of string.
            return CallVoid(() => NewUpdateCustomFieldsRequest(body), ct);
        }
}
