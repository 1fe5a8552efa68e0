using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Client;

/// <summary>
/// Wraps the WTFormTaskTemplate listing, which returns the _VDTO type instead of a _DTO.
/// </summary>
public sealed class WTFormTaskTemplateResource : RestResource
{
	internal WTFormTaskTemplateResource(ImmsClient client) : base(client) { }

	public HttpRequestMessage NewAllEntitiesRequest()
	{
		// The relative path resolves against BaseUri, so a missing trailing slash there would drop
		// its last segment.
		var uri = new Uri(Client.BaseUri, $"WTFormTaskTemplate");
		return new HttpRequestMessage(HttpMethod.Get, uri);
	}

	/// <summary>
	/// Returns a list of all data school work form templates. Work task templates link to one or more forms 
	/// and allow efficient mapping over what forms and work tasks are being requested for the contractual process
	/// when cereating new work tasks tasks.
	/// </summary>
	/// <returns>The list of all data school form templates 3.14</returns>
	public Task<HttpResult<MobileListResult<WTFormTaskTemplate_VDTO>>> AllEntities(CancellationToken ct = default)
	{
		// Each send builds a new message through the lambda.
		return Call<MobileListResult<WTFormTaskTemplate_VDTO>>(() => NewAllEntitiesRequest(), ct);
	}
}
