/*
 * Serves the LocationTypeAttribute endpoints: one GET returns every attribute as a
 * MobileListResult through Call, and two GETs fetch an attribute's file content or thumbnail as a
 * Stream through Download.
 */
using System.IO;
using System.Net.Http;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System;

namespace LordaLin.Imms.Client;

public sealed class LocationTypeAttributeResource : RestResource {
	internal LocationTypeAttributeResource(ImmsClient client) : base(client) { }
	public HttpRequestMessage NewAllEntitiesRequest() {
		var _uri = new Uri(Client.BaseUri, $"LocationTypeAttribute");
		return new HttpRequestMessage(HttpMethod.Get, _uri);
	}
	public Task<HttpResult<MobileListResult<LocationTypeAttribute_DTO>>> AllEntities(CancellationToken ct = default) =>
		Call<MobileListResult<LocationTypeAttribute_DTO>>(() => NewAllEntitiesRequest(), ct);
	/// <summary>
	/// Unlike the location file routes, only the attribute id is needed here, so id 5 gives
	/// LocationTypeAttribute/5/content with no query string.
	/// </summary>
	public HttpRequestMessage NewFileContentRequest(long id) {
		var _uri = new Uri(Client.BaseUri, $"LocationTypeAttribute/{id}/content".ToString(CultureInfo.InvariantCulture));
		return new HttpRequestMessage(HttpMethod.Get, _uri);
	}
	public Task<HttpResult<Stream>> FileContent(long id, CancellationToken ct = default) =>
		Download(() => NewFileContentRequest(id), ct);
	public HttpRequestMessage NewFileThumbnailRequest(long id) {
		var _uri = new Uri(Client.BaseUri, $"LocationTypeAttribute/{id}/thumbnail".ToString(CultureInfo.InvariantCulture));
		return new HttpRequestMessage(HttpMethod.Get, _uri);
	}
	public Task<HttpResult<Stream>> FileThumbnail(long id, CancellationToken ct = default) =>
		Download(() => NewFileThumbnailRequest(id), ct);
}
