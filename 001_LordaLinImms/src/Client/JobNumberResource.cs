/*
 * Reads and writes job numbers on the same "JobNumber" path. A GET filtered by updatedAfter lists
 * them, and a POST sends a whole list of JobNumber_DTO as JSON.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

#nullable disable

namespace LordaLin.Imms.Client;

public sealed class JobNumberResource : RestResource
{
	internal JobNumberResource(ImmsClient client) : base(client) { }

	public HttpRequestMessage NewAllEntitiesRequest(long? updatedAfter)
		=> new(
				HttpMethod.Get,
				new UriBuilder(new Uri(Client.BaseUri, "JobNumber"))
					{ Query = new HttpQueryBuilder() { { "updatedAfter", updatedAfter } }.ToString() }.Uri
			);

	public Task<HttpResult<MobileListResult<JobNumber_DTO>>> AllEntities(long? updatedAfter, CancellationToken ct = default)
		=> Call<MobileListResult<JobNumber_DTO>>(() => NewAllEntitiesRequest(updatedAfter), ct);

	public HttpRequestMessage NewUpdateRequest(IList<JobNumber_DTO> body)
		=> new(
				HttpMethod.Post,
				new Uri(Client.BaseUri, $"JobNumber")
			) { Content = NewJsonContent(body) };

	/// <summary>
	/// The write goes through CallVoid, so nothing is decoded from the reply, and the whole list is
	/// sent in one request.
	/// </summary>
	public Task<HttpResult<string>> Update(IList<JobNumber_DTO> body, CancellationToken ct = default)
		=> CallVoid(() => NewUpdateRequest(body), ct);
}
