/*
 * Serves a single endpoint: a parameterless GET on LocationType, passed through the inherited Call
 * and returned as a MobileListResult of LocationType_DTO.
 */
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System;

namespace LordaLin.Imms.Client;

public sealed class LocationTypeResource : RestResource {
	internal LocationTypeResource(ImmsClient client) : base(client) { }
	public HttpRequestMessage NewAllEntitiesRequest() {
		var _uri = new Uri(Client.BaseUri, $"LocationType");
		return new HttpRequestMessage(HttpMethod.Get, _uri);
	}
	public Task<HttpResult<MobileListResult<LocationType_DTO>>> AllEntities(CancellationToken ct = default) =>
		Call<MobileListResult<LocationType_DTO>>(() => NewAllEntitiesRequest(), ct);
}
