/*
 * Sends logging data to the server by POST: Log serializes a RequestLogCreate as JSON, Dump sends
 * a raw string, and both go through CallVoid, which yields an HttpResult<string> in place of a
 * parsed body.
 */
using System.Net.Http;
using System.Text;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System;

namespace LordaLin.Imms.Client;

public sealed class LogResource : RestResource {
	internal LogResource(ImmsClient client) : base(client) { }
	public HttpRequestMessage NewLogRequest(RequestLogCreate body) {
		var _uri = new Uri(Client.BaseUri, $"Log");
		return new HttpRequestMessage(HttpMethod.Post, _uri) { Content = NewJsonContent(body) };
	}
	public Task<HttpResult<string>> Log(RequestLogCreate body, CancellationToken ct = default) =>
		CallVoid(() => NewLogRequest(body), ct);
	public HttpRequestMessage NewDumpRequest(string body) {
		var _uri = new Uri(Client.BaseUri, $"Log/dump");
		// The string goes out verbatim as UTF-8 text/plain, not as JSON; StringContent throws
		// ArgumentNullException for a null body when the request is built.
		return new HttpRequestMessage(HttpMethod.Post, _uri) { Content = new StringContent(body, Encoding.UTF8, "text/plain") };
	}
	public Task<HttpResult<string>> Dump(string body, CancellationToken ct = default) =>
		CallVoid(() => NewDumpRequest(body), ct);
}
