/*
 * Each method here pairs a request builder with a sender for the drawing endpoints. A
 * New...Request method builds an HttpRequestMessage whose URI is resolved against Client.BaseUri,
 * and its partner hands that builder as a delegate to the inherited Call or Download helper, which
 * returns an HttpResult. Listing and device calls decode a MobileListResult of transfer objects.
 * The zip, content and thumbnail calls go through Download and yield a Stream instead.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

#nullable disable

namespace LordaLin.Imms.Client;

/// <summary>
/// The constructor is internal, so only code in this assembly, such as the ImmsClient passed in,
/// can create the resource.
/// </summary>
public sealed class DrawingResource : RestResource
{
	internal DrawingResource(ImmsClient client) : base(client) { }

	/// <summary>
	/// The relative path "Drawing" is resolved by standard URI rules, so a BaseUri path without a
	/// trailing slash loses its last segment. UriBuilder keeps that path and replaces only the
	/// query, which HttpQueryBuilder assembles from the three filters.
	/// </summary>
	public HttpRequestMessage NewAllEntitiesRequest(ISet<long> contractId, long? updatedAfter = null, ISet<string> associatedReferenceObject = null)
		=> new(
				HttpMethod.Get,
				new UriBuilder(new Uri(Client.BaseUri, "Drawing"))
					{ Query = new HttpQueryBuilder() { { "contractId", contractId }, { "updatedAfter", updatedAfter }, { "associatedReferenceObject", associatedReferenceObject } }.ToString() }.Uri
			);

	/// <summary>
	/// A lambda is passed rather than a finished message, so Call decides when the request is
	/// created.
	/// </summary>
	public Task<HttpResult<MobileListResult<Drawing_MDTO>>> AllEntities(ISet<long> contractId, long? updatedAfter = null, ISet<string> associatedReferenceObject = null, CancellationToken ct = default)
		=> Call<MobileListResult<Drawing_MDTO>>(() => NewAllEntitiesRequest(contractId, updatedAfter, associatedReferenceObject), ct);

	/// <summary>
	/// The ISet parameter ensures that each drawing id appears only once among the values given to
	/// the "id" query parameter.
	/// </summary>
	public HttpRequestMessage NewZippedDataRequest(ISet<long> id)
		=> new(
				HttpMethod.Get,
				new UriBuilder(new Uri(Client.BaseUri, $"Drawing/zip"))
					{ Query = new HttpQueryBuilder() { { "id", id } }.ToString() }.Uri
			);

	public Task<HttpResult<Stream>> ZippedData(ISet<long> id, CancellationToken ct = default)
		=> Download(() => NewZippedDataRequest(id), ct);

	/// <summary>
	/// string.Create with InvariantCulture formats the id without culture-specific formatting, so
	/// id 42 gives "Drawing/42/Device", and the two filters are then attached as the query.
	/// </summary>
	public HttpRequestMessage NewDevicesForEntityRequest(long id, ISet<string> metadataLastModified, bool skipDependencies)
		=> new(
				HttpMethod.Get,
				new UriBuilder(new Uri(Client.BaseUri, string.Create(CultureInfo.InvariantCulture, $"Drawing/{id}/Device")))
					{ Query = new HttpQueryBuilder() { { "metadataLastModified", metadataLastModified }, { "skipDependencies", skipDependencies } }.ToString() }.Uri
			);

	public Task<HttpResult<MobileListResult<Device_MDTO>>> DevicesForEntity(long id, ISet<string> metadataLastModified, bool skipDependencies, CancellationToken ct = default)
		=> Call<MobileListResult<Device_MDTO>>(() => NewDevicesForEntityRequest(id, metadataLastModified, skipDependencies), ct);

	/// <summary>
	/// This URI has no query string, so a plain Uri is enough; id 7 gives "Drawing/7/content".
	/// </summary>
	public HttpRequestMessage NewFileContentRequest(long id)
		=> new(
				HttpMethod.Get,
				new Uri(Client.BaseUri, string.Create(CultureInfo.InvariantCulture, $"Drawing/{id}/content"))
			);

	public Task<HttpResult<Stream>> FileContent(long id, CancellationToken ct = default)
		=> Download(() => NewFileContentRequest(id), ct);

	public HttpRequestMessage NewFileThumbnailRequest(long id)
		=> new(
				HttpMethod.Get,
				new Uri(Client.BaseUri, string.Create(CultureInfo.InvariantCulture, $"Drawing/{id}/thumbnail"))
			);

	public Task<HttpResult<Stream>> FileThumbnail(long id, CancellationToken ct = default)
		=> Download(() => NewFileThumbnailRequest(id), ct);

	/// <summary>
	/// The body is serialized by NewJsonContent into the request content and sent with POST rather
	/// than in a query string.
	/// </summary>
	public HttpRequestMessage NewDevicesForDrawingsRequest(DevicesForDrawingsData body)
		=> new(
				HttpMethod.Post,
				new Uri(Client.BaseUri, $"Drawing/DevicesForDrawings")
			) { Content = NewJsonContent(body) };

	/// <summary>
	/// The Obsolete attribute makes callers get a compiler warning. DevicesForDrawingsMapList posts
	/// the same DevicesForDrawingsData to a sibling path and decodes DrawingAssembly_MDTO items.
	/// </summary>
	[Obsolete]
	public Task<HttpResult<MobileListResult<DrawingDeviceMap_MDTO>>> DevicesForDrawings(DevicesForDrawingsData body, CancellationToken ct = default)
		=> Call<MobileListResult<DrawingDeviceMap_MDTO>>(() => NewDevicesForDrawingsRequest(body), ct);

	public HttpRequestMessage NewDevicesForDrawingsMapListRequest(DevicesForDrawingsData body)
		=> new(
				HttpMethod.Post,
				new Uri(Client.BaseUri, $"Drawing/DevicesForDrawingsMapList")
			) { Content = NewJsonContent(body) };

	public Task<HttpResult<MobileListResult<DrawingAssembly_MDTO>>> DevicesForDrawingsMapList(DevicesForDrawingsData body, CancellationToken ct = default)
		=> Call<MobileListResult<DrawingAssembly_MDTO>>(() => NewDevicesForDrawingsMapListRequest(body), ct);
}
