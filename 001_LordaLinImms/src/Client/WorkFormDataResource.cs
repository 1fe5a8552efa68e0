/*
 * Builds HTTP requests for the WorkFormData endpoints and runs them through the base class
 * helpers. Each operation pairs a New...Request method, which builds a fresh HttpRequestMessage
 * from Client.BaseUri, with a wrapper that passes it as a factory lambda. Call is used for JSON
 * list results, and Download for binary streams.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Client;

public sealed class WorkFormDataResource : RestResource
{
	internal WorkFormDataResource(ImmsClient client) : base(client) { }

	public HttpRequestMessage NewZippedDataRequest(ISet<long> id)
	{
		var queryBuilder = new HttpQueryBuilder();
		queryBuilder.Add("id", id);
		// The relative path is resolved against BaseUri. A base path ending in "api/" gives
		// ".../api/WorkFormData/zip", but without the trailing slash the "api" segment is
		// replaced.
		var uriBuilder = new UriBuilder(new Uri(Client.BaseUri, $"WorkFormData/zip"));
		// Setting Query replaces any query string carried by BaseUri, so only the "id" parameters
		// from the builder remain.
		uriBuilder.Query = queryBuilder.ToString();
		var uri = uriBuilder.Uri;
		return new HttpRequestMessage(HttpMethod.Get, uri);
	}

	/// <summary>
	/// Obsolete makes every caller of this wrapper get a compiler warning. The New...Request
	/// builder stays unmarked.
	/// </summary>
	[Obsolete]
	public Task<HttpResult<Stream>> ZippedData(ISet<long> id, CancellationToken ct = default)
	{
		return Download(() => NewZippedDataRequest(id), ct);
	}

	public HttpRequestMessage NewFileContentRequest(long id, long fileId)
	{
		// Invariant formatting keeps the numbers culture-independent, so id 5 and fileId 12 give
		// "WorkFormData/5/File/12/content".
		var uri = new Uri(Client.BaseUri, FormattableString.Invariant($"WorkFormData/{id}/File/{fileId}/content"));
		return new HttpRequestMessage(HttpMethod.Get, uri);
	}

	[Obsolete]
	public Task<HttpResult<Stream>> FileContent(long id, long fileId, CancellationToken ct = default)
	{
		return Download(() => NewFileContentRequest(id, fileId), ct);
	}

	public HttpRequestMessage NewFileThumbnailRequest(long id, long fileId)
	{
		var uri = new Uri(Client.BaseUri, FormattableString.Invariant($"WorkFormData/{id}/File/{fileId}/thumbnail"));
		return new HttpRequestMessage(HttpMethod.Get, uri);
	}

	[Obsolete]
	public Task<HttpResult<Stream>> FileThumbnail(long id, long fileId, CancellationToken ct = default)
	{
		return Download(() => NewFileThumbnailRequest(id, fileId), ct);
	}

	public HttpRequestMessage NewContentRequest(long id)
	{
		var uri = new Uri(Client.BaseUri, FormattableString.Invariant($"WorkFormData/{id}/content"));
		return new HttpRequestMessage(HttpMethod.Get, uri);
	}

	[Obsolete]
	public Task<HttpResult<Stream>> Content(long id, CancellationToken ct = default)
	{
		return Download(() => NewContentRequest(id), ct);
	}

	public HttpRequestMessage NewWorkFormDataBatchNativeRequest(WorkFormDataBatchGet body)
	{
		var uri = new Uri(Client.BaseUri, $"WorkFormData/batchnative");
		var message = new HttpRequestMessage(HttpMethod.Post, uri);
		// The batch selector goes in a JSON body, which is why these batch calls use POST rather
		// than query parameters.
		message.Content = NewJsonContent(body);
		return message;
	}

	/// <summary>
	/// Returns a batch of native digital form as json
	/// </summary>
	public Task<HttpResult<MobileListResult<WorkFormNativeData_MDTO>>> WorkFormDataBatchNative(WorkFormDataBatchGet body, CancellationToken ct = default)
	{
		return Call<MobileListResult<WorkFormNativeData_MDTO>>(() => NewWorkFormDataBatchNativeRequest(body), ct);
	}

	public HttpRequestMessage NewWorkFormDataBatchPdfRequest(WorkFormDataBatchGet body)
	{
		var uri = new Uri(Client.BaseUri, $"WorkFormData/batchpdf");
		var message = new HttpRequestMessage(HttpMethod.Post, uri);
		message.Content = NewJsonContent(body);
		return message;
	}

	/// <summary>
	/// Returns a batch of pdf forms of the given id
	/// </summary>
	public Task<HttpResult<Stream>> WorkFormDataBatchPdf(WorkFormDataBatchGet body, CancellationToken ct = default)
	{
		// This takes the same body as the native batch, but it is sent to the pdf endpoint and the
		// response is returned as a raw stream.
		return Download(() => NewWorkFormDataBatchPdfRequest(body), ct);
	}
}
