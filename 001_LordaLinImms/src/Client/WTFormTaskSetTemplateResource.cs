using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Client;

/// <summary>
/// Wraps the WTFormTaskSetTemplate listing, which takes no parameters.
/// </summary>
public sealed class WTFormTaskSetTemplateResource : RestResource
{
	internal WTFormTaskSetTemplateResource(ImmsClient client) : base(client) { }

	public HttpRequestMessage NewAllEntitiesRequest()
	{
		// The relative path resolves against BaseUri, so BaseUri needs a trailing slash to keep
		// its last segment.
		var uri = new Uri(Client.BaseUri, $"WTFormTaskSetTemplate");
		return new HttpRequestMessage(HttpMethod.Get, uri);
	}

	/// <summary>
	/// Returns a list of all data school work form set templates. Work form set templates group forms
	/// and work tasks together for the form based contracting workflow.
	/// </summary>
	/// <returns>The list of all data school form set templates 3.14</returns>
	public Task<HttpResult<MobileListResult<WTFormTaskSetTemplate_DTO>>> AllEntities(CancellationToken ct = default)
	{
		// The message is built per call so a retry never reuses a sent request.
		return Call<MobileListResult<WTFormTaskSetTemplate_DTO>>(() => NewAllEntitiesRequest(), ct);
	}
}
