/*
 * Requests entity updates with one GET on "ImmsEntityUpdate". HttpQueryBuilder puts the contract
 * ids, the updatedAfter value, the metadataLastModified strings and the skipDependencies flag into
 * the query string.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

#nullable disable

namespace LordaLin.Imms.Client;

public sealed class ImmsEntityUpdateResource : RestResource
{
	internal ImmsEntityUpdateResource(ImmsClient client) : base(client) { }

	/// <summary>
	/// Unlike the drawing and drawing-set builders, updatedAfter has no default here, so callers
	/// must pass it, null included, along with the other three filters.
	/// </summary>
	public HttpRequestMessage NewEntitiesRequest(ISet<long> contractId, long? updatedAfter, ISet<string> metadataLastModified, bool skipDependencies)
		=> new(
				HttpMethod.Get,
				new UriBuilder(new Uri(Client.BaseUri, "ImmsEntityUpdate"))
					{ Query = new HttpQueryBuilder() { { "contractId", contractId }, { "updatedAfter", updatedAfter }, { "metadataLastModified", metadataLastModified }, { "skipDependencies", skipDependencies } }.ToString() }.Uri
			);

	public Task<HttpResult<MobileListResult<ImmsEntityUpdate_DTO>>> Entities(ISet<long> contractId, long? updatedAfter, ISet<string> metadataLastModified, bool skipDependencies, CancellationToken ct = default)
		=> Call<MobileListResult<ImmsEntityUpdate_DTO>>(() => NewEntitiesRequest(contractId, updatedAfter, metadataLastModified, skipDependencies), ct);
}
