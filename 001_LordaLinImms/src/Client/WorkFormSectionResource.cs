using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Client;

/// <summary>
/// Wraps the WorkFormSection listing, which takes no filter parameters.
/// </summary>
public sealed class WorkFormSectionResource : RestResource
{
	internal WorkFormSectionResource(ImmsClient client) : base(client) { }

	public HttpRequestMessage NewAllEntitiesRequest()
	{
		var uri = new Uri(Client.BaseUri, $"WorkFormSection");
		return new HttpRequestMessage(HttpMethod.Get, uri);
	}

	/// <summary>
	/// Returns a list of all data school form sections (groupings).
	/// </summary>
	/// <returns>The list of all data school form groupings 1.0</returns>
	public Task<HttpResult<MobileListResult<WorkFormSection_DTO>>> AllEntities(CancellationToken ct = default)
	{
		// A new message is built inside the lambda for every send.
		return Call<MobileListResult<WorkFormSection_DTO>>(() => NewAllEntitiesRequest(), ct);
	}
}
