using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Client;

/// <summary>
/// Wraps the WTFormTask endpoints for listing submitted form tasks and exporting one as XML.
/// </summary>
public sealed class WTFormTaskResource : RestResource
{
	internal WTFormTaskResource(ImmsClient client) : base(client) { }

	/// <summary>
	/// All five filters go into the query string in this order; how null sets or a null
	/// updatedAfter are left out is decided by HttpQueryBuilder.
	/// </summary>
	public HttpRequestMessage NewEntitiesRequest(ISet<long> contractIds = null, ICollection<long>? wtIds = null, long? updatedAfter = null, ISet<string> metadataLastModified = null, bool skipDependencies = true, bool? showAllAvailable = null, ISet<string>? serviceRequestOrigins = null, bool sortForMobile = false, bool includeData = false)
	{
		var queryBuilder = new HttpQueryBuilder();
		queryBuilder.Add("contractId", contractIds);
		queryBuilder.Add("wtId", wtIds);
		queryBuilder.Add("updatedAfter", updatedAfter);
		queryBuilder.Add("metadataLastModified", metadataLastModified);
		// skipDependencies is always sent, even when false, since a bool has no null state.
		queryBuilder.Add("skipDependencies", skipDependencies);
		var uriBuilder = new UriBuilder(new Uri(Client.BaseUri, $"WTFormTask"));
		uriBuilder.Query = queryBuilder.ToString();
		var uri = uriBuilder.Uri;
		return new HttpRequestMessage(HttpMethod.Get, uri);
	}

	/// <summary>
	/// Returns a contractual list of form submissions for all contracts that the authenticated account can access.
	/// </summary>
	/// <param name="contractId">A list can be optionally supplied for filtering the response</param>
	/// <param name="wtId">A list can be optionally supplied for filtering the response</param>
	/// <returns>A contractual list of submitted forms 1.0</returns>
	public Task<HttpResult<MobileListResult<WTFormTask_DTO>>> Entities(ISet<long> contractIds = null, ICollection<long>? wtIds = null, long? updatedAfter = null, ISet<string> metadataLastModified = null, bool skipDependencies = true, CancellationToken ct = default, bool? showAllAvailable = null, ISet<string>? serviceRequestOrigins = null, bool sortForMobile = false, bool includeData = false)
	{
		return Call<MobileListResult<WTFormTask_DTO>>(() => NewEntitiesRequest(contractIds, wtIds, updatedAfter, metadataLastModified, skipDependencies, showAllAvailable: showAllAvailable, serviceRequestOrigins: serviceRequestOrigins, sortForMobile: sortForMobile, includeData: includeData), ct);
	}

	public HttpRequestMessage NewExportRequest(long id)
	{
		// Invariant formatting keeps the id free of culture-specific separators.
		var uri = new Uri(Client.BaseUri, FormattableString.Invariant($"WTFormTask/{id}/export"));
		return new HttpRequestMessage(HttpMethod.Get, uri);
	}

	/// <summary>
	/// Returns a binary XML export of the specified WTFormTask and all it's nested properties.
	/// </summary>
	/// <param name="id">The identity of the form submission 1.0</param>
	/// <returns>An XML export of the specified form submission</returns>
	public Task<HttpResult<Stream>> Export(long id, CancellationToken ct = default)
	{
		// The export is returned as a raw stream and not parsed; the caller disposes it.
		return Download(() => NewExportRequest(id), ct);
	}
}
