/*
 * Fetches drawing sets with a GET on "DrawingSet". The contract ids and the optional updatedAfter
 * value are carried in a query string built by HttpQueryBuilder.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

#nullable disable

namespace LordaLin.Imms.Client;

public sealed class DrawingSetResource : RestResource
{
	internal DrawingSetResource(ImmsClient client) : base(client) { }

	public HttpRequestMessage NewAllEntitiesRequest(ISet<long> contractId, long? updatedAfter = null)
		=> new(
				HttpMethod.Get,
				new UriBuilder(new Uri(Client.BaseUri, "DrawingSet"))
					{ Query = new HttpQueryBuilder() { { "contractId", contractId }, { "updatedAfter", updatedAfter } }.ToString() }.Uri
			);

	/// <summary>
	/// As with the other listing calls, the reply is decoded as a MobileListResult of
	/// DrawingSet_DTO.
	/// </summary>
	public Task<HttpResult<MobileListResult<DrawingSet_DTO>>> AllEntities(ISet<long> contractId, long? updatedAfter = null, CancellationToken ct = default)
		=> Call<MobileListResult<DrawingSet_DTO>>(() => NewAllEntitiesRequest(contractId, updatedAfter), ct);
}
