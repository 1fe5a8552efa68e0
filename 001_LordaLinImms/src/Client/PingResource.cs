/*
 * Sends a parameterless GET to the ping path through CallVoid, so callers get an
 * HttpResult<string> with no deserialized body and pass only a cancellation token.
 */
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System;

namespace LordaLin.Imms.Client;

public sealed class PingResource : RestResource {
	internal PingResource(ImmsClient client) : base(client) { }
	public HttpRequestMessage NewPingRequest() {
		var _uri = new Uri(Client.BaseUri, $"ping");
		return new HttpRequestMessage(HttpMethod.Get, _uri);
	}
	public Task<HttpResult<string>> Ping(CancellationToken ct = default) =>
		CallVoid(() => NewPingRequest(), ct);
}
