using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Client;

/// <summary>
/// Wraps the WorkFormRevision endpoints, which return binary data as streams instead of
/// deserialised DTOs.
/// </summary>
public sealed class WorkFormRevisionResource : RestResource
{
	internal WorkFormRevisionResource(ImmsClient client) : base(client) { }

	/// <summary>
	/// Ids go as repeated "id" query parameters on WorkFormRevision/zip; the doc comment below
	/// calls this filter optional.
	/// </summary>
	public HttpRequestMessage NewZippedDataRequest(ISet<long> id)
	{
		var queryBuilder = new HttpQueryBuilder();
		queryBuilder.Add("id", id);
		var uriBuilder = new UriBuilder(new Uri(Client.BaseUri, $"WorkFormRevision/zip"));
		uriBuilder.Query = queryBuilder.ToString();
		var uri = uriBuilder.Uri;
		return new HttpRequestMessage(HttpMethod.Get, uri);
	}

	/// <summary>
	/// Returns a zip file containing file and field data for the specified form submission revisions. A one-to-one relationship
	/// exists between model metadata and generated files. For example, the CSV field naming of Xml model fileds such as FormName and BatchId have
	/// been converted to xml node attributes in the output file. Additionally, Xml model fields such as Fields represent a collection of matching CSV fields,
	/// posing a challenge in recreating the nested structure. In this case, the Xml output file will contain a pasted together string with commas 
	/// and quotes that will require further handling.
	/// </summary>
	/// <param name="id">A list can be optionally supplied for filtering the response</param>
	/// <returns>A zip file containing file and field data about the specified form submission revisions</returns>
	public Task<HttpResult<Stream>> ZippedData(ISet<long> id, CancellationToken ct = default)
	{
		// The zip comes back as an unbuffered stream the caller must dispose; the message is
		// rebuilt for each send.
		return Download(() => NewZippedDataRequest(id), ct);
	}

	public HttpRequestMessage NewFileContentRequest(long id)
	{
		// Unlike the WorkFormData variant, only a revision id goes in the path, with no separate
		// file id.
		var uri = new Uri(Client.BaseUri, FormattableString.Invariant($"WorkFormRevision/{id}/content"));
		return new HttpRequestMessage(HttpMethod.Get, uri);
	}

	/// <summary>
	/// Returns the specified PDF or image data
	/// </summary>
	public Task<HttpResult<Stream>> FileContent(long id, CancellationToken ct = default)
	{
		return Download(() => NewFileContentRequest(id), ct);
	}
}
