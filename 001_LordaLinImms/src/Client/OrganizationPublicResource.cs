/*
 * Posts Organization_PIDTO bodies as JSON to the public/organizations routes, create for new
 * records and update/{id} for existing ones, and both calls go through CallVoid and return an
 * HttpResult<string>.
 */
using System.Net.Http;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System;

namespace LordaLin.Imms.Client;

public sealed class OrganizationPublicResource : RestResource {
	internal OrganizationPublicResource(ImmsClient client) : base(client) { }
	public HttpRequestMessage NewCreateRequest(Organization_PIDTO body) {
		var _uri = new Uri(Client.BaseUri, $"public/organizations/create");
		return new HttpRequestMessage(HttpMethod.Post, _uri) { Content = NewJsonContent(body) };
	}
	public Task<HttpResult<string>> Create(Organization_PIDTO body, CancellationToken ct = default) =>
		CallVoid(() => NewCreateRequest(body), ct);
	public HttpRequestMessage NewUpdateRequest(long id, Organization_PIDTO body) {
		// The id appears only as a path segment, so id 12 resolves to
		// public/organizations/update/12 while the body carries the data.
		var _uri = new Uri(Client.BaseUri, $"public/organizations/update/{id}".ToString(CultureInfo.InvariantCulture));
		return new HttpRequestMessage(HttpMethod.Post, _uri) { Content = NewJsonContent(body) };
	}
	public Task<HttpResult<string>> Update(long id, Organization_PIDTO body, CancellationToken ct = default) =>
		CallVoid(() => NewUpdateRequest(id, body), ct);
}
