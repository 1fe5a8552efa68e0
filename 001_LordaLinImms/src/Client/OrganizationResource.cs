/*
 * Reads and writes organizations on one path: AllEntities sends a GET to Organization for a
 * MobileListResult, and Update POSTs the whole list to that same path as one JSON body through
 * CallVoid.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System;

namespace LordaLin.Imms.Client;

public sealed class OrganizationResource : RestResource {
	internal OrganizationResource(ImmsClient client) : base(client) { }
	public HttpRequestMessage NewAllEntitiesRequest() {
		var _uri = new Uri(Client.BaseUri, $"Organization");
		return new HttpRequestMessage(HttpMethod.Get, _uri);
	}
	public Task<HttpResult<MobileListResult<Organization_DTO>>> AllEntities(CancellationToken ct = default) =>
		Call<MobileListResult<Organization_DTO>>(() => NewAllEntitiesRequest(), ct);
	/// <summary>
	/// There is no id in the path, so every organization in the list travels in one request, and an
	/// empty list is still posted.
	/// </summary>
	public HttpRequestMessage NewUpdateRequest(IList<Organization_DTO> body) {
		var _uri = new Uri(Client.BaseUri, $"Organization");
		return new HttpRequestMessage(HttpMethod.Post, _uri) { Content = NewJsonContent(body) };
	}
	public Task<HttpResult<string>> Update(IList<Organization_DTO> body, CancellationToken ct = default) =>
		CallVoid(() => NewUpdateRequest(body), ct);
}
