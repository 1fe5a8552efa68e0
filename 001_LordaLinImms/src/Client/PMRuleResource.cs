/*
 * Fetches all PMRule records with a parameterless GET on the PMRule path and returns them as a
 * MobileListResult of PMRule_DTO through the inherited Call.
 */
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System;

namespace LordaLin.Imms.Client;

public sealed class PMRuleResource : RestResource {
	internal PMRuleResource(ImmsClient client) : base(client) { }
	public HttpRequestMessage NewAllEntitiesRequest() {
		var _uri = new Uri(Client.BaseUri, $"PMRule");
		return new HttpRequestMessage(HttpMethod.Get, _uri);
	}
	public Task<HttpResult<MobileListResult<PMRule_DTO>>> AllEntities(CancellationToken ct = default) =>
		Call<MobileListResult<PMRule_DTO>>(() => NewAllEntitiesRequest(), ct);
}
