/*
 * Wraps the server's Location endpoints as pairs of methods: a New...Request builder resolves a
 * path against Client.BaseUri, adds query parameters through HttpQueryBuilder and returns an
 * unsent HttpRequestMessage, and an async wrapper hands a lambda that calls that builder to the
 * inherited Call or Download. The list, search, single-entity, device, drawing, maintenance,
 * create and edit calls go through Call and come back as a MobileListResult of the matching DTO.
 * The two file endpoints go through Download and yield a Stream. The builders read nothing but
 * Client.BaseUri and their arguments, so they can also be called on their own to get a request
 * without sending it.
 */
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System;

namespace LordaLin.Imms.Client;

public sealed class LocationResource : RestResource {
	/// <summary>
	/// Only code in the same assembly can create this resource; the client passed to the base
	/// supplies the BaseUri every builder resolves against.
	/// </summary>
	internal LocationResource(ImmsClient client) : base(client) { }
	/// <summary>
	/// recursive is sent under the key includeChildren, and contractIds under the singular key
	/// contractId; how null values and sets are written is up to HttpQueryBuilder.Add.
	/// </summary>
	public HttpRequestMessage NewEntitiesRequest(long? parentId, ISet<long> contractIds = null, bool recursive = false, ISet<string> metadataLastModified = null, bool skipDependencies = true, ISet<string> associatedReferenceObject = null, long? updatedAfter = null, bool requestDrawings = false) {
		// The relative path is resolved by System.Uri rules: a base path ending in /api/ gives
		// /api/Location, but /api with no trailing slash has its last segment replaced, giving
		// /Location.
		var _uriBuilder = new UriBuilder(new Uri(Client.BaseUri, $"Location"));
		var _query = new HttpQueryBuilder();
		_query.Add("parentId", parentId);
		_query.Add("contractId", contractIds);
		_query.Add("includeChildren", recursive);
		_query.Add("metadataLastModified", metadataLastModified);
		_query.Add("skipDependencies", skipDependencies);
		_query.Add("associatedReferenceObject", associatedReferenceObject);
		// Assigning Query replaces the builder's query, and UriBuilder adds the leading question
		// mark itself.
		_uriBuilder.Query = _query.ToString();
		var _uri = _uriBuilder.Uri;
		return new HttpRequestMessage(HttpMethod.Get, _uri);
	}
	/// <summary>
	/// ct comes before updatedAfter and requestDrawings here but not in the builder, so the lambda
	/// passes those two by name; positional callers must supply ct first.
	/// </summary>
	public Task<HttpResult<MobileListResult<Location_MDTO>>> Entities(long? parentId, ISet<long> contractIds = null, bool recursive = false, ISet<string> metadataLastModified = null, bool skipDependencies = true, ISet<string> associatedReferenceObject = null, CancellationToken ct = default, long? updatedAfter = null, bool requestDrawings = false) =>
		Call<MobileListResult<Location_MDTO>>(() => NewEntitiesRequest(parentId, contractIds, recursive, metadataLastModified, skipDependencies, associatedReferenceObject, updatedAfter: updatedAfter, requestDrawings: requestDrawings), ct);
	/// <summary>
	/// offset and limit are sent as given with no bounds check here, and searchParams goes in as a
	/// single query value.
	/// </summary>
	public HttpRequestMessage NewSearchRequest(string searchParams, int offset, int limit, ISet<string> metadataLastModified, bool skipDependencies) {
		var _uriBuilder = new UriBuilder(new Uri(Client.BaseUri, $"Location/search"));
		var _query = new HttpQueryBuilder();
		_query.Add("searchParams", searchParams);
		_query.Add("offset", offset);
		_query.Add("limit", limit);
		_query.Add("metadataLastModified", metadataLastModified);
		_query.Add("skipDependencies", skipDependencies);
		_uriBuilder.Query = _query.ToString();
		var _uri = _uriBuilder.Uri;
		return new HttpRequestMessage(HttpMethod.Get, _uri);
	}
	public Task<HttpResult<MobileListResult<Location_MDTO>>> Search(string searchParams, int offset, int limit, ISet<string> metadataLastModified, bool skipDependencies, CancellationToken ct = default) =>
		Call<MobileListResult<Location_MDTO>>(() => NewSearchRequest(searchParams, offset, limit, metadataLastModified, skipDependencies), ct);
	/// <summary>
	/// The id becomes a path segment, so id 42 resolves to Location/42 under the base path, while
	/// the query carries metadataLastModified and skipDependencies.
	/// </summary>
	public HttpRequestMessage NewEntityByIdRequest(long id, ISet<string> metadataLastModified = null, bool skipDependencies = true, ISet<string>? serviceRequestOrigins = null, bool sortForMobile = false) {
		var _uriBuilder = new UriBuilder(new Uri(Client.BaseUri, $"Location/{id}".ToString(CultureInfo.InvariantCulture)));
		var _query = new HttpQueryBuilder();
		_query.Add("metadataLastModified", metadataLastModified);
		_query.Add("skipDependencies", skipDependencies);
		_uriBuilder.Query = _query.ToString();
		var _uri = _uriBuilder.Uri;
		return new HttpRequestMessage(HttpMethod.Get, _uri);
	}
	/// <summary>
	/// Although only one id is requested, the reply uses the same list wrapper that Entities
	/// returns, so callers unwrap it the same way.
	/// </summary>
	public Task<HttpResult<MobileListResult<Location_MDTO>>> EntityById(long id, ISet<string> metadataLastModified = null, bool skipDependencies = true, CancellationToken ct = default, ISet<string>? serviceRequestOrigins = null, bool sortForMobile = false) =>
		Call<MobileListResult<Location_MDTO>>(() => NewEntityByIdRequest(id, metadataLastModified, skipDependencies, serviceRequestOrigins: serviceRequestOrigins, sortForMobile: sortForMobile), ct);
	/// <summary>
	/// includeSublocations is a query flag next to skipDependencies, and the reply holds
	/// Device_MDTO items instead of locations.
	/// </summary>
	public HttpRequestMessage NewDevicesForEntityRequest(long id, ISet<string> metadataLastModified, bool includeSublocations, bool skipDependencies) {
		var _uriBuilder = new UriBuilder(new Uri(Client.BaseUri, $"Location/{id}/Device".ToString(CultureInfo.InvariantCulture)));
		var _query = new HttpQueryBuilder();
		_query.Add("metadataLastModified", metadataLastModified);
		_query.Add("includeSublocations", includeSublocations);
		_query.Add("skipDependencies", skipDependencies);
		_uriBuilder.Query = _query.ToString();
		var _uri = _uriBuilder.Uri;
		return new HttpRequestMessage(HttpMethod.Get, _uri);
	}
	public Task<HttpResult<MobileListResult<Device_MDTO>>> DevicesForEntity(long id, ISet<string> metadataLastModified, bool includeSublocations, bool skipDependencies, CancellationToken ct = default) =>
		Call<MobileListResult<Device_MDTO>>(() => NewDevicesForEntityRequest(id, metadataLastModified, includeSublocations, skipDependencies), ct);
	public HttpRequestMessage NewDrawingsForEntityRequest(long id, ISet<string> metadataLastModified, bool skipDependencies) {
		var _uriBuilder = new UriBuilder(new Uri(Client.BaseUri, $"Location/{id}/Drawing".ToString(CultureInfo.InvariantCulture)));
		var _query = new HttpQueryBuilder();
		_query.Add("metadataLastModified", metadataLastModified);
		_query.Add("skipDependencies", skipDependencies);
		_uriBuilder.Query = _query.ToString();
		var _uri = _uriBuilder.Uri;
		return new HttpRequestMessage(HttpMethod.Get, _uri);
	}
	public Task<HttpResult<MobileListResult<Drawing_MDTO>>> DrawingsForEntity(long id, ISet<string> metadataLastModified, bool skipDependencies, CancellationToken ct = default) =>
		Call<MobileListResult<Drawing_MDTO>>(() => NewDrawingsForEntityRequest(id, metadataLastModified, skipDependencies), ct);
	/// <summary>
	/// File routes need both the location id and the file id and take no query, so the Uri is built
	/// directly without UriBuilder; ids 7 and 3 give Location/7/File/3/content.
	/// </summary>
	public HttpRequestMessage NewFileContentRequest(long id, long fileId) {
		var _uri = new Uri(Client.BaseUri, $"Location/{id}/File/{fileId}/content".ToString(CultureInfo.InvariantCulture));
		return new HttpRequestMessage(HttpMethod.Get, _uri);
	}
	/// <summary>
	/// Download is used instead of Call, so the body comes back as a Stream and not as a
	/// deserialized list.
	/// </summary>
	public Task<HttpResult<Stream>> FileContent(long id, long fileId, CancellationToken ct = default) =>
		Download(() => NewFileContentRequest(id, fileId), ct);
	public HttpRequestMessage NewFileThumbnailRequest(long id, long fileId) {
		var _uri = new Uri(Client.BaseUri, $"Location/{id}/File/{fileId}/thumbnail".ToString(CultureInfo.InvariantCulture));
		return new HttpRequestMessage(HttpMethod.Get, _uri);
	}
	public Task<HttpResult<Stream>> FileThumbnail(long id, long fileId, CancellationToken ct = default) =>
		Download(() => NewFileThumbnailRequest(id, fileId), ct);
	/// <summary>
	/// The maintenance segment is lowercase, unlike the Device and Drawing segments, and the reply
	/// holds SR_MDTO items.
	/// </summary>
	public HttpRequestMessage NewMaintenanceForLocationRequest(long id, ISet<string> metadataLastModified, bool skipDependencies) {
		var _uriBuilder = new UriBuilder(new Uri(Client.BaseUri, $"Location/{id}/maintenance".ToString(CultureInfo.InvariantCulture)));
		var _query = new HttpQueryBuilder();
		_query.Add("metadataLastModified", metadataLastModified);
		_query.Add("skipDependencies", skipDependencies);
		_uriBuilder.Query = _query.ToString();
		var _uri = _uriBuilder.Uri;
		return new HttpRequestMessage(HttpMethod.Get, _uri);
	}
	public Task<HttpResult<MobileListResult<SR_MDTO>>> MaintenanceForLocation(long id, ISet<string> metadataLastModified, bool skipDependencies, CancellationToken ct = default) =>
		Call<MobileListResult<SR_MDTO>>(() => NewMaintenanceForLocationRequest(id, metadataLastModified, skipDependencies), ct);
	/// <summary>
	/// Creation POSTs the body as JSON from NewJsonContent to the collection path itself, the same
	/// path Entities reads with GET.
	/// </summary>
	public HttpRequestMessage NewCreateRequest(LocationCreate body) {
		var _uri = new Uri(Client.BaseUri, $"Location");
		return new HttpRequestMessage(HttpMethod.Post, _uri) { Content = NewJsonContent(body) };
	}
	public Task<HttpResult<MobileListResult<Location_MDTO>>> Create(LocationCreate body, CancellationToken ct = default) =>
		Call<MobileListResult<Location_MDTO>>(() => NewCreateRequest(body), ct);
	/// <summary>
	/// Edits also use POST and target Location/{id}, with the id in the path picking the record;
	/// the reply uses the same list wrapper as Create.
	/// </summary>
	public HttpRequestMessage NewEditRequest(long id, LocationEdit body) {
		var _uri = new Uri(Client.BaseUri, $"Location/{id}".ToString(CultureInfo.InvariantCulture));
		return new HttpRequestMessage(HttpMethod.Post, _uri) { Content = NewJsonContent(body) };
	}
	public Task<HttpResult<MobileListResult<Location_MDTO>>> Edit(long id, LocationEdit body, CancellationToken ct = default) =>
		Call<MobileListResult<Location_MDTO>>(() => NewEditRequest(id, body), ct);
}
