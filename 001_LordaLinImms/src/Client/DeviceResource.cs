/*
 * Wraps the device endpoints of a REST service as pairs of methods: a builder that turns arguments
 * into an HttpRequestMessage, and an async method that hands that builder as a delegate, with the
 * cancellation token, to the inherited Call<T> or Download. Every builder resolves a relative path
 * against Client.BaseUri. Where there are query arguments, it fills an HttpQueryBuilder through a
 * collection initializer and assigns the resulting text to UriBuilder.Query. GET requests carry no
 * body, and most POST requests attach content made by NewJsonContent from a body object. Several
 * names are overloaded (three Entities, two FileContent, two FileThumbnail, two Transit) and are
 * told apart by their parameter lists.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Globalization;
using System.Collections.Generic;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Sealed, so no subclass can alter these routes; it declares no fields and reaches the shared
    /// client only through the inherited Client member.
    /// </summary>
    public sealed class DeviceResource : RestResource
    {
        /// <summary>
        /// Internal, so only code in this assembly can construct it; the client goes straight to
        /// the base constructor and nothing else is set up here.
        /// </summary>
        internal DeviceResource(ImmsClient client) : base(client) { }

        /// <summary>Build a GET HttpRequestMessage for Entities</summary>
        public HttpRequestMessage NewEntitiesRequest(ISet<long> id, long? parentId, long? updatedAfter, bool includeChildren, ISet<string> deviceClass, ISet<string> metadataLastModified, bool skipDependencies)
        {
            var uri = new UriBuilder(new Uri(Client.BaseUri, "Device")) { Query = new HttpQueryBuilder() { { "id", id }, { "parentId", parentId }, { "updatedAfter", updatedAfter }, { "includeChildren", includeChildren }, { "deviceClass", deviceClass }, { "metadataLastModified", metadataLastModified }, { "skipDependencies", skipDependencies } }.ToString() }.Uri;
            // Only the message is returned and nothing is sent here, so a caller can inspect or
            // adjust it before sending it another way.
            return new HttpRequestMessage(HttpMethod.Get, uri);
        }
        /// <summary>GET   /Device</summary>
        /// <summary>Lightweight entity list</summary>
        public Task<HttpResult<MobileListResult<Device_MDTO>>> Entities(ISet<long> id, long? parentId, long? updatedAfter, bool includeChildren, ISet<string> deviceClass, ISet<string> metadataLastModified, bool skipDependencies, CancellationToken ct = default)
        { return this.Call<MobileListResult<Device_MDTO>>(() => NewEntitiesRequest(id, parentId, updatedAfter, includeChildren, deviceClass, metadataLastModified, skipDependencies), ct); }
        
        /// <summary>Build a GET HttpRequestMessage for SearchPowerDBAssetsForDeletion</summary>
        public HttpRequestMessage NewSearchPowerDBAssetsForDeletionRequest()
        {
            // There are no query arguments, so the relative path is resolved against BaseUri
            // directly, without a UriBuilder.
            var uri = new Uri(Client.BaseUri, "Device/PowerDB/search/toDelete");
            // Returned without content; the wrapper below passes this builder to Call as a
            // delegate rather than passing a finished message.
            return new HttpRequestMessage(HttpMethod.Get, uri);
        }
        /// <summary>GET   /Device/PowerDB/search/toDelete</summary>
        /// <summary>Search for PowerDB assets that need to be deleted</summary>
        public Task<HttpResult<MobileListResult<PowerDBDeviceGuid_DTO>>> SearchPowerDBAssetsForDeletion(CancellationToken ct = default)
        { return this.Call<MobileListResult<PowerDBDeviceGuid_DTO>>(() => NewSearchPowerDBAssetsForDeletionRequest(), ct); }
        
        /// <summary>Build a GET HttpRequestMessage for AllEntities</summary>
        public HttpRequestMessage NewAllEntitiesRequest(ISet<long> contractId = null, ISet<long> deviceId = null, long? updatedAfter = null, bool returnAllIds = false, ISet<string> metadataLastModified = null, bool skipDependencies = true)
        {
            // Because of the optional parameters, AllEntities() with no arguments still adds all
            // six pairs to the builder: contractId, deviceId, updatedAfter and
            // metadataLastModified as null, returnAllIds false and skipDependencies true. How null
            // entries are written is up to HttpQueryBuilder.
            var uri = new UriBuilder(new Uri(Client.BaseUri, "Device/all")) { Query = new HttpQueryBuilder() { { "contractId", contractId }, { "deviceId", deviceId }, { "updatedAfter", updatedAfter }, { "returnAllIds", returnAllIds }, { "metadataLastModified", metadataLastModified }, { "skipDependencies", skipDependencies } }.ToString() }.Uri;
            // Shares the path Device/all with NewAllEntitiesResolveByIdRequest; GET here versus
            // POST there is what selects the endpoint.
            return new HttpRequestMessage(HttpMethod.Get, uri);
        }
        /// <summary>GET   /Device/all</summary>
        /// <summary>Mobile entity list</summary>
        public Task<HttpResult<MobileListResult<Device_MDTO>>> AllEntities(ISet<long> contractId = null, ISet<long> deviceId = null, long? updatedAfter = null, bool returnAllIds = false, ISet<string> metadataLastModified = null, bool skipDependencies = true, CancellationToken ct = default)
        { return this.Call<MobileListResult<Device_MDTO>>(() => NewAllEntitiesRequest(contractId, deviceId, updatedAfter, returnAllIds, metadataLastModified, skipDependencies), ct); }
        
        /// <summary>Build a GET HttpRequestMessage for AllEntityIds</summary>
        public HttpRequestMessage NewAllEntityIdsRequest(ISet<long> contractId)
        {
            // A single query pair; contractId is a set, so a caller passing {3, 7} hands both
            // values to the builder in one Add call.
            var uri = new UriBuilder(new Uri(Client.BaseUri, "Device/ids")) { Query = new HttpQueryBuilder() { { "contractId", contractId } }.ToString() }.Uri;
            // The matching call below expects IdListResult for this route, not a MobileListResult.
            return new HttpRequestMessage(HttpMethod.Get, uri);
        }
        /// <summary>GET   /Device/ids</summary>
        public Task<HttpResult<IdListResult>> AllEntityIds(ISet<long> contractId, CancellationToken ct = default)
        { return this.Call<IdListResult>(() => NewAllEntityIdsRequest(contractId), ct); }
        
        /// <summary>Build a GET HttpRequestMessage for Entities</summary>
        public HttpRequestMessage NewEntitiesRequest(string searchParams, int offset, int limit, ISet<string> metadataLastModified, bool skipDependencies)
        {
            // offset and limit are passed as given, with no range check here; for example, offset
            // 20 and limit 10 both go into the query unchanged. searchParams is also passed
            // through untouched, so the wildcard rule in the remarks below is left to the caller.
            var uri = new UriBuilder(new Uri(Client.BaseUri, "Device/search")) { Query = new HttpQueryBuilder() { { "searchParams", searchParams }, { "offset", offset }, { "limit", limit }, { "metadataLastModified", metadataLastModified }, { "skipDependencies", skipDependencies } }.ToString() }.Uri;
            // This is the second of the three Entities builders; its leading string parameter is
            // what routes it to Device/search.
            return new HttpRequestMessage(HttpMethod.Get, uri);
        }
        /// <summary>GET   /Device/search</summary>
        /// <summary>Simple quick search according to a provided string.</summary>
        /// <remarks>@param searchParams Search string for device manufacturer/description. Note that asteriks (*) cannot be used for wildcard search. The only wildcard is underscore (_) which represents exactly one character.</remarks>
        public Task<HttpResult<MobileListResult<Device_MDTO>>> Entities(string searchParams, int offset, int limit, ISet<string> metadataLastModified, bool skipDependencies, CancellationToken ct = default)
        { return this.Call<MobileListResult<Device_MDTO>>(() => NewEntitiesRequest(searchParams, offset, limit, metadataLastModified, skipDependencies), ct); }
        
        /// <summary>Build a GET HttpRequestMessage for EntityById</summary>
        public HttpRequestMessage NewEntityByIdRequest(long id, ISet<string> metadataLastModified = null, bool skipDependencies = true, bool fetchFileFields = false, ISet<long>? contractIds = null, bool includeDeviceLinks = false, bool includeDeviceTasks = false)
        {
            // The id is interpolated into the path, so id 42 resolves to Device/42; the query
            // carries metadataLastModified, skipDependencies and fetchFileFields.
            var uri = new UriBuilder(new Uri(Client.BaseUri, $"Device/{id}".ToString(CultureInfo.InvariantCulture))) { Query = new HttpQueryBuilder() { { "metadataLastModified", metadataLastModified }, { "skipDependencies", skipDependencies }, { "fetchFileFields", fetchFileFields } }.ToString() }.Uri;
            // GET on Device/{id}; NewEditRequest posts to the same path, so the HTTP method alone
            // separates reading from editing.
            return new HttpRequestMessage(HttpMethod.Get, uri);
        }
        /// <summary>GET   /Device/{id}</summary>
        public Task<HttpResult<MobileListResult<Device_MDTO>>> EntityById(long id, ISet<string> metadataLastModified = null, bool skipDependencies = true, bool fetchFileFields = false, CancellationToken ct = default, ISet<long>? contractIds = null, bool includeDeviceLinks = false, bool includeDeviceTasks = false)
        { return this.Call<MobileListResult<Device_MDTO>>(() => NewEntityByIdRequest(id, metadataLastModified, skipDependencies, fetchFileFields, contractIds: contractIds, includeDeviceLinks: includeDeviceLinks, includeDeviceTasks: includeDeviceTasks), ct); }
        
        /// <summary>Build a GET HttpRequestMessage for DrawingsForEntity</summary>
        public HttpRequestMessage NewDrawingsForEntityRequest(long id, ISet<string> metadataLastModified, long? updatedAfter, bool skipDependencies)
        {
            // Path plus three query pairs; for example, id 5 with updatedAfter null gives
            // Device/5/Drawing, and that null is passed to the builder as it is.
            var uri = new UriBuilder(new Uri(Client.BaseUri, $"Device/{id}/Drawing".ToString(CultureInfo.InvariantCulture))) { Query = new HttpQueryBuilder() { { "metadataLastModified", metadataLastModified }, { "updatedAfter", updatedAfter }, { "skipDependencies", skipDependencies } }.ToString() }.Uri;
            // The matching call below expects a MobileListResult of Drawing_MDTO for this route.
            return new HttpRequestMessage(HttpMethod.Get, uri);
        }
        /// <summary>GET   /Device/{id}/Drawing</summary>
        public Task<HttpResult<MobileListResult<Drawing_MDTO>>> DrawingsForEntity(long id, ISet<string> metadataLastModified, long? updatedAfter, bool skipDependencies, CancellationToken ct = default)
        { return this.Call<MobileListResult<Drawing_MDTO>>(() => NewDrawingsForEntityRequest(id, metadataLastModified, updatedAfter, skipDependencies), ct); }
        
        /// <summary>Build a GET HttpRequestMessage for FileContent</summary>
        public HttpRequestMessage NewFileContentRequest(long id, long fileId)
        {
            // Both ids are path segments and there is no query, so id 4 and fileId 9 give
            // Device/4/File/9/content.
            var uri = new Uri(Client.BaseUri, $"Device/{id}/File/{fileId}/content".ToString(CultureInfo.InvariantCulture));
            // Sent through Download rather than Call, so the caller receives HttpResult<Stream>
            // instead of a typed list.
            return new HttpRequestMessage(HttpMethod.Get, uri);
        }
        /// <summary>GET   /Device/{id}/File/{fileId}/content</summary>
        public Task<HttpResult<System.IO.Stream>> FileContent(long id, long fileId, CancellationToken ct = default)
        { return this.Download(() => NewFileContentRequest(id, fileId), ct); }
        
        /// <summary>Build a GET HttpRequestMessage for FileThumbnail</summary>
        public HttpRequestMessage NewFileThumbnailRequest(long id, long fileId)
        {
            // Same shape as the file content path but ending in thumbnail; this is the two-id
            // overload, while the three-id one addresses a file attached to an update.
            var uri = new Uri(Client.BaseUri, $"Device/{id}/File/{fileId}/thumbnail".ToString(CultureInfo.InvariantCulture));
            // Also consumed through Download, so the result is a stream.
            return new HttpRequestMessage(HttpMethod.Get, uri);
        }
        /// <summary>GET   /Device/{id}/File/{fileId}/thumbnail</summary>
        public Task<HttpResult<System.IO.Stream>> FileThumbnail(long id, long fileId, CancellationToken ct = default)
        { return this.Download(() => NewFileThumbnailRequest(id, fileId), ct); }
        
        /// <summary>Build a GET HttpRequestMessage for Entities</summary>
        public HttpRequestMessage NewEntitiesRequest(long id, bool includeChildren, bool immediateChildrenOnly, bool fetchDeviceInfo, bool includeChildrenDeviceInfo, long? updatedAfter, ISet<string> metadataLastModified, bool skipDependencies)
        {
            // Third Entities builder: the leading long id routes it to Device/{id}/Link, and its
            // result is a list of DeviceLink_DTO rather than devices. Seven query pairs follow,
            // four of them flags controlling children and device info.
            var uri = new UriBuilder(new Uri(Client.BaseUri, $"Device/{id}/Link".ToString(CultureInfo.InvariantCulture))) { Query = new HttpQueryBuilder() { { "includeChildren", includeChildren }, { "immediateChildrenOnly", immediateChildrenOnly }, { "fetchDeviceInfo", fetchDeviceInfo }, { "includeChildrenDeviceInfo", includeChildrenDeviceInfo }, { "updatedAfter", updatedAfter }, { "metadataLastModified", metadataLastModified }, { "skipDependencies", skipDependencies } }.ToString() }.Uri;
            // Returned unsent, like every builder in this class.
            return new HttpRequestMessage(HttpMethod.Get, uri);
        }
        /// <summary>GET   /Device/{id}/Link</summary>
        public Task<HttpResult<MobileListResult<DeviceLink_DTO>>> Entities(long id, bool includeChildren, bool immediateChildrenOnly, bool fetchDeviceInfo, bool includeChildrenDeviceInfo, long? updatedAfter, ISet<string> metadataLastModified, bool skipDependencies, CancellationToken ct = default)
        { return this.Call<MobileListResult<DeviceLink_DTO>>(() => NewEntitiesRequest(id, includeChildren, immediateChildrenOnly, fetchDeviceInfo, includeChildrenDeviceInfo, updatedAfter, metadataLastModified, skipDependencies), ct); }
        
        /// <summary>Build a GET HttpRequestMessage for CaseEntitiesForDevice</summary>
        public HttpRequestMessage NewCaseEntitiesForDeviceRequest(long id, ISet<long> exclusionId, ISet<string> metadataLastModified, long? updatedAfter, bool includeChildren, bool immediateChildrenOnly, bool skipDependencies)
        {
            // GET on Device/{id}/SR; NewIssueCasesForDeviceRequest posts to the same path.
            // exclusionId is a set handed whole to the builder.
            var uri = new UriBuilder(new Uri(Client.BaseUri, $"Device/{id}/SR".ToString(CultureInfo.InvariantCulture))) { Query = new HttpQueryBuilder() { { "exclusionId", exclusionId }, { "metadataLastModified", metadataLastModified }, { "updatedAfter", updatedAfter }, { "includeChildren", includeChildren }, { "immediateChildrenOnly", immediateChildrenOnly }, { "skipDependencies", skipDependencies } }.ToString() }.Uri;
            // Returned without content, as a GET.
            return new HttpRequestMessage(HttpMethod.Get, uri);
        }
        /// <summary>GET   /Device/{id}/SR</summary>
        public Task<HttpResult<MobileListResult<SR_MDTO>>> CaseEntitiesForDevice(long id, ISet<long> exclusionId, ISet<string> metadataLastModified, long? updatedAfter, bool includeChildren, bool immediateChildrenOnly, bool skipDependencies, CancellationToken ct = default)
        { return this.Call<MobileListResult<SR_MDTO>>(() => NewCaseEntitiesForDeviceRequest(id, exclusionId, metadataLastModified, updatedAfter, includeChildren, immediateChildrenOnly, skipDependencies), ct); }
        
        /// <summary>Build a GET HttpRequestMessage for UpdatesForHierarchy</summary>
        public HttpRequestMessage NewUpdatesForHierarchyRequest(long id, ISet<string> metadataLastModified = null, bool includeChildren = false, bool immediateChildrenOnly = false, ISet<EntityUpdateType> skipTypes = null, long? updatedAfter = null)
        {
            // Every parameter after id is optional, so UpdatesForHierarchy(7) yields
            // Device/7/Update with five pairs at null or false. skipTypes is a set of
            // EntityUpdateType values, and their text form depends on HttpQueryBuilder.
            var uri = new UriBuilder(new Uri(Client.BaseUri, $"Device/{id}/Update".ToString(CultureInfo.InvariantCulture))) { Query = new HttpQueryBuilder() { { "metadataLastModified", metadataLastModified }, { "includeChildren", includeChildren }, { "immediateChildrenOnly", immediateChildrenOnly }, { "skipTypes", skipTypes }, { "updatedAfter", updatedAfter } }.ToString() }.Uri;
            // The matching call below expects a list of DeviceUpdate_DTO.
            return new HttpRequestMessage(HttpMethod.Get, uri);
        }
        /// <summary>GET   /Device/{id}/Update</summary>
        public Task<HttpResult<MobileListResult<DeviceUpdate_DTO>>> UpdatesForHierarchy(long id, ISet<string> metadataLastModified = null, bool includeChildren = false, bool immediateChildrenOnly = false, ISet<EntityUpdateType> skipTypes = null, long? updatedAfter = null, CancellationToken ct = default)
        { return this.Call<MobileListResult<DeviceUpdate_DTO>>(() => NewUpdatesForHierarchyRequest(id, metadataLastModified, includeChildren, immediateChildrenOnly, skipTypes, updatedAfter), ct); }
        
        /// <summary>Build a GET HttpRequestMessage for FileContent</summary>
        public HttpRequestMessage NewFileContentRequest(long id, long updateId, long updateFileId)
        {
            // Three path ids (device, update and update file), so 4, 11 and 2 give
            // Device/4/Update/11/File/2/content.
            var uri = new Uri(Client.BaseUri, $"Device/{id}/Update/{updateId}/File/{updateFileId}/content".ToString(CultureInfo.InvariantCulture));
            // Differs from the two-id FileContent builder only in the number of ids, which is how
            // the compiler picks the overload.
            return new HttpRequestMessage(HttpMethod.Get, uri);
        }
        /// <summary>GET   /Device/{id}/Update/{updateId}/File/{updateFileId}/content</summary>
        public Task<HttpResult<System.IO.Stream>> FileContent(long id, long updateId, long updateFileId, CancellationToken ct = default)
        { return this.Download(() => NewFileContentRequest(id, updateId, updateFileId), ct); }
        
        /// <summary>Build a GET HttpRequestMessage for FileThumbnail</summary>
        public HttpRequestMessage NewFileThumbnailRequest(long id, long updateId, long updateFileId)
        {
            // Thumbnail counterpart of the update-file content path above, with the same three
            // ids.
            var uri = new Uri(Client.BaseUri, $"Device/{id}/Update/{updateId}/File/{updateFileId}/thumbnail".ToString(CultureInfo.InvariantCulture));
            // Streamed through Download, like the other file routes.
            return new HttpRequestMessage(HttpMethod.Get, uri);
        }
        /// <summary>GET   /Device/{id}/Update/{updateId}/File/{updateFileId}/thumbnail</summary>
        public Task<HttpResult<System.IO.Stream>> FileThumbnail(long id, long updateId, long updateFileId, CancellationToken ct = default)
        { return this.Download(() => NewFileThumbnailRequest(id, updateId, updateFileId), ct); }
        
        /// <summary>Build a GET HttpRequestMessage for MaintenanceForDevice</summary>
        public HttpRequestMessage NewMaintenanceForDeviceRequest(long id, ISet<string> metadataLastModified, bool skipDependencies)
        {
            // Lowercase maintenance segment with two query pairs; the call below expects the same
            // SR_MDTO list type as the SR routes.
            var uri = new UriBuilder(new Uri(Client.BaseUri, $"Device/{id}/maintenance".ToString(CultureInfo.InvariantCulture))) { Query = new HttpQueryBuilder() { { "metadataLastModified", metadataLastModified }, { "skipDependencies", skipDependencies } }.ToString() }.Uri;
            // Returned unsent, with no content.
            return new HttpRequestMessage(HttpMethod.Get, uri);
        }
        /// <summary>GET   /Device/{id}/maintenance</summary>
        public Task<HttpResult<MobileListResult<SR_MDTO>>> MaintenanceForDevice(long id, ISet<string> metadataLastModified, bool skipDependencies, CancellationToken ct = default)
        { return this.Call<MobileListResult<SR_MDTO>>(() => NewMaintenanceForDeviceRequest(id, metadataLastModified, skipDependencies), ct); }
        
        /// <summary>Build a POST HttpRequestMessage for Create</summary>
        public HttpRequestMessage NewCreateRequest(DeviceCreate body)
        {
            // The interpolated string has no holes, so this is the plain path Device, shared with
            // the GET list route; POST selects creation.
            var uri = new Uri(Client.BaseUri, $"Device");
            // The body is turned into request content by the base class's NewJsonContent before
            // the message is returned.
            return new HttpRequestMessage(HttpMethod.Post, uri) { Content = NewJsonContent(body) };
        }
        /// <summary>POST  /Device</summary>
        public Task<HttpResult<MobileListResult<Device_MDTO>>> Create(DeviceCreate body, CancellationToken ct = default)
        { return this.Call<MobileListResult<Device_MDTO>>(() => NewCreateRequest(body), ct); }
        
        /// <summary>Build a POST HttpRequestMessage for DevicesForAccViewer</summary>
        public HttpRequestMessage NewDevicesForAccViewerRequest(DeviceForAccViewerGetList body)
        {
            // No query; everything sent comes in the DeviceForAccViewerGetList body.
            var uri = new Uri(Client.BaseUri, $"Device/AccViewer");
            // The matching call expects a list of DeviceAccDrawing_MDTO rather than plain devices.
            return new HttpRequestMessage(HttpMethod.Post, uri) { Content = NewJsonContent(body) };
        }
        /// <summary>POST  /Device/AccViewer</summary>
        public Task<HttpResult<MobileListResult<DeviceAccDrawing_MDTO>>> DevicesForAccViewer(DeviceForAccViewerGetList body, CancellationToken ct = default)
        { return this.Call<MobileListResult<DeviceAccDrawing_MDTO>>(() => NewDevicesForAccViewerRequest(body), ct); }
        
        /// <summary>Build a POST HttpRequestMessage for UpdateDeletedGuids</summary>
        public HttpRequestMessage NewUpdateDeletedGuidsRequest(string deviceGuid, bool deletedSuccessfully)
        {
            // A POST whose arguments travel only in the query: deviceGuid as given and
            // deletedSuccessfully as a flag.
            var uri = new UriBuilder(new Uri(Client.BaseUri, $"Device/PowerDB/deleted/updateGuid")) { Query = new HttpQueryBuilder() { { "deviceGuid", deviceGuid }, { "deletedSuccessfully", deletedSuccessfully } }.ToString() }.Uri;
            // No Content is set, so the POST goes out with an empty body.
            return new HttpRequestMessage(HttpMethod.Post, uri);
        }
        /// <summary>POST  /Device/PowerDB/deleted/updateGuid</summary>
        /// <summary>Update specified list of assets which have now been deleted</summary>
        public Task<HttpResult<MobileListResult<PowerDBDeviceGuid_DTO>>> UpdateDeletedGuids(string deviceGuid, bool deletedSuccessfully, CancellationToken ct = default)
        { return this.Call<MobileListResult<PowerDBDeviceGuid_DTO>>(() => NewUpdateDeletedGuidsRequest(deviceGuid, deletedSuccessfully), ct); }
        
        /// <summary>Build a POST HttpRequestMessage for GetPowerDBEntities</summary>
        public HttpRequestMessage NewGetPowerDBEntitiesRequest(bool isNewDevices, string timeZone, string dateFormat, long? updatedAfter, PowerDBAssetSearch_MDTO body)
        {
            // Uses both channels: four scalar arguments in the query and the
            // PowerDBAssetSearch_MDTO as the body. For example, isNewDevices true with
            // updatedAfter null still adds all four pairs to the builder.
            var uri = new UriBuilder(new Uri(Client.BaseUri, $"Device/PowerDB/search")) { Query = new HttpQueryBuilder() { { "isNewDevices", isNewDevices }, { "timeZone", timeZone }, { "dateFormat", dateFormat }, { "updatedAfter", updatedAfter } }.ToString() }.Uri;
            // The body becomes content through NewJsonContent, while the query stays on the URI.
            return new HttpRequestMessage(HttpMethod.Post, uri) { Content = NewJsonContent(body) };
        }
        /// <summary>POST  /Device/PowerDB/search</summary>
        public Task<HttpResult<MobileListResult<DeviceForPowerDB_MDTO>>> GetPowerDBEntities(bool isNewDevices, string timeZone, string dateFormat, long? updatedAfter, PowerDBAssetSearch_MDTO body, CancellationToken ct = default)
        { return this.Call<MobileListResult<DeviceForPowerDB_MDTO>>(() => NewGetPowerDBEntitiesRequest(isNewDevices, timeZone, dateFormat, updatedAfter, body), ct); }
        
        /// <summary>Build a POST HttpRequestMessage for UpdatePowerDBEntities</summary>
        public HttpRequestMessage NewUpdatePowerDBEntitiesRequest(IList<PowerDBDeviceGuid_DTO> body, long contractId)
        {
            // contractId is a non-nullable long, so a value is always added to the query; the guid
            // list itself travels as body content.
            var uri = new UriBuilder(new Uri(Client.BaseUri, $"Device/PowerDB/updateGuids")) { Query = new HttpQueryBuilder() { { "contractId", contractId } }.ToString() }.Uri;
            // The list is passed to NewJsonContent as given, including when it is empty.
            return new HttpRequestMessage(HttpMethod.Post, uri) { Content = NewJsonContent(body) };
        }
        /// <summary>POST  /Device/PowerDB/updateGuids</summary>
        /// <summary>Updates specified list of assets</summary>
        public Task<HttpResult<MobileListResult<PowerDBDeviceGuid_DTO>>> UpdatePowerDBEntities(IList<PowerDBDeviceGuid_DTO> body, long contractId, CancellationToken ct = default)
        { return this.Call<MobileListResult<PowerDBDeviceGuid_DTO>>(() => NewUpdatePowerDBEntitiesRequest(body, contractId), ct); }
        
        /// <summary>Build a POST HttpRequestMessage for RemoveAsset</summary>
        public HttpRequestMessage NewRemoveAssetRequest(DeviceAssetRemove body)
        {
            // Body-only POST; only the path and body type distinguish it from SetAsset.
            var uri = new Uri(Client.BaseUri, $"Device/RemoveAsset");
            // Content comes from the DeviceAssetRemove body.
            return new HttpRequestMessage(HttpMethod.Post, uri) { Content = NewJsonContent(body) };
        }
        /// <summary>POST  /Device/RemoveAsset</summary>
        public Task<HttpResult<MobileListResult<Device_MDTO>>> RemoveAsset(DeviceAssetRemove body, CancellationToken ct = default)
        { return this.Call<MobileListResult<Device_MDTO>>(() => NewRemoveAssetRequest(body), ct); }
        
        /// <summary>Build a POST HttpRequestMessage for SetAsset</summary>
        public HttpRequestMessage NewSetAssetRequest(DeviceAssetSet body)
        {
            // Body-only POST with a DeviceAssetSet body and no query.
            var uri = new Uri(Client.BaseUri, $"Device/SetAsset");
            // Returned with content attached, ready for Call.
            return new HttpRequestMessage(HttpMethod.Post, uri) { Content = NewJsonContent(body) };
        }
        /// <summary>POST  /Device/SetAsset</summary>
        /// <summary>Downloads the specified PowerDB asset and adds an Imms device in the specified system</summary>
        public Task<HttpResult<MobileListResult<Device_MDTO>>> SetAsset(DeviceAssetSet body, CancellationToken ct = default)
        { return this.Call<MobileListResult<Device_MDTO>>(() => NewSetAssetRequest(body), ct); }
        
        /// <summary>Build a POST HttpRequestMessage for AllEntitiesResolveById</summary>
        public HttpRequestMessage NewAllEntitiesResolveByIdRequest(ISet<long> body)
        {
            // POST counterpart of GET Device/all: here the id set to resolve is sent as body
            // content instead of in a query.
            var uri = new Uri(Client.BaseUri, $"Device/all");
            // The set is handed to NewJsonContent whole.
            return new HttpRequestMessage(HttpMethod.Post, uri) { Content = NewJsonContent(body) };
        }
        /// <summary>POST  /Device/all</summary>
        public Task<HttpResult<MobileListResult<Device_MDTO>>> AllEntitiesResolveById(ISet<long> body, CancellationToken ct = default)
        { return this.Call<MobileListResult<Device_MDTO>>(() => NewAllEntitiesResolveByIdRequest(body), ct); }
        
        /// <summary>Build a POST HttpRequestMessage for DeviceContractIds</summary>
        public HttpRequestMessage NewDeviceContractIdsRequest(DevicePostIdsGetData body)
        {
            // Both this route and Device/devices take a DevicePostIdsGetData body; only the path
            // and the expected result (contract map entries here) differ.
            var uri = new Uri(Client.BaseUri, $"Device/contractids");
            // Content is built from the shared request body type.
            return new HttpRequestMessage(HttpMethod.Post, uri) { Content = NewJsonContent(body) };
        }
        /// <summary>POST  /Device/contractids</summary>
        public Task<HttpResult<MobileListResult<DeviceContractMap_MDTO>>> DeviceContractIds(DevicePostIdsGetData body, CancellationToken ct = default)
        { return this.Call<MobileListResult<DeviceContractMap_MDTO>>(() => NewDeviceContractIdsRequest(body), ct); }
        
        /// <summary>Build a POST HttpRequestMessage for Devices</summary>
        public HttpRequestMessage NewDevicesRequest(DevicePostIdsGetData body)
        {
            // Same body type as contractids, but the call below expects device entries.
            var uri = new Uri(Client.BaseUri, $"Device/devices");
            // Returned unsent with content attached.
            return new HttpRequestMessage(HttpMethod.Post, uri) { Content = NewJsonContent(body) };
        }
        /// <summary>POST  /Device/devices</summary>
        /// <summary>Post get device.</summary>
        /// <remarks>Returns all device info - Manufacturer/description can be empty for family</remarks>
        public Task<HttpResult<MobileListResult<Device_MDTO>>> Devices(DevicePostIdsGetData body, CancellationToken ct = default)
        { return this.Call<MobileListResult<Device_MDTO>>(() => NewDevicesRequest(body), ct); }
        
        /// <summary>Build a POST HttpRequestMessage for Refresh</summary>
        public HttpRequestMessage NewRefreshRequest(DevicesGet body)
        {
            // Refresh is the only POST here whose expected result is a DeviceGetBundle_MDTO rather
            // than a MobileListResult.
            var uri = new Uri(Client.BaseUri, $"Device/refresh");
            // Content is built from the DevicesGet body.
            return new HttpRequestMessage(HttpMethod.Post, uri) { Content = NewJsonContent(body) };
        }
        /// <summary>POST  /Device/refresh</summary>
        /// <summary>Retreive specific device information</summary>
        /// <remarks>Returns all device info - Manufacturer/description can be empty for family</remarks>
        public Task<HttpResult<DeviceGetBundle_MDTO>> Refresh(DevicesGet body, CancellationToken ct = default)
        { return this.Call<DeviceGetBundle_MDTO>(() => NewRefreshRequest(body), ct); }
        
        /// <summary>Build a POST HttpRequestMessage for Edit</summary>
        public HttpRequestMessage NewEditRequest(long id, DeviceEdit body)
        {
            // Same path as EntityById (for example, Device/42), but posted with a DeviceEdit body;
            // the GET's query options are not sent.
            var uri = new Uri(Client.BaseUri, $"Device/{id}".ToString(CultureInfo.InvariantCulture));
            // The edit payload is the content, and there is no query.
            return new HttpRequestMessage(HttpMethod.Post, uri) { Content = NewJsonContent(body) };
        }
        /// <summary>POST  /Device/{id}</summary>
        /// <summary>Edit an entity</summary>
        public Task<HttpResult<MobileListResult<Device_MDTO>>> Edit(long id, DeviceEdit body, CancellationToken ct = default)
        { return this.Call<MobileListResult<Device_MDTO>>(() => NewEditRequest(id, body), ct); }
        
        /// <summary>Build a POST HttpRequestMessage for IssueCasesForDevice</summary>
        public HttpRequestMessage NewIssueCasesForDeviceRequest(long id)
        {
            // POST on Device/{id}/SR with no body; the id in the path is the only input.
            var uri = new Uri(Client.BaseUri, $"Device/{id}/SR".ToString(CultureInfo.InvariantCulture));
            // No Content is attached to this POST.
            return new HttpRequestMessage(HttpMethod.Post, uri);
        }
        /// <summary>POST  /Device/{id}/SR</summary>
        public Task<HttpResult<MobileListResult<SR_MDTO>>> IssueCasesForDevice(long id, CancellationToken ct = default)
        { return this.Call<MobileListResult<SR_MDTO>>(() => NewIssueCasesForDeviceRequest(id), ct); }
        
        /// <summary>Build a POST HttpRequestMessage for Transit</summary>
        public HttpRequestMessage NewTransitRequest(long id, DeviceTransit body)
        {
            // Literal transit segment with a DeviceTransit body; the string overload below builds
            // Device/{id}/{transition} instead.
            var uri = new Uri(Client.BaseUri, $"Device/{id}/transit".ToString(CultureInfo.InvariantCulture));
            // Content comes from the DeviceTransit body.
            return new HttpRequestMessage(HttpMethod.Post, uri) { Content = NewJsonContent(body) };
        }
        /// <summary>POST  /Device/{id}/transit</summary>
        public Task<HttpResult<MobileListResult<Device_MDTO>>> Transit(long id, DeviceTransit body, CancellationToken ct = default)
        { return this.Call<MobileListResult<Device_MDTO>>(() => NewTransitRequest(id, body), ct); }
        
        /// <summary>Build a POST HttpRequestMessage for Update</summary>
        public HttpRequestMessage NewUpdateRequest(long id, DeviceUpdate body)
        {
            // Lowercase update segment, posted with a DeviceUpdate body; the GET history route
            // uses Device/{id}/Update.
            var uri = new Uri(Client.BaseUri, $"Device/{id}/update".ToString(CultureInfo.InvariantCulture));
            // Content comes from the DeviceUpdate body.
            return new HttpRequestMessage(HttpMethod.Post, uri) { Content = NewJsonContent(body) };
        }
        /// <summary>POST  /Device/{id}/update</summary>
        public Task<HttpResult<MobileListResult<Device_MDTO>>> Update(long id, DeviceUpdate body, CancellationToken ct = default)
        { return this.Call<MobileListResult<Device_MDTO>>(() => NewUpdateRequest(id, body), ct); }
        
        /// <summary>Build a POST HttpRequestMessage for Transit</summary>
        public HttpRequestMessage NewTransitRequest(long id, string transition)
        {
            // The transition string becomes the final path segment, so Transit(42, "close") posts
            // to Device/42/close, and passing "transit" reaches the same path as the body overload
            // above but with no content. The string is inserted as given, so characters such as a
            // slash inside it are resolved as further path segments.
            var uri = new Uri(Client.BaseUri, $"Device/{id}/{transition}".ToString(CultureInfo.InvariantCulture));
            // No Content is attached; the id and the route are the only inputs.
            return new HttpRequestMessage(HttpMethod.Post, uri);
        }
        /// <summary>POST  /Device/{id}/{transition}</summary>
        public Task<HttpResult<MobileListResult<Device_MDTO>>> Transit(long id, string transition, CancellationToken ct = default)
        { return this.Call<MobileListResult<Device_MDTO>>(() => NewTransitRequest(id, transition), ct); }
    }
}
