using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Client;

/// <summary>
/// Wraps the WorkForm listing endpoints; the four variants differ only in the path segment after
/// WorkForm.
/// </summary>
public sealed class WorkFormResource : RestResource
{
	internal WorkFormResource(ImmsClient client) : base(client) { }

	/// <summary>
	/// Each id in the set is added as an "id" query parameter to filter the result; the message is
	/// built but not sent here.
	/// </summary>
	public HttpRequestMessage NewAllEntitiesRequest(ISet<long> id)
	{
		var queryBuilder = new HttpQueryBuilder();
		queryBuilder.Add("id", id);
		// Assigning Query replaces any query already present on the base address, so query
		// parameters belong in the builder and not in BaseUri.
		var uriBuilder = new UriBuilder(new Uri(Client.BaseUri, $"WorkForm"));
		uriBuilder.Query = queryBuilder.ToString();
		var uri = uriBuilder.Uri;
		return new HttpRequestMessage(HttpMethod.Get, uri);
	}

	/// <summary>
	/// Returns all forms that exist as metadata for any data school work task.
	/// </summary>
	/// <returns>All forms metadata that has been attached to any data school task 1.0</returns>
	public Task<HttpResult<MobileListResult<WorkForm_DTO>>> AllEntities(ISet<long> id, CancellationToken ct = default)
	{
		// The message is built inside the lambda so each send gets a new instance.
		return Call<MobileListResult<WorkForm_DTO>>(() => NewAllEntitiesRequest(id), ct);
	}

	/// <summary>
	/// Same filter as NewAllEntitiesRequest, aimed at WorkForm/Native; only the path differs.
	/// </summary>
	public HttpRequestMessage NewNativeFormEntitiesRequest(ISet<long> id)
	{
		var queryBuilder = new HttpQueryBuilder();
		queryBuilder.Add("id", id);
		var uriBuilder = new UriBuilder(new Uri(Client.BaseUri, $"WorkForm/Native"));
		uriBuilder.Query = queryBuilder.ToString();
		var uri = uriBuilder.Uri;
		return new HttpRequestMessage(HttpMethod.Get, uri);
	}

	/// <summary>
	/// Returns all forms that exist as metadata for any data school work task with native digital data.
	/// </summary>
	/// <returns>All forms metadata that has been attached to any data school task 1.0 in the Native format</returns>
	public Task<HttpResult<MobileListResult<WorkForm_DTO>>> NativeFormEntities(ISet<long> id, CancellationToken ct = default)
	{
		return Call<MobileListResult<WorkForm_DTO>>(() => NewNativeFormEntitiesRequest(id), ct);
	}

	/// <summary>
	/// Same filter as NewAllEntitiesRequest, aimed at WorkForm/PDF; path segments are
	/// case-sensitive on many servers, so keep the casing.
	/// </summary>
	public HttpRequestMessage NewPdfFormEntitiesRequest(ISet<long> id)
	{
		var queryBuilder = new HttpQueryBuilder();
		queryBuilder.Add("id", id);
		var uriBuilder = new UriBuilder(new Uri(Client.BaseUri, $"WorkForm/PDF"));
		uriBuilder.Query = queryBuilder.ToString();
		var uri = uriBuilder.Uri;
		return new HttpRequestMessage(HttpMethod.Get, uri);
	}

	/// <summary>
	/// Returns all forms that exist as metadata for any data school work task with PDF scan data.
	/// </summary>
	/// <returns>All forms metadata that has been attached to any data school task 1.0 in the PDF format</returns>
	public Task<HttpResult<MobileListResult<WorkForm_DTO>>> PdfFormEntities(ISet<long> id, CancellationToken ct = default)
	{
		return Call<MobileListResult<WorkForm_DTO>>(() => NewPdfFormEntitiesRequest(id), ct);
	}

	/// <summary>
	/// Same filter as NewAllEntitiesRequest, aimed at WorkForm/PowerDb.
	/// </summary>
	public HttpRequestMessage NewPowerDbFormEntitiesRequest(ISet<long> id)
	{
		var queryBuilder = new HttpQueryBuilder();
		queryBuilder.Add("id", id);
		var uriBuilder = new UriBuilder(new Uri(Client.BaseUri, $"WorkForm/PowerDb"));
		uriBuilder.Query = queryBuilder.ToString();
		var uri = uriBuilder.Uri;
		return new HttpRequestMessage(HttpMethod.Get, uri);
	}

	/// <summary>
	/// Returns all forms that exist as metadata for any data school work task with PowerDB scan data.
	/// </summary>
	/// <returns>All forms metadata that has been attached to any data school task 1.0 in the PowerDB format</returns>
	public Task<HttpResult<MobileListResult<WorkForm_DTO>>> PowerDbFormEntities(ISet<long> id, CancellationToken ct = default)
	{
		return Call<MobileListResult<WorkForm_DTO>>(() => NewPowerDbFormEntitiesRequest(id), ct);
	}
}
